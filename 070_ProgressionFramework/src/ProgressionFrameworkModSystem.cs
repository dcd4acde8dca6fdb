using HarmonyLib;
using ProgressionFramework.Client;
using ProgressionFramework.Quests;
using ProgressionFramework.Training;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace ProgressionFramework;

public class ProgressionFrameworkModSystem : ModSystem
{
    private const string HarmonyId = "progressionframework";
    private Harmony harmony = null!;
    private GuiDialogLedger ledgerDialog = null!;

    public override void Start(ICoreAPI api)
    {
        api.RegisterItemClass("ItemTrainingBook", typeof(Training.ItemTrainingBook));

        api.RegisterEntity("EntityEvolvingTrader", typeof(Trading.EntityEvolvingTrader));

        harmony = new Harmony(HarmonyId);
        // PatchAll applies every Harmony patch in this assembly, including the crafting and
        // dialogue postfixes; Dispose removes them again by the same id.
        // Start runs on both sides of one process; patching twice would run each postfix twice.
        if (!Harmony.HasAnyPatches(HarmonyId)) harmony.PatchAll(typeof(ProgressionFrameworkModSystem).Assembly);
    }

    public override void Dispose()
    {
        // The null check covers a Dispose that runs before Start has created the Harmony instance.
        harmony?.UnpatchAll(HarmonyId);
        base.Dispose();
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        api.Input.RegisterHotKey(
            "progressionframeworkledger",
            Lang.Get("progressionframework:ledger-title"),
            GlKeys.L
        );

        // Both systems are fetched here so the ledger dialog can read training and quest state.
        var training = api.ModLoader.GetModSystem<TrainingSystem>(true);
        var quests = api.ModLoader.GetModSystem<QuestSystem>(true);

        ledgerDialog = new GuiDialogLedger(api, training, quests);
        api.Gui.RegisterDialog(ledgerDialog);
    }
}
