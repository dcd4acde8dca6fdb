/*
 * An item for a summoned weapon that, when an attack begins hitting, chooses a spell effect from
 * the element word in its item code and sends a spell-effect packet at a point one block ahead of
 * the wielder's eyes. OnLoaded makes sure an AnimationAuthoritative behavior is present and
 * subscribes to its begin-hit event, so the effect can only fire after loading. The tooltip
 * methods check the code path for markers: "-permanent" hides the summoned note and the timer, and
 * "-bag1" adds a warning. A Harden transition is shown as total hours and hours left.
 */
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using Vintagestory.ServerMods;
namespace dravolor.src.common.item
{
    public class ItemSummonedObjectUltimateWeaponRM : Item
    {
        public static string NAME { get; } = "ItemSummonedObjectUltimateWeaponRM";
        public ItemSummonedObjectUltimateWeaponRM() : base()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // withInheritance lets a subclass of the behavior satisfy the lookup.
            CollectibleBehaviorAnimationAuthoritative bh = GetCollectibleBehavior<CollectibleBehaviorAnimationAuthoritative>(withInheritance: true);
            if (bh == null)
            {
                api.World.Logger.Warning("Spear {0} uses ItemSpear class, but lacks required AnimationAuthoritative behavior. I'll take the freedom to add this behavior, but please fix json item type.", new object[1] { Code });
                // The behavior added here comes after base.OnLoaded has already run, so it is
                // loaded by hand and appended to CollectibleBehaviors.
                bh = new CollectibleBehaviorAnimationAuthoritative(this);
                bh.OnLoaded(api);
                CollectibleBehaviors = CollectibleBehaviors.Append(bh);
            }

            // The subscription is made on every OnLoaded call, whether the behavior came from the
            // item type or was added above.
            bh.OnBeginHitEntity += ItemSpear_OnBeginHitEntity;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // FirstCodePart(0) is the first dash-separated part of the code path, so a code such
            // as "sword-fire" gives "sword" and the tooltip key "dravolor:tooltip-item-sword-1".
            string entityType = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string level = inSlot.Itemstack.Collectible.FirstCodePart(1);
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{entityType}-1"));
            if (!inSlot.Empty && !inSlot.Itemstack.Collectible.Code.Path.Contains("-permanent"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-summoneditem"));
            }
            if (!inSlot.Empty && inSlot.Itemstack.Collectible.Code.Path.Contains("-bag1"))
            {
                dsc.AppendLine(Lang.Get(" "));
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-summoneditem-warning"));
            }
            

            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Left empty, so the base class's idle handling is not called while the item is held.
        /// </summary>
        public override void OnHeldIdle(ItemSlot slot, EntityAgent byEntity)
        {
        }
        public override float AppendPerishableInfoText(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, TransitionState state, bool nowSpoiling)
        {
            if (!inSlot.Empty && !inSlot.Itemstack.Collectible.Code.Path.Contains("-permanent"))
            {
                TransitionableProperties perishProps = state.Props;

                // The rate multiplier scales the fresh hours below; in a creative tab it is forced
                // to 1.
                float perishRate = GetTransitionRateMul(world, inSlot, perishProps.Type);

                if (inSlot.Inventory is CreativeInventoryTab)
                {
                    perishRate = 1;
                }

                float transitionLevel = state.TransitionLevel;
                // Fresh hours left are divided by the rate, so 12 hours at rate 2 show as 6.
                float freshHours = state.FreshHoursLeft / perishRate;

                switch (perishProps.Type)
                {
                    case EnumTransitionType.Harden:

                        if (!nowSpoiling)
                        {
                            // Times appear only once the transition has started or no fresh time
                            // is left.
                            if (transitionLevel > 0 || freshHours <= 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-summoneditemtotaltime", state.TransitionHours));
                                // Hours left are total minus elapsed, so 24 and 9.5 give "14.5".
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-summoneditemtimeleft", (state.TransitionHours - state.TransitionedHours).ToString("0.0")));
                            }
                        }

                        break;
                }
            }
            // Always returns 0, whatever text was appended above.
            return 0f;
        }
        /// <summary>
        /// Returns the hit block's full position, otherwise the hit entity's position, otherwise
        /// the point maxDist ahead along the entity's pitch and yaw.
        /// </summary>
        protected Vec3d RayTraceDestination(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;
            // The ray starts at the entity's eyes, not at its feet.
            Vec3d minPos = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float maxDistance = maxDist;
            BlockSelection blockSel7 = new BlockSelection();
            EntitySelection entitySel7 = new EntitySelection();

            // Blocks in the Meta render pass are ignored by the ray, while a null block is
            // accepted.
            BlockFilter blockFilter = (BlockPos pos, Block block) => block == null || block.RenderPass != EnumChunkRenderPass.Meta;
            
            // Dead entities and the caster are skipped; other entities must be interactable or
            // declare a netCaughtItemCode attribute.
            EntityFilter entityFilter = (Entity e) => e.Alive && (e.IsInteractable || e.Properties.Attributes?["netCaughtItemCode"].Exists == true) && e.EntityId != sourceentityIn.EntityId;

            sourceentityIn.World.RayTraceForSelection(minPos, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxDistance, ref blockSel7, ref entitySel7, blockFilter, entityFilter);
            // The block result is checked first, so it takes priority over an entity result.
            if (blockSel7 != null)
            {
                return blockSel7.FullPosition;
            }
            if (entitySel7 != null)
            {
                return entitySel7.Position;
            }
            return minPos.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
        }
        /// <summary>
        /// Fire is the default, and each check can overwrite the previous one, so the last element
        /// that matches wins; a code containing both "water" and "frost" selects frost. The
        /// handling value is left unchanged.
        /// </summary>
        private void ItemSpear_OnBeginHitEntity(EntityAgent byEntity, ref EnumHandling handling)
        {
            string summonobjectname = ESpellNames.summonobjectultimateweaponfire1.ToString();
            if (this.Code.Path.Contains(EnumMagicElement.fire.ToString()))
            {
                summonobjectname = ESpellNames.summonobjectultimateweaponfire1.ToString();
            }
            if (this.Code.Path.Contains(EnumMagicElement.water.ToString()))
            {
                summonobjectname = ESpellNames.summonobjectultimateweaponwater1.ToString();
            }
            if (this.Code.Path.Contains(EnumMagicElement.wind.ToString()))
            {
                summonobjectname = ESpellNames.summonobjectultimateweaponwind1.ToString();
            }
            if (this.Code.Path.Contains(EnumMagicElement.earth.ToString()))
            {
                summonobjectname = ESpellNames.summonobjectultimateweaponearth1.ToString();
            }
            if (this.Code.Path.Contains(EnumMagicElement.lightning.ToString()))
            {
                summonobjectname = ESpellNames.summonobjectultimateweaponlightning1.ToString();
            }
            if (this.Code.Path.Contains(EnumMagicElement.frost.ToString()))
            {
                summonobjectname = ESpellNames.summonobjectultimateweaponfrost1.ToString();
            }
            if (this.Code.Path.Contains(EnumMagicElement.nature.ToString()))
            {
                summonobjectname = ESpellNames.summonobjectultimateweaponnature1.ToString();
            }
            if (this.Code.Path.Contains(EnumMagicElement.arcane.ToString()))
            {
                summonobjectname = ESpellNames.summonobjectultimateweaponarcane1.ToString();
            }
            // A distance of 1 limits the effect to at most one block in front of the eyes.
            Vec3d dest = RayTraceDestination(byEntity, 1f);
            RMHelpers.SendPacketSpellEffectVec3f(byEntity.World, dest.ToVec3f(), 0.1f, summonobjectname);
        }
    }
}
