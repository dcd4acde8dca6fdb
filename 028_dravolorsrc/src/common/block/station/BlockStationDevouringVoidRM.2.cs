/*
 * Provides a station block that acts as an essence provider, with a tooltip gated on a player
 * attribute, no drops on breaking, and dark particles driven by its block entity. While a
 * meditating player keeps looking at it, the block records an in-game start hour. When a
 * configured span has elapsed, it grants the devouring-void research trait unless that trait is
 * already known. OnLoaded has to run before any look events, since it creates the trait helper and
 * zeroes the timer and flag. Both values are stored on the block object and not on a block entity.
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
    public class BlockStationDevouringVoidRM : BlockStationGenericRM
    {
        /// <summary>
        /// Created in OnLoaded; it tells OnBeingLookedAt whether the player has the trait and
        /// performs the grant.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;
        public BlockStationDevouringVoidRM()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Marks the block as an essence source, as its tooltip line also states.
            this.IsEssenceProvider = true;            
            this.MeditationInsightResearchTimer = 0;
            this.MeditationInsightResearchTimerSpawnParticles = false; 
            // The trait key is the name text of the researchdevouringvoid enum member.
            this.MeditationInsightDiscovery = new(EMagicalTraits.researchdevouringvoid.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The tooltip key comes from the first part of the held stack's code: a code whose
            // first part is X looks up dravolor:tooltip-block-X-1.
            string code = inSlot.Itemstack.Collectible.FirstCodePart(0);
            // Both checks must pass, the attribute being present and true, before the real text
            // shows; otherwise a fixed placeholder line is used.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{code}-1"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }

            // A blank line separates the description from the essence-generator note, and base
            // info follows.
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
            // Returns null, so this override gives no item stacks when the block is broken.
            return null;
        } 

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // When the player is not meditating, the wait and the particle flag reset, so the
            // research progress starts over next time.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false))
            {
                this.MeditationInsightResearchTimer = 0;
                this.MeditationInsightResearchTimerSpawnParticles = false;
                return;
            }
            else
            {
                // At the start of a look, the current in-game hour is stored and the effect is
                // armed.
                if (firstTick)
                {
                    this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    this.MeditationInsightResearchTimerSpawnParticles = true;
                }
                // Handles starting meditation mid-look: firstTick is long past, but the timer was
                // zeroed above, so timing begins here.
                if (this.MeditationInsightResearchTimer == 0)
                {
                    this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    this.MeditationInsightResearchTimerSpawnParticles = true;
                }

                // Players who already know the trait get neither the effect nor a repeat award.
                if (!this.MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, this.MeditationInsightDiscovery.Trait))
                {
                    // The packet goes out only on the client side. The flag is cleared first, so
                    // each armed look sends at most once.
                    if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && this.MeditationInsightResearchTimerSpawnParticles)
                    {
                        this.MeditationInsightResearchTimerSpawnParticles = false;
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5, EParticleSpellEffects.meditationinsight.ToString());
                    }

                    // The required wait is RESEARCHTIME times 0.01 hours. For example, a setting
                    // of 200 started at hour 4.0 grants the trait once TotalHours passes 6.0. The
                    // check repeats each look tick until the trait is known.
                    if (this.MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                    {
                        this.MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                    }
                }
            }
        }

        public static string NAME { get; } = "BlockStationDevouringVoidRM";
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base answer is ignored: this block always asks for particle ticks, and wind does
            // not affect it.
            bool baseCheck = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;
            return true;
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Nothing extra spawns unless the position holds this block's entity type.
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityStationDevouringVoidRM be)
            {
                float maxQuantity = 0.15f;
                if (be.IsGeneratingEssence)
                {
                    // Spawns two dark processing bursts each tick while the entity is generating
                    // essence with an upgrade cap above zero.
                    if (be.CurrentUpgradeCap > 0)
                    { 
                        ParticlesRM.SpawnParticleNexusDarkProcessing(manager, api.World, pos, true, 1.25f);
                        ParticlesRM.SpawnParticleNexusDarkProcessing(manager, api.World, pos, true, 1.25f);
                    }
                }

                // With runes, eight emitters fill the ring of blocks one level below, covering the
                // corners and edges but not the centre. Only the first call passes true.
                if (be.CurrentUpgradeRunes)
                {
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, 1), true, maxQuantity, "onrequiresessencedark");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, -1), false, maxQuantity, "onrequiresessencedark");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, -1), false, maxQuantity, "onrequiresessencedark");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, 1), false, maxQuantity, "onrequiresessencedark");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, -1, 0), false, maxQuantity, "onrequiresessencedark");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, -1, 1), false, maxQuantity, "onrequiresessencedark");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, -1, 0), false, maxQuantity, "onrequiresessencedark");
                    ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, -1, -1), false, maxQuantity, "onrequiresessencedark");
                }
            }

            // The base particle tick always runs after the block's own particles.
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
