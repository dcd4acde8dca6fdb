/*
 * Defines the base ritual sigil block. On load it builds a particle system and keeps the client
 * API when it is loaded on the client. Its tooltips depend on whether the holding player has magic
 * unlocked. Tooltip text is picked from the second and third dash-separated parts of the item
 * code, and one ritual gets a configured depth as a format argument. Breaking a sigil drops
 * nothing, and subclasses reach the tooltip through their base calls.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using dravolor.src.common.entity;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block.sigil
{
    public class BlockRitualSigilRM : Block
    {
        public static string NAME { get; } = "BlockRitualSigilRM";


        /// <summary>
        /// Null when loaded on the server, because the cast yields null for a non-client API.
        /// GetHeldItemInfo reads the local player through it.
        /// </summary>
        public ICoreClientAPI capi;

        /// <summary>
        /// Built on load, and also exposed read-only as ParticleSystem.
        /// </summary>
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// The same particle system, under the name the sigil variants use.
        /// </summary>
        public ParticleSystemRM ParticleSystem => ParticlesRM;

        public MagicalTraitsRM MeditationInsightDiscovery;

        /// <summary>
        /// Reset to zero on load. The eldrathium subclass hides this property and the flag with its
        /// own, so it resets its own pair as well.
        /// </summary>
        protected double MeditationInsightResearchTimer { get; set; }

        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }

        /// <summary>
        /// Watched-attribute key on the player entity that GetHeldItemInfo reads to decide which
        /// tooltip to show.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";


        public BlockRitualSigilRM() { }


        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            capi = api as ICoreClientAPI;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string blockname = inSlot.Itemstack.Collectible.FirstCodePart();

            // The attribute must both exist and be true. Otherwise the player gets only the
            // "beyond comprehension" line instead of the ritual text.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) & capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // For an item code like ritualsigil-a-b, tooltip1 is a and tooltip2 is b, giving
                // the keys dravolor:tooltip-block-ritualsigil-a and
                // dravolor:tooltip-block-ritualsigil-b.
                string tooltip1 = inSlot.Itemstack.Collectible.FirstCodePart(1);
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ritualsigil-" + tooltip1));
                dsc.AppendLine(Lang.Get(""));

                string tooltip2 = inSlot.Itemstack.Collectible.FirstCodePart(2);
                // Only codes containing ritualoforebringer1 pass the configured area depth, so
                // that translation can insert the number.
                if (inSlot.Itemstack.Collectible.Code.Path.Contains("ritualoforebringer1"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ritualsigil-" + tooltip2, DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ritualsigil-" + tooltip2));
                }
                dsc.AppendLine(Lang.Get(""));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine(Lang.Get(""));
            }


            // The base block info is appended after the sigil text, so it appears below it.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Returning null means breaking a sigil yields no item.
            return null;
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Ticks are requested without wind, and the tick handler only forwards to the base
            // Block.
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
