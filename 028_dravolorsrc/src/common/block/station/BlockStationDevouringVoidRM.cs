/*
 * Defines a station block that provides essence, never drops items, and hides its essence tooltip
 * from client players who have not unlocked magic. Looking at it while meditating drives a
 * research timer based on the in-game calendar: particles spawn on each look tick, and the
 * devouring void research trait is granted once the configured hours have passed and the player
 * does not already know it. The client particle tick reads this station's block entity and emits
 * dark processing particles while it generates essence with a positive upgrade cap. It also emits
 * a ring of particles below the block while its rune upgrade is set.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.station
{
    public class BlockStationDevouringVoidRM : BlockStationGenericRM
    {
        public static new string NAME { get; } = "BlockStationDevouringVoidRM";

        /// <summary>
        /// Created in OnLoaded from the devouring void research trait name. It serves as both the
        /// known-trait check and the granting call in OnBeingLookedAt.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        public BlockStationDevouringVoidRM()
        {
           
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Set after the base has loaded, so it overrides any value the base class assigns.
            this.IsEssenceProvider = true;

            // Starting at zero marks that no research run is active; the first meditating look
            // tick replaces it with the current total hours.
            this.MeditationInsightResearchTimer = 0;
            this.MeditationInsightResearchTimerSpawnParticles = false;
            this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchdevouringvoid.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string blockFirstType = inSlot.Itemstack.Collectible.FirstCodePart(0);

            // The unlock flag belongs to the local client player. Server-side calls skip the check
            // and always produce the full essence tooltip.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                bool isMagicUnlocked = capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);

                // Locked players get only the placeholder line, a blank line and the base info,
                // and the essence lines are never appended.
                if (!isMagicUnlocked)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));

                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // Built from the item code's first part plus a fixed suffix, so a first part of y
            // becomes dravolor:tooltip-block-y-1.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + blockFirstType + "-" + 1));
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-isessencegenerator"));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        /// <summary>
        /// Null in place of a drop array leaves nothing behind when the block is broken.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return null;
        }
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            this.MeditationInsightResearchTimer = this.meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            this.MeditationInsightResearchTimerSpawnParticles = this.meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            // A missing attribute reads as false, and any non-meditating tick wipes the run.
            bool isMeditating = byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false);
            if (!isMeditating)
            {
                // Any tick without meditation clears the run, so the full research time must pass
                // in one unbroken meditating look.
                this.MeditationInsightResearchTimer = 0;
                this.MeditationInsightResearchTimerSpawnParticles = false;
                this.meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                this.meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);

                return;
            }
            else
            {
                // A new look always restarts the clock, even if an earlier look had nearly
                // finished.
                if (firstTick)
                {
                    this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    this.MeditationInsightResearchTimerSpawnParticles = true;
                }

                // Restarts timing when a reset happened mid-look and firstTick is no longer true.
                if (this.MeditationInsightResearchTimer == 0)
                {
                    this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    this.MeditationInsightResearchTimerSpawnParticles = true;
                }

                //spawn particles
                ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);

                // Granting is skipped once the player knows the trait, while the particles above
                // still spawn every tick.
                if (!this.MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, this.MeditationInsightDiscovery.Trait))
                {
                    // The configured time times 0.01 is compared in in-game hours. A value of 50
                    // with a start at hour 200.0 grants the trait on the first tick after hour
                    // 200.5.
                    if (this.MeditationInsightResearchTimer + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01 < byPlayer.Entity.World.Calendar.TotalHours)
                    {
                        this.MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                    }
                }
            }
            this.meditationTimersByPlayer[byPlayer.PlayerUID] = this.MeditationInsightResearchTimer;
            this.meditationParticlesByPlayer[byPlayer.PlayerUID] = this.MeditationInsightResearchTimerSpawnParticles;
        }

        /// <summary>
        /// Whatever the base returns is ignored. This block always takes particle ticks, without
        /// wind.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            base.ShouldReceiveClientParticleTicks(world, player, pos, out _);

            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Get the BlockEntity to check if it's active
            BlockEntityStationDevouringVoidRM blockEntity = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationDevouringVoidRM;

            // A null lookup, meaning no block entity or one of another type, skips all particles
            // here, but the base tick still runs.
            if (blockEntity != null)
            {
                float plusminus = 0.15f;
                if (blockEntity.IsGeneratingEssence)
                {
                    // Dark processing particles at scale 1.25 are spawned twice per tick, and only
                    // while generating with an upgrade cap above zero.
                    if (blockEntity.CurrentUpgradeCap > 0)
                    {
                        ParticleSystem.SpawnParticleNexusDarkProcessing(manager, api.World, pos, true, 1.25f);
                        ParticleSystem.SpawnParticleNexusDarkProcessing(manager, api.World, pos, true, 1.25f);
                    }
                }

                // The rune effect covers the eight cells one level lower around the cell beneath
                // the block. Each AddCopy builds a new position, and only the first call passes
                // true.
                if (blockEntity.CurrentUpgradeRunes)
                {
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, 1), true, plusminus, "onrequiresessencedark");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, -1), false, plusminus, "onrequiresessencedark");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, -1), false, plusminus, "onrequiresessencedark");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, 1), false, plusminus, "onrequiresessencedark");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, 0), false, plusminus, "onrequiresessencedark");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, -1, 1), false, plusminus, "onrequiresessencedark");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, 0), false, plusminus, "onrequiresessencedark");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, -1, -1), false, plusminus, "onrequiresessencedark");
                }
            }

            // Called after the station's own particles on every tick, including when no block
            // entity matched.
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
