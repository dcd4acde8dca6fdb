/*
 * Decides what a wall hook or anvil mount accepts, and resolves the transforms used to display
 * mounted stacks. Acceptance checks, in order, a boolean flag attribute, exact codes, code
 * substrings, and finally fallbacks specific to the block type. The transform helpers look through
 * layered attribute sources, and the signature helper turns a transform into a fixed-format string
 * for cache keys. A Harmony prefix also pins the rotation stored for any plant container whose
 * block is a wall planter.
 */
using System.Globalization;
using AlteVik.Shared.Util;
using Vintagestory.GameContent;
using HarmonyBlockEntityPlantContainer = Vintagestory.GameContent.BlockEntityPlantContainer;

namespace AlteVik.Features.WallHook;

internal static class WallMountDisplayLogic
{
    public static bool CanAccept(Block? block, ItemStack stack)
    {
        JsonObject? config = block?.Attributes?["wallHook"];
        // The flag name defaults to "wallhookable" when the block has no wallHook config. A blank
        // name in the config skips this check.
        string? acceptedAttribute = config?["acceptedAttribute"].AsString("wallhookable") ?? "wallhookable";
        if (!string.IsNullOrWhiteSpace(acceptedAttribute))
        {
            if (stack.Collectible.Attributes?[acceptedAttribute].AsBool(false) ?? false)
            {
                return true;
            }
        }

        // Exact codes match either the full "domain:path" or the path alone, ignoring case. Parts
        // match as substrings, so "lantern" would accept "game:lantern-up".
        string[] acceptedCodes = config?["acceptedCodes"].AsArray<string>([]) ?? [];
        string[] acceptedCodeParts = config?["acceptedCodeParts"].AsArray<string>([]) ?? [];
        string? fullCode = stack.Collectible.Code?.ToString() ?? "";
        string code = stack.Collectible.Code?.Path ?? "";

        foreach (string accepted in acceptedCodes)
        {
            if (string.IsNullOrWhiteSpace(accepted))
            {
                continue;
            }

            if (string.Equals(fullCode, accepted, StringComparison.OrdinalIgnoreCase)
                || string.Equals(code, accepted, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        foreach (string acceptedPart in acceptedCodeParts)
        {
            if (string.IsNullOrWhiteSpace(acceptedPart))
            {
                continue;
            }

            if (fullCode.Contains(acceptedPart, StringComparison.OrdinalIgnoreCase)
                || code.Contains(acceptedPart, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        // Only anvil mounts and wall hooks have fallback rules. Any other block that missed the
        // checks above is refused.
        if (block is BlockAnvilMount)
        {
            return PatchableRestrictionRegistry.Matches(stack, "anvilmount") || IsAcceptedAnvilMountContent(stack);
        }

        if (block is BlockWallHook)
        {
            return PatchableRestrictionRegistry.Matches(stack, "wallhook") || IsAcceptedHangingPlanterContent(stack);
        }

        return false;
    }

    private static bool IsAcceptedHangingPlanterContent(ItemStack stack)
    {
        // Only block stacks can qualify as hanging planter content.
        if (stack.Class != EnumItemClass.Block || stack.Block == null)
        {
            return false;
        }

        if (stack.Block is BlockPlantContainer)
        {
            return true;
        }

        // A block counts as a planter if it declares a plantContainerSize attribute, even when it
        // is not a BlockPlantContainer.
        if (stack.Block.Attributes?["plantContainerSize"].Exists ?? false)
        {
            return true;
        }

        string code = stack.Block.Code?.Path ?? string.Empty;
        // The code must equal the base name exactly or start with the base name plus "-". So
        // "flowerpot-red" passes and "flowerpotx" does not.
        return string.Equals(code, "flowerpot", StringComparison.OrdinalIgnoreCase)
            || code.StartsWith("flowerpot-", StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "clayplanter", StringComparison.OrdinalIgnoreCase)
            || code.StartsWith("clayplanter-", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsAcceptedAnvilMountContent(ItemStack stack)
    {
        if (stack.Class != EnumItemClass.Block || stack.Block == null)
        {
            return false;
        }

        if (stack.Block is BlockAnvil)
        {
            return true;
        }

        // Same name rule as the planter check, using "anvil" and "anvil-".
        string code = stack.Block.Code?.Path ?? string.Empty;
        return string.Equals(code, "anvil", StringComparison.OrdinalIgnoreCase)
            || code.StartsWith("anvil-", StringComparison.OrdinalIgnoreCase);
    }

    public static float GetFacingRotationDeg(Block block)
    {
        return BlockBoxUtil.GetFacingYRotationDeg(block);
    }

    public static ModelTransform? GetDisplayTransform(ItemStack stack, string attributeTransformCode)
    {
        // Lookup order is: the named code on the stack, then on the collectible, then
        // onDisplayTransform on the stack, then on the collectible.
        return stack.ItemAttributes?[attributeTransformCode].AsObject<ModelTransform>(null)
            ?? stack.Collectible.Attributes?[attributeTransformCode].AsObject<ModelTransform>(null)
            ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>(null)
            ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
    }

    /// <summary>
    /// Reads only the stack's item attributes, not the collectible's. The signature below is built
    /// from this narrower lookup.
    /// </summary>
    public static ModelTransform? GetItemAttributeTransform(ItemStack stack, string attributeTransformCode)
    {
        return stack.ItemAttributes?[attributeTransformCode].AsObject<ModelTransform>(null)
            ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
    }

    public static void ApplyDisplayTransform(ItemStack stack, MeshData mesh, string attributeTransformCode)
    {
        ModelTransform? transform = GetDisplayTransform(stack, attributeTransformCode);
        if (transform != null)
        {
            transform.EnsureDefaultValues();
            mesh.ModelTransform(transform);
        }

        // Runs after the display transform. Items with no shape or a voxelized texture are turned
        // 90° about X, scaled to a third, and lowered by 0.46875.
        if (stack.Class == EnumItemClass.Item && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    /// <summary>
    /// Builds a compact fingerprint of the JSON-authored display transform so cache keys
    /// invalidate when data-pack edits change the model adjustment panel output.
    /// </summary>
    public static string? GetItemAttributeTransformSignature(ItemStack stack, string attributeTransformCode)
    {
        ModelTransform? transform = GetItemAttributeTransform(stack, attributeTransformCode);
        if (transform == null)
        {
            return null;
        }

        transform.EnsureDefaultValues();

        // Invariant culture keeps the decimal separator fixed. Translation, scale and origin use
        // four decimals and rotation uses two, so a translation X of 0.5 prints as "0.5000" and a
        // rotation of 45 prints as "45.00".
        return string.Format(
            CultureInfo.InvariantCulture,
            "{0:F4},{1:F4},{2:F4}|{3:F2},{4:F2},{5:F2}|{6:F4},{7:F4},{8:F4}|{9:F4},{10:F4},{11:F4}",
            transform.Translation.X,
            transform.Translation.Y,
            transform.Translation.Z,
            transform.Rotation.X,
            transform.Rotation.Y,
            transform.Rotation.Z,
            transform.ScaleXYZ.X,
            transform.ScaleXYZ.Y,
            transform.ScaleXYZ.Z,
            transform.Origin.X,
            transform.Origin.Y,
            transform.Origin.Z);
    }
}

/// <summary>
/// Preserves the wall-planter Y rotation when the native plant container tree is restored.
/// </summary>
[HarmonyPatch(typeof(HarmonyBlockEntityPlantContainer), "FromTreeAttributes")]
public static class PatchWallPlanterRotationFromTree
{
    /// <summary>
    /// Runs before every plant container's FromTreeAttributes, not just wall planter entities, but
    /// it only acts when the block is a BlockWallPlanter. That way the base reads the facing angle
    /// instead of the saved one.
    /// </summary>
    public static void Prefix(HarmonyBlockEntityPlantContainer __instance, ITreeAttribute tree)
    {
        if (__instance.Block is not BlockWallPlanter planter)
        {
            return;
        }

        tree.SetFloat("meshAngle", planter.GetMeshAngleRad());
    }
}
