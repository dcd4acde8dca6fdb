/*
 * Lowers the durability damage that trained Tailoring abilities allow on certain tools, on the
 * server only. The prefix rewrites the ref amount before DamageItem applies it. The tool is picked
 * by "tailorsdelight" path prefix or by the shears tool type, and ApplyReduction performs the
 * scaling.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using XLib.XLeveling;

namespace XSkillsTailoring;

[HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.DamageItem))]
public static class GridToolDurabilityPatch
{
    // Patches non-knitting grid tools: TD spindle (Spindlewise), TD awl (AwlAware),
    // TD ruler and shears (MeasuredWork).
    // Knitting needles are handled separately by KnittingNeedleDurabilityPatch (src/Patches/KnittingPatch.cs).
    [HarmonyPrefix]
    public static void Prefix(IWorldAccessor world, Entity byEntity, ItemSlot itemSlot, ref int amount)
    {
        if (byEntity?.Api?.Side != EnumAppSide.Server) return;

        // Missing stacks or codes become empty strings, so they can never match the domain or
        // prefix tests.
        string domain = itemSlot?.Itemstack?.Collectible?.Code?.Domain ?? "";
        string path   = itemSlot?.Itemstack?.Collectible?.Code?.Path ?? "";
        bool isTd = domain == "tailorsdelight";
        bool isShears = itemSlot?.Itemstack?.Collectible?.Tool == EnumTool.Shears;

        // Any item that is neither in this domain nor a shears tool leaves amount untouched.
        if (!isTd && !isShears) return;

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        if (tailoring == null) return;

        if (byEntity is not EntityPlayer entityPlayer) return;
        IPlayer player = entityPlayer.Player;
        if (player == null) return;

        var playerSkill = TailoringXp.GetSkill(player);
        if (playerSkill is null) return;

        // The checks run in order: spindle, awl, ruler, then shears of any domain. A
        // tailorsdelight item matching none of these keeps its full damage.
        if (isTd && path.StartsWith("spindle-"))
        {
            ApplyReduction(playerSkill, tailoring.SpindlewiseId, ref amount, "Spindlewise (TD spindle)", player, byEntity.Api);
        }
        else if (isTd && path.StartsWith("awl-"))
        {
            ApplyReduction(playerSkill, tailoring.AwlAwareId, ref amount, "AwlAware", player, byEntity.Api);
        }
        else if (isTd && path.StartsWith("ruler-"))
        {
            ApplyReduction(playerSkill, tailoring.MeasuredWorkId, ref amount, "MeasuredWork (ruler)", player, byEntity.Api);
        }
        else if (isShears)
        {
            ApplyReduction(playerSkill, tailoring.MeasuredWorkId, ref amount, "MeasuredWork (shears)", player, byEntity.Api);
        }
    }

    private static void ApplyReduction(PlayerSkill playerSkill, int abilityId, ref int amount, string label, IPlayer byPlayer, ICoreAPI api)
    {
        if (abilityId < 0) return;
        var ability = playerSkill[abilityId];
        if (ability is null || ability.Tier <= 0) return;
        float reduction = ability.FValue(0, 0f);
        int before = amount;
        // The damage is scaled down and truncated, but never goes below 1; for example, 3 with
        // reduction 0.25 gives 2, and 1 with reduction 0.5 gives 0, which is raised to 1.
        int after = System.Math.Max(1, (int)(amount * (1f - reduction)));
        api.Logger.Debug("[XSkillsTailoring] {0}: durability {1} -> {2} for {3}", label, before, after, byPlayer.PlayerName);
        amount = after;
    }
}
