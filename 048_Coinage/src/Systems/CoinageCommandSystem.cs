using System;
using System.IO;
using System.Linq;
using Coinage.Database;
using Coinage.Items;
using Coinage.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace Coinage.Systems;

/// <summary>
/// Handles all command registration and processing for the Coinage mod.
/// </summary>
internal class CoinageCommandSystem : ModSystem
{
    private ICoreAPI _api = null!;

    /// <summary>
    /// Loads on both sides because the client registers the export command and the server registers
    /// the admin commands, each under the same "coin" root.
    /// </summary>
    public override bool ShouldLoad(EnumAppSide forSide) => true;

    /// <summary>
    /// Client Command: `/coin export`
    /// Exports the coin shape to Json
    /// </summary>
    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        _api = api;

        // We cast to ICoreAPI here as nothing in StartCLientSide is particularly platform-specific
        ((ICoreAPI)api).ChatCommands.Create("coin")
            .RequiresPlayer()
            .BeginSubCommand("export")
                .WithDescription(LangUtils.Get("cmd-desc-export"))
                .HandleWith(HandleExportCoin)
            .EndSubCommand();
    }

    /// <summary>
    /// Server Command: `/coin`
    /// Lists, deletes and gives coin types from the database
    /// Privileges: `controlserver`
    /// </summary>
    public override void StartServerSide(ICoreServerAPI api)
    {
        base.StartServerSide(api);
        _api = api;

        // We cast to ICoreAPI here as nothing in StartServerSide is particularly platform-specific
        ((ICoreAPI)api).ChatCommands.Create("coin")
            .RequiresPlayer()
            .RequiresPrivilege(Privilege.controlserver)
            .BeginSubCommand("list")
                .WithDescription(LangUtils.Get("cmd-desc-list"))
                .WithArgs([new IntArgParser("page", 1, int.MaxValue, 1)])
                .HandleWith(HandleListCoins)
            .EndSubCommand()
            .BeginSubCommand("delete")
                .WithDescription(LangUtils.Get("cmd-desc-delete"))
                .WithArgs([new IntArgParser("id", 0, int.MaxValue, -1, true)])
                .HandleWith(HandleDeleteCoin)
            .EndSubCommand()
            .BeginSubCommand("give")
                .WithDescription(LangUtils.Get("cmd-desc-give"))
                .WithArgs([new WordArgParser("type", true), new IntArgParser("coinId", 0, int.MaxValue, -1, true), new IntArgParser("count", 1, 100, 1)])
                .HandleWith(HandleGiveCoin)
            .EndSubCommand();
    }

#region Client-Side Commands

    private TextCommandResult HandleExportCoin(TextCommandCallingArgs args)
    {
        var modSys = _api.ModLoader.GetModSystem<CoinageModSystem>();
        var activeSlot = args.Caller.Player.InventoryManager.ActiveHotbarSlot;

        // Remember kids, if/ if not statements are cheap :)
        if (activeSlot?.Itemstack?.Collectible is not ItemCoin coinItem)
            return new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = LangUtils.Get("cmd-error-hold-coin") };

        // A coin item can lack a coin type id, so this stops with an error and no message rather
        // than looking up a missing type.
        long? coinId = ItemCoin.GetCoinTypeId(activeSlot.Itemstack);
        if (coinId is null)
            return new TextCommandResult { Status = EnumCommandStatus.Error };

        // A held stack can carry the id of a type that has since been deleted, so a missing type
        // stops with a not-found error.
        var coin = modSys.GetCoinType(coinId.Value);
        if (coin is null)
            return new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = LangUtils.Get("cmd-fail-coinnotfound", coinId.Value) };

        var shape = coinItem.GenShape(activeSlot.Itemstack);

        // Since the game no longer does this during serialization, we reorganize the faces into the standard, non-empty dict normal shape files use
        shape.WalkElements("*", el =>
        {
            // FacesResolved is read by index, so the order north, east, south, west, up, down must
            // match the resolved array or faces land on the wrong sides.
            el.Faces = new()
            {
                ["north"] = el.FacesResolved[0],
                ["east"] = el.FacesResolved[1],
                ["south"] = el.FacesResolved[2],
                ["west"] = el.FacesResolved[3],
                ["up"] = el.FacesResolved[4],
                ["down"] = el.FacesResolved[5],
            };
        });

        // We need to serialize to create a valid shape file (no any type control stuff when using JsonUtil), and we can't use this without some definition
        string json = JsonConvert.SerializeObject(shape, new JsonSerializerSettings
        {
            Formatting = Newtonsoft.Json.Formatting.Indented,
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = [],
        });

        // The file name depends only on the coin type id, so two held coins of the same type map
        // to one file.
        string outputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"coinshape-{coin.Id}.json");

        // An existing file is never overwritten, so exporting the same type again returns an error
        // until the file is moved or deleted.
        if (File.Exists(outputPath))
        {
            return new TextCommandResult
            {
                Status = EnumCommandStatus.Error,
                StatusMessage = LangUtils.Get("cmd-export-fail-already-exists", outputPath)
            };
        }

        File.WriteAllText(outputPath, json);

        return new TextCommandResult
        {
            Status = EnumCommandStatus.Success,
            StatusMessage = LangUtils.Get("cmd-export-success", coin.Name, outputPath)
        };
    }
#endregion

#region Server-Side Commands
    /// <summary>
    /// Handles the logic for listing all registered coins.
    /// </summary>
    private TextCommandResult HandleListCoins(TextCommandCallingArgs args)
    {
        // The parser allows 1 to int.MaxValue and defaults to 1, so page is never below 1 here.
        int page = Convert.ToInt32(args.Parsers[0].GetValue());
        CoinTypeDB coinTypeDB = _api.ModLoader.GetModSystem<CoinageModSystem>().CoinTypeDB;

        // Pagination controls
        int totalCoins = coinTypeDB.CountCoinTypes();
        // With 8 per page, 17 coin types give Math.Ceiling(17 / 8.0) = 3 pages, and page 3 holds
        // one entry.
        int pageSize = 8;
        int totalPages = (int)Math.Ceiling(totalCoins / (double)pageSize);

        // Zero coin types give zero pages, so even page 1 is reported as invalid and the message
        // shows 0 pages.
        if (page > totalPages || totalPages == 0)
            return new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = LangUtils.Get("cmd-error-invalid-page", totalPages) };

        // Page 2 skips (2 - 1) * 8 = 8 entries and takes the next 8.
        var coinEntities = coinTypeDB.GetCoinTypes((page - 1) * pageSize, pageSize);

        // The no-entries text still covers a page emptied by a deletion made after the count was
        // taken.
        string coinList = coinEntities != null && coinEntities.Any()
            ? string.Join("\n", coinEntities.Select(ct => LangUtils.Get("cmd-list-entry", ct.Id, ct.Name, ct.CreatedBy ?? "unknown")))
            : LangUtils.Get("cmd-list-no-entries");

        string title = LangUtils.Get("cmd-list-title");
        string pageInfo = LangUtils.Get("cmd-list-pages", page, totalPages);

        string controls = string.Empty;
        if (totalPages > 1)
        {
            // Page 1 shows only next and the last page only prev; pages in between show both,
            // separated by a bar.
            if (page == 1)
                controls = LangUtils.Get("cmd-list-next", page + 1);
            else if (page == totalPages)
                controls = LangUtils.Get("cmd-list-prev", page - 1);
            else
                controls = $"{LangUtils.Get("cmd-list-prev", page - 1)} | {LangUtils.Get("cmd-list-next", page + 1)}";
        }

        string pageFooter = string.IsNullOrEmpty(controls) ? pageInfo : $"{pageInfo}   {controls}";

        return new TextCommandResult
        {
            Status = EnumCommandStatus.Success,
            StatusMessage = $"<br>{title}<br>{coinList}<br>{pageFooter}"
        };
    }

    /// <summary>
    /// Handles the logic for deleting a coin type.
    /// </summary>
    private TextCommandResult HandleDeleteCoin(TextCommandCallingArgs args)
    {
        int coinId = Convert.ToInt32(args.Parsers[0].GetValue());
        CoinTypeDB coindb = _api.ModLoader.GetModSystem<CoinageModSystem>().CoinTypeDB;
        // The type is fetched before deletion so its name can still go in the success message.
        Database.Entities.CoinType? coinType = coindb.GetCoinType(coinId);

        if (coinType is null)
            return new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = LangUtils.Get("cmd-fail-coinnotfound", coinId) };

        // A type that exists can still fail to delete, and that case gets its own message apart
        // from not-found.
        if (coindb.DeleteCoinType(coinId) == false)
            return new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = LangUtils.Get("cmd-delete-fail", coinId) };

        return new TextCommandResult { Status = EnumCommandStatus.Success, StatusMessage = LangUtils.Get("cmd-delete-success", coinId, coinType.Name) };
    }

    private TextCommandResult HandleGiveCoin(TextCommandCallingArgs args)
    {
        // The type word picks the item code coinage:coin-{type}, so a word with no matching item
        // fails at the item lookup.
        string coinType = args.Parsers[0].GetValue().ToString()!;
        int coinId = Convert.ToInt32(args.Parsers[1].GetValue());
        // Count is limited to 1 through 100 by its parser and defaults to 1.
        int amount = Convert.ToInt32(args.Parsers[2].GetValue());

        Database.Entities.CoinType? coin = _api.ModLoader.GetModSystem<CoinageModSystem>().GetCoinType(coinId);

        if (coin is null)
            return new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = LangUtils.Get("cmd-fail-coinnotfound", coinId) };

        var item = _api.World.GetItem(new AssetLocation($"coinage:coin-{coinType}"));

        if (item is null)
            return new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = LangUtils.Get("cmd-give-fail-type", coinType) };

        // Create the coin with the specified type
        var coinStack = new ItemStack(item, amount);
        // This attribute key ties the stack to a coin type; it has to be the key the coin item
        // reads its type id from, or the stack carries no type.
        coinStack.Attributes.SetLong("coinType", coinId);

        // Add it to the player's inventory
        if (!args.Caller.Player.InventoryManager.TryGiveItemstack(coinStack, true))
            return new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = LangUtils.Get("cmd-give-fail-invfull") };

        return new TextCommandResult { Status = EnumCommandStatus.Success, StatusMessage = LangUtils.Get("cmd-give-success", amount, coin.Name) };
    }
#endregion
}
