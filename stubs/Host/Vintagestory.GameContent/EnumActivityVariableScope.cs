// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>Where an activity/dialogue variable is kept: on the entity, for everyone, per player or per group.</summary>
    public enum EnumActivityVariableScope
    {
        Entity,
        Global,
        Player,
        Group,
        /// <summary>The entity the activity runs on (kept like Entity).</summary>
        ActivityEntity,
        GlobalScope = Global
    }
}
