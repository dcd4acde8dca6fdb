/*
 * Makes an item that gives the role with code "vol" to a player who holds right-click on it for
 * three seconds, and records that player in the stack's "owner" attribute. When the interaction
 * starts, the client explains what will happen. OnHeldInteractStep keeps the hold going until the
 * time is up. On release, the server calls GiveRoleForNewOwner. That method first moves the
 * previous owner into "prevOwner" and resets them to the server's default role, then gives the new
 * owner the role and overwrites "owner". Each role change is applied only when the player's
 * current role passes EqualLevel against the target role. The tooltip shows the same two
 * attributes.
 */
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.Server;

namespace CharselItem
{
    public class ItemVolnya : Item
    {
        /// <summary>
        /// Hold time in seconds, shared by Step, Stop and the prompt text, which therefore reads 3.
        /// </summary>
        private readonly int _secondsToUse = 3;

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            dsc.Append('\n');
            dsc.Append("Документ, который при применении дает вам все права вольного.");
            dsc.Append('\n');
            dsc.Append('\n');
            
            string? owner = inSlot.Itemstack.Attributes.GetString("owner");
            // With no owner, the tooltip ends here and the previous owner is not shown either.
            if (string.IsNullOrEmpty(owner))
            {
                dsc.Append("Владелец отсутствует");
                return;
            }
            
            dsc.Append("Владелец: ");
            // The name is wrapped in a font tag so that the tooltip shows it colored and enlarged.
            dsc.Append($"<font color=\"#{"ffafcc"}\" size=\"18\">{owner}</font>");
            
            string? prevOwner = inSlot.Itemstack.Attributes.GetString("prevOwner");
            if (string.IsNullOrEmpty(prevOwner))
            {
                return;
            }

            dsc.Append('\n');
            dsc.Append("Прошлый владелец: ");
            dsc.Append($"<font color=\"#{"E1D6E7"}\" size=\"18\">{prevOwner}</font>");
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity,
                BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Set before any check, so non-player entities still get the default interaction
            // suppressed.
            handling = EnumHandHandling.PreventDefault;
            if (byEntity is not EntityPlayer playerEntity)
            {
                return;
            }

            string? owner = slot.Itemstack.Attributes.GetString("owner");
            // The comparison uses the player name, the same value stored in "owner", so the
            // current owner is rejected and handling falls back to NotHandled.
            if (playerEntity.Player.PlayerName == owner)
            {
                ShowErrMsg("Вы уже владелец");
                handling = EnumHandHandling.NotHandled;
                return;
            }

            string msg = string.IsNullOrEmpty(owner) ? 
                $"Не имеет владельца, удерживайте {_secondsToUse} секунды, чтобы стать новым владельцем" : 
                $"Владелец: {owner}, для смены владельца удерживайте {_secondsToUse} секунды";
            ShowMsg(msg);
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot,
            EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Release before the hold time ends changes nothing, for example 2.5 seconds against
            // 3.
            if (secondsUsed < _secondsToUse)
            {
                return;
            }

            if (byEntity is not EntityPlayer playerEntity)
            {
                return;
            }

            // Roles and attributes are changed only on the server, not on the client.
            if (api is not ICoreServerAPI serverApi)
            {
                return;
            }

            GiveRoleForNewOwner(serverApi, playerEntity.Player, slot);
        }

        /// <summary>
        /// "owner" is read here as the previous owner. Nothing happens if it is empty or equals the
        /// player now taking the item.
        /// </summary>
        private void RevokeRoleFromOldOwner(ICoreServerAPI sapi, string currPlayerName, ItemSlot slot)
        {
            string? prevOwner = slot.Itemstack.Attributes.GetString("owner");
            if (string.IsNullOrEmpty(prevOwner))
            {
                return;
            }

            if (currPlayerName == prevOwner)
            {
                return;
            }

            // Меняем prevOwner
            slot.Itemstack.Attributes["prevOwner"] = new StringAttribute(prevOwner);

            // Убираем роль, если игрок на сервере
            if (sapi.PlayerData.GetPlayerDataByLastKnownName(prevOwner) is not ServerPlayerData playerData)
            {
                return;
            }

            // The default role is found by the configured code. If it is missing, the old owner
            // keeps their role, but "prevOwner" has already been updated above.
            IPlayerRole? roleDefault = 
                sapi.Server.Config.Roles.FirstOrDefault(r => r.Code == sapi.Server.Config.DefaultRoleCode);
            if (roleDefault == null)
            {
                return;
            }
            GiveRoleIfEqualLevelPrivilege(sapi, playerData, (PlayerRole)roleDefault);
        }

        private void GiveRoleForNewOwner(ICoreServerAPI sapi, IPlayer player, ItemSlot slot)
        {
            // If the role "vol" is missing, the document keeps its old owner, and the old owner
            // keeps their role.
            if (sapi.PlayerData.GetPlayerDataByUid(player.PlayerUID) is not ServerPlayerData playerData)
            {
                return;
            }
            
            IPlayerRole? roleVol = sapi.Server.Config.Roles.FirstOrDefault(role => role.Code == "vol");
            if (roleVol == null)
            {
                sapi.Logger.Error("[charselitem] [volnya] Роль вольный для выдачи не найдена");
                if (player is IServerPlayer serverPlayer)
                {
                    serverPlayer.SendIngameError("1", "Роль вольный для выдачи не найдена");
                }
                return;
            }

            // The old owner must be handled first, because it reads "owner" before it is
            // overwritten below.
            RevokeRoleFromOldOwner(sapi, player.PlayerName, slot);
            // "owner" is overwritten below even when EqualLevel blocks the role change for the new
            // player.
            GiveRoleIfEqualLevelPrivilege(sapi, playerData, (PlayerRole)roleVol);

            // The last known name is stored because RevokeRoleFromOldOwner later finds the old
            // owner by that name.
            slot.Itemstack.Attributes["owner"] = new StringAttribute(playerData.LastKnownPlayername);
            // Syncs the changed attributes so that clients' tooltips show the new owner.
            slot.MarkDirty();

            sapi.Logger.Audit($"[charselitem] [volnya] Использована вольная игроком {playerData.LastKnownPlayername}");
        }

        private void GiveRoleIfEqualLevelPrivilege(ICoreServerAPI sapi, ServerPlayerData playerData, PlayerRole givenRole)
        {
            // playerRole - роль, записанная в playerdata.json
            IPlayerRole? playerRole = 
                sapi.Server.Config.Roles.FirstOrDefault(r => r.Code == playerData.RoleCode);
            // A role code that is not in the server config leaves the player's role unchanged.
            if (playerRole == null)
            {
                return;
            }

            // Roles that fail EqualLevel against the given role are left as they are, and no audit
            // entry is written.
            if (!playerRole.EqualLevel(givenRole))
            {
                return;
            }

            playerData.SetRole(givenRole);
            sapi.Logger.Audit($"[charselitem] [volnya] " +
                $"Изменeна роль: {givenRole.Code} через вольную, " +
                $"у игрока: {playerData.LastKnownPlayername}, " +
                $"предыдущая роль: {playerRole.Code}");
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot,
            EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Returning false once the hold reaches 3 seconds ends the interaction, and
            // OnHeldInteractStop then sees secondsUsed of at least 3.
            return secondsUsed < _secondsToUse;
        }

        private void ShowMsg(string msg)
        {
            // Messages are shown only on the client; on the server these helpers do nothing.
            if (api is not ICoreClientAPI capi)
            {
                return;
            }
            capi.ShowChatMessage(msg);
        }

        private void ShowErrMsg(string msg)
        {
            if (api is not ICoreClientAPI capi)
            {
                return;
            }
            capi.TriggerIngameError(this, "1", msg);
        }
    }
}
