/*
 * Builds a crystal block whose held tooltip depends on the client player's magic-unlocked flag and
 * on words in the block code, and whose drops, map colour and particles also follow the code path.
 * On load it prepares a ParticleSystemRM. On each client particle tick it reads the
 * BlockEntityElementalCrystalRM at the position and turns that entity's tickers into conversion
 * streams or coloured sparkles. The block entity owns the ticker state and this class only reads
 * it, so particles appear only while those counters are above zero.
 */
using dravolor.src.common.blockentity;
using dravolor.src.common.item;
using dravolor.src.common.particle;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.common.block.crystal
{
    public class BlockElementalCrystalRM : Block
    {
        public static string NAME { get; } = "BlockElementalCrystalRM";
        /// <summary>
        /// One particle helper per block type, shared by every placed crystal of this type;
        /// OnLoaded runs InitEntityParticles on it before any particle tick uses it.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        public BlockElementalCrystalRM() { }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            ParticleSystem.InitEntityParticles();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first three dash-separated parts of the item code feed the tooltip key. For a
            // code such as elementalcrystals-rust-small, found is elementalcrystals and subType is
            // small.
            string found = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string color = inSlot.Itemstack.Collectible.FirstCodePart(1);
            string subType = inSlot.Itemstack.Collectible.FirstCodePart(2);

            if (world.Side.IsClient())
            {
                ICoreClientAPI sapi = api as ICoreClientAPI;

                // GetBool gives false when the attribute is missing. A player without the flag
                // gets only the locked message, a blank line and the base info, and the method
                // returns before any lore lines are added.
                if (!sapi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));

                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // Runs only on the client. On the server none of the lore is added, and the tooltip is
            // just a blank line followed by the base info.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI sapi = api as ICoreClientAPI;

                if (sapi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && sapi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    // Unstable variants add nothing here, so they show only the trailing blank
                    // line and the base info.
                    if (inSlot.Itemstack.Collectible.Code.Path.Contains("unstable"))
                    {
                        //Unchanged info if unstable
                    }
                    else
                    {
                        // With found elementalcrystals and subType small, this looks up
                        // dravolor:tooltip-block-elementalcrystals-small-1.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + found + "-" + subType + "-1"));

                        // Small and large rust crystals share the generator hint and differ only
                        // in the number passed into the conversion text: 50 for small, 500 for
                        // large. The dashes on both sides keep longer words from matching.
                        if (inSlot.Itemstack.Collectible.Code.Path.Contains("-rust-small-"))
                        {
                            dsc.AppendLine(Lang.Get(" "));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-rust-placenearanessencegenerator"));

                            dsc.AppendLine(Lang.Get(" "));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-rust-conversion-1", 50));
                        }

                        if (inSlot.Itemstack.Collectible.Code.Path.Contains("-rust-large-"))
                        {
                            dsc.AppendLine(Lang.Get(" "));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-rust-placenearanessencegenerator"));

                            dsc.AppendLine(Lang.Get(" "));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-rust-conversion-1", 500));
                        }
                    }
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }

            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer? byPlayer, float dropQuantityMultiplier = 1)
        {
            // Break particles are spawned first. Block id 0 is then written at the position, and
            // only after that does the base break handling run.
            this.SpawnBlockBrokenParticles(pos);

            world.BlockAccessor.SetBlock(0, pos);
            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Unstable and impure variants return no drops instead of the block's normal drops;
            // every other variant keeps the base drops.
            if (Code.Path.Contains("-unstable-") || Code.Path.Contains("-impure-"))
            {
                return new ItemStack[0];

            }
            else
            {
                return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            }
        }

        //Creative item collected
        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // Returning at once skips the base collection handling entirely.
            return;
        }

        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            // The colour is the same at every position; only the colourblind setting in the mod
            // config swaps it for a second fixed value.
            int colorRGB = 0x0E41B7;

            if (DravoLor.config.COLORBLIND_MODE)
            {
                colorRGB = 0xFF618C;
            }

            return colorRGB;
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Base is still called, but its answer and its wind flag are discarded, so every
            // crystal always receives client particle ticks and ignores wind.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;

            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // The as-cast gives null when the entity at pos is missing or of another type, and
            // then no particles are spawned from here.
            BlockEntityElementalCrystalRM beec = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityElementalCrystalRM;

            if (beec != null)
            {
                // Each of the three conversion tickers starts its own stream, passing 1, 2 or 3 as
                // the last argument. More than one stream can run at the same time.
                if (beec.TickerForConvertingToElementalCrystalUsingLight > 0)
                {
                    ParticleSystem.SpawnParticleRustCrystalConversion(manager, this.api.World, pos, true, 1);
                }

                if (beec.TickerForConvertingToElementalCrystalUsingNeutral > 0)
                {
                    ParticleSystem.SpawnParticleRustCrystalConversion(manager, this.api.World, pos, true, 2);
                }

                if (beec.TickerForConvertingToElementalCrystalUsingDark > 0)
                {
                    ParticleSystem.SpawnParticleRustCrystalConversion(manager, this.api.World, pos, true, 3);
                }

                // Transmutation sparkles start from a blue default. Rand.Next(n) adds 0 to n-1, so
                // red runs 30 to 54 and alpha 220 to 254.
                if (beec.TickerForTransmutation > 0)
                {
                    //Spawn in conversion particle stream
                    int r = 30 + this.api.World.Rand.Next(25);
                    int g = 120 + this.api.World.Rand.Next(25);
                    int b = 230 + this.api.World.Rand.Next(25);
                    int a = 220 + this.api.World.Rand.Next(35);

                    //Customize particle color based on elemental crystal type
                    if (Code.Path.Contains("-rust-"))
                    {
                        // Each element word overwrites all four channels. A path matching several
                        // words takes the colours of the last matching check (ghost is checked
                        // last), and a path matching none keeps the default.
                        r = 105 + this.api.World.Rand.Next(25);
                        g = 60 + this.api.World.Rand.Next(20);
                        b = 25 + this.api.World.Rand.Next(15);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-fire-"))
                    {
                        r = 235 + this.api.World.Rand.Next(20);
                        g = 80 + this.api.World.Rand.Next(60);
                        b = 0 + this.api.World.Rand.Next(20);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-water-"))
                    {
                        r = 0 + this.api.World.Rand.Next(15);
                        g = 80 + this.api.World.Rand.Next(40);
                        b = 210 + this.api.World.Rand.Next(45);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-wind-"))
                    {
                        r = 185 + this.api.World.Rand.Next(55);
                        g = 185 + this.api.World.Rand.Next(55);
                        b = 185 + this.api.World.Rand.Next(55);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-earth-"))
                    {
                        r = 240 + this.api.World.Rand.Next(15);
                        g = 105 + this.api.World.Rand.Next(30);
                        b = 15 + this.api.World.Rand.Next(10);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-lightning-"))
                    {
                        r = 230 + this.api.World.Rand.Next(26);
                        g = 185 + this.api.World.Rand.Next(45);
                        b = 0 + this.api.World.Rand.Next(20);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-frost-"))
                    {
                        r = 20 + this.api.World.Rand.Next(20);
                        g = 190 + this.api.World.Rand.Next(45);
                        b = 225 + this.api.World.Rand.Next(31);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-nature-"))
                    {
                        r = 20 + this.api.World.Rand.Next(20);
                        g = 170 + this.api.World.Rand.Next(60);
                        b = 20 + this.api.World.Rand.Next(20);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-arcane-"))
                    {
                        r = 135 + this.api.World.Rand.Next(45);
                        g = 20 + this.api.World.Rand.Next(30);
                        b = 215 + this.api.World.Rand.Next(40);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-blood-"))
                    {
                        r = 130 + this.api.World.Rand.Next(30);
                        g = 10 + this.api.World.Rand.Next(15);
                        b = 10 + this.api.World.Rand.Next(10);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    if (Code.Path.Contains("-ghost-"))
                    {
                        r = 185 + this.api.World.Rand.Next(40);
                        g = 165 + this.api.World.Rand.Next(35);
                        b = 225 + this.api.World.Rand.Next(30);
                        a = 220 + this.api.World.Rand.Next(35);
                    }

                    // Only the size word picks the sparkle call: small passes 0.75f, 0.5f, 1 and
                    // large passes 1.5f, 0.5f, 3. A path holding neither word gets no sparkle even
                    // while transmuting.
                    if (Code.Path.Contains("-small"))
                    {
                        ParticleSystem.SpawnParticleElementalCrystalSparkle(manager, this.api.World, pos, r, g, b, a, 0.75f, 0.5f, 1);
                    }

                    if (Code.Path.Contains("-large"))
                    {
                        ParticleSystem.SpawnParticleElementalCrystalSparkle(manager, this.api.World, pos, r, g, b, a, 1.5f, 0.5f, 3);
                    }
                }
            }

            // The base tick runs after the custom particles on every call, whether or not an
            // entity was found.
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
