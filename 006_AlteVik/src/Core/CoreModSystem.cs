/*
 * Sets up the mod on both sides. Start loads the server config, registers the config network
 * channel and applies Harmony patches once per process, with a count of live instances. The asset
 * hooks hand off to the loader and finalizer, then merge duplicate creative tab lists. On the
 * server, each player who starts playing is sent the config as JSON over that channel, and the
 * client replaces its static ServerConfig with the copy it receives. The client also adds
 * transform editor contexts, a bnb debug command, and an event-bus handler that reads and writes
 * custom transforms on the held item's collectible.
 */
using AlteVik.Shared.Config;
using AlteVik.Shared.Util;
using AlteVik.Features.Debug;
using AlteVik.Systems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;

namespace AlteVik.Core;

public sealed class CoreModSystem : ModSystem
{
    /// <summary>
    /// The current config file. The other two file names are read only to import the ingot display
    /// capacity when this file does not contain it.
    /// </summary>
    private const string NewConfigFileName = "altevik.server.json";
    private const string LibraryConfigFileName = "selvario.server.json";
    private const string LegacyConfigFileName = "talvorix.server.json";
    private const string ConfigNetworkChannelCode = "altevik-config";

    /// <summary>
    /// Static, so other code reads one shared copy. On a client, it is replaced by the copy
    /// received from the server.
    /// </summary>
    public static AlteVikServerConfig ServerConfig { get; private set; } = new();

    /// <summary>
    /// Attribute names that OnCustomTransformEditorEvent handles, matched case-insensitively. Any
    /// other target is left to the default editor handling. The set mirrors the names registered in
    /// StartClientSide.
    /// </summary>
    private static readonly HashSet<string> CustomTransformEditorTargets = new(StringComparer.OrdinalIgnoreCase)
    {
        "onToolDisplayTransform",
        "inDrawerTransform",
        "onWorkbenchToolRackTransform",
        "onProduceBinTransform",
        "onProduceRackTransform",
        "onProduceStallTransform",
        "onLittleThingsTransform"
    };

    /// <summary>
    /// The Harmony instance, the patch flag and the instance count are shared by every
    /// CoreModSystem instance, such as a client and a server in one process. This lock guards them
    /// so that patching happens once and unpatching waits for the last Dispose.
    /// </summary>
    private static readonly object HarmonyInitLock = new();
    private static Harmony? sharedHarmony;
    private static bool sharedPatchAllApplied;
    private static int activeInstanceCount;

    private ICoreServerAPI? sapi;
    private ICoreClientAPI? capi;
    private IServerNetworkChannel? serverConfigChannel;
    private IClientNetworkChannel? clientConfigChannel;
    private GuiDialogBnbDebugEditor? debugEditorDialog;
    private Harmony? harmony;

    public override void StartPre(ICoreAPI api)
    {
        base.StartPre(api);
        BnbRegistrations.RegisterAll(api);
    }

    public override void Start(ICoreAPI api)
    {
        // Paired with the decrement in Dispose. The count decides which Dispose unpatches.
        System.Threading.Interlocked.Increment(ref activeInstanceCount);
        api.Logger.Notification("[AlteVik.Code] Loaded");
        ServerConfig = LoadServerConfig(api);
        // The channel and its message type are registered here in Start, because StartClientSide
        // and StartServerSide look the channel up by code with GetChannel.
        api.Network.RegisterChannel(ConfigNetworkChannelCode)
            .RegisterMessageType<ServerConfigSyncPacket>();

        lock (HarmonyInitLock)
        {
            if (sharedHarmony == null)
            {
                sharedHarmony = new Harmony("altevik.code.core");
            }
            harmony = sharedHarmony;

            // The flag is set only after PatchAll succeeds. After an exception, the next
            // instance's Start tries PatchAll again.
            if (!sharedPatchAllApplied)
            {
                try
                {
                    sharedHarmony.PatchAll();
                    sharedPatchAllApplied = true;
                }
                catch (Exception ex)
                {
                    api.Logger.Error($"[AlteVik.Code] Harmony patch bootstrap failed. Some features may be disabled. {ex}");
                }
            }

            // Runs on every Start while the lock is held, whether or not PatchAll succeeded.
            Features.Compat.StorageControllerCompatSystem.TryApply(api, sharedHarmony);
        }
    }

    public override void AssetsLoaded(ICoreAPI api)
    {
        base.AssetsLoaded(api);
        BnbDataLoader.LoadAssets(api);
    }

    public override void AssetsFinalize(ICoreAPI api)
    {
        BnbDataFinalizer.FinalizeAssets(api);
        // Runs after the finalizer, so it sees the creative stacks as the finalizer left them.
        MergeDuplicateCreativeInventoryStackTabs(api);
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        capi = api;
        clientConfigChannel = api.Network.GetChannel(ConfigNetworkChannelCode)
            .SetMessageHandler<ServerConfigSyncPacket>(OnServerConfigReceived);

        // The handler filters by event name itself, so it receives every event-bus event.
        api.Event.RegisterEventBusListener(OnCustomTransformEditorEvent, 0.5, null);
        // Each registration puts its entry at the front of the editor's list. After these seven
        // calls, "In Little Things" is first and "On Tool Display" is seventh.
        RegisterTransformEditorContext("onToolDisplayTransform", "On Tool Display");
        RegisterTransformEditorContext("inDrawerTransform", "In Drawer");
        RegisterTransformEditorContext("onWorkbenchToolRackTransform", "On Workbench Tool Rack");
        RegisterTransformEditorContext("onProduceBinTransform", "In Produce Bin");
        RegisterTransformEditorContext("onProduceRackTransform", "In Produce Rack");
        RegisterTransformEditorContext("onProduceStallTransform", "In Produce Stall");
        RegisterTransformEditorContext("onLittleThingsTransform", "In Little Things");

        // The debug subcommand toggles the editor: it opens the editor when closed and closes it
        // when open.
        api.ChatCommands
            .Create("bnb")
            .WithDescription("AlteVik debug commands")
            .BeginSubCommand("debug")
                .WithDescription("Open the AlteVik debug editor")
                .RequiresPlayer()
                .HandleWith(OnDebugEditorCommand)
            .EndSubCommand();
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        base.StartServerSide(api);
        sapi = api;
        serverConfigChannel = api.Network.GetChannel(ConfigNetworkChannelCode);
        api.Event.PlayerNowPlaying += OnPlayerNowPlaying;
    }

    public override void Dispose()
    {
        // Only the last instance to be disposed unpatches. Earlier instances drop their Harmony
        // reference and return early without clearing their API and channel fields.
        if (sapi != null)
        {
            sapi.Event.PlayerNowPlaying -= OnPlayerNowPlaying;
        }
        _ = capi;

        lock (HarmonyInitLock)
        {
            harmony = null;
            var remaining = System.Threading.Interlocked.Decrement(ref activeInstanceCount);
            if (remaining > 0)
            {
                base.Dispose();
                return;
            }

            // Removes the patches made under this id. Resetting patchAttempted and the shared
            // fields lets a later Start patch again from scratch.
            sharedHarmony?.UnpatchAll("altevik.code.core");
            Features.Compat.StorageControllerCompatSystem.patchAttempted = false;
            sharedHarmony = null;
            sharedPatchAllApplied = false;
            activeInstanceCount = 0;
        }

        capi = null;
        sapi = null;
        clientConfigChannel = null;
        serverConfigChannel = null;
        base.Dispose();
    }

    private void OnPlayerNowPlaying(IServerPlayer player)
    {
        SendServerConfig(player);
    }

    /// <summary>
    /// Serializes the whole ServerConfig with Json.NET. Nothing is sent if StartServerSide has not
    /// set the channel.
    /// </summary>
    private void SendServerConfig(IServerPlayer player)
    {
        if (serverConfigChannel == null) return;
        var packet = new ServerConfigSyncPacket
        {
            Json = Newtonsoft.Json.JsonConvert.SerializeObject(ServerConfig)
        };
        serverConfigChannel.SendPacket(packet, player);
    }

    /// <summary>
    /// When the JSON is null or fails to parse, the current config is kept. A parse failure is
    /// logged only as a warning.
    /// </summary>
    private void OnServerConfigReceived(ServerConfigSyncPacket packet)
    {
        try
        {
            var config = Newtonsoft.Json.JsonConvert.DeserializeObject<AlteVikServerConfig>(packet.Json);
            if (config == null) return;
            config.EnsureDefaults();
            ServerConfig = config;
            capi?.Logger.Notification("[AlteVik.Code] Synced server config.");
        }
        catch (Exception ex)
        {
            capi?.Logger.Warning($"[AlteVik.Code] Failed to sync server config. {ex.Message}");
        }
    }

    /// <summary>
    /// Searches the editor's static extraTransforms list for the attribute name, ignoring case. A
    /// match is moved to index 0 and keeps its existing title. Otherwise a new entry is inserted at
    /// index 0, so starting again adds no duplicates. Example: [A, X] with X registered becomes [X,
    /// A].
    /// </summary>
    private static void RegisterTransformEditorContext(string attributeName, string title)
    {
        for (var i = 0; i < GuiDialogTransformEditor.extraTransforms.Count; i++)
        {
            var existing = GuiDialogTransformEditor.extraTransforms[i];
            if (!string.Equals(existing.AttributeName, attributeName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            GuiDialogTransformEditor.extraTransforms.RemoveAt(i);
            GuiDialogTransformEditor.extraTransforms.Insert(0, existing);
            return;
        }

        GuiDialogTransformEditor.extraTransforms.Insert(0, new TransformConfig
        {
            AttributeName = attributeName,
            Title = title
        });
    }

    private TextCommandResult OnDebugEditorCommand(TextCommandCallingArgs args)
    {
        if (capi == null)
        {
            return TextCommandResult.Error("Client API unavailable.");
        }

        // The dialog is created once and reused. It is refreshed before the open check, so it is
        // also refreshed when it is about to close.
        debugEditorDialog ??= new GuiDialogBnbDebugEditor(capi);
        debugEditorDialog.RefreshFromContext();
        if (debugEditorDialog.IsOpened())
        {
            debugEditorDialog.TryClose();
            return TextCommandResult.Success("AlteVik debug editor closed.");
        }

        debugEditorDialog.TryOpen();
        return TextCommandResult.Success("AlteVik debug editor opened.");
    }

    /// <summary>
    /// Handles both directions of the transform editor for the targets in
    /// CustomTransformEditorTargets. "ongettransform" fills the tree from the held item's
    /// transform. The other event writes the tree back into the collectible's attributes. Setting
    /// PreventDefault stops the default handling for these targets.
    /// </summary>
    private void OnCustomTransformEditorEvent(string eventName, ref EnumHandling handling, IAttribute data)
    {
        if (eventName != "ongettransform" && eventName != "onsettransform")
        {
            return;
        }

        if (data is not TreeAttribute tree)
        {
            return;
        }

        var target = tree.GetString("target");
        if (string.IsNullOrWhiteSpace(target) || !CustomTransformEditorTargets.Contains(target))
        {
            return;
        }

        // Always works on the item in the player's active hotbar slot. With an empty hand, the
        // event is left alone.
        var active = capi?.World?.Player?.InventoryManager?.ActiveHotbarSlot;
        var collectible = active?.Itemstack?.Collectible;
        if (collectible == null) return;

        if (eventName == "ongettransform")
        {
            // The stack's ItemAttributes are tried first, then the collectible's Attributes. For
            // inDrawerTransform only, DrawerTransformResolver is asked as a last fallback.
            var transform = active?.Itemstack?.ItemAttributes?[target].AsObject<ModelTransform>(null)
                ?? collectible.Attributes?[target].AsObject<ModelTransform>(null);
            if (transform == null && string.Equals(target, "inDrawerTransform", StringComparison.OrdinalIgnoreCase) && active != null)
            {
                transform = DrawerTransformResolver.ResolveWithShelfFallback(active, Array.Empty<string>());
            }

            // If no transform is found, returning here leaves handling unchanged, so the default
            // editor behaviour applies.
            if (transform == null) return;
            transform.ToTreeAttribute(tree);
            tree.SetBool("preventDefault", true);
            handling = EnumHandling.PreventDefault;
            return;
        }

        // Only the collectible's in-memory attributes change here. If the token is not a JSON
        // object, it is replaced by a new object holding just this transform.
        collectible.Attributes ??= new JsonObject(new JObject());
        var root = collectible.Attributes.Token as JObject ?? new JObject();
        collectible.Attributes.Token = root;
        root[target] = JToken.FromObject(ModelTransform.CreateFromTreeAttribute(tree));
        tree.SetBool("preventDefault", true);
        handling = EnumHandling.PreventDefault;
    }

    /// <summary>
    /// Reads the file twice: once as the typed config and once as a TreeAttribute. The second read
    /// shows whether IngotDisplaySlotCapacity is really present, because a typed object cannot tell
    /// a missing key from its default value. A failed typed load falls back to defaults. The result
    /// is always stored back to the file.
    /// </summary>
    private static AlteVikServerConfig LoadServerConfig(ICoreAPI api)
    {
        AlteVikServerConfig config;
        try
        {
            config = api.LoadModConfig<AlteVikServerConfig>(NewConfigFileName) ?? new AlteVikServerConfig();
        }
        catch
        {
            config = new AlteVikServerConfig();
        }

        TreeAttribute? current = null;
        try
        {
            current = api.LoadModConfig<TreeAttribute>(NewConfigFileName);
        }
        catch
        {
        }

        if (current?.HasAttribute("IngotDisplaySlotCapacity") != true)
        {
            TryImportLegacyConfig(api, config);
        }

        config.EnsureDefaults();
        api.StoreModConfig(config, NewConfigFileName);
        return config;
    }

    /// <summary>
    /// The library file is tried first. The legacy file is read only if that import returned false.
    /// </summary>
    private static void TryImportLegacyConfig(ICoreAPI api, AlteVikServerConfig config)
    {
        if (TryImportIngotDisplayCapacity(api, config, LibraryConfigFileName, isLegacy: false))
        {
            return;
        }

        TryImportIngotDisplayCapacity(api, config, LegacyConfigFileName, isLegacy: true);
    }

    /// <summary>
    /// Returns true only when the file loads, contains the key, and the value is above zero.
    /// Example: a capacity of 0 or -3 returns false, so TryImportLegacyConfig moves on to the
    /// legacy file. Any exception also counts as false.
    /// </summary>
    private static bool TryImportIngotDisplayCapacity(ICoreAPI api, AlteVikServerConfig config, string fileName, bool isLegacy)
    {
        try
        {
            var legacy = api.LoadModConfig<TreeAttribute>(fileName);
            if (legacy == null || !legacy.HasAttribute("IngotDisplaySlotCapacity"))
            {
                return false;
            }

            var capacity = legacy.GetInt("IngotDisplaySlotCapacity", config.IngotDisplaySlotCapacity);
            if (capacity <= 0)
            {
                return false;
            }

            config.IngotDisplaySlotCapacity = capacity;
            var sourceLabel = isLegacy ? "legacy ingot display config" : "ingot display config";
            api.Logger.Notification($"[AlteVik.Code] Imported {sourceLabel} from {fileName}.");
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void SaveServerConfig()
    {
        ServerConfig.EnsureDefaults();
        sapi?.StoreModConfig(ServerConfig, NewConfigFileName);
    }

    /// <summary>
    /// Only collectibles in the altevik domain with at least two tab entries are examined. The
    /// array is replaced only when merging made it shorter, so tab-only de-duplication in a list of
    /// unchanged length is discarded.
    /// </summary>
    private static void MergeDuplicateCreativeInventoryStackTabs(ICoreAPI api)
    {
        if (api.World == null)
        {
            return;
        }

        foreach (var collectible in api.World.Collectibles)
        {
            if (collectible?.Code?.Domain != "altevik")
            {
                continue;
            }

            var originalStacks = collectible.CreativeInventoryStacks;
            if (originalStacks == null || originalStacks.Length < 2)
            {
                continue;
            }

            var mergedStacks = MergeCreativeInventoryStackTabs(originalStacks);
            if (mergedStacks.Length != originalStacks.Length)
            {
                collectible.CreativeInventoryStacks = mergedStacks;
            }
        }
    }

    /// <summary>
    /// Entries whose stack lists have the same signature are merged. The first occurrence keeps its
    /// position with de-duplicated tabs, and later ones only add their tabs to it. Null entries are
    /// dropped, and entries without stacks pass through unmerged. Example: [{[a], S}, {[b], S},
    /// {[c], T}] becomes [{[a, b], S}, {[c], T}].
    /// </summary>
    private static CreativeTabAndStackList[] MergeCreativeInventoryStackTabs(CreativeTabAndStackList[] originalStacks)
    {
        var stackIndexesByBody = new Dictionary<string, int>(StringComparer.Ordinal);
        var mergedStacks = new List<CreativeTabAndStackList>(originalStacks.Length);

        foreach (var entry in originalStacks)
        {
            if (entry == null)
            {
                continue;
            }

            if (entry.Stacks == null || entry.Stacks.Length == 0)
            {
                mergedStacks.Add(entry);
                continue;
            }

            var signature = GetCreativeStackListSignature(entry.Stacks);
            if (!stackIndexesByBody.TryGetValue(signature, out var targetIndex))
            {
                stackIndexesByBody[signature] = mergedStacks.Count;
                // A new object is created so that later MergeTabs calls do not change the Tabs of
                // the original entry.
                mergedStacks.Add(new CreativeTabAndStackList
                {
                    Tabs = DistinctTabs(entry.Tabs),
                    Stacks = entry.Stacks
                });
                continue;
            }

            var target = mergedStacks[targetIndex];
            target.Tabs = MergeTabs(target.Tabs, entry.Tabs);
        }

        return mergedStacks.ToArray();
    }

    /// <summary>
    /// Builds one line per stack: type, code, size and compact attribute JSON. Stack order matters,
    /// so the same stacks in a different order give different signatures and are not merged.
    /// </summary>
    private static string GetCreativeStackListSignature(JsonItemStack[] stacks)
    {
        var builder = new StringBuilder();
        foreach (var jsonStack in stacks)
        {
            builder
                .Append(jsonStack.Type)
                .Append('|')
                .Append(jsonStack.Code)
                .Append('|')
                .Append(jsonStack.StackSize)
                .Append('|')
                .Append(jsonStack.Attributes?.Token?.ToString(Newtonsoft.Json.Formatting.None) ?? string.Empty)
                .Append('\n');
        }

        return builder.ToString();
    }

    private static string[] MergeTabs(string[]? first, string[]? second)
    {
        var tabs = new List<string>();
        AddDistinctTabs(tabs, first);
        AddDistinctTabs(tabs, second);
        return tabs.ToArray();
    }

    private static string[] DistinctTabs(string[]? source)
    {
        var tabs = new List<string>();
        AddDistinctTabs(tabs, source);
        return tabs.ToArray();
    }

    /// <summary>
    /// Keeps first-seen order and skips null or whitespace tab names. Duplicates are detected with
    /// case-sensitive string equality.
    /// </summary>
    private static void AddDistinctTabs(List<string> tabs, string[]? source)
    {
        if (source == null)
        {
            return;
        }

        foreach (var tab in source)
        {
            if (!string.IsNullOrWhiteSpace(tab) && !tabs.Contains(tab))
            {
                tabs.Add(tab);
            }
        }
    }
}

/// <summary>
/// Carries the whole config as one JSON string, so the packet needs only a single member.
/// </summary>
[DataContract]
public sealed class ServerConfigSyncPacket
{
    [DataMember(Order = 1)]
    public string Json { get; set; } = string.Empty;
}
