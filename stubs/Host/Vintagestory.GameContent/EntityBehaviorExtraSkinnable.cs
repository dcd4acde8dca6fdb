// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A player's customisable skin: skin parts plus the worn gear's overlays. The stand-in draws nothing: it records the gear whose overlay it used (GearOnSkin).</summary>
    public class EntityBehaviorExtraSkinnable : EntityBehavior
    {
        /// <summary>The chosen variant of each skin part (also kept in WatchedAttributes "skinConfig" / "appliedParts", part code to variant code).</summary>
        public readonly AppliedSkinPartList AppliedSkinParts = new AppliedSkinPartList();
        /// <summary>The parts that can be chosen, from the behavior's "skinnableParts" attribute.</summary>
        public List<SkinnablePart> AvailableSkinParts = new List<SkinnablePart>();
        public Dictionary<string, SkinnablePart> AvailableSkinPartsByCode = new Dictionary<string, SkinnablePart>();
        /// <summary>The gear used by the last tesselation, in order.</summary>
        public readonly List<ItemStack> GearOnSkin = new List<ItemStack>();
        /// <summary>The skin and hair colour parts the last tesselation used (null: none chosen).</summary>
        public string SkinColor, HairColor;
        /// <summary>Whether any skin part was chosen at the last tesselation.</summary>
        public bool Customised;

        public EntityBehaviorExtraSkinnable(Entity entity) : base(entity) { }

        public override string PropertyName() => "skinnableplayer";

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            var parts = attributes?["skinnableParts"].AsObject<SkinnablePart[]>(null);
            if (parts != null) SetAvailableSkinParts(parts);
        }

        public void SetAvailableSkinParts(IEnumerable<SkinnablePart> parts)
        {
            AvailableSkinParts = parts.ToList();
            AvailableSkinPartsByCode = AvailableSkinParts.ToDictionary(p => p.Code);
        }

        /// <summary>Chooses the variant of the part; an unknown part or variant is ignored.</summary>
        public void selectSkinPart(string partCode, string variantCode, bool onlyApply = false, bool playEquipSound = true)
        {
            if (!AvailableSkinPartsByCode.TryGetValue(partCode, out var part)) return;
            var variant = part.Variants.FirstOrDefault(v => v.Code == variantCode);
            if (variant == null) return;
            AppliedSkinParts.RemoveAll(p => p.PartCode == partCode);
            AppliedSkinParts.Add(new AppliedSkinnablePartVariant { PartCode = partCode, Code = variant.Code, Category = variant.Category, Color = variant.Color });
            entity.WatchedAttributes.GetOrAddTreeAttribute("skinConfig").GetOrAddTreeAttribute("appliedParts").SetString(partCode, variantCode);
            entity.WatchedAttributes.MarkPathDirty("skinConfig");
        }

        // The locals before the gear loop keep the gear slot at local 12, as in the host.
        public override void OnTesselation(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements)
        {
            GearOnSkin.Clear();
            EntityBehaviorContainer container = entity.GetBehavior<EntityBehaviorContainer>();
            InventoryBase inv = container?.Inventory;
            if (inv == null) return;
            int partCount = AppliedSkinParts.Count;
            string[] partCodes = AppliedSkinParts.Select(p => p.PartCode).ToArray();
            AppliedSkinnablePartVariant skin = AppliedSkinParts.FirstOrDefault(p => p.PartCode == "baseskin");
            AppliedSkinnablePartVariant hair = AppliedSkinParts.FirstOrDefault(p => p.PartCode == "haircolor");
            string skinColor = skin?.Code;
            string hairColor = hair?.Code;
            SkinColor = skinColor;
            HairColor = hairColor;
            bool customised = partCodes.Length > 0;
            Customised = customised;
            int gearCount = 0;
            foreach (ItemSlot slot in inv)
            {
                if (slot.Empty || slot.Itemstack.Collectible == null) continue;
                GearOnSkin.Add(slot.Itemstack);
                gearCount++;
            }
        }
    }
}
