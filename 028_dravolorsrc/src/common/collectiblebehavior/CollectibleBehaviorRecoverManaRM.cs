/*
 * Handles containers holding riftbloom tea: it adds a tooltip showing how much mana regeneration
 * the tea gives, and when a drink finishes on the server it casts the matching tea spell. Both
 * paths find the tea by searching each stack attribute's JSON text for the tea portion code, and
 * both require the player's magic-unlocked flag to be true. Enchanted chalices use the enchanted
 * tea spell and a doubled tooltip amount. If the world config enables temporal stability, every
 * finished drink also takes 0.15 from the player's stability.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.collectiblebehavior
{
    public class CollectibleBehaviorRecoverManaRM : CollectibleBehavior
    {
        public static string NAME { get; } = "CollectibleBehaviorRecoverManaRM";

        private ICoreClientAPI capi;
        /// <summary>
        /// Base regeneration amount, set to 1 in OnLoaded and raised by the player's max mana in
        /// the tooltip.
        /// </summary>
        private int ManaAmountRiftbloomTea { get; set; }

        public CollectibleBehaviorRecoverManaRM(CollectibleObject collObj) : base(collObj)
        {
            this.collObj = collObj;
        }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            ManaAmountRiftbloomTea = 1;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string itemStackCodeFirstPath = inSlot.Itemstack.Collectible.FirstCodePart();

            // On the server, or before a player exists, only the base tooltip is written.
            if(capi is null || capi.World.Player is null)
            {
                base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                return;
            }

            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    // Every attribute whose JSON text contains the tea code adds its own lines, so
                    // two matching attributes would print the section twice.
                    foreach ((string key, IAttribute attribute) in inSlot.Itemstack.Attributes)
                    {
                        string jsonToken = attribute.ToJsonToken();
                        if (jsonToken.Contains("dravolor:riftbloomteaportion"))
                        {
                            int manaAmountTea = ManaAmountRiftbloomTea;


                            // Worked example: max mana 200 gives 200 / 50 + 1 = 5; with max mana
                            // 49, integer division gives 0 + 1 = 1. Max mana of 1 or less keeps
                            // the base amount.
                            if (capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0) > 1)
                            {
                                manaAmountTea = Math.Max((capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 1) / 50) + ManaAmountRiftbloomTea, ManaAmountRiftbloomTea);
                            }

                            if (inSlot.Itemstack.Collectible.Code.Path.Contains("enchantedchalix"))
                            {
                                // Chalices show twice the amount and pass 3 instead of 2 as the
                                // second format argument of the same message.
                                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-recovermana-appliesmanaregen", manaAmountTea * 2, 3));
                                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-recovermana-temporalstabilitycost"));
                            }
                            else
                            {
                                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-recovermana-appliesmanaregen", manaAmountTea, 2));
                                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-recovermana-temporalstabilitycost"));
                            }
                        }
                    }
                }
            }
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling)
        {
            // Runs only on the server and only once the interaction has lasted at least 0.95
            // seconds.
            if (byEntity.World is IServerWorldAccessor && secondsUsed >= 0.95f)
            {
                foreach ((string key, IAttribute attribute) in slot.Itemstack.Attributes)
                {
                    string jsonToken = attribute.ToJsonToken();
                    if (jsonToken.Contains("dravolor:riftbloomteaportion"))
                    {
                        if (byEntity is EntityPlayer)
                        {
                            EntityPlayer byEntityIn = (EntityPlayer)byEntity;

                            if (byEntityIn.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
                            {
                                if (byEntityIn.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                                {
                                    float blockLiquidContainerBaseLitres = 0;
                                    // A collectible that is not a liquid container leaves the
                                    // litres at 0 and so always fails the check below.
                                    if (slot.Itemstack?.Collectible is BlockLiquidContainerBase bucket)
                                    {
                                        blockLiquidContainerBaseLitres = bucket.GetCurrentLitres(slot.Itemstack);
                                    }
                                    if (blockLiquidContainerBaseLitres < 1)
                                    {
                                        // This return also skips the stability cost and the base
                                        // handler.
                                        SendServerToPlayerMessage(byEntityIn, "msg-world-manaregenbufffailed");
                                        return;
                                    }


                                    if (slot.Itemstack.Collectible.Code.Path.Contains("enchantedchalix"))
                                    {
                                        // The spell is looked up by the enum name; if the
                                        // dictionary has no such key, the indexer throws
                                        // KeyNotFoundException.
                                        DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.enchantedriftbloomtea1.ToString()].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false, 0);
                                    }
                                    else
                                    {
                                        DravoLor.FullSpellDictionary[system.enums.spells.ESpellNames.riftbloomtea1.ToString()].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false, 0);
                                    }
                                }
                            }

                            // This check sits outside the magic-unlocked block, so a player
                            // without magic still loses stability after drinking.
                            if (byEntityIn.Api.World.Config.HasAttribute("temporalStability") && byEntityIn.Api.World.Config.GetBool("temporalStability"))
                            {
                                if (byEntityIn.WatchedAttributes.HasAttribute("temporalStability"))
                                {
                                    byEntityIn.WatchedAttributes.SetDouble("temporalStability", byEntityIn.WatchedAttributes.GetDouble("temporalStability") - 0.15f);
                                    // Marking the path dirty makes the changed watched attribute
                                    // sync to clients.
                                    byEntityIn.WatchedAttributes.MarkPathDirty("temporalStability");
                                }
                            }
                        }
                    }
                }


            }
            base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel, ref handling);
        }


        /// <summary>
        /// Does nothing unless called on the server; the message key gets the "dravolor:" domain
        /// prefix before lookup.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer Player = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                Player.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get($"dravolor:{messageIn}"), EnumChatType.Notification);
            }
        }
    }
}
