/*
 * Handles the oculus core station block. It builds a tooltip gated on the player's magic-unlocked
 * flag and sends the oculus-and-grimoire achievement when the block is collected or consumed in
 * crafting. On placement it sets the block entity's power status to off. Its async particle tick
 * reads that status together with the entity's wrong-item counter, and spawns bursts in a flat
 * square only while the core is powered and the counter is positive.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Text;
using System.Transactions;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.station
{
    public class BlockStationOculusCoreRM : BlockStationGenericRM
    {
        public static string NAME { get; } = "BlockStationOculusCoreRM";

        public BlockStationOculusCoreRM() : base()
        {
        }

        // ---
        // General Block Methods
        // ---

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Code parts 0 and 2 build the key, so a code "a-b-core" yields
            // dravolor:tooltip-block-a-core-1. A third part that is neither core nor
            // pedestal adds no description line.
            string keyFirst = inSlot.Itemstack.Collectible.FirstCodePart();
            string keySecond = inSlot.Itemstack.Collectible.FirstCodePart(1);
            string keyThird = inSlot.Itemstack.Collectible.FirstCodePart(2);
            // Reads the flag through capi, so the tooltip depends on the client player. The
            // attribute must both exist and be true; otherwise the obscured message is shown.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                if (keyThird.Equals("core"))
                {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{keyFirst}-{keyThird}-1", []));
                }

                if (keyThird.Equals("pedestal"))
                {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{keyFirst}-{keyThird}-1", []));
                }
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension", []));
            }

            // The blank line, the magic-station line and the base info are appended whether or not
            // magic is unlocked.
            dsc.AppendLine(Lang.Get("", []));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation", []));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // Sends the achievement for the collecting entity. Base OnCollected is not called
            // here, so this call is the whole of the method's work.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementoculusandgrimoire.ToString(), true);
        }

        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);

            // After base placement, a newly placed core starts in the off status, which the
            // particle tick treats as dormant until the status changes.
            BlockEntityStationOculusCoreRM be = world.BlockAccessor.GetBlockEntity(blockPos) as BlockEntityStationOculusCoreRM;
            if (be != null)
            {
                be.PowerStatus = EOculusCorePowerStatus.off.ToString();
            }
        }

        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            // Sends the same achievement trigger as OnCollected, through the packet helper instead
            // of the server-side helper, and then returns false.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementoculusandgrimoire.ToString(), true);

            return (false);
        }

        // ---
        // Particle Methods
        // ---

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base result and its wind flag are discarded; particle ticks are always requested
            // and are never affected by wind.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out _);

            isWindAffected = false;

            return (true);
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            BlockEntityStationOculusCoreRM be = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationOculusCoreRM;
            if (be != null)
            {
                // Only statuses other than incomplete and off count as powered. The status string
                // is then passed to each burst, so the effect follows the current status.
                if (!be.PowerStatus.Equals(EOculusCorePowerStatus.incomplete.ToString()) && !be.PowerStatus.Equals(EOculusCorePowerStatus.off.ToString()))
                {
                    Vec3f position = pos.ToVec3f();

                    // Ten attempts per tick. Each attempt draws a new random offset, but bursts
                    // only appear while the wrong-item counter is above zero.
                    for (int i = 0; i != 10; i++)
                    {
                        if (be.WrongItemCounter > 0)
                        {
                            Random random = new Random();
                            // Both offsets fall in [-1, 1), so bursts fill a two-block square
                            // around the block's corner position.
                            float w = (float)(random.NextDouble() * 2d - 1d);
                            float h = (float)(random.NextDouble() * 2d - 1d);
                            // By default the square lies in the Y-Z plane. North and south
                            // variants move it to the X-Y plane; for example, pos (10,64,20) with
                            // w 0.5 and h -0.2 becomes (10.5,63.8,20).
                            Vec3f newPosition = new Vec3f(position.X, position.Y + h, position.Z + w);
                            if (Code.Path.Contains("-north") || Code.Path.Contains("-south"))
                            {
                                newPosition = new Vec3f(position.X + w, position.Y + h, position.Z);
                            }

                            // A counter of 2 or more gives four bursts per attempt, 40 per tick; a
                            // counter of exactly 1 gives one burst per attempt, 10 per tick.
                            if (be.WrongItemCounter >= 2)
                            {
                                ParticleSystem.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, newPosition, true, be.PowerStatus);
                                ParticleSystem.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, newPosition, true, be.PowerStatus);
                                ParticleSystem.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, newPosition, true, be.PowerStatus);
                                ParticleSystem.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, newPosition, true, be.PowerStatus);
                            }
                            else if (be.WrongItemCounter >= 1)
                            {
                                ParticleSystem.SpawnParticleOculusPortalCreationBurstRandom(manager, api.World, newPosition, true, be.PowerStatus);
                            }
                        }
                    }
                }
            }

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
