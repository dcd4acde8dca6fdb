/*
 * A readable book item that grants training XP when used. Shift plus right-click keeps the normal
 * book behaviour; a plain right-click is handled on the server, where the item's own code is
 * looked up as a book XP source, the XP is awarded through TrainingSystem, one copy is used up
 * unless configured otherwise, and a writing sound plays.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;

namespace ProgressionFramework.Training;

public class ItemTrainingBook : ItemBook
{
    public override void OnHeldInteractStart(
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool firstEvent,
        ref EnumHandHandling handling)
    {
        if (byEntity.Controls.ShiftKey)
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            return;
        }

        // The client only marks the interaction as handled and returns without calling base, so
        // the normal book action does not run; the effect happens on the server.
        if (byEntity.World.Side != EnumAppSide.Server)
        {
            handling = EnumHandHandling.PreventDefault;
            return;
        }

        var player = byEntity as EntityPlayer;
        if (player == null) return;

        var serverPlayer = byEntity.World.PlayerByUid(player.PlayerUID) as IServerPlayer;
        if (serverPlayer == null) return;

        var trainingSystem = byEntity.World.Api.ModLoader.GetModSystem<TrainingSystem>(true);
        if (trainingSystem == null) return;

        string itemCode = Code.ToString();
        var xpSource = trainingSystem.GetBookXpSource(itemCode);

        // An item of this class that has no matching book XP source shows an error and is not
        // consumed.
        if (xpSource == null)
        {
            serverPlayer.SendIngameError("notrainingbook", Lang.Get("progressionframework:trainingbook-nosource"));
            return;
        }

        trainingSystem.AwardXP(serverPlayer, xpSource.Training, xpSource.Xp);

        // Reads the collectible's trainingBook.consumeOnRead attribute, defaulting to true when
        // the attribute or any part of its path is missing.
        var consumeOnRead = slot.Itemstack?.Collectible?.Attributes?["trainingBook"]?["consumeOnRead"].AsBool(true) ?? true;
        if (consumeOnRead)
        {
            slot.TakeOut(1);
            slot.MarkDirty();
        }

        byEntity.World.PlaySoundAt(new AssetLocation("sounds/effect/writing"), byEntity, null, true, 32f, 1f);

        handling = EnumHandHandling.PreventDefault;
    }

    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot? inSlot)
    {
        return ArrayExtensions.Append(new WorldInteraction[]
        {
            new WorldInteraction
            {
                ActionLangCode = "progressionframework:heldhelp-readtolearn",
                MouseButton = EnumMouseButton.Right
            }
        },
        base.GetHeldInteractionHelp(inSlot));
    }
}
