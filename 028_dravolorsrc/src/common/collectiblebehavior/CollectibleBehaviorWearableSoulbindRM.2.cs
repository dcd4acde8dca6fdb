/*
 * Binds an item to one player by writing two attributes onto its stack after the player holds
 * right-click while sneaking for five seconds. OnLoaded reads an optional mana cost and stat
 * modifiers from the item's JSON attributes. A positive cost means every handler first requires
 * the player's magic-unlocked watched attribute to be true. OnHeldInteractStart decides whether
 * the hold begins, OnHeldInteractStep keeps it alive while the player sneaks, stands still and has
 * enough mana, and OnHeldInteractStop calls RunTierConversion once five seconds are reached. That
 * call may swap generic arm, waist or neck gear for a random variant, stamps the binding, and on
 * the client sends particles, mana and achievement packets.
 */
using dravolor.src.common;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;
using Vintagestory.API;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using System.Security.Principal;

namespace dravolor.src.common.collectiblebehavior {
    public class CollectibleBehaviorWearableSoulbindRM : CollectibleBehavior {
        public static string NAME { get; } = "CollectibleBehaviorWearableSoulbindRM";

        /// <summary>
        /// Assigned with an "as" cast in OnLoaded, so it is null when the behavior loads on the
        /// server.
        /// </summary>
        private ICoreClientAPI capi;
        /// <summary>
        /// Created fresh in OnLoaded; every particle call on it in this class is made only when the
        /// world side is Client.
        /// </summary>
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Zero means binding needs neither mana nor unlocked magic. A positive value requires
        /// unlocked magic and at least this much current mana during the hold, and the same amount
        /// is reported as consumed when binding finishes on the client.
        /// </summary>
        private int SoulboundManaCost { get; set; }
        /// <summary>
        /// Parsed from the "magicStatModifiers" item attribute; it stays null when that attribute
        /// is absent or fails to deserialize.
        /// </summary>
        public MagicStatModifiers MagicStatModifers;
        private int MaxDurabilityAmount { get; set; }


        /// <summary>
        /// Key of the player's watched boolean for unlocked magic; a missing key is handled the
        /// same way as false.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Key of the player's current mana, read as an int when the mana cost is checked.
        /// </summary>
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
        /// <summary>
        /// Stack attribute keys for the binding: a stack counts as owned only when both are
        /// present, the flag is true and the stored UID matches the player.
        /// </summary>
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

        public CollectibleBehaviorWearableSoulbindRM(CollectibleObject collObj) : base(collObj) {
            MaxDurabilityAmount = 100;
            this.collObj = collObj;
        }

        public override void Initialize(JsonObject properties) {
            base.Initialize(properties);
        }

        public override void OnLoaded(ICoreAPI api) {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            // Reset first so an item without "manacostforsoulbinding" binds for free.
            this.SoulboundManaCost = 0;
            ParticlesRM = new dravolor.src.common.particle.ParticleSystemRM();
            ParticlesRM.InitEntityParticles();


            // Attributes may be null; the null-conditional lookups then yield null and both
            // parsing blocks are skipped.
            JsonObject attributes = this.collObj.Attributes;
            JsonObject modifierAttributes = attributes?["magicStatModifiers"];
            if (modifierAttributes != null && modifierAttributes.Exists) {
                try {
                    // A deserialization failure is logged and the modifiers are left null, so a
                    // bad attribute does not stop the item from loading.
                    this.MagicStatModifers = modifierAttributes.AsObject<MagicStatModifiers>(null);
                } catch (Exception e) {
                    api.World.Logger.Error("Failed loading magicStatModifiers for item/block {0}. Will ignore. Exception: {1}", this.collObj.Code, e);
                    this.MagicStatModifers = null;
                }
            }

            JsonObject forgedmagicstat = attributes?["manacostforsoulbinding"];
            if (forgedmagicstat != null && forgedmagicstat.Exists) {
                try {
                    // The argument 1 is the fallback AsInt uses. A thrown exception is logged and
                    // puts the cost back to 0, which makes the item free to bind.
                    this.SoulboundManaCost = forgedmagicstat.AsInt(1);
                } catch (Exception e) {
                    api.World.Logger.Error("Failed loading 'manacostforsoulbinding' for item/block {0}. Will ignore. Exception: {1}", this.collObj.Code, e);
                    this.SoulboundManaCost = 0;
                }
            }
        }

        /// <summary>
        /// Only the first event of a hold does any work. Setting handHandling to PreventDefault
        /// lets the hold continue into OnHeldInteractStep. NotHandled ends it there, and every
        /// failing branch sends a message first.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling) {
            if (firstEvent == false) {

            } else {
                if (byEntity == null == true) {
                    return;
                } else {
                    // Gate shared with the Step and Stop handlers: it blocks only when the cost is
                    // positive and magic is not unlocked (key missing or false). With a cost of 0
                    // the gate is skipped for everyone.
                    if (((byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == false) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == true && byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == false)) && SoulboundManaCost > 0) {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                        return;
                    } else {
                        // Non-player entities skip this block and fall through to the NotHandled
                        // assignment at the end.
                        if (byEntity is EntityPlayer) {
                            EntityPlayer playerIn = (byEntity as EntityPlayer);
                            // The zero-cost branch and the positive-cost branch below make the
                            // same decisions. The positive one checks the unlock flag again, even
                            // though the gate above has already ensured it.
                            if (SoulboundManaCost <= 0) {
                                handling = EnumHandling.PreventDefaultAction;
                                // An owner holding their own bound stack is passed to the base
                                // behavior, with handling still set to PreventDefaultAction.
                                if (CheckIfPlayerCanUseSoulboundItem(slot, playerIn)) {
                                    base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling, ref handling);
                                    return;
                                } else {
                                    // A stack bound to someone else is refused without another
                                    // message, because CheckIfPlayerCanUseSoulboundItem has
                                    // already sent one on the client.
                                    if (IsSoulboundToAnotherPlayer(slot, playerIn)) {
                                        handHandling = EnumHandHandling.NotHandled;
                                        return;
                                    } else if (playerIn.Controls.Sneak == true) {
                                        RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-startedsoulbinding");
                                        handHandling = EnumHandHandling.PreventDefault;
                                        return;
                                    } else {
                                        // An unbound stack without sneaking only gets a prompt,
                                        // and the hold is not started.
                                        RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-sneaktosoulbind");
                                        handHandling = EnumHandHandling.NotHandled;
                                        return;
                                    }
                                }
                            } else {
                                if (playerIn.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == true) {
                                    if (playerIn.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true) {
                                        handling = EnumHandling.PreventDefaultAction;
                                        if (CheckIfPlayerCanUseSoulboundItem(slot, playerIn)) {
                                            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling, ref handling);
                                            return;
                                        } else {
                                            if (IsSoulboundToAnotherPlayer(slot, playerIn)) {
                                                handHandling = EnumHandHandling.NotHandled;
                                                return;
                                            } else if (playerIn.Controls.Sneak == true) {
                                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-startedsoulbinding");
                                                handHandling = EnumHandHandling.PreventDefault;
                                                return;
                                            } else {
                                                RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-sneaktosoulbind");
                                                handHandling = EnumHandHandling.NotHandled;
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Only non-player entities reach this line, because every player path
                        // above returns first.
                        handHandling = EnumHandHandling.NotHandled;
                    }
                }
            }
        }
        /// <summary>
        /// Runs repeatedly while the hold lasts; true keeps it going and false ends it. It returns
        /// true only when the player is sneaking, is not moving or jumping, has held for less than
        /// five seconds, and (when the cost is positive) has current mana at or above the cost.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling) {
            if (byEntity == null == true) {
                return false;
            } else {
                if (byEntity is EntityPlayer) {
                    EntityPlayer playerIn = (EntityPlayer)byEntity;
                    // Same gate as in OnHeldInteractStart, but here it ends the hold without a
                    // message.
                    if (((byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == false) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == true && byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == false)) && SoulboundManaCost > 0) {
                        return false;
                    } else {
                        // Moving or jumping interrupts the binding. The message only arrives from
                        // the server-side call, because SendServerToPlayerMessage does nothing on
                        // the client.
                        if (playerIn.Controls.TriesToMove == true || playerIn.Controls.Jump == true) {
                            SendServerToPlayerMessage(playerIn, "msg-world-soulbindinterrupted");
                            return false;
                        } else {
                            handling = EnumHandling.PreventDefaultAction;
                            // Releasing sneak always ends the hold. The prompt is skipped when the
                            // stack already carries both binding attributes, so an owner using a
                            // bound item is not asked to keep sneaking.
                            if (playerIn.Controls.Sneak == false) {
                                if (slot.Empty == false && slot.Itemstack.Attributes.HasAttribute(this.AttributeIsSoulboundTextOnly) == true && slot.Itemstack.Attributes.HasAttribute(this.AttributeSoulboundPlayerIDTextOnly) == true) {

                                } else {
                                    SendServerToPlayerMessage(playerIn, "msg-world-staysneakingforsoulbind");
                                }
                                return false;
                            } else {
                                if (SoulboundManaCost <= 0) {
                                    if (playerIn.World.Side == EnumAppSide.Client) {
                                        this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                                    }
                                    // For example, at 4.9 seconds this returns true. At 5.0 it
                                    // returns false, so the stop handler then sees a secondsUsed
                                    // of at least 5 and completes the binding.
                                    if (secondsUsed < 5.0) {
                                        return true;
                                    } else {
                                        return false;
                                    }
                                } else {
                                    //attunement core
                                    if (slot.Itemstack.Collectible.Code.Path.Contains("attunementcore-") == true) {
                                        // Mana is compared here but not subtracted. For example,
                                        // with a cost of 50 and 49 current mana the player gets a
                                        // message and the hold ends through the final return
                                        // false.
                                        if (playerIn.WatchedAttributes.GetInt(CurrentManaTextOnly) >= SoulboundManaCost) {
                                            if (playerIn.World.Side == EnumAppSide.Client) {
                                                this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                                            }
                                            // At five seconds or more this branch, like its
                                            // siblings, falls through to the shared false return.
                                            if (secondsUsed < 5.0) {
                                                return true;
                                            }
                                        } else {
                                            SendServerToPlayerMessage(playerIn, "msg-world-insufficientmanaforsoulbind");
                                        }
                                    } else if (slot.Itemstack.Collectible.Code.Path.Contains("-tier3") == true) {
                                        if (playerIn.WatchedAttributes.GetInt(CurrentManaTextOnly) >= SoulboundManaCost) {
                                            if (playerIn.World.Side == EnumAppSide.Client) {
                                                this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 3);
                                            }
                                            if (secondsUsed < 5.0) {
                                                return true;
                                            }
                                        } else {
                                            SendServerToPlayerMessage(playerIn, "msg-world-insufficientmanaforsoulbind");
                                        }
                                    } else if (slot.Itemstack.Collectible.Code.Path.Contains("-tier2") == true) {
                                        if (playerIn.WatchedAttributes.GetInt(CurrentManaTextOnly) >= SoulboundManaCost) {
                                            if (playerIn.World.Side == EnumAppSide.Client) {
                                                this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 2);
                                            }
                                            if (secondsUsed < 5.0) {
                                                return true;
                                            }
                                        } else {
                                            SendServerToPlayerMessage(playerIn, "msg-world-insufficientmanaforsoulbind");
                                        }
                                    } else if (slot.Itemstack.Collectible.Code.Path.Contains("-tier1") == true) {
                                        if (playerIn.WatchedAttributes.GetInt(CurrentManaTextOnly) >= SoulboundManaCost) {
                                            if (playerIn.World.Side == EnumAppSide.Client) {
                                                this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                                            }
                                            if (secondsUsed < 5.0) {
                                                return true;
                                            }
                                        } else {
                                            SendServerToPlayerMessage(playerIn, "msg-world-insufficientmanaforsoulbind");
                                        }
                                    } else {
                                        if (playerIn.WatchedAttributes.GetInt(CurrentManaTextOnly) >= SoulboundManaCost) {
                                            if (playerIn.World.Side == EnumAppSide.Client) {
                                                this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                                            }
                                            if (secondsUsed < 5.0) {
                                                return true;
                                            }
                                        } else {
                                            SendServerToPlayerMessage(playerIn, "msg-world-insufficientmanaforsoulbind");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Shared exit for every case that did not return true above, including the time
                // limit, too little mana and non-player entities.
                return false;
            }
        }
        /// <summary>
        /// Returns false for every entity, whether null or not.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, ref EnumHandling handled) {
            if (byEntity == null == true) {
                return false;
            } else {
                if (byEntity is EntityPlayer) {
                    EntityPlayer playerIn = (EntityPlayer)byEntity;
                }
                return false;
            }
        }
        /// <summary>
        /// Completes the binding when the hold ends at five seconds or later. It does not check
        /// sneaking or mana again; it relies on OnHeldInteractStep having kept the hold alive that
        /// long.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling) {
            if (byEntity == null == true) {
                return;
            } else {
                if (byEntity is EntityPlayer) {
                    EntityPlayer playerIn = (EntityPlayer)byEntity;
                    if (((byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == false) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == true && byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == false)) && SoulboundManaCost > 0) {
                        return;
                    }
                    else {
                        //NO MANA NEED TO BIND
                        if (SoulboundManaCost <= 0) {
                            // Particles are spawned at release even when the hold was too short to
                            // bind.
                            if (playerIn.World.Side == EnumAppSide.Client) {
                                this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                            }
                            handling = EnumHandling.PreventDefaultAction;
                            // For example, a release at 5.2 seconds binds the item, while a
                            // release at 3 seconds returns without changes.
                            if (secondsUsed >= 5.0f) {
                                RunTierConversion(playerIn, "none");
                            } else {
                                return;
                            }
                        //TEIRED MANA NEEDED TO BIND
                        } else {
                            // Positive-cost path: it requires the unlock flag again before any
                            // particles or binding.
                            if (playerIn.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == true) {
                                if (playerIn.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true) {
                                    if (playerIn.World.Side == EnumAppSide.Client) {
                                        this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                                    }
                                    if (secondsUsed < 5.0f) {
                                        return;
                                    } else {
                                        // Unlike the step handler, this uses Item.Code, so the
                                        // test applies to items only. Paths matching no tier are
                                        // bound as generic gear.
                                        if (slot.Itemstack.Item.Code.Path.Contains("attunementcore-") == true) {
                                            // The tier string decides which mana and achievement
                                            // packets RunTierConversion sends. "none" sends
                                            // neither, while the stack is still stamped as bound.
                                            RunTierConversion(playerIn, "attunementcore");
                                        } else if (slot.Itemstack.Item.Code.Path.Contains("-tier3") == true) {
                                            RunTierConversion(playerIn, "3");
                                        } else if (slot.Itemstack.Item.Code.Path.Contains("-tier2") == true) {
                                            RunTierConversion(playerIn, "2");
                                        } else if (slot.Itemstack.Item.Code.Path.Contains("-tier1") == true) {
                                            RunTierConversion(playerIn, "1");
                                        } else {
                                            RunTierConversion(playerIn, "none");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when the slot holds a stack with both binding attributes, the flag set
        /// to true, and a stored UID equal to the player's. Unbound or partly tagged stacks return
        /// false, and callers then use IsSoulboundToAnotherPlayer to tell "unbound" apart from
        /// "foreign".
        /// </summary>
        protected bool CheckIfPlayerCanUseSoulboundItem(ItemSlot slot, Entity entityIn) {
            if (entityIn is EntityPlayer) {
                EntityPlayer playerIn = (EntityPlayer)entityIn;
                if (slot.Empty == false && slot.Itemstack.Attributes.HasAttribute(this.AttributeIsSoulboundTextOnly) == true && slot.Itemstack.Attributes.HasAttribute(this.AttributeSoulboundPlayerIDTextOnly) == true) {
                    if (slot.Itemstack.Attributes.GetBool(this.AttributeIsSoulboundTextOnly) == true) {
                        if (playerIn.PlayerUID.Equals(slot.Itemstack.Attributes.GetString(this.AttributeSoulboundPlayerIDTextOnly)) == true) {
                            return true;
                        } else {
                            if (playerIn.World.Side == EnumAppSide.Client) {
                                // The refusal message is sent as a packet from the client side
                                // only, so it appears once even though both sides run this check.
                                NetworkHandlerRM.clientChannel.SendPacket<PCSendMessageToPlayer>(new PCSendMessageToPlayer { inputMessage = "msg-soulbound-thisitemissouldboundtoanotherplayer" });
                            }
                            return false;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True when the stack is bound and its stored UID belongs to a different player.
        /// </summary>
        private bool IsSoulboundToAnotherPlayer(ItemSlot slot, EntityPlayer playerIn) {
            // A stack without the flag reads false through GetBool's default, so unbound stacks
            // never count as bound to someone else.
            return slot.Empty == false &&
                slot.Itemstack.Attributes.GetBool(this.AttributeIsSoulboundTextOnly) == true &&
                slot.Itemstack.Attributes.HasAttribute(this.AttributeSoulboundPlayerIDTextOnly) == true &&
                !playerIn.PlayerUID.Equals(slot.Itemstack.Attributes.GetString(this.AttributeSoulboundPlayerIDTextOnly));
        }
        /// <summary>
        /// Does nothing on the client. Messages are looked up as language keys under the
        /// "dravolor:" domain and sent to the general chat group as notifications.
        /// </summary>
        void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn) {
            if (byEntityIn.World.Side == EnumAppSide.Server) {
                IServerPlayer sPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                sPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification, null);
            }
        }
        /// <summary>
        /// Runs in four steps: first, generic arm, waist or neck gear is replaced in the right hand
        /// by a random variant that is already bound; second, the active-hand stack is stamped as
        /// bound; third, the client sends particles and the tier's mana and achievement packets;
        /// fourth, the server sends the confirmation message.
        /// </summary>
        void RunTierConversion(EntityPlayer? playerIn, string tierIn) {
            if (this.collObj.Code.Path.Contains("armorarm-") == true ||
               this.collObj.Code.Path.Contains("armorwaist-") == true ||
               this.collObj.Code.Path.Contains("armorneck-") == true
               ) {
                if (this.collObj.Code.Path.Contains("-generic") == true) {
                    // Next(1, 9) returns a value from 1 to 8, and each value has a case below, so
                    // the initial "rot" is always overwritten.
                    int rngEquipment = playerIn.World.Rand.Next(1, 9);
                    string rngItemType = "rot";
                    switch (rngEquipment) {
                        case 1:
                            rngItemType = "maxmana";
                            break;
                        case 2:
                            rngItemType = "manaregen";
                            break;
                        case 3:
                            rngItemType = "manacost";
                            break;
                        case 4:
                            rngItemType = "casttime";
                            break;
                        case 5:
                            rngItemType = "duration";
                            break;
                        case 6:
                            rngItemType = "damage";
                            break;
                        case 7:
                            rngItemType = "stats";
                            break;
                        case 8:
                            rngItemType = "runspeed";
                            break;
                    }
                    // CodeWithVariant replaces the "variant" part of this item's code. For
                    // example, a roll of 6 asks for the "damage" variant. If no item exists with
                    // that code, the right hand is left unchanged.
                    Item? nextStageOfGear = playerIn.World.GetItem(new AssetLocation(this.collObj.CodeWithVariant("variant", rngItemType)));
                    if (nextStageOfGear is not null) {
                        ItemStack NewItemStack = new ItemStack(nextStageOfGear, 1);
                        NewItemStack.Attributes.SetBool(this.AttributeIsSoulboundTextOnly, true);
                        NewItemStack.Attributes.SetString(this.AttributeSoulboundPlayerIDTextOnly, playerIn.PlayerUID);
                        if (NewItemStack is not null) {
                            // The new stack replaces the right-hand stack outright. When the
                            // active hand is the right hand, the next step stamps this new stack
                            // again with the same values.
                            playerIn.RightHandItemSlot.Itemstack = NewItemStack;
                            playerIn.RightHandItemSlot.MarkDirty();
                        }
                    }
                }
            }
            // Applies to every tier, including "none", and writes the player's UID into whatever
            // stack is in the active hand.
            if (playerIn.ActiveHandItemSlot.Empty == false) {
                ItemStack? ItemStackIn = playerIn.ActiveHandItemSlot.Itemstack;
                ItemStackIn.Attributes.SetBool(this.AttributeIsSoulboundTextOnly, true);
                ItemStackIn.Attributes.SetString(this.AttributeSoulboundPlayerIDTextOnly, playerIn.PlayerUID);
            }
            if (playerIn.World.Side == EnumAppSide.Client) {
                this.ParticlesRM.SpawnParticleItemUseStop(playerIn.World, (Entity)playerIn, true, 1);
                if (playerIn.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == true) {
                    // Mana and achievement packets are sent only when the item has a positive cost
                    // and the player has magic unlocked. Zero-cost items show particles but report
                    // nothing else.
                    if (playerIn.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true && SoulboundManaCost > 0) {
                        // "attunementcore" unlocks the elemental attunement achievement, and tiers
                        // "3", "2" and "1" all unlock the mage armor achievement. Each of these
                        // also reports the full cost as consumed mana.
                        if (tierIn.Equals("attunementcore") == true) {
                            RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, SoulboundManaCost);
                            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementelementalattunement.ToString(), true);
                        } else if (tierIn.Equals("3") == true) {
                            RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, SoulboundManaCost);
                            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementmagearmor.ToString(), true);
                        } else if (tierIn.Equals("2") == true) {
                            RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, SoulboundManaCost);
                            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementmagearmor.ToString(), true);
                        } else if (tierIn.Equals("1") == true) {
                            RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, SoulboundManaCost);
                            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, EAchievementTriggers.achievementmagearmor.ToString(), true);
                        }
                    }
                }
            }
            // The confirmation is only delivered from the server-side call.
            SendServerToPlayerMessage(playerIn, "msg-world-thisitemisnowsoulboundtoyou");
        }
    }
}
