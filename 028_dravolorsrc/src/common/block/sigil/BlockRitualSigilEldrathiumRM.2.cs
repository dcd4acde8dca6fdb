/*
 * Makes a ritual sigil variant that teaches the eldrathium research trait to a player who looks at
 * it while meditating. Looking drives a timer. While meditation is active, the first look stamps
 * the current in-game hour and arms a one-shot particle packet. Once the configured research time
 * has passed and the trait is still unknown, the add-trait call is made. Any look without
 * meditation clears the timer and the flag. Tooltips, interaction and particle ticks are all
 * handed to the base sigil.
 */
using System.Text;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block.sigil
{
    public class BlockRitualSigilEldrathiumRM : BlockRitualSigilRM
    {
        public static string NAME { get; } = "BlockRitualSigilEldrathiumRM";

        /// <summary>
        /// Hides the base field of the same name; set to the eldrathium research trait on load.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        /// <summary>
        /// Game hour (Calendar.TotalHours) at which the current meditating look began, with 0
        /// meaning no look is running. It is held on this block object rather than per position or
        /// per player.
        /// </summary>
        protected double MeditationInsightResearchTimer { get; set; }

        /// <summary>
        /// Set when a timer starts and cleared once the particle packet is sent, so each look
        /// session sends at most one packet.
        /// </summary>
        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }


        public BlockRitualSigilEldrathiumRM() { }


        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researcheldrathium.ToString());
            // These assignments reset this class's own timer and flag. base.OnLoaded only reset
            // the base class's pair, which these properties hide.
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }

        /// <summary>
        /// Adds nothing of its own, so the held tooltip is the unlock-gated text written by the
        /// base sigil.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // Meditation state comes from a watched attribute on the player entity, and a missing
            // attribute counts as not meditating.
            bool meditationState = byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false);
            if (meditationState == false)
            {
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
                return;
            }


            // firstTick restarts the timer even if one is already running, so looking away and
            // back starts the wait again.
            if (firstTick)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }
            // Covers looks that began before meditation did. The branch above zeroed the timer, so
            // the first meditating tick of that look starts it here.
            if (MeditationInsightResearchTimer == 0)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }


            // Everything below runs only while the trait is still unknown, so a player who already
            // knows it gets no particles and no add call.
            bool meditationInsightKnown = MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait);
            if (meditationInsightKnown == false)
            {
                // Only the client side sends the one-shot effect packet for the looked-at block
                // position.
                if (byPlayer.Entity.World.Side.IsClient() & blockSel != null)
                {
                    if (MeditationInsightResearchTimerSpawnParticles)
                    {
                        MeditationInsightResearchTimerSpawnParticles = false;
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5, EParticleSpellEffects.meditationinsight.ToString());
                    }
                }

                // The configured research time is scaled by 0.01 into game hours. A setting of 50
                // gives 0.5 hours, so a timer started at hour 100.0 completes after hour 100.5.
                // While the check above still reports the trait unknown, this add call repeats on
                // every later look tick.
                if (MeditationInsightResearchTimer + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01 < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }
            }
        }

        /// <summary>
        /// Requests client particle ticks without wind, while the tick handler below only forwards
        /// to the base sigil.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
