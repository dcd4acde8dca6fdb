/*
 * Data types describing roof variants, frames, shapes, textures and material requirements, plus
 * two checks on whether a list of placed materials fits a variant. A requirement is a set of
 * AssetLocation patterns; the variant's Materials array is compared position by position with
 * AutoRoofMaterialCollection entries by wildcard-matching each pattern against the collectible
 * code of the entry's primary item. One check demands an exact count match; the other accepts a
 * shorter list whose entries match the leading requirements.
 */
using System;
using System.Collections.Generic;
using Vintagestory;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace VSRoofing
{
    public class AutoRoofMaterialInfo
    {
        /// <summary>
        /// Several patterns may be listed; the match methods accept an item if any non-null entry
        /// wildcard-matches its code.
        /// </summary>
        public AssetLocation[] Code;
        public int Quantity = 1;
        public bool Dropped = true;
        public override string ToString()
        {
            return $"{Quantity} x {Code} ({Dropped})";
        }
    }

    public class AutoRoofMaterialInfoCollection
    {
        public AutoRoofMaterialInfo Primary;
        public List<AutoRoofMaterialInfo> Additional = new();
        /// <summary>
        /// Builds "Main: " plus the primary and a space, then appends each additional entry
        /// followed by ", ".
        /// </summary>
        public override string ToString()
        {
            var description = $"Main: {Primary} ";
            foreach(var material in Additional)
            {
                description += $"{material}, ";
            }

            return description;
        }
    }

    public class AutoRoofSlope
    {
        public AssetLocation Main;
        public AssetLocation Sections;
        public AssetLocation[] MainSnow;
        public AssetLocation[] SectionsSnow;
    }

    public class AutoRoofShape
    {
        /// <summary>
        /// Defaults to a zero vector when not set.
        /// </summary>
        public Vec3f Offset = new Vec3f();
        public AutoRoofSlope[] Slopes;
        public int[] Rows;
        public int Columns;
        public bool Frostable;
    }

    public class AutoRoofMaterialTexture
    {
        public string TextureCode;
        public int Index;
    }

    public class AutoRoofFrame
    {
        public string DisplayName;
        public Dictionary<string, CompositeShape[]> Shapes;
        public Dictionary<string, AutoRoofMaterialTexture> TexturesFromMaterial;
        public Dictionary<string, AutoRoofMaterialVariantTexture> TexturesByMaterial;
        /// <summary>
        /// Starts empty, unlike the other texture dictionaries, which stay null unless assigned.
        /// </summary>
        public Dictionary<string, CompositeTexture> Textures = new();
        public AutoRoofMaterialInfo Material;
        public AutoRoofMaterialInfo Offhand;
        public string ColorTextureCode;

        public EnumBlockMaterial BlockMaterial;
        public BlockSounds Sounds;
    }

    public class AutoRoofMaterialVariantTexture
    {
        public int Index;
        public Dictionary<AssetLocation, CompositeTexture> Textures;
    }

    public class AutoRoofVariant
    {
        public string DisplayName;
        public int SlopeMin;
        public int SlopeMax;
        public AutoRoofShape Shape;
        public Dictionary<string, AutoRoofMaterialTexture> TexturesFromMaterial;
        public Dictionary<string, AutoRoofMaterialVariantTexture> TexturesByMaterial;
        public Dictionary<string, CompositeTexture> Textures = new();

        public bool ReturnMaterials = true;
        public AutoRoofMaterialInfo Offhand;

        /// <summary>
        /// One requirement set per material slot; entry i is compared with the i-th placed
        /// material.
        /// </summary>
        public AutoRoofMaterialInfoCollection[] Materials;
        public int Retention = 1;
        public string ColorTextureCode;

        public EnumBlockMaterial BlockMaterial;
        public BlockSounds Sounds;
        /// <summary>
        /// Needs exactly as many placed materials as requirement entries. The loop stops at the
        /// first failing position, so the result is true only when i reaches the end. Example: with
        /// two requirements and two materials where the second fails, the loop stops at i = 1 and
        /// returns false. Two empty lists give true.
        /// </summary>
        public bool MatchesMaterialsCollection(IReadOnlyList<AutoRoofMaterialCollection> materials) 
        {
            if (materials == null || Materials == null)
            {
                return false;
            }
            if (materials.Count != Materials.Length)
            {
                return false;
            }
            int i = 0;
            for (; i < materials.Count; i++)
            {
                AutoRoofMaterialInfoCollection node = Materials[i];
                AutoRoofMaterialCollection into = materials[i];
                // A missing pattern list or missing placed item ends the scan and so fails the
                // whole check.
                if (node?.Primary?.Code == null || into?.Primary?.Collectible?.Code == null)
                {
                    break;
                }
                // Stays false if every pattern is null, which fails that position.
                bool matched = false;
                AssetLocation[] code = node.Primary.Code;
                foreach (AssetLocation wath in code)
                {
                    if (!(wath == null))
                    {
                        matched = WildcardUtil.Match(wath, into.Primary.Collectible.Code);
                        if (matched)
                        {
                            break;
                        }
                    }
                }
                if (!matched)
                {
                    break;
                }
            }
            return i == materials.Count;
        }
        /// <summary>
        /// Prefix check: accepts only fewer placed materials than requirements, each matching the
        /// requirement at its index by the same rule. Example: with three requirements, two
        /// matching materials give true, but three give false even if all match. An empty list
        /// passes for any variant with at least one requirement.
        /// </summary>
        public bool MatchesMaterialsCollectionBase(List<AutoRoofMaterialCollection> materials)
        {
            if (materials == null || Materials == null)
            {
                return false;
            }
            if (materials.Count >= Materials.Length)
            {
                return false;
            }
            int i = 0;
            for (; i < materials.Count; i++)
            {
                AutoRoofMaterialInfoCollection node = Materials[i];
                AutoRoofMaterialCollection into = materials[i];
                if (node?.Primary?.Code == null || into?.Primary?.Collectible?.Code == null)
                {
                    break;
                }
                bool matched = false;
                AssetLocation[] code = node.Primary.Code;
                foreach (AssetLocation wath in code)
                {
                    if (wath != null)
                    {
                        matched = WildcardUtil.Match(wath, into.Primary.Collectible.Code);
                        if (matched)
                        {
                            break;
                        }
                    }
                }
                if (!matched)
                {
                    break;
                }
            }
            return i == materials.Count;
        }
    }

    public class AutoFence
    {
        public CompositeShape[] Shapes;
        public float offset;
        public float rotation;
    }
}
