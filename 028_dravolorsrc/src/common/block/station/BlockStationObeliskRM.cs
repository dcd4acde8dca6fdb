/*
 * Grants the research-obelisk trait to a player who meditates while looking at this block for a
 * configured span of in-game hours, and also drives its tooltip, map colour and client particles.
 * OnLoaded builds the trait helper and zeroes the research timer. OnBeingLookedAt then stamps a
 * start time, spawns particles on every call and grants the trait once enough hours have passed;
 * it resets whenever meditation stops. The timer is kept per player on this block object, so
 * every obelisk of this block type shares one start time for each player.
 */
using dravolor.src.common.blockentity.station;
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
    public class BlockStationObeliskRM : BlockStationGenericRM, ITexPositionSource
    {
        public static string NAME { get; } = "BlockStationObeliskRM";

        /// <summary>
        /// Trait helper built in OnLoaded from the research-obelisk enum name; it both tests
        /// whether a player already knows the trait and grants it.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        private ITexPositionSource tmpTextureSource;

        string curmatwoodside;
        string curmatwoodtop;
        string curmatwoodlegs;
        string curmattopcloth;
        string curmatsidecloth;

        public Size2i AtlasSize
        {
            get;
            set;
        }

        /// <summary>
        /// Maps the five material slot codes to the texture codes held in the matching curmat
        /// fields, then looks those up in tmpTextureSource; any other code passes through
        /// unchanged. For example, with curmatwoodtop set to "x", a request for "woodtop" returns
        /// tmpTextureSource["x"]. Both tmpTextureSource and the curmat fields must be set before
        /// this is read.
        /// </summary>
        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                if (textureCode == "woodside")
                {
                    return tmpTextureSource[curmatwoodside];
                }
                if (textureCode == "woodtop")
                {
                    return tmpTextureSource[curmatwoodtop];
                }
                if (textureCode == "woodlegs")
                {
                    return tmpTextureSource[curmatwoodlegs];
                }
                if (textureCode == "topcloth")
                {
                    return tmpTextureSource[curmattopcloth];
                }
                if (textureCode == "sidecloth")
                {
                    return tmpTextureSource[curmatsidecloth];
                }

                return tmpTextureSource[textureCode];
            }
        }

        public BlockStationObeliskRM() : base()
        {
        }

        // ---
        // General Block Methods
        // ---

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Matches the essence-generator line that GetHeldItemInfo shows to players who have
            // unlocked magic.
            IsEssenceProvider = true;

            // Zero doubles as "not started": OnBeingLookedAt restamps the timer from the current
            // in-game hour whenever it finds zero.
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
            MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchobelisk.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first segment of the item code picks the tooltip key, so a first segment "abc"
            // yields dravolor:tooltip-block-abc-1.
            string key = inSlot.Itemstack.Collectible.FirstCodePart();
            if (world.Side.IsClient())
            {
                ICoreClientAPI c = api as ICoreClientAPI;
                // On the client, players without the magic-unlocked flag see only the obscured
                // message plus the base info. On the server this check is skipped, and the full
                // description is always built.
                if (!c.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension", []));
                    dsc.AppendLine(Lang.Get(" ", []));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{key}-1", []));
            dsc.AppendLine(Lang.Get("", []));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-isessencegenerator", []));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        // ---
        // Other Methods
        // ---

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }

        // ---
        // Particle Methods
        // ---

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            // Stopping meditation clears both the timer and the particle flag, so research
            // progress never survives a break in meditation.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
            {
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                return;
            }

            if (firstTick)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours; 
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Handles the case where looking began before meditation did. firstTick has already
            // passed, but the earlier reset left the timer at zero, so the start time is stamped
            // here instead.
            if (MeditationInsightResearchTimer == 0)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true; 
            }
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;

            // player is looking at the block, count down the in-game hours (i.e., research timer)
            ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);

            // player has not unlocked the trait yet and research time is complete
            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                // The configured research time is scaled by 0.01 to give in-game hours. With a
                // setting of 50, the trait is granted once more than 0.5 hours have passed since
                // the stamped start.
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    // Repeats on every look tick past the threshold until the known-check above
                    // reports the trait; after that, only the particles continue.
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }

                return;
            }

            return;
        }

        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Returns a fixed colour value, swapped for an alternative when colourblind mode is
            // enabled in the config; pos plays no part.
            int defaultColor = 1538548;

            if (DravoLor.config.COLORBLIND_MODE) { defaultColor = 2793983; }

            return defaultColor;
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;

            return (true);
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // State is read from the block entity on each tick. If no obelisk entity is at pos,
            // only the base particles run.
            BlockEntityStationObeliskRM be = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationObeliskRM;
            if (be != null)
            {
                float scale = 0.15f;
                if (be.CurrentUpgradeRunes)
                {
                    // When upgrade runes are active, one nexus emitter is placed on each of the
                    // eight horizontal neighbours, at the same height as the obelisk; only the
                    // first call passes true.
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, 0, 1), true, scale, "onrequiresessenceneutral");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, 0, -1), false, scale, "onrequiresessenceneutral");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, 0, -1), false, scale, "onrequiresessenceneutral");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, 0, 1), false, scale, "onrequiresessenceneutral");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, 0, 0), false, scale, "onrequiresessenceneutral");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, 0, 1), false, scale, "onrequiresessenceneutral");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, 0, 0), false, scale, "onrequiresessenceneutral");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, 0, -1), false, scale, "onrequiresessenceneutral");
                }

                // Any remaining essence processing time adds a processing effect at the obelisk's
                // own position.
                if (be.EssenceProcessingTimeCurrent > 0)
                {
                    ParticleSystem.SpawnParticleNexusNeutralProcessing(manager, api.World, pos, false, 0.7f);
                }
            }

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
