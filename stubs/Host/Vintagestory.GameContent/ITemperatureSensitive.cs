// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    public delegate void OnStackToCool(float amountRel);

    /// <summary>A block entity that is hot and can be cooled (e.g. by water).</summary>
    public interface ITemperatureSensitive
    {
        bool IsHot { get; }
        void CoolNow(float amountRel, OnStackToCool onStackToCoolCallback);
    }
}
