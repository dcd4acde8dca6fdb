/*
 * Lets a held frame item place roof frames through RoofBlock, and gives it a paged tool-mode menu.
 * OnLoaded adds the roof settings keys to the ignored stack attributes. On the client it also
 * builds cached icon textures and SkillItem arrays. SetToolMode turns a clicked menu index into
 * item-stack attributes such as page, roof type, eave variant, slope, placement and orientation.
 * GetToolMode reads those attributes back, and GetToolModes uses them to choose the current page's
 * menu and highlight icons. OnHeldInteractStart checks the offhand item against the frame set,
 * calls RoofBlock.CreateFrame, and in survival takes the frame material and offhand items.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace VSRoofing;

/// <summary>
/// Which menu page is showing. It is stored as an int under "vsroofing.page" on the held stack, and
/// it decides both which SkillItem array GetToolModes returns and how SetToolMode reads a clicked
/// index.
/// </summary>
public enum ToolModePage
{
    /// <summary>
    /// Uses toolModes, which has 14 entries. A missing page attribute reads as 0, so new stacks
    /// start here.
    /// </summary>
    Standard = 0,
    /// <summary>
    /// Uses advancedToolModes, which has 16 entries, with index 15 as the back button.
    /// </summary>
    AdvancedFull = 1,
    /// <summary>
    /// Uses the eave or ridge slope array, picked by the stored roof type. Each has 6 entries, with
    /// index 5 as the back button.
    /// </summary>
    AdvancedSlopes = 2,
}

/// <summary>
/// One instance exists per collectible that has this behaviour. The menus and textures it fills
/// come from ObjectCacheUtil, so all instances under the same api share them.
/// </summary>
public class CollectibleBehaviorPlaceFrame : CollectibleBehavior
{
    /// <summary>
    /// Standard page layout: 0-2 standard (plain, left, right), 3 opens the advanced standard page,
    /// 4-6 eave, 7 opens advanced eave, 8 ridge, 9 opens advanced ridge, 10-13
    /// north/east/south/west. SetToolMode and the texture refresh in GetToolModes both depend on
    /// these positions.
    /// </summary>
    private SkillItem[] toolModes;

    /// <summary>
    /// Laid out three per slope row, so index = (slope - 1) * 3 + placement. Indices 4, 6, 8 and 10
    /// are unlabelled placeholders, and 15 is back.
    /// </summary>
    private SkillItem[] advancedToolModes;

    /// <summary>
    /// Slopes 1 to 5 sit at indices 0 to 4, and back sits at 5.
    /// </summary>
    private SkillItem[] advancedEaveToolModes;

    /// <summary>
    /// Same layout as the eave slope array: slopes 1 to 5 at indices 0 to 4, and back at 5.
    /// </summary>
    private SkillItem[] advancedRidgeToolModes;

    /// <summary>
    /// Grey icons fill the first half of each array and white icons the second half. The white copy
    /// of icon i is at i + 3, or at i + 1 for ridge and i + 4 for orientation.
    /// </summary>
    private LoadedTexture[] standardTextures;
    private LoadedTexture[] eaveTextures;
    private LoadedTexture[] ridgetextures;
    private LoadedTexture[] orientationTextures;

    /// <summary>
    /// Set in OnLoaded. GetToolModes and OnHeldInteractStart use it to tell client from server.
    /// </summary>
    private ICoreAPI Api;

    /// <summary>
    /// The item-stack attribute keys this behaviour writes. OnLoaded registers them in
    /// GlobalConstants.IgnoredStackAttributes.
    /// </summary>
    private static readonly string[] RoofAttributes =
        [
            "vsroofing.roofMode"
            , "vsroofing.page"
            , "vsroofing.roofType"
            , "vsroofing.eaveVariant"
            , "vsroofing.slope"
            , "vsroofing.placement"
            , "vsroofing.advancedToolMode"
            , "vsroofing.advancedSlopesToolMode"
            , "vsroofing.orientation"
        ];

    /// <summary>
    /// No setup of its own. Textures and menus are built in OnLoaded.
    /// </summary>
    public CollectibleBehaviorPlaceFrame(CollectibleObject collObj) : base(collObj)
    {
    }

    /// <summary>
    /// Records the api, registers the attribute keys, and on the client loads or fetches the shared
    /// icons and menus.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        Api = api;

        // Contains is checked before Append, so loading the behaviour again, for example on
        // another item, does not add duplicate keys.
        foreach (string attribute in RoofAttributes)
        {
            if (!GlobalConstants.IgnoredStackAttributes.Contains(attribute))
                GlobalConstants.IgnoredStackAttributes = GlobalConstants.IgnoredStackAttributes.Append(attribute);
        }

        // Only the client builds icons and menus. On the server every array field stays null,
        // which the null checks in OnUnloaded handle.
        if (api is ICoreClientAPI capi) {
            // GetOrCreate runs the factory only when the key is not already cached, so all
            // instances share one set. Indices 0-2 are grey and 3-5 are white versions of the same
            // three icons.
            standardTextures = ObjectCacheUtil.GetOrCreate(api, "standard-icons", () => new LoadedTexture[6] {
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-l.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-r.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-l.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-r.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
            });

            // Same grey/white layout as the standard icons, for the eave variants.
            eaveTextures = ObjectCacheUtil.GetOrCreate(api, "eave-icons", () => new LoadedTexture[6] {
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-l.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-r.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-l.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-r.svg"), 48, 48, 5, ColorUtil.WhiteArgb)
            });

            // Index 0 is the grey ridge icon and index 1 is the white one.
            ridgetextures = ObjectCacheUtil.GetOrCreate(api, "ridge-icons", () => new LoadedTexture[2] {
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/ridge.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/ridge.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
            });

            // North, east, south and west in that order, grey at 0-3 and white at 4-7. This order
            // matches the orientation values 0-3 that SetToolMode stores.
            orientationTextures = ObjectCacheUtil.GetOrCreate(api, "orientation-icons", () => new LoadedTexture[8] {
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/north.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/east.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/south.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/west.svg"), 48, 48, 5, ColorUtil.ToRgba(255, 120, 120, 120)),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/north.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/east.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/south.svg"), 48, 48, 5, ColorUtil.WhiteArgb),
                capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/west.svg"), 48, 48, 5, ColorUtil.WhiteArgb)
            });

            // Linebreak starts a new row in the menu. The index order must match SetToolMode,
            // which decodes indices below 10 as roofMode / 4 and roofMode % 4. The icons chosen
            // here are overwritten by GetToolModes each time the menu is requested, apart from the
            // advanced-page buttons.
            toolModes = ObjectCacheUtil.GetOrCreate(api, "roofToolModes", () => new SkillItem[] {
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard"), TexturePremultipliedAlpha = false }.WithIcon(capi, standardTextures[3]),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-left"), TexturePremultipliedAlpha = false }.WithIcon(capi, standardTextures[1]),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-right"), TexturePremultipliedAlpha = false }.WithIcon(capi, standardTextures[2]),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-adv-standard"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/configure-2.svg"), 48, 48, 6, ColorUtil.WhiteArgb)),

                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-eave"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, eaveTextures[0]),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-eave-left"), TexturePremultipliedAlpha = false }.WithIcon(capi, eaveTextures[1]),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-eave-right"), TexturePremultipliedAlpha = false }.WithIcon(capi, eaveTextures[2]),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-adv-eave"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/configure-2.svg"), 48, 48, 6, ColorUtil.WhiteArgb)),

                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-ridge"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, ridgetextures[0]),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-adv-ridge"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/configure-2.svg"), 48, 48, 6, ColorUtil.WhiteArgb)),

                new SkillItem() { Name = Lang.Get("game:facing-north"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, orientationTextures[0]),
                new SkillItem() { Name = Lang.Get( "game:facing-east"), TexturePremultipliedAlpha = false }.WithIcon(capi, orientationTextures[1]),
                new SkillItem() { Name = Lang.Get( "game:facing-south"), TexturePremultipliedAlpha = false }.WithIcon(capi, orientationTextures[2]),
                new SkillItem() { Name = Lang.Get( "game:facing-west"), TexturePremultipliedAlpha = false }.WithIcon(capi, orientationTextures[3]),
                });

            // Row order is slope 1 to 5. Within each row the order is lower, middle, upper, which
            // SetToolMode decodes as roofMode % 3. The placeholder entries keep the grid aligned.
            advancedToolModes = ObjectCacheUtil.GetOrCreate(api, "advancedRoofToolModes", () => new SkillItem[] {
                // Slope 1
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope1-lower"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope1-lower.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope1-middle"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope1-middle.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope1-upper"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope1-upper.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                // Slope 2
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope2-lower"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope2-lower.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-none"), TexturePremultipliedAlpha = false },
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope2-upper"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope2-upper.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                // Slope 3
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-none"), TexturePremultipliedAlpha = false, Linebreak = true },
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope3-middle"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope3-middle.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-none"), TexturePremultipliedAlpha = false },
                // Slope 4
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope4-lower"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope4-lower.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-none"), TexturePremultipliedAlpha = false },
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope4-upper"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope4-upper.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                // Slope 5
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope5-lower"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope5-lower.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope5-middle"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope5-middle.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-standard-slope5-upper"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/standard-slope5-upper.svg"), 48, 48, 5, ColorUtil.WhiteArgb)),
                // Back
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-back"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/back.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
            });

            // Entry i sets slope i + 1 through SetToolMode's AdvancedSlopes branch.
            advancedEaveToolModes = ObjectCacheUtil.GetOrCreate(api, "advancedEaveRoofToolModes", () => new SkillItem[] {
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-eave-slope1"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-slope1.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-eave-slope2"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-slope2.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-eave-slope3"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-slope3.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-eave-slope4"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-slope4.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-eave-slope5"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/eave-slope5.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                // Back
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-back"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/back.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
            });

            // Same layout as the eave slope menu, shown when the stored roof type is Ridge.
            advancedRidgeToolModes = ObjectCacheUtil.GetOrCreate(api, "advancedRidgeRoofToolModes", () => new SkillItem[] {
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-ridge-slope1"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/ridge-slope1.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-ridge-slope2"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/ridge-slope2.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-ridge-slope3"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/ridge-slope3.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-ridge-slope4"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/ridge-slope4.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-ridge-slope5"), TexturePremultipliedAlpha = false }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/ridge-slope5.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
                // Back
                new SkillItem() { Name = Lang.Get("vsroofing:place-frame-back"), TexturePremultipliedAlpha = false, Linebreak = true }.WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("vsroofing:textures/icons/back.svg"), 48, 48, 8, ColorUtil.WhiteArgb)),
            });
        }

    }

    /// <summary>
    /// Disposes every menu entry and texture this instance holds. The null checks in each loop
    /// condition make this a no-op on the server, where none of the arrays are assigned.
    /// </summary>
    public override void OnUnloaded(ICoreAPI api)
    {
        // The ?. skips empty menu entries.
        for(int i = 0; toolModes != null && i < toolModes.Length; i++)
        {
            toolModes[i]?.Dispose();
        }
        for (int i = 0; advancedToolModes != null && i < advancedToolModes.Length; i++)
        {
            advancedToolModes[i]?.Dispose();
        }
        for (int i = 0; advancedEaveToolModes != null && i < advancedEaveToolModes.Length; i++)
        {
            advancedEaveToolModes[i]?.Dispose();
        }
        for (int i = 0; advancedRidgeToolModes != null && i < advancedRidgeToolModes.Length; i++)
        {
            advancedRidgeToolModes[i]?.Dispose();
        }
        
        // The texture arrays are filled only by OnLoaded's factories.
        for (int i = 0; standardTextures != null && i < standardTextures.Length; i++)
        {
            standardTextures[i].Dispose();
        }
        for (int i = 0; eaveTextures != null && i < eaveTextures.Length; i++)
        {
            eaveTextures[i].Dispose();
        }
        for (int i = 0; ridgetextures != null && i < ridgetextures.Length; i++)
        {
            ridgetextures[i].Dispose();
        }
        for (int i = 0; orientationTextures != null && i < orientationTextures.Length; i++)
        {
            orientationTextures[i].Dispose();
        }

    }

    /// <summary>
    /// Places a frame on a plain right-click. It needs a player, a selected block, an offhand item
    /// matching the frame set, and enough frame items in the held stack.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling)
    {
        //Essential to ensure behavior is not triggered while sprinting
        if (byEntity.Controls.ShiftKey || byEntity.Controls.CtrlKey)
        {
            // PassThrough lets other handlers run when a modifier key is held.
            handling = EnumHandling.PassThrough;
            return;
        }

        IWorldAccessor world = byEntity?.World;
        // The RoofBlock registered as "vsroofing:roof-north" does the actual placing. If that
        // block is missing or is not a RoofBlock, the interaction does nothing.
        if (world.GetBlock(new AssetLocation("vsroofing:roof-north")) is not RoofBlock rfb)
            return;
        IPlayer byPlayer = null;
        // Only player entities can place frames. Any other entity leaves byPlayer null and
        // returns.
        if (byEntity is EntityPlayer)
            byPlayer = world.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
        if (byPlayer == null)
            return;
        if (blockSel == null)
            return;
        // Placing needs an offhand item. These checks return before anything is written to the
        // stack.
        if (byPlayer.InventoryManager.OffhandHotbarSlot == null) return;
        if (byPlayer.InventoryManager.OffhandHotbarSlot.Itemstack?.Collectible == null) return;
        if (itemslot?.Itemstack?.Item == null) return;

        // FrameVariant maps the held item to the key of its frame set in RoofBlock.Frames.
        string frameID = RoofBlock.FrameVariant(itemslot.Itemstack.Item);

        AutoRoofFrame roofFrameset = RoofBlock.Frames[frameID];

        // The held stack must hold at least the material quantity. For example, with a quantity of
        // 4 and a stack of 3, nothing is placed.
        if (itemslot.Itemstack.StackSize < roofFrameset.Material.Quantity)
        {
            return;
        }

        bool offhandValid = false;
        // The assignment inside the condition ends the loop at the first matching code pattern. If
        // no pattern matches, or Code is empty, offhandValid stays false.
        foreach (var code in roofFrameset.Offhand.Code)
        {
            if (offhandValid =
                byPlayer.InventoryManager.OffhandHotbarSlot.Itemstack.Collectible != null &&
                code.Match(byPlayer.InventoryManager.OffhandHotbarSlot.Itemstack.Collectible.Code)
           )
            { break; }
        }
        if (!offhandValid) return;

        // A new stack of the offhand collectible, sized to the frame set's offhand quantity, is
        // put under "offhand" in the held stack's TempAttributes. That stack then goes to
        // CreateFrame.
        itemslot.Itemstack.TempAttributes.SetItemstack("offhand", new ItemStack(byPlayer.InventoryManager.OffhandHotbarSlot.Itemstack.Collectible, roofFrameset.Offhand.Quantity));

        // Items are taken and the event marked handled only when CreateFrame returns true.
        if (rfb.CreateFrame(byEntity.World, blockSel, byPlayer, itemslot.Itemstack)) 
        {
            // Only Survival mode uses up items, so other game modes place frames for free.
            if (byPlayer.WorldData.CurrentGameMode == EnumGameMode.Survival)
            {
                // For example, with a material quantity of 4 and a stack of 10, the stack drops to
                // 6.
                if (roofFrameset.Material.Quantity > 0 && itemslot != null)
                { itemslot.TakeOut(roofFrameset.Material.Quantity); }
                if (roofFrameset.Offhand.Quantity > 0 && offhandValid) { byPlayer.InventoryManager.OffhandHotbarSlot?.TakeOut(roofFrameset.Offhand.Quantity); }
            }
            // PreventSubsequent stops later behaviours from also acting on this click.
            handHandling = EnumHandHandling.Handled;
            handling = EnumHandling.PreventSubsequent;
            // Marks the slot dirty after the stack size changes.
            itemslot.MarkDirty();
        }
        // Runs on the server whether or not a frame was created, and marks the selected block
        // position dirty.
        if (Api?.Side == EnumAppSide.Server) { byEntity.World.BlockAccessor.MarkBlockDirty(blockSel.Position); }
    }

    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot, ref EnumHandling handling)
    {
        // PassThrough keeps help from other behaviours alongside this entry.
        handling = EnumHandling.PassThrough;
        return new WorldInteraction[]
        {
            new WorldInteraction()
            {
                ActionLangCode = "vsroofing:place-frame",
                MouseButton = EnumMouseButton.Right,
            }
        };
    }

    /// <summary>
    /// Returns the stored selection for the current page, so the menu shows the right selected
    /// entry after the page changes.
    /// </summary>
    public override int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
    {
        // A missing or unknown page reads as 0, which is Standard. An unknown page value falls
        // through to mode 0.
        return (ToolModePage)slot.Itemstack.Attributes.GetAsInt("vsroofing.page") switch
        {
            ToolModePage.Standard => slot.Itemstack.Attributes.GetInt("vsroofing.roofMode", 0),
            ToolModePage.AdvancedFull => slot.Itemstack.Attributes.GetInt("vsroofing.advancedToolMode"),
            ToolModePage.AdvancedSlopes => slot.Itemstack.Attributes.GetInt("vsroofing.advancedSlopesToolMode", 0),
            _ => 0,
        };
    }

    /// <summary>
    /// Reads the clicked index according to the current page. Page-switch, placeholder and
    /// orientation clicks push "keepopentoolmodedlg" and save no roof mode. Real selections save
    /// the decoded settings and return without pushing it.
    /// </summary>
    public override void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int roofMode)
    {
        ToolModePage page = (ToolModePage)slot.Itemstack.Attributes.GetAsInt("vsroofing.page");
        switch (page)
        {
            case ToolModePage.Standard:
                // Index 3 opens the advanced standard page and sets roof type 0.
                if (roofMode == 3)
                {
                    slot.Itemstack.Attributes.SetInt("vsroofing.page", (int)ToolModePage.AdvancedFull);
                    slot.Itemstack.Attributes.SetInt("vsroofing.roofType", 0);
                    byPlayer.Entity.World.Api.Event.PushEvent("keepopentoolmodedlg");
                    return;
                }
                else if (roofMode == 7 || roofMode == 9)
                {
                    slot.Itemstack.Attributes.SetInt("vsroofing.page", (int)ToolModePage.AdvancedSlopes);
                    slot.Itemstack.Attributes.SetInt("vsroofing.roofType", roofMode == 7 ? 1 : 2);
                    byPlayer.Entity.World.Api.Event.PushEvent("keepopentoolmodedlg");
                    return;
                }
                else if (roofMode < 10)
                {
                    AutoRoofType roofType = (AutoRoofType)(roofMode / 4);
                    EaveVariant variant = (EaveVariant)(roofMode % 4);

                    slot.Itemstack.Attributes.SetInt("vsroofing.roofType", (int)roofType);
                    slot.Itemstack.Attributes.SetInt("vsroofing.eaveVariant", (int)variant);
                    slot.Itemstack.Attributes.SetInt("vsroofing.roofMode", roofMode);
                    return;
                }
                else // North, East, South, West
                {
                    // Indices 10-13 become orientations 0-3, for example 12 becomes 2. Clicking
                    // the orientation that is already stored removes it, so the same button turns
                    // it on and off.
                    if (slot.Itemstack.Attributes.GetInt("vsroofing.orientation", -1) == roofMode - 10)
                    {
                        slot.Itemstack.Attributes.RemoveAttribute("vsroofing.orientation");
                    }
                    else
                    {
                        slot.Itemstack.Attributes.SetInt("vsroofing.orientation", roofMode - 10);
                    }
                    byPlayer.Entity.World.Api.Event.PushEvent("keepopentoolmodedlg");
                    return;
                }

            case ToolModePage.AdvancedFull:
                {
                    // Index 15 is the back button, which returns to the standard page. Slope and
                    // placement are left as they were.
                    if (roofMode == 15)
                    {
                        slot.Itemstack.Attributes.SetInt("vsroofing.page", (int)ToolModePage.Standard);

                        byPlayer.Entity.World.Api.Event.PushEvent("keepopentoolmodedlg");
                        return;
                    }

                    // These indices are placeholder slots in the grid. Clicking one keeps the menu
                    // open and stores nothing.
                    switch (roofMode)
                    {
                        // Slope2 Middle (unused) / Slope3 Lower (unused) / Slope3 Upper (unused) / Slope4 Middle (unused)
                        case 4:
                        case 6:
                        case 8:
                        case 10:
                            byPlayer.Entity.World.Api.Event.PushEvent("keepopentoolmodedlg");
                            return;
                    }

                    // For example, 13 gives slope 13 / 3 + 1 = 5 and placement 1, and 9 gives
                    // slope 4 and placement 0.
                    int slope = roofMode / 3 + 1;
                    AutoSlopePlacement placement = (AutoSlopePlacement)(roofMode % 3);

                    slot.Itemstack.Attributes.SetInt("vsroofing.slope", slope);
                    slot.Itemstack.Attributes.SetInt("vsroofing.placement", (int)placement);
                    slot.Itemstack.Attributes.SetInt("vsroofing.advancedToolMode", roofMode);
                    return;
                }
            case ToolModePage.AdvancedSlopes:
                // Index 5 is back in both the eave and ridge slope menus.
                if (roofMode == 5)
                {
                    slot.Itemstack.Attributes.SetInt("vsroofing.page", (int)ToolModePage.Standard);

                    byPlayer.Entity.World.Api.Event.PushEvent("keepopentoolmodedlg");
                    return;
                }

                // Indices 0-4 become slopes 1-5. The roof type and eave variant set on the
                // standard page are left unchanged.
                slot.Itemstack.Attributes.SetInt("vsroofing.advancedSlopesToolMode", roofMode);
                slot.Itemstack.Attributes.SetInt("vsroofing.slope", roofMode + 1);
                return;
        }
    }

    /// <summary>
    /// Returns no menu unless the offhand holds an item matching the held frame's offhand codes.
    /// </summary>
    public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel)
    {
        if (forPlayer.InventoryManager.OffhandHotbarSlot == null) return null;
        if (forPlayer.InventoryManager.OffhandHotbarSlot.Itemstack == null) return null;
        if (forPlayer.InventoryManager.OffhandHotbarSlot.Itemstack.Collectible == null) return null;

        string frameID = RoofBlock.FrameVariant(slot.Itemstack.Item);
        AutoRoofFrame roofFrameset = RoofBlock.Frames[frameID];
        // Without a frame set for this item there is no menu.
        if (roofFrameset == null) return null;

        bool offhandValid = false;
        // Unlike OnHeldInteractStart, the offhand collectible is already known to be non-null
        // here.
        foreach (var code in roofFrameset.Offhand.Code)
        {
            if (offhandValid = code.Match(forPlayer.InventoryManager.OffhandHotbarSlot.Itemstack.Collectible.Code))
            { break; }
        }

        SkillItem[] modes = null;
        ToolModePage page = (ToolModePage)slot.Itemstack.Attributes.GetAsInt("vsroofing.page");
        switch (page)
        {
            case ToolModePage.Standard:
                modes = toolModes;
                break;
            case ToolModePage.AdvancedFull:
                modes = advancedToolModes;
                break;
            case ToolModePage.AdvancedSlopes:
                // The roof type stored by SetToolMode's index 7 or 9 picks the eave or ridge menu.
                // Any other type leaves modes null.
                AutoRoofType type = (AutoRoofType)slot.Itemstack.Attributes.GetInt("vsroofing.roofType", 0);
                switch (type)
                {
                    case AutoRoofType.Eave:
                        modes = advancedEaveToolModes;
                        break;
                    case AutoRoofType.Ridge:
                        modes = advancedRidgeToolModes;
                        break;
                }
                break;
        }

        // Only the client has the textures. Each entry gets the white icon when it matches the
        // saved selection and the grey one otherwise.
        if (Api.Side == EnumAppSide.Client)
        {
            int roofMode = slot.Itemstack.Attributes.GetInt("vsroofing.roofMode", 0);
            int orientation = slot.Itemstack.Attributes.GetInt("vsroofing.orientation", -1);
            // The standard roof mode is decoded the same way as in SetToolMode.
            AutoRoofType type = (AutoRoofType)(roofMode / 4);

            // Covers standard entries 0-2 and eave entries 4-6. For example, with roofMode 5,
            // entry 5 gets eaveTextures[4] (white) and entries 4 and 6 stay grey.
            for (int i = 0; i < 3; i++)
            {
                toolModes[i].Texture = (i == roofMode) ? standardTextures[i + 3] : standardTextures[i];
                toolModes[i + 4].Texture = (i + 4 == roofMode) ? eaveTextures[i + 3] : eaveTextures[i];
            }

            // The ridge button turns white when the saved roof mode falls in the ridge row, as 8
            // does (8 / 4 = 2).
            toolModes[8].Texture = (type == AutoRoofType.Ridge) ? ridgetextures[1] : ridgetextures[0];

            // Entries 10-13 match orientation values 0-3. With no orientation stored, the value is
            // -1 and every icon stays grey.
            for (int i = 0; i < 4; i++)
            {
                toolModes[i + 10].Texture = (i == orientation) ? orientationTextures[i + 4] : orientationTextures[i];
            }
        }

        // The textures are refreshed above even when the offhand does not match and null is
        // returned.
        return offhandValid ? modes : null;
    }
}
