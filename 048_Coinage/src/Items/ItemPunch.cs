/*
 * Defines the punch tool, whose selected mode is an int stored under "toolMode" on the stack;
 * planchet crafting reads the same attribute. Six modes, circle and square in small, medium and
 * large, are offered with icons drawn by Cairo. The `SkillItem` array is built once per client,
 * kept in `ObjectCacheUtil` and disposed on unload.
 */
using System;
using System.Linq;
using System.Text;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Util;

namespace Coinage.Items;

internal sealed class ItemPunch : Item
{
    public const string Identifier = "punch";
    public const string ToolModeKey = "toolMode";
    private const string ToolModeCacheKey = $"{Constants.ModId}punchtoolmodes";

    /// <summary>
    /// An unset attribute gives 0, so a fresh punch starts in the first mode, the small circle.
    /// </summary>
    public override int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel) =>
        slot.Itemstack.Attributes.GetInt(ToolModeKey);

    public override void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode) =>
        slot.Itemstack.Attributes.SetInt(ToolModeKey, toolMode);

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world,
        bool withDebugInfo)
    {
        // The stored mode indexes the names built from `Constants.CoinVariants`, the same order
        // used by the tool mode list.
        var mode = inSlot.Itemstack.Attributes.GetInt(ToolModeKey);
        var names = GetToolModeNames();

        dsc.AppendLine(Util.LangUtils.Get("punch-hotkey"));
        dsc.AppendLine(names[mode]);

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer? forPlayer, BlockSelection blockSel)
    {
        var capi = api as ICoreClientAPI;

        // One array, under a single cache key, is shared by all punches on the client, so names
        // are localized when it is first built.
        return ObjectCacheUtil.GetOrCreate<SkillItem[]>(capi, ToolModeCacheKey, () =>
        {
            string[] names = GetToolModeNames();

            return
            [
                new SkillItem
                {
                    // Mode index i is labelled with names[i], so the order of these entries must
                    // follow `Constants.CoinVariants`. Icon size is the width divided by 4.1, 2.1
                    // or 1.1: with w = 48 that gives about 11.7, 22.9 and 43.6.
                    Code = new AssetLocation("circle-sm"),
                    Name = names[0]
                }.WithIcon(capi, (cr, x, y, w, h, rgba) => DrawCircleSvg(cr, x, y, h, w, w / 4.1f, rgba)),

                new SkillItem
                {
                    Code = new AssetLocation("circle-md"),
                    Name = names[1]
                }.WithIcon(capi, (cr, x, y, w, h, rgba) => DrawCircleSvg(cr, x, y, h, w, w / 2.1f, rgba)),

                new SkillItem
                {
                    Code = new AssetLocation("circle-lg"),
                    Name = names[2]
                }.WithIcon(capi, (cr, x, y, w, h, rgba) => DrawCircleSvg(cr, x, y, h, w, w / 1.1f, rgba)),

                new SkillItem
                {
                    Code = new AssetLocation("square-sm"),
                    Name = names[3]
                }.WithIcon(capi, (cr, x, y, w, h, rgba) => DrawSquareSvg(cr, x, y, h, w, w / 4.1f, rgba)),

                new SkillItem
                {
                    Code = new AssetLocation("square-md"),
                    Name = names[4]
                }.WithIcon(capi, (cr, x, y, w, h, rgba) => DrawSquareSvg(cr, x, y, h, w, w / 2.1f, rgba)),

                new SkillItem
                {
                    Code = new AssetLocation("square-lg"),
                    Name = names[5]
                }.WithIcon(capi, (cr, x, y, w, h, rgba) => DrawSquareSvg(cr, x, y, h, w, w / 1.1f, rgba))
            ];
        });
    }
    
    /// <summary>
    /// Each `SkillItem` is disposed before the cache entry is removed, so their icon textures are
    /// freed; a later `GetToolModes` call would rebuild them.
    /// </summary>
    public override void OnUnloaded(ICoreAPI api)
    {
        // Dispose of the SkillItem[] textures
        var skillItems = ObjectCacheUtil.TryGet<SkillItem[]>(api, ToolModeCacheKey);
        if (skillItems is not null)
        {
            // Ensure Disposed is called
            foreach (var skillItem in skillItems)
                skillItem.Dispose();
            
            ObjectCacheUtil.Delete(api, ToolModeCacheKey);
        }

        base.OnUnloaded(api);
    }

    private static string[] GetToolModeNames() =>
        Constants.CoinVariants.Select(v => Lang.Get($"{Constants.ModId}:mode-{v}")).ToArray();

    /// <summary>
    /// Strokes a 3-wide outline of a square with side `size`, centred in the w×h cell; top-left is
    /// the centre minus half the size. `Save`/`Restore` keep the line width and colour from leaking
    /// into later drawing.
    /// </summary>
    private static void DrawSquareSvg(Context cr, int x, int y, float h, float w, float size, double[] rgba)
    {
        cr.Save();
        cr.LineWidth = 3;
        cr.SetSourceRGBA(rgba[0], rgba[1], rgba[2], rgba[3]);
        cr.Rectangle(x + w / 2 - size / 2f, y + h / 2 - size / 2f, size, size);
        cr.Stroke();
        cr.Restore();
    }

    /// <summary>
    /// Strokes a full 0 to 2π arc of diameter `size` about the cell centre, with the same line
    /// width and state handling as the square.
    /// </summary>
    private static void DrawCircleSvg(Context cr, int x, int y, float h, float w, float size, double[] rgba)
    {
        cr.Save();
        cr.LineWidth = 3;
        cr.SetSourceRGBA(rgba[0], rgba[1], rgba[2], rgba[3]);
        cr.Arc(x + w / 2, y + h / 2, size / 2, 0, 2 * Math.PI);
        cr.Stroke();
        cr.Restore();
    }
}
