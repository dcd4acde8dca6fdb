/*
 * Defines a crystal block that times how long a meditating player keeps looking at it, then grants
 * a research trait chosen from the block code when the block loads. OnLoaded picks the trait and
 * clears the timer. OnBeingLookedAt starts the timer on the first meditating tick and, while the
 * trait is still unknown, sends one client particle burst. Once the configured time has passed, it
 * adds the trait. Breaking spawns the drops by hand at the block centre, and picking the item up
 * triggers an achievement unlock.
 */
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
namespace dravolor.src.common.block.crystal
{
    public class BlockElementalCrystalNeutralRM : BlockElementalCrystalRM
    {
        public static new string NAME { get; } = "BlockElementalCrystalNeutralRM";

        /// <summary>
        /// Set in OnLoaded only for codes that contain -small- or -large- together with -water- or
        /// -earth-. If both element markers appear, the earth check runs second and wins.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        /// <summary>
        /// Calendar total hours at which the current meditating look began, or 0 when no look is
        /// being timed. It is a field of the block type, so every placed block of this type shares
        /// it.
        /// </summary>
        protected double MeditationInsightResearchTimer { get; set; }
        /// <summary>
        /// Lets the insight particle packet go out once per started look. It is set when the timer
        /// starts and cleared after the packet is sent.
        /// </summary>
        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }

        public BlockElementalCrystalNeutralRM()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Reset on load so no timing carries over from before.
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;

            if (Code.Path.Contains("-small-"))
            {
                if (Code.Path.Contains("-water-")) { MeditationInsightDiscovery = new(EMagicalTraits.researchsmallcrystalwater.ToString()); }
                if (Code.Path.Contains("-earth-")) { MeditationInsightDiscovery = new(EMagicalTraits.researchsmallcrystalearth.ToString()); }

            }

            if (Code.Path.Contains("-large-"))
            {
                if (Code.Path.Contains("-water-")) { MeditationInsightDiscovery = new(EMagicalTraits.researchlargecrystalwater.ToString()); }
                if (Code.Path.Contains("-earth-")) { MeditationInsightDiscovery = new(EMagicalTraits.researchlargecrystalearth.ToString()); }
            }
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Unlike the base class, drops are spawned here by hand at the block centre; the base runs
        /// only where they were not, and the block is set to air.
        /// </summary>
        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Hand-spawning applies on the server for non-creative players or when no player is
            // given. Creative breaks and the client fall through to the base.
            if (world.Side == EnumAppSide.Server && (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative))
            {
                // Each drop entry is rolled once through GetNextItemStack, and a null roll yields
                // nothing. This loop reads Drops directly rather than going through GetDrops.
                BlockDropItemStack[] tmp = Drops;
                for (int i = 0; i < tmp.Length; i++)
                {
                    ItemStack stack = tmp[i].GetNextItemStack();
                    if (stack != null)
                    {
                        // Adding 0.5 on each axis puts the item at the centre of the block rather
                        // than at its corner.
                        world.SpawnItemEntity(stack, new Vec3d(pos.X + 0.5d, pos.Y + 0.5D, pos.Z + 0.5d));
                    }
                }
                world.PlaySoundAt(Sounds.GetBreakSound(byPlayer).Location, pos.X, pos.Y, pos.Z, byPlayer);
            }
            else base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
            // Particles and clearing to air run on both branches; setting block id 0 removes the
            // crystal.
            base.SpawnBlockBrokenParticles(pos);

            world.BlockAccessor.SetBlock(0, pos);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (Code.Path.Contains("-unstable-") || Code.Path.Contains("-impure-"))
            {
                // Unstable or impure crystals return no stacks instead of their
                // configured drops.
                return [];
            }
            else
            {
                return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            }
        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // Passes the world and the collecting entity to the helper along with the crystal
            // achievement trigger name.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementelementalcrystal.ToString(), true);
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // A player who is not meditating clears the timer, so the next meditating look waits
            // the full time again from zero.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
            {
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
            }
            else
            {
                if (firstTick)
                {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }
                // Catches ticks where a non-meditating tick cleared the timer but firstTick is
                // false, so the wait still starts from now.
                if (MeditationInsightResearchTimer == 0)
                {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }

                // Nothing more happens once the player already knows the trait.
                if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
                {
                    if (byPlayer.Entity.World.Side.IsClient())
                    {
                        if (blockSel != null && MeditationInsightResearchTimerSpawnParticles == true)
                        {
                            MeditationInsightResearchTimerSpawnParticles = false;
                            // The packet is sent only from the client. Clearing the flag first
                            // keeps it to one burst per timed look.
                            RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5, EParticleSpellEffects.meditationinsight.ToString());
                        }
                    }

                    // The configured research time is scaled by 0.01 into in-game hours, so a
                    // setting of 50 needs half an in-game hour of steady meditating look. After
                    // that, the add is attempted on each later tick while the check above still
                    // reports the trait unknown.
                    if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                    {
                        MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                    }
                }
            }
        }
    }
}
