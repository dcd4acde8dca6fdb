/*
 * Adds durability to the output of grid recipes whose name path contains "repair", up to the
 * item's maximum. It also creates a particle system when loaded. The repair amount is 200 after
 * the constructor runs, but OnLoaded replaces it with 300 before any crafting can use it.
 */
using dravolor.src.common;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.collectiblebehavior.wipdisabled {
    public class CollectibleBehaviorMageArmorRepairRM : CollectibleBehavior {
        public static string NAME { get; } = "CollectibleBehaviorMageArmorRepairRM";

        /// <summary>
        /// Null when loaded on the server, because it is assigned with an "as" cast.
        /// </summary>
        private ICoreClientAPI capi;
        public ParticleSystemRM ParticlesRM;
        private int RepairCost { get; set; }
        private int MaxDurabilityAmount { get; set; }


        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

        public CollectibleBehaviorMageArmorRepairRM(CollectibleObject collObj) : base(collObj) {
            RepairCost = 200;
            MaxDurabilityAmount = 100;
            this.collObj = collObj;
        }

        public override void Initialize(JsonObject properties) {
            base.Initialize(properties);
        }

        public override void OnLoaded(ICoreAPI api) {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            // Overrides the constructor's 200, so each repair craft adds 300.
            this.RepairCost = 300;
            ParticlesRM = new dravolor.src.common.particle.ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }
        public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, IRecipeBase byRecipeIn, ref EnumHandling bhHandling) {
            // DummySlot outputs are left untouched.
            if (outputSlot is DummySlot == true) {
                return;
            } else {
                if (byRecipeIn is GridRecipe recipe) {
                    if (recipe.Name.Path.Contains("repair") == true) {
                        // The cap check uses the remaining durability, but the write below adds to
                        // the raw "durability" attribute, which defaults to 0 when absent.
                        int currentDurability = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
                        int maxDurability = this.collObj.GetMaxDurability(outputSlot.Itemstack);
                        if (currentDurability < maxDurability) {
                            // For example, with a maximum of 600 and a stored value of 250, the
                            // stored value becomes 550. A stored value of 400 would reach 700, so
                            // it is set to 600 instead, and an item already at 600 is left alone.
                            if (currentDurability + RepairCost <= maxDurability) {
                                outputSlot.Itemstack.Attributes.SetInt("durability", RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability", 0));
                            } else {
                                outputSlot.Itemstack.Attributes.SetInt("durability", maxDurability);
                            }
                        }
                    }
                }
            }
        }
    }
}
