/*
 * Harmony prefix that replaces the vignette logic of VisorActionsNetwork.HUDCheck when the mod
 * with id "combatoverhaulfork" is loaded and the inventory has its own helmet slots. It reads the
 * player inventory behavior, renderer and config through Harmony's injected private fields. It
 * then picks the first occupied helmet slot and writes a vignette strength into the renderer's
 * PercentZoomed. Returning true lets the original HUDCheck run, and returning false skips it.
 */
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using VisoredHelmets.shaders;

namespace VisoredHelmets.compatibility;

[HarmonyPatch(typeof(VisorActionsNetwork), "HUDCheck")]
internal class HUDCheckCOCompatibility
{
    // patch overrides hud behavior for compatibility with Combat Overhaul.
    static bool Prefix(
        int actionInt,
        ref VisorOverlayRenderer ___renderer,
        ref ICoreClientAPI ___clientApi,
        ref EntityBehaviorPlayerInventory ___bh,
        VisorActionsNetwork __instance,
        ModConfig ___modConfig)
    {
        // Without that mod loaded, the original method handles the HUD unchanged.
        if (!___clientApi.ModLoader.IsModEnabled("combatoverhaulfork"))
        {
            return true;
        }

        // prevent overriding CO helmets
        
        if (___bh?.Inventory == null)
        {
            // With no inventory, the original is skipped and PercentZoomed keeps its previous
            // value.
            return false;
        }
        
        bool hasSingularPlayerHelmetSlot = CombatOverhaulGearSlots.TryGetHelmetSlots(
            ___bh.Inventory,
            out var helmetAndVisorSlots
        );

        if (!hasSingularPlayerHelmetSlot)
        {
            // use default behavior for large helm slots that support both helmets and armor.
            return true;
        }
        
        ItemSlot installedVisor = null;
        ItemSlot emptySlot = null;

        // Turning off vignetteShaderEnabled in config forces zero strength whatever is worn.
        if (!___modConfig.vignetteShaderEnabled)
        {
            ___renderer.PercentZoomed = 0f;
            return false;
        }

        // Only the first occupied slot counts, because the loop breaks on it either way, so a
        // visor in a later slot is never examined. Despite its name, emptySlot ends up holding an
        // occupied slot whose item has no opened or closed visor variant.
        foreach (var slot in helmetAndVisorSlots)
        {
            if (!slot.Empty)
            {
                if (
                    slot.Itemstack.Collectible.VariantStrict.Get("visor") == "closed"
                    || slot.Itemstack.Collectible.VariantStrict.Get("visor") == "opened" )
                {
                    installedVisor = slot;
                    break;
                }

                emptySlot = slot;
                break;
            }
        }

        // Headgear without a visor only darkens the view when vanillaVignetteShader is on.
        if (installedVisor == null && (emptySlot == null || !___modConfig.vanillaVignetteShader))
        {
            ___renderer.PercentZoomed = 0f;
            return false;
        }

        
        
        if (installedVisor == null && emptySlot != null)
        {
            var variant = emptySlot.Itemstack.Collectible.VariantStrict;

            // The item's own vignetteIntensity attribute overrides the variant rules, and
            // AsFloat(0) yields 0 when the value is not a number.
            if (emptySlot.Itemstack.Collectible.Attributes.KeyExists("vignetteIntensity"))
            {
                ___renderer.PercentZoomed = emptySlot.Itemstack.Collectible.Attributes["vignetteIntensity"]
                    .AsFloat(0);
            }
            else if (variant.Get("construction") == "plate" || variant.Get("construction") == "antique")
            {
                // Checks run in order: a plate helmet with subtype "light" gets 0.4 even if its
                // material is damaged, while one with no subtype and a material containing neither
                // "damaged" nor "broken" gets full strength 1.
                if (variant.Get("subtype") == "light")
                {
                    ___renderer.PercentZoomed = 0.4f;
                }
                else if (variant.Get("material").Contains("damaged"))
                {
                    ___renderer.PercentZoomed = 0.6f;
                }
                else if (variant.Get("material").Contains("broken"))
                {
                    ___renderer.PercentZoomed = 0f;
                }
                else if (variant.Get("subtype") == null)
                {
                    ___renderer.PercentZoomed = 1f;
                }
                else
                {
                    ___renderer.PercentZoomed = 0f;
                }
            }
            else
            {
                ___renderer.PercentZoomed = 0f;
            }

            return false;
        }

        var installedVisorVariant = installedVisor?.Itemstack.Collectible.VariantStrict;

        if (installedVisorVariant.Get("visor") == "closed")
        {
            // A closed visor defaults to full strength 1 unless the item sets vignetteIntensity.
            if (installedVisor.Itemstack.Collectible.Attributes.KeyExists("vignetteIntensity"))
            {
                ___renderer.PercentZoomed = installedVisor.Itemstack.Collectible.Attributes["vignetteIntensity"]
                    .AsFloat(0);
            }
            else
            {
                ___renderer.PercentZoomed = 1f;
            }
        }
        else if (installedVisorVariant.Get("visor") == "opened")
        {
            // An opened visor leaves the view clear.
            ___renderer.PercentZoomed = 0f;
        }
        else
        {
            ___renderer.PercentZoomed = 0f;
        }

        return false;
    }
}
