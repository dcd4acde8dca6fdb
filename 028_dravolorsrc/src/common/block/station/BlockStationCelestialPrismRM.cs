/*
 * Defines a station block that marks itself as an essence provider, drops nothing when broken, and
 * builds its held-item tooltip in one of two ways depending on whether the client player has magic
 * unlocked. While a meditating player looks at it, OnBeingLookedAt starts a timer from the in-game
 * calendar and spawns research particles on every look tick. Once enough in-game hours pass and
 * the player still lacks the trait created in OnLoaded, it grants that trait. Client particle
 * ticks are always requested, and each tick reads the block entity at the position to decide which
 * particle effects to emit.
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
    public class BlockStationCelestialPrismRM : BlockStationGenericRM
    {
        public static new string NAME { get; } = "BlockStationCelestialPrismRM";

        /// <summary>
        /// Built in OnLoaded for the celestial prism research trait. OnBeingLookedAt uses it both
        /// to test whether the player already knows the trait and to grant it.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        public BlockStationCelestialPrismRM()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Assigned after base.OnLoaded, so this value wins over any the base class sets there.
            this.IsEssenceProvider = true;

            // Zero means no research run is in progress, and OnBeingLookedAt treats it as the
            // signal to start timing. The timer lives on the block object, not on a block entity
            // at a position.
            this.MeditationInsightResearchTimer = 0;
            this.MeditationInsightResearchTimerSpawnParticles = false;
            this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchcelestialprism.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string blockFirstType = inSlot.Itemstack.Collectible.FirstCodePart(0);

            // Only the client has a local player to ask, so on the server the unlock check is
            // skipped and the full tooltip is always built.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                bool isMagicUnlocked = capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);

                // A player without magic sees only the placeholder text and a blank line, followed
                // by the base information. The method returns before the essence lines are added.
                if (!isMagicUnlocked)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));

                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // The key comes from the item code's first part, so a first part of x gives
            // dravolor:tooltip-block-x-1.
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
        /// Returning null instead of an array of stacks means breaking the block yields no items.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return null;
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            this.MeditationInsightResearchTimer = this.meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            this.MeditationInsightResearchTimerSpawnParticles = this.meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            // The flag defaults to false when the attribute is absent, which also ends any
            // research run.
            bool isMeditating = byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false);
            if (!isMeditating)
            {
                // Reset on every tick where the player is not meditating, so even a brief stop
                // restarts the wait from scratch.
                this.MeditationInsightResearchTimer = 0;
                this.MeditationInsightResearchTimerSpawnParticles = false;
                this.meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                this.meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);

                return;
            }
            else
            {
                // The start time is stamped when a look begins, so looking away and back restarts
                // the run.
                if (firstTick)
                {
                    this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    this.MeditationInsightResearchTimerSpawnParticles = true;
                }

                // Covers a run zeroed by a non-meditating tick during the same look, when
                // firstTick is already false. Timing then restarts once meditation resumes.
                if (this.MeditationInsightResearchTimer == 0)
                {
                    this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    this.MeditationInsightResearchTimerSpawnParticles = true;
                }

                //spawn particles
                ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);

                // After the trait is known this test fails on every later tick, so particles keep
                // spawning but nothing more is granted.
                if (!this.MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, this.MeditationInsightDiscovery.Trait))
                {
                    // The config value is scaled by 0.01 to give in-game hours. With a value of
                    // 100 and a start at hour 500.0, the trait is granted on the first look tick
                    // after hour 501.0.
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
        /// The base result and its wind flag are discarded. Particle ticks are always requested and
        /// are never wind-affected.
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
            BlockEntityStationCelestialPrismRM blockEntity = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationCelestialPrismRM;

            // The cast yields null when the position holds no block entity or one of another type;
            // then only the base tick runs.
            if (blockEntity != null)
            {
                float plusminus = 0.15f;
                if (blockEntity.IsGeneratingEssence)
                {
                    // Processing particles need both active generation and an upgrade cap above
                    // zero. The call is made twice per tick, doubling the emission.
                    if (blockEntity.CurrentUpgradeCap > 0)
                    {
                        ParticleSystem.SpawnParticleNexusLightProcessing(manager, api.World, pos, true, 0.70f);
                        ParticleSystem.SpawnParticleNexusLightProcessing(manager, api.World, pos, true, 0.70f);
                    }
                }

                // With the rune upgrade set, particles are emitted at the eight positions one
                // level down that surround the spot directly below the block. AddCopy leaves pos
                // unchanged for the next call, and only the first call passes true.
                if (blockEntity.CurrentUpgradeRunes)
                {
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, 1), true, plusminus, "onrequiresessencelight");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, -1), false, plusminus, "onrequiresessencelight");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, -1), false, plusminus, "onrequiresessencelight");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, 1), false, plusminus, "onrequiresessencelight");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, 0), false, plusminus, "onrequiresessencelight");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, -1, 1), false, plusminus, "onrequiresessencelight");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, 0), false, plusminus, "onrequiresessencelight");
                    ParticleSystem.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, -1, -1), false, plusminus, "onrequiresessencelight");

                }

            }

            // Runs on every tick, whether or not a matching block entity was found.
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
