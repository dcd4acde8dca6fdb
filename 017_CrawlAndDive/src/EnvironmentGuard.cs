/*
 * Static read-only checks that Crawl and Dive make before changing the player's state. They report
 * whether the hanging flag is set on the player's watched attributes, whether a standing-size box
 * fits at the entity's position, and whether the entity's current activity rules out the move.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace CrawlAndDive
{
    internal static class EnvironmentGuard
    {
        public const string HangingAttr = "catchledge:hanging"; // from CatchLedge (bool)

        public static bool IsPlayerHanging(ICoreClientAPI capi)
        {
            var epl = capi.World?.Player?.Entity;
            if (epl is null) return false;
            // Missing attribute reads as false.
            return epl.WatchedAttributes.GetBool(HangingAttr, false);
        }

        public static bool CanStandUp(ICoreClientAPI capi, Entity entity, EntityProperties baseProps,
                              float targetHeightBlocks = 0f)
        {
            // A target height of 0 or less falls back to the base collision box height; Crawl
            // passes that same height explicitly.
            float heightY = targetHeightBlocks > 0f ? targetHeightBlocks : baseProps.CollisionBoxSize.Y;
            float width   = baseProps.CollisionBoxSize.X;

            // Box centred horizontally on the entity and rising from its feet. Example: width 0.6
            // and height 1.85 span x and z from -0.3 to 0.3 and y from 0 to 1.85.
            var stand = new Cuboidf(-width / 2f, 0f, -width / 2f, width / 2f, heightY, width / 2f);

            bool colliding = capi.World.CollisionTester.IsColliding(
                capi.World.BlockAccessor,
                stand,
                entity.Pos.XYZ,
                false // adjustCollisionBox
            );

            return !colliding;
        }
        
        public static bool IsBlockedByActivity(ICoreClientAPI _unused, Entity entity, out string errorKey, out string errorText)
        {
            errorKey = "";
            errorText = "";
            // Non-agent entities have no control state, so they are never reported as blocked.
            if (entity is not EntityAgent agent) return false;
            // Checks run in a fixed order, and the first match sets the key and text, so an entity
            // both flying and swimming reports flying.
            var c = agent.CurrentControls;

            // Hard blocks
            if ((c & EnumEntityActivity.Fly) != 0) { errorKey = "cad_crawl_flying"; errorText = "You can't crawl while flying."; return true; }
            if ((c & EnumEntityActivity.Glide) != 0) { errorKey = "cad_crawl_gliding"; errorText = "You can't crawl while gliding."; return true; }
            if ((c & EnumEntityActivity.Swim) != 0) { errorKey = "cad_crawl_swimming"; errorText = "You can't crawl while swimming."; return true; }
            // Feet in liquid blocks even without the Swim activity flag.
            if (entity.FeetInLiquid) { errorKey = "cad_crawl_liquid";   errorText = "You can't crawl while in water."; return true; }
            if ((c & EnumEntityActivity.FloorSitting) != 0) { errorKey = "cad_crawl_floorsit"; errorText = "You can't crawl while sitting."; return true; }
            if ((c & EnumEntityActivity.Mounted) != 0) { errorKey = "cad_crawl_mounted"; errorText = "You can't crawl while mounted."; return true; }

            // Block while sneaking
            if ((c & EnumEntityActivity.SneakMode) != 0) { errorKey = "cad_crawl_sneaking"; errorText = "You can't crawl while sneaking."; return true; }

            return false;
        }
    }
}
