/*
 * Defines a carryable bag that can be equipped in a backpack slot. OnLoaded builds a reusable
 * particle template. GetHeldItemInfo adds a localized description keyed on the first two code
 * parts, and GetStorageFlags widens where the bag may go while it is empty. SpawnParticles
 * recolors and resizes that same template each time it emits, so the template's state carries over
 * between calls.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using dravolor.src.system.spells;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.common.particle;
using dravolor.src.common.block;
using dravolor.src.common.blockentity;
using dravolor.src.common.entity;
using Vintagestory.API.MathTools;
using System.Reflection.Metadata.Ecma335;

namespace dravolor.src.common.item.wearable
{
    public class ItemBagOfHoldingRM : Item
    {
        public static string NAME { get; } = "ItemBagOfHoldingRM";
        /// <summary>
        /// Particle template built in OnLoaded and changed by SpawnParticles before each emission.
        /// </summary>
        public SimpleParticleProperties particlesHeld;
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        private ICoreClientAPI? capi { get; set; }

        public ItemBagOfHoldingRM() { }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.capi = api as ICoreClientAPI;

            // Velocity on each axis starts between -0.1 and 0, gravity is off, and particles
            // shrink quadratically over their life; AddPos adds up to 0.1 blocks of spread to the
            // spawn position.
            this.particlesHeld = new SimpleParticleProperties(
                minQuantity: 1,
                maxQuantity: 1f,
                color: ColorUtil.ToRgba(50, 220, 220, 220),
                minPos: new Vec3d(),
                maxPos: new Vec3d(),
                minVelocity: new Vec3f(-0.1f, -0.1f, -0.1f),
                maxVelocity: new Vec3f(0.1f, 0.1f, 0.1f),
                lifeLength: 1.5f,
                gravityEffect: 0f,
                minSize: 0.5f,
                maxSize: 0.75f,
                model: EnumParticleModel.Cube);
            this.particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
            this.particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);
            this.particlesHeld.addLifeLength = 0.5f;
            this.particlesHeld.RandomVelocityChange = true;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string ItemConstructionName = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string ItemCollectibleName = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // The tooltip key combines both code parts with a "-1" suffix, so each bag variant
            // needs its own language entry. No magic-unlock check is done here, so every player
            // sees the text.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + ItemConstructionName + "-" + ItemCollectibleName + "-1"));
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// The third-person idle pose is always the two-handed large-item hold while the bag is in
        /// hand.
        /// </summary>
        public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand)
        {
            return "holdbothhandslarge";
        }

        public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
        {
            // When the item type carries the Backpack flag and the stack holds nothing, General is
            // added so the bag also fits ordinary slots. A filled bag keeps only its configured
            // flags.
            if ((StorageFlags & EnumItemStorageFlags.Backpack) > 0 && IsEmptyBackPack(itemstack))
            {
                return EnumItemStorageFlags.Backpack | EnumItemStorageFlags.General; // An empty backpack/pocket can be transferred to dedicated slot type
            }
            return StorageFlags;
        }

        private void SpawnParticles(IWorldAccessor world, Vec3d pos, bool final)
        {
            // Emits on roughly one call in five (random value above 0.8), unless final is true,
            // which always emits.
            if (final || world.Rand.NextDouble() > 0.8)
            {
                // Hue is drawn from 110 to 124 and the third HSV argument from 100 to 149, with
                // the second argument fixed at 180.
                int hue = 110 + world.Rand.Next(15);
                int sat = 100 + world.Rand.Next(50);

                this.particlesHeld.MinPos = pos;
                this.particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, 180, sat));
                this.particlesHeld.MinSize = 0.02f;
                this.particlesHeld.MaxSize = 0.25f;
                this.particlesHeld.ParticleModel = EnumParticleModel.Quad;
                this.particlesHeld.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150f);
                // This assignment replaces the color set four lines above and adds an alpha of
                // 150, while the opacity fades linearly over the particle's life.
                this.particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, 180, sat, 150));
                world.SpawnParticles(this.particlesHeld, null);
            }
        }

    }
}
