/*
 * Base block for elemental crystals. It builds a held-item tooltip gated on the player's magic
 * unlock, clears the block and spawns particles on break, and withholds drops from unstable or
 * impure variants. Each client particle tick reads the block entity at the position and spawns
 * conversion or transmutation particles for every ticker that is above zero. Colours and sparkle
 * sizes are chosen by substring tests on the block code path. The particle helper is created in
 * OnLoaded, so the particle ticks rely on that having run first.
 */
using dravolor.src.common.blockentity;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Block = Vintagestory.API.Common.Block;

namespace dravolor.src.common.block.crystal
{
    public class BlockElementalCrystalRM : Block
    {
        public static string NAME { get; } = "BlockElementalCrystalRM";

        /// <summary>
        /// Created and initialised in OnLoaded, then used by the async particle tick to spawn every
        /// effect.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        public BlockElementalCrystalRM()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {

            // The first and third dash-separated code parts build the tooltip key. For a code path
            // a-b-c, the key becomes dravolor:tooltip-block-a-c-1.
            string name1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string name2 = inSlot.Itemstack.Collectible.FirstCodePart(1);
            string name3 = inSlot.Itemstack.Collectible.FirstCodePart(2);

            // The text depends on the local player's watched attributes, so it is built only on
            // the client. On the server only the trailing spacer and the base info are written.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                // The attribute must exist and be true. Players without magic unlocked get the
                // incomprehension message instead.
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    // Unstable crystals add no description lines here, though the spacer and base
                    // info still follow.
                    if (inSlot.Itemstack.Collectible.Code.Path.Contains("unstable"))
                    {

                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + name1 + "-" + name3 + "-1"));


                        //RUST CRYSTALS ONLY
                        //========================================================    
                        if (inSlot.Itemstack.Collectible.Code.Path.Contains("-rust-small-")) 
                        {
                            dsc.AppendLine(Lang.Get(" "));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-rust-placenearanessencegenerator")); 
                            dsc.AppendLine(Lang.Get(" "));
                            // Small rust crystals pass 50 and large ones pass 500 as the
                            // conversion amount for the same text key.
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-rust-conversion-1", 50));
                        }

                        if (inSlot.Itemstack.Collectible.Code.Path.Contains("-rust-large-"))
                        {
                            dsc.AppendLine(Lang.Get(" "));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-rust-placenearanessencegenerator"));
                            dsc.AppendLine(Lang.Get(" "));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-rust-conversion-1", 500));
                        }
                        //========================================================
                    }
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }

            // Spacer appended on every side before the base block's own info.
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Particles and clearing to air happen before the base break runs, so the base sees
            // the position already emptied.
            base.SpawnBlockBrokenParticles(pos);

            world.BlockAccessor.SetBlock(0, pos);

            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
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

        /// <summary>
        /// Empty override, so collecting a crystal of this type does nothing; the neutral subclass
        /// adds an achievement.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
        }

        /// <summary>
        /// Returns one fixed colour value, swapped for another when the colorblind setting is on.
        /// </summary>
        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            int color = 934327;

            if (DravoLor.config.COLORBLIND_MODE)
            {
                color = 16736652;
            }

            return color;
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base call is kept only to fill the out parameter, which is then overwritten.
            // Every crystal receives particle ticks and ignores wind.
            bool resultBase = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // A missing or differently typed block entity yields null, and then only the base
            // particle tick runs.
            BlockEntityElementalCrystalRM bEnti = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityElementalCrystalRM;

            if (bEnti != null) 
            {
                // The three conversion tickers are checked independently, so several can emit in
                // the same tick, passing 1, 2 or 3 as the variant.
                if (bEnti.TickerForConvertingToElementalCrystalUsingLight > 0)
                {
                    ParticlesRM.SpawnParticleRustCrystalConversion(manager, api.World, pos, true, 1);
                }

                if (bEnti.TickerForConvertingToElementalCrystalUsingNeutral > 0)
                {
                    ParticlesRM.SpawnParticleRustCrystalConversion(manager, api.World, pos, true, 2);
                }

                if (bEnti.TickerForConvertingToElementalCrystalUsingDark > 0)
                {
                    ParticlesRM.SpawnParticleRustCrystalConversion(manager, api.World, pos, true, 3);
                }

                if (bEnti.TickerForTransmutation > 0)
                {
                    // These defaults apply when no element marker matches. Rand.Next(n) returns 0
                    // to n-1, so red falls in 30..54 and alpha in 220..254.
                    int red = 30 + api.World.Rand.Next(25);
                    int green = 120 + api.World.Rand.Next(25);
                    int blue = 230 + api.World.Rand.Next(25);
                    int alpha = 220 + api.World.Rand.Next(35);

                    // The element checks run in sequence and each overwrites all four channels. If
                    // a path held two markers, the later check decides the colour.
                    if (Code.Path.Contains("-rust-"))
                    {
                        red = 105 + api.World.Rand.Next(25); 
                        green = 60 + api.World.Rand.Next(20); 
                        blue = 25 + api.World.Rand.Next(15);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-fire-"))
                    {
                        red = 235 + api.World.Rand.Next(20);
                        green = 80 + api.World.Rand.Next(60);
                        blue = api.World.Rand.Next(20);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-water-"))
                    {
                        red = api.World.Rand.Next(15);
                        green = 80 + api.World.Rand.Next(40);
                        blue = 210 + api.World.Rand.Next(45);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-wind-"))
                    {
                        red = 185 + api.World.Rand.Next(55);
                        green = 185 + api.World.Rand.Next(55);
                        blue = 185 + api.World.Rand.Next(55);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-earth-"))
                    {
                        red = 240 + api.World.Rand.Next(15);
                        green = 105 + api.World.Rand.Next(30);
                        blue = 15 + api.World.Rand.Next(10);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-lightning-"))
                    {
                        red = 230 + api.World.Rand.Next(26);
                        green = 185 + api.World.Rand.Next(45);
                        blue = api.World.Rand.Next(20);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-frost-"))
                    {
                        red = 20 + api.World.Rand.Next(20);
                        green = 190 + api.World.Rand.Next(45);
                        blue = 225 + api.World.Rand.Next(31);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-nature-"))
                    {
                        red = 20 + api.World.Rand.Next(20);
                        green = 170 + api.World.Rand.Next(60);
                        blue = 20 + api.World.Rand.Next(20);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-arcane-"))
                    {
                        red = 135 + api.World.Rand.Next(45);
                        green = 20 + api.World.Rand.Next(30);
                        blue = 215 + api.World.Rand.Next(40);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-blood-"))
                    {
                        red = 130 + api.World.Rand.Next(30);
                        green = 10 + api.World.Rand.Next(15);
                        blue = 10 + api.World.Rand.Next(10);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-ghost-"))
                    {
                        red = 185 + api.World.Rand.Next(40);
                        green = 165 + api.World.Rand.Next(35);
                        blue = 225 + api.World.Rand.Next(30);
                        alpha = 220 + api.World.Rand.Next(35);
                    }

                    // These tests have no trailing dash, so any path containing -small or -large
                    // matches, and a path with neither spawns no sparkle. The large size passes a
                    // doubled first value and 3 in place of 1.
                    if (Code.Path.Contains("-small"))
                    {
                        ParticlesRM.SpawnParticleElementalCrystalSparkle(manager, api.World, pos, red, green, blue, alpha, 0.75f, 0.5f, 1);
                    }

                    if (Code.Path.Contains("-large"))
                    {
                        ParticlesRM.SpawnParticleElementalCrystalSparkle(manager, api.World, pos, red, green, blue, alpha, 1.5f, 0.5f, 3);
                    }
                }
            }

            // The base particle tick always runs after the custom effects.
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
