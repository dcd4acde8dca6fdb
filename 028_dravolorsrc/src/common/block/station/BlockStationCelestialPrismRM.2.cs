/*
 * Provides a station block that supplies essence, shows a tooltip gated on a player attribute,
 * drops nothing when broken, and drives client particles from the state of its block entity. While
 * a meditating player looks at it, a start time in in-game hours is recorded. Once a configured
 * span has passed, a research trait is granted unless the player already knows it. OnLoaded must
 * run first, because it builds the trait helper and clears the timer and particle flag that
 * OnBeingLookedAt reads and writes. Those two values live on the block object, not on its block
 * entity.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.network;
using dravolor.src.network.packets;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.loader;
using dravolor.src.system.mechanic;
using dravolor.src.system.traits;
using System.Runtime.CompilerServices;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.common.block.station
{
    public class BlockStationCelestialPrismRM : BlockStationGenericRM
    {
        /// <summary>
        /// Trait helper built in OnLoaded; OnBeingLookedAt uses it both to test whether the player
        /// already knows the trait and to grant it.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;
        public BlockStationCelestialPrismRM()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Flags the block as an essence supplier, matching the essence-generator line that the
            // tooltip adds.
            this.IsEssenceProvider = true;            
            this.MeditationInsightResearchTimer = 0;
            this.MeditationInsightResearchTimerSpawnParticles = false; 
            // Built from the enum member's name string, so the trait key is the text
            // researchcelestialprism.
            this.MeditationInsightDiscovery = new(EMagicalTraits.researchcelestialprism.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first segment of the held stack's code picks the tooltip key: a first segment X
            // gives dravolor:tooltip-block-X-1.
            string code = inSlot.Itemstack.Collectible.FirstCodePart(0);
            // The real description appears only when the client player's watched attribute named
            // by IsMagicUnlockedTextOnly exists and is true. A missing or false attribute falls to
            // the else branch.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{code}-1"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }

            // Adds a spacer line before the essence-generator note; base info is appended after
            // both.
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-isessencegenerator"));
            
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Returns null, so breaking the block yields no item stacks from this override.
            return null;
        } 

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // When the player is not meditating, the timer and particle flag are cleared, so the
            // next meditative look starts a fresh wait.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false))
            {
                this.MeditationInsightResearchTimer = 0;
                this.MeditationInsightResearchTimerSpawnParticles = false;
                return;
            }
            else
            {
                // A new look records the start time in in-game hours and arms the one-shot effect.
                if (firstTick)
                {
                    this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    this.MeditationInsightResearchTimerSpawnParticles = true;
                }
                // Covers meditation that began after the look did: firstTick has already passed,
                // but the reset above left the timer at zero, so the wait starts now.
                if (this.MeditationInsightResearchTimer == 0)
                {
                    this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    this.MeditationInsightResearchTimerSpawnParticles = true;
                }

                // Once the trait is known, neither the effect nor the award runs again.
                if (!this.MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, this.MeditationInsightDiscovery.Trait))
                {
                    // Only the client sends the effect packet. Clearing the flag before sending
                    // limits it to one send per armed look.
                    if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && this.MeditationInsightResearchTimerSpawnParticles)
                    {
                        this.MeditationInsightResearchTimerSpawnParticles = false;
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5, EParticleSpellEffects.meditationinsight.ToString());
                    }

                    // Waits RESEARCHTIME hundredths of an in-game hour. With a setting of 50, a
                    // start at hour 10.0 grants the trait once TotalHours passes 10.5. This is
                    // retested on every look tick until the trait counts as known.
                    if (this.MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                    {
                        this.MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                    }
                }
            }
        }

        public static string NAME { get; } = "BlockStationCelestialPrismRM";
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base result is discarded: particle ticks are always requested, and wind never
            // applies.
            bool baseCheck = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;
            return true;
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Particles depend on the block entity; if the position holds no prism entity, only
            // the base tick runs.
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityStationCelestialPrismRM be)
            {
                float maxQuantity = 0.15f;
                if (be.IsGeneratingEssence)
                {
                    // Spawns two processing bursts per tick, but only while essence is being
                    // generated and the upgrade cap is above zero.
                    if (be.CurrentUpgradeCap > 0)
                    {
                        ParticlesRM.SpawnParticleNexusLightProcessing(manager, api.World, pos, true, 0.7f);
                        ParticlesRM.SpawnParticleNexusLightProcessing(manager, api.World, pos, true, 0.7f);
                    }
                }

                // With the rune upgrade, eight emitters sit one block below: four on the corners
                // and four on the edges of the 3x3 ring around the block, with the centre left
                // out. Only the first call passes true.
                if (be.CurrentUpgradeRunes)
                {
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, 1), true, maxQuantity, "onrequiresessencelight");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, -1), false, maxQuantity, "onrequiresessencelight");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, -1), false, maxQuantity, "onrequiresessencelight");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, 1), false, maxQuantity, "onrequiresessencelight");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, 0), false, maxQuantity, "onrequiresessencelight");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, -1, 1), false, maxQuantity, "onrequiresessencelight");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, 0), false, maxQuantity, "onrequiresessencelight");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, -1, -1), false, maxQuantity, "onrequiresessencelight");
                }
            }

            // Runs whether or not a matching entity was found.
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
