/*
 * Sends a localized notification to one player's general chat, only when running on the server;
 * the message key gets the "dravolor:" domain prefixed before the translation lookup.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using System;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using dravolor.src.system.effects;
using dravolor.src.system.spell;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                // The player is looked up by UID to reach the server-side player object that can
                // send chat; on the client the method does nothing.
                IServerPlayer serverside = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;

                serverside.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
            }
        }
    }
}
