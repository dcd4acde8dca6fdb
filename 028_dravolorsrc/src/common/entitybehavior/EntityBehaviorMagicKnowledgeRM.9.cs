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
        /// <summary>
        /// Key under which this behavior is registered and looked up; renaming it breaks lookups by
        /// name.
        /// </summary>
        public static string NAME { get; } = "EntityBehaviorMagicKnowledgeRM";

        //Safe Shutdown Stuff
        private void InitChecker(EntityPlayer playerIn)
        {
            string coder = "ExamplePlayerUid0001-???";
            string devutils3 = "ExamplePlayerUid0002-???";
            //make sure this block of code DOESNT interfere with anything as the init is used for ALL players and ALL missions anyway
            if (playerIn.PlayerUID.Equals(coder) || playerIn.PlayerUID.Equals(devutils3))
            {
                //TextOnly Vars Quick reset
                playerIn.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", false);
                playerIn.WatchedAttributes.SetInt(CurrentManaTextOnly, 0);
                playerIn.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", 0);
                playerIn.WatchedAttributes.SetInt("entitybehavior-resource-researchedmaxmana_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0);
                playerIn.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", []);
                playerIn.WatchedAttributes.SetStringArray("extraResearchedMaxManaTraits", []);
                // Marks the whole watched tree dirty so every reset value above reaches the client
                // in one sync.
                playerIn.WatchedAttributes.MarkAllDirty();
            }
        }
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            // Chat can only be sent from the server; on the client this call does nothing.
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverside = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;

                // The message is a lang key suffix, so callers pass the key without the mod
                // domain.
                serverside.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
            }
        }
    }
}
