/*
 * Keeps a list of recorded sky targets in an item stack's attributes, as the shared base for atlas
 * tiers whose limits and feature switches come from the abstract and virtual properties below. A
 * plain right-click opens the contents dialog. A sneak right-click, or a call to TryRecordTarget,
 * checks for night and an upward view, asks the mod system for the nearest constellation or
 * celestial object, and adds it. Each change is saved to the stack, the slot is marked dirty, and
 * the saved text goes to the server through SendSave. GetHeldItemInfo reads the same data to list
 * counts, entries and the note.
 */
using System.Text;
using AdAstra.Config;
using AdAstra.Constellations;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AdAstra.Items;

/// <summary>
/// Shared behaviour for every atlas tier. An atlas is a recorded notepad: right-click opens the
/// contents for review / deletion / notes, shift-right-click records the direction you're looking.
/// Subclasses just set the capacity knobs.
/// </summary>
public abstract class ItemAtlasBase : Item
{
    /// <summary>
    /// Per-kind limits. GetHeldItemInfo treats int.MaxValue as having no limit to show and leaves
    /// out that count line.
    /// </summary>
    protected abstract int MaxStars { get; }
    protected abstract int MaxConstellations { get; }
    /// <summary>
    /// Any value other than int.MaxValue makes GetHeldItemInfo show one combined "Entries" line in
    /// place of the per-kind lines.
    /// </summary>
    protected abstract int MaxTotal { get; }
    /// <summary>Whether stored entries carry player-given names.</summary>
    protected abstract bool ShowNames { get; }
    /// <summary>Whether atlas-to-atlas copying is allowed.</summary>
    protected abstract bool CanCopy { get; }
    protected virtual bool CanRemove => true;
    /// <summary>Whether right-click opens the contents dialog.</summary>
    protected virtual bool HasListGui => true;

    /// <summary>
    /// Loads the atlas from the stack with this tier's limits and flags on every call. The callers
    /// below follow each change with Save, MarkDirty and SendSave.
    /// </summary>
    public AtlasData GetAtlasData(ItemStack stack) =>
        AtlasData.Load(stack, MaxStars, MaxConstellations, MaxTotal, ShowNames, CanCopy, CanRemove);

    /// <summary>
    /// The sun's Y at the player's position and the current total days is above zero only while the
    /// sun is above the horizon, and that is what counts as daytime for refusing to record.
    /// </summary>
    private static bool IsDaytime(ICoreClientAPI capi, EntityAgent byEntity) =>
        capi.World.Calendar.GetSunPosition(byEntity.Pos.XYZ, capi.World.Calendar.TotalDays).Y > 0f;

    /// <summary>
    /// An atlas is written on the client, whose copy of the stack the server does not take up, so the saved atlas
    /// is sent to the server to be written into its copy in the same hand or hotbar slot; the player may pick
    /// another hotbar slot while the contents dialog is open.
    /// </summary>
    private static void SendSave(ICoreClientAPI capi, EntityAgent byEntity, ItemSlot atlasSlot) =>
        capi.Network.GetChannel(AdAstraModSystem.ChannelName).SendPacket(new AtlasSavePacket
        {
            LeftHand = atlasSlot == byEntity.LeftHandItemSlot,
            HotbarSlot = capi.World.Player.InventoryManager.GetHotbarInventory().GetSlotId(atlasSlot),
            AtlasJson = atlasSlot.Itemstack!.Attributes.GetString("atlasData", string.Empty)
        });

    /// <summary>Records the target in the given direction without needing an original click event.</summary>
    public static bool TryRecordTarget(AdAstraModSystem sys, ICoreClientAPI capi, EntityAgent byEntity, ItemSlot atlasSlot)
    {
        // Covers an empty slot and a non-atlas item. It also binds the stack's own atlas type, so
        // the held tier's limits apply inside this static method.
        if (atlasSlot.Itemstack?.Collectible is not ItemAtlasBase atlas)
            return false;

        if (IsDaytime(capi, byEntity))
        {
            capi.World.Player.ShowChatNotification("[AdAstra] Stars aren't visible during the day.");
            return false;
        }

        var view = byEntity.Pos.GetViewVector();
        // A negative Y means looking below the horizon; a view that is exactly level (0) is still
        // accepted.
        if (view.Y < 0f)
        {
            capi.World.Player.ShowChatNotification("[AdAstra] That's below the horizon.");
            return false;
        }

        var (constellation, celestial) = sys.FindNearestAtlasTarget(view, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z);
        if (constellation == null && celestial == null)
        {
            capi.World.Player.ShowChatNotification("[AdAstra] Nothing notable in that direction.");
            return false;
        }

        var data = atlas.GetAtlasData(atlasSlot.Itemstack!);
        // When both a constellation and a celestial object come back, the constellation wins. A
        // constellation with no EclipticPosition is stored at RA 0, Dec 0.
        bool added = constellation != null
            ? data.TryAdd(new AtlasEntry
            {
                Code = constellation.Code, IsConstellation = true,
                RightAscensionHours = constellation.EclipticPosition?.Ra ?? 0,
                DeclinationDegrees = constellation.EclipticPosition?.Dec ?? 0
            })
            : data.TryAdd(new AtlasEntry
            {
                Code = celestial!.Code, IsConstellation = false,
                RightAscensionHours = celestial.RightAscensionHours,
                DeclinationDegrees = celestial.DeclinationDegrees
            });

        if (added)
        {
            // Save runs before SendSave, which sends whatever the stack's "atlasData" attribute
            // holds at that moment.
            data.Save(atlasSlot.Itemstack!);
            atlasSlot.MarkDirty();
            SendSave(capi, byEntity, atlasSlot);
            capi.World.Player.ShowChatNotification("[AdAstra] Recorded in atlas.");
        }
        else
        {
            // A false TryAdd leaves the stack untouched, so nothing is saved or sent.
            capi.World.Player.ShowChatNotification("[AdAstra] Atlas is full or already recorded.");
        }
        return added;
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel,
        EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // This is set before the early returns, so the click is claimed on both sides and on
        // repeat events, even when this method does nothing else.
        handling = EnumHandHandling.PreventDefault;
        if (!firstEvent || api is not ICoreClientAPI capi || byEntity is not EntityPlayer)
            return;
        if (slot.Itemstack == null) return;

        // Right-click: review / manage the atlas.
        if (!byEntity.Controls.Sneak)
        {
            if (HasListGui)
            {
                var data = GetAtlasData(slot.Itemstack);
                // The save callback writes this same data object back through the slot captured
                // here, then marks that slot dirty and sends it.
                new AtlasGuiDialog(capi, data, slot.Itemstack.GetName(),
                    () => { data.Save(slot.Itemstack); slot.MarkDirty(); SendSave(capi, byEntity, slot); }).TryOpen();
            }
            // Returns whether or not a dialog opened, so a plain right-click never records. On a
            // tier with HasListGui false it does nothing.
            return;
        }

        var sys = api.ModLoader.GetModSystem<AdAstraModSystem>();
        if (sys == null) return;

        if (IsDaytime(capi, byEntity))
        {
            capi.World.Player.ShowChatNotification("[AdAstra] Stars aren't visible during the day.");
            return;
        }

        var view = byEntity.Pos.GetViewVector();
        if (view.Y < 0f)
        {
            capi.World.Player.ShowChatNotification("[AdAstra] That's below the horizon.");
            return;
        }

        var (constellation, celestial) =
            sys.FindNearestAtlasTarget(view, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z);
        if (constellation == null && celestial == null)
        {
            capi.World.Player.ShowChatNotification("[AdAstra] Nothing notable in that direction.");
            return;
        }

        // Same recording steps as TryRecordTarget, using the click's own slot.
        var atlasData = GetAtlasData(slot.Itemstack);
        bool added = constellation != null
            ? atlasData.TryAdd(new AtlasEntry
            {
                Code = constellation.Code, IsConstellation = true,
                RightAscensionHours = constellation.EclipticPosition?.Ra ?? 0,
                DeclinationDegrees = constellation.EclipticPosition?.Dec ?? 0
            })
            : atlasData.TryAdd(new AtlasEntry
            {
                Code = celestial!.Code, IsConstellation = false,
                RightAscensionHours = celestial.RightAscensionHours,
                DeclinationDegrees = celestial.DeclinationDegrees
            });

        if (added)
        {
            atlasData.Save(slot.Itemstack);
            slot.MarkDirty();
            SendSave(capi, byEntity, slot);
            capi.World.Player.ShowChatNotification("[AdAstra] Recorded in atlas.");
        }
        else
        {
            capi.World.Player.ShowChatNotification("[AdAstra] Atlas is full or already recorded.");
        }
    }

    /// <summary>
    /// Returning true keeps the held interaction running; all the work is done in
    /// OnHeldInteractStart.
    /// </summary>
    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
        BlockSelection? blockSel, EntitySelection? entitySel) => true;

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        if (inSlot.Itemstack == null) return;
        var data = GetAtlasData(inSlot.Itemstack);

        // E.g. a paper atlas (total unlimited, 12 stars, 4 constellations) shows "Stars: n / 12"
        // and "Constellations: n / 4". A primitive atlas (total 1) shows only "Entries: n / 1".
        if (MaxTotal != int.MaxValue)
            dsc.AppendLine($"Entries: {data.TotalCount} / {MaxTotal}");
        else
        {
            if (MaxStars != int.MaxValue)
                dsc.AppendLine($"Stars: {data.StarCount} / {MaxStars}");
            if (MaxConstellations != int.MaxValue)
                dsc.AppendLine($"Constellations: {data.ConstellationCount} / {MaxConstellations}");
        }
        foreach (var entry in data.Entries)
        {
            // A missing or empty player-given name falls back to the entry's code.
            string name = string.IsNullOrEmpty(entry.PlayerName) ? entry.Code : entry.PlayerName;
            dsc.AppendLine(entry.IsConstellation ? "  * " + name + "  (constellation)" : "  * " + name);
        }
        if (!string.IsNullOrEmpty(data.Note))
            dsc.AppendLine($"Note: {data.Note}");
    }
}
