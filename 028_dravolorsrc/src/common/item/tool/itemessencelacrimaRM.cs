/*
 * Defines an essence vessel item that prepares held-particle settings on load, builds a tooltip
 * gated by the magic-unlocked flag, and lets empty backpack variants fit general slots. When magic
 * is unlocked, the tooltip shows a description keyed by type and tier, plus the stored essence
 * against the configured maximum. The stored amount comes from an integer attribute on the stack.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.tool
{
    public class ItemEssenceLacrimaRM : Item
    {
        public static string NAME { get; } = "ItemEssenceLacrimaRM";
        private ICoreClientAPI capi { get; set; }
        /// <summary>
        /// Particle settings are built once in OnLoaded and kept public so other code can spawn
        /// them while the item is held.
        /// </summary>
        public SimpleParticleProperties particlesHeld;
        public ItemEssenceLacrimaRM() { }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = (api as ICoreClientAPI);
            // The particles are faint grey cubes with random velocity up to 0.1 on each axis, a
            // 1.5 lifetime, and no gravity.
            particlesHeld = new SimpleParticleProperties(1f, 1f, ColorUtil.ToRgba(50, 220, 220, 220), new Vec3d(), new Vec3d(),
                new Vec3f(-0.1f, -0.1f, -0.1f), new Vec3f(0.1f, 0.1f, 0.1f), 1.5f, 0f, 0.5f, 0.75f, EnumParticleModel.Cube);
            // With a negative quadratic evolve, each particle shrinks faster as it ages.
            particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
            particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);
            // Lifetimes vary between 1.5 and 2.
            particlesHeld.addLifeLength = 0.5f;
            particlesHeld.RandomVelocityChange = true;
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string rmtype = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string rmtier = inSlot.Itemstack.Collectible.FirstCodePart(1);
            if (world.Side.IsClient())
            {
                if (!(api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }
            // The flag is checked again here: a missing attribute, a false value and the server
            // (no client API) all fall back to the comprehension message.
            if (capi != null && capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + rmtype + "-" + rmtier + "-1"));
                    dsc.AppendLine("");
                    // A stack that has never held essence has no attribute, so it reports 0.
                    int stored = 0;
                    if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-essencelacrima-stored_rm"))
                    {
                        stored = inSlot.Itemstack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm", 0);
                    }
                    // For a code "essencelacrima-small", the key is
                    // "dravolor:tooltip-item-essencelacrima-small-2", formatted with the
                    // stored amount and the configured maximum, for example 40 and 100.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + rmtype + "-" + rmtier + "-2", stored, DravoLor.config.ITEM_ESSENCELACRIMA_MAXESSENCE));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
        {
            // An empty backpack variant also fits general slots; a filled one, or an item without
            // the backpack flag, keeps its declared flags.
            if ((StorageFlags & EnumItemStorageFlags.Backpack) > 0 && IsEmptyBackPack(itemstack))
            {
                return EnumItemStorageFlags.Backpack | EnumItemStorageFlags.General;
            }
            return StorageFlags;
        }
        public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand)
        {
            return "holdbothhandslarge";
        }
    }
}
