/*
 * A mana-holding item's tooltip shows its stored mana against a tier maximum, but only when the
 * local player's watched attributes mark magic as unlocked; otherwise it shows a single "beyond
 * comprehension" line. On load it builds a particle system and keeps the client API. It also gives
 * the held item a fixed two-handed idle animation.
 */
using System.Text;
using dravolor.src.common.particle;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item.tool
{
    public class ItemManaLacrimaRM : Item
    {
        public static string NAME { get; } = "ItemManaLacrimaRM";

        /// <summary>
        /// Rebuilt on each OnLoaded call, and InitEntityParticles runs straight after construction.
        /// </summary>
        public ParticleSystemRM ParticlesRM;
        private ICoreClientAPI capi { get; set; }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // capi is null on the server, where GetHeldItemInfo shows only the "beyond
            // comprehension" line.
            capi = api as ICoreClientAPI;
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world,
            bool withDebugInfo)
        {
            // FirstCodePart splits the code path on dashes, so a path like "manalacrima-tier2"
            // gives "manalacrima" here and "tier2" as the tier below.
            string firstCodePart = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string tier = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Check if xmagic is unlocked
            if (capi != null && capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                // Check value of xmagic unlocked
                bool isMagicUnlocked =
                    capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);

                // GetBool defaults to false, so an attribute that is present but false also takes
                // the else branch.
                if (isMagicUnlocked)
                {
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{firstCodePart}-1"));
                    dsc.AppendLine("");
                    
                    // Get mana and max mana
                    int storedMana = 0;
                    // An itemstack with no stored-mana attribute is shown as holding 0.
                    if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-manalacrima-storedmana_rm"))
                    {
                        storedMana = inSlot.Itemstack.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm", 0);
                    }

                    int maxMana = 0;
                    // Any tier other than tier1, tier2 or tier3 leaves maxMana at 0.
                    if (tier.Equals("tier1")) maxMana = DravoLor.config.ITEM_MANALACRIMA_TIER1_MAXMANA;
                    else if (tier.Equals("tier2")) maxMana = DravoLor.config.ITEM_MANALACRIMA_TIER2_MAXMANA;
                    else if (tier.Equals("tier3")) maxMana = DravoLor.config.ITEM_MANALACRIMA_TIER3_MAXMANA;
                    
                    // Stored and maximum mana fill the format arguments of the second tooltip
                    // entry.
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{firstCodePart}-2", storedMana, maxMana));
                }
                // Not unlocked xmagic
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }
            // Not unlocked xmagic
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }

            // Appends a separator line between these custom lines and the base item info.
            dsc.AppendLine(Lang.Get(" "));

            // The base info is always appended after the custom lines.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand)
        {
            // Returns the same animation code for every slot, entity and hand.
            return "holdbothhandslarge";
        }
    }
}
