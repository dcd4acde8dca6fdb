// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public delegate void SelectionChangedDelegate(string code, bool selected);
}
