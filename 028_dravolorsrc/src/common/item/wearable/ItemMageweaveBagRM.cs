/*
 * Defines a carryable bag that works like a backpack. It builds a particle template on load, shows
 * a description tooltip keyed on its first two code parts, and forces a two-handed hold pose. It
 * can be placed in general slots only while it is empty.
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
    public class ItemMageweaveBagRM : Item
    {
        public static string NAME { get; } = "ItemMageweaveBagRM";
        /// <summary>
        /// Particle template that stays unset after construction and is configured once in
        /// OnLoaded.
        /// </summary>
        public SimpleParticleProperties particlesHeld;
        private ICoreClientAPI? capi { get; set; }

        public ItemMageweaveBagRM() { }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.capi = api as ICoreClientAPI;

            // Velocity on each axis starts between -0.1 and 0, gravity is off, and size shrinks
            // quadratically. AddPos gives up to 0.1 blocks of spawn spread, with lifetimes of 1.5
            // to 2 seconds.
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

            // The key is built as tooltip-item-<part0>-<part1>-1, so every bag variant needs its
            // own language entry; there is no magic-unlock gate.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + ItemConstructionName + "-" + ItemCollectibleName + "-1"));
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand)
        {
            // Always returns the same two-handed pose, whatever the hand or entity.
            return "holdbothhandslarge";
        }

        public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
        {
            // Both conditions must hold: the item type declares Backpack and the stack is empty.
            // Then General is added alongside Backpack. Once the bag holds items, only the
            // configured flags apply, so a filled bag can go only where those flags allow.
            if ((StorageFlags & EnumItemStorageFlags.Backpack) > 0 && IsEmptyBackPack(itemstack))
            {
                return EnumItemStorageFlags.Backpack | EnumItemStorageFlags.General; // An empty backpack/pocket can be transferred to dedicated slot type
            }
            return StorageFlags;
        }
    }
}
