/*
 * Binds wearable items to one player by a five-second sneaking hold and can turn generic pieces
 * into a random stat variant. OnLoaded reads the mana cost and stat modifiers from the item's JSON
 * attributes. OnHeldInteractStart claims the hold only for a sneaking player whose item is not yet
 * bound to them. OnHeldInteractStep keeps the hold alive for five seconds, or stops it on
 * movement, released sneak, a locked magic state or too little mana. OnHeldInteractStop then calls
 * RunTierConversion, which stamps the owner's UID on the stack and, on the client, reports the
 * mana spent and the achievement.
 */
using dravolor;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.common.collectiblebehavior
{
    /// <summary>
    /// Attaches to a collectible through its JSON behaviors and is shared by every stack of that
    /// collectible, so the fields below hold per-item-type settings and not per-stack state.
    /// </summary>
    public class CollectibleBehaviorWearableSoulbindRM : CollectibleBehavior
    {
        /// <summary>
        /// Static string naming this behavior.
        /// </summary>
        public static string NAME { get; } = "CollectibleBehaviorWearableSoulbindRM";          //This is the name by which our magic trait Behaviors will know each other

        //new variables: connected to the "complicated" part of the item JSON
        private ICoreClientAPI capi;
        /// <summary>
        /// Filled from the "magicStatModifiers" attribute in OnLoaded; it stays null when the
        /// attribute is absent or fails to parse.
        /// </summary>
        public MagicStatModifiers MagicStatModifers;
        /// <summary>
        /// Read from "manacostforsoulbinding"; zero or less skips both the magic-unlocked gate and
        /// the mana check, while a positive value requires both and is the amount reported as
        /// consumed.
        /// </summary>
        private int SoulboundManaCost { get; set; }
        private int MaxDurabilityAmount { get; set; }

        //text only tags
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Watched player attribute read as an int and compared against SoulboundManaCost before
        /// each binding step.
        /// </summary>
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
        /// <summary>
        /// Stack attribute set to true by RunTierConversion; CheckIfPlayerCanUseSoulboundItem
        /// requires it together with the player ID key below.
        /// </summary>
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
        /// <summary>
        /// Stack attribute holding the PlayerUID of the owner, compared against the holding
        /// player's UID.
        /// </summary>
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

        //particle system
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        //constructor
        public CollectibleBehaviorWearableSoulbindRM(CollectibleObject collObj) : base(collObj)
        {
            // Overwritten nowhere in this class.
            MaxDurabilityAmount = 100;

            this.collObj = collObj;
        }

        //do the classic properies retrieving
        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
        }

        //args:
        //api: assets API

        //what it does: method is used when API assets are loaded, raw JSON is interpretted and data is served to the item
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // The cast gives null on the server side.
            capi = api as ICoreClientAPI;

            // Reset so an item without the attribute binds for free, which sends every handler
            // down its zero-cost branch.
            SoulboundManaCost = 0;

            // Prepares the entity particle templates that the step and stop handlers spawn on the
            // client.
            ParticleSystem.InitEntityParticles();

            JsonObject Attributes = this.collObj.Attributes;


            //retrieve the JSON "complex object" of the "magicStatModifiers" attribute; hard type cast it into "MagicStatModifiers" object
            JsonObject? jsonMagicStatModifiers = Attributes?["magicStatModifiers"];
            // Exists is checked as well as null, so a missing key leaves the modifiers unset
            // instead of parsing an empty token.
            if (jsonMagicStatModifiers != null && jsonMagicStatModifiers.Exists == true)
            {
                try
                {
                    // A parse failure is logged and the modifiers are set back to null, so the
                    // item still loads.
                    this.MagicStatModifers = jsonMagicStatModifiers.AsObject<MagicStatModifiers>(null);
                }
                catch (Exception e)
                {
                    api.World.Logger.Error("Failed loading magicStatModifiers for item/block {0}. Will ignore. Exception: {1}", new object[]
                    {
                        this.collObj.Code,
                        e
                    });
                    this.MagicStatModifers = null;
                }
            }

            //retrieve the "manacostforsoulbinding" attribute as an integer
            JsonObject? jsonSoulboundManaCost = Attributes?["manacostforsoulbinding"];
            if (jsonSoulboundManaCost != null && jsonSoulboundManaCost.Exists == true)
            {
                try
                {
                    // AsInt falls back to 1 when the token cannot be read as an integer; for
                    // example, "manacostforsoulbinding": 50 gives a cost of 50.
                    this.SoulboundManaCost = jsonSoulboundManaCost.AsInt(1);
                }
                catch (Exception e)
                {
                    api.World.Logger.Error("Failed loading 'manacostforsoulbinding' for item/block {0}. Will ignore. Exception: {1}", new object[]
                    {
                        this.collObj.Code,
                        e
                    });
                    // On an exception the cost drops to 0, which makes binding free.
                    this.SoulboundManaCost = 0;
                }
            }
        }

        //args:
        //slot: "art slot" which denotes the location of the item in the player hand slot
        //byEntity
        //blockSel: denotes the block that the player is targeting
        //entitySel: denotes the entity that the player is targetting
        //handHandling: denotes what the client does with its hands, which effects visual and modifiers for "on step"/pausing visuals/etc.

        //what it does: this method is called just before you "hold down" the mouse button to perform an action with an item in your hand. Incorporate the examples to make your item usable.
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling)
        {
            //if the event is not the first, kick it out and dont allow the user to use the item!
            if (!firstEvent) return;

            if (byEntity == null)
            {
                return;
            }

            //magic not unlocked = "this is beyond your comprehension!"
            if ((!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))) && SoulboundManaCost > 0)
            {
                // The message is sent through a packet helper by key, and no handling flag is
                // changed, so the default use of the item proceeds.
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");

                return;
            }

            // Entities that are not players skip both branches and end at the NotHandled
            // assignment at the bottom.
            if (byEntity is EntityPlayer entityplayeryy)
            {
                //mana cost is 0, player is the only magical one in the world! No Soulbinding required!
                if (SoulboundManaCost <= 0)
                {
                    // Marks this behavior as having handled the event, so the bound-owner path can
                    // still pass to the base call below.
                    handling = EnumHandling.PreventDefault;  //allow checks after the event

                    //does the item in hand need to be bound?
                    if (CheckIfPlayerCanUseSoulboundItem(slot, entityplayeryy))
                    {
                        //continue down the line and let default behaviour happen
                        base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling, ref handling);
                    }
                    else
                    {
                        // Only sneaking starts a bind; without sneak the player gets a hint and
                        // the item keeps its normal use.
                        if (entityplayeryy.Controls.Sneak)
                        {
                            RMHelpers.SendPacketPlayerMessage(entityplayeryy.World, "msg-world-startedsoulbinding");

                            // Setting PreventDefault on the hand claims the hold, which is what
                            // lets the step and stop handlers run for this interaction.
                            handHandling = EnumHandHandling.PreventDefault;   //dont let it do anything else

                            return;
                        }
                        else
                        {
                            RMHelpers.SendPacketPlayerMessage(entityplayeryy.World, "msg-world-sneaktosoulbind");

                            //simulate using the item in hand
                            handHandling = EnumHandHandling.NotHandled;

                            return;
                        }
                    }

                    return;
                }

                // Paid binding path, reached only when the cost is positive and the magic flag
                // exists and is true, since the gate above already returned otherwise.
                if (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
                {
                    if (byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                    {
                        handling = EnumHandling.PreventDefault;  //allow checks after the event

                        //does the item in hand need to be bound?
                        if (CheckIfPlayerCanUseSoulboundItem(slot, entityplayeryy))
                        {
                            //continue down the line and let default behaviour happen
                            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling, ref handling);
                        }
                        else
                        {
                            if (entityplayeryy.Controls.Sneak)
                            {
                                RMHelpers.SendPacketPlayerMessage(entityplayeryy.World, "msg-world-startedsoulbinding");

                                handHandling = EnumHandHandling.PreventDefault;   //dont let it do anything else

                                return;
                            }
                            else
                            {
                                RMHelpers.SendPacketPlayerMessage(entityplayeryy.World, "msg-world-sneaktosoulbind");

                                //simulate using the item in hand
                                handHandling = EnumHandHandling.NotHandled;

                                return;
                            }
                        }

                        return;
                    }
                }
            }

            //misc entity, or magic not usable
            handHandling = EnumHandHandling.NotHandled;
        }

        //args:
        //secondsUsed: time spent using the item
        //slot: "art slot" which denotes the location of the item in the player hand slot
        //byEntity
        //blockSel: denotes the block that the player is targeting
        //entitySel: denotes the entity that the player is targetting

        //what it does: this method is called every input tick that the player "holds down" the mouse button to perform an action with an item in your hand. Incorporate the examples to make your item usable.
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling)
        {
            if (byEntity == null)
            {
                return false;
            }

            if (byEntity is EntityPlayer entityplayeryy)
            {
                //magic not unlocked = "this is beyond your comprehension!"
                if ((!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
                    (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                    !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))) &&
                    SoulboundManaCost > 0)
                {

                    return false;
                }

                //if player is trying to movement or jump at all, cancel the soulbinding state
                if (entityplayeryy.Controls.TriesToMove || entityplayeryy.Controls.Jump)
                {
                    RMUtilities.ServerToPlayerSendMessage(entityplayeryy, "msg-world-soulbindinterrupted");

                    return false;
                }


                // Claims the event before the sneak and mana checks so other behaviors do not act
                // on this tick.
                handling = EnumHandling.PreventDefault;  //allow checks after the event

                //if player isnt sneaking then they are stopping the process. Wait, unless they already did transfer, then do nothing
                if (!entityplayeryy.Controls.Sneak)
                {
                    if (slot.Empty == false && slot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly) && slot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                    {
                        //this item is bound, do nothing
                    }
                    else
                    {
                        RMUtilities.ServerToPlayerSendMessage(entityplayeryy, "msg-world-staysneakingforsoulbind"); //notify user they need to hold down sneak key for "enough time" to complete the item bind caused by this behavior
                    }

                    return false;   //cancel the action
                }

                //mana cost is 0, player is the only magical one in the world! No Soulbinding required!
                if (SoulboundManaCost <= 0)
                {
                    //spawn particles, clientside
                    if (entityplayeryy.World.Side == EnumAppSide.Client)
                    {
                        ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                    }

                    // Returning true keeps the hold going; at 5 seconds it returns false, ending
                    // the hold so OnHeldInteractStop sees a secondsUsed of 5 or more.
                    if (secondsUsed < 5f)
                    {
                        return true;
                    }
                    else
                    {
                        return false;                   //the second count has been reached; inform the action that the soulbinding is complete (or should be)
                    }
                }

                //item is tier1 armorattunementcore, do a special 1 time on/off conversion check
                if (slot.Itemstack.Collectible.Code.Path.Contains("attunementcore-"))
                {
                    //is mana sufficient?
                    if (entityplayeryy.WatchedAttributes.GetInt(this.CurrentManaTextOnly, 0) >= SoulboundManaCost)
                    {
                        //spawn particles, clientside
                        if (entityplayeryy.World.Side == EnumAppSide.Client)
                        {
                            ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                        }

                        if (secondsUsed < 5f)
                        {
                            // Under 5 seconds keep holding; at 5 seconds or more control falls
                            // through to the final return false.
                            return true;
                        }
                        else
                        {
                            //the second count has been reached; inform the action that the soulbinding is complete (or should be)
                        }
                    }
                    else
                    {
                        //insufficient mana
                        RMUtilities.ServerToPlayerSendMessage(entityplayeryy, "msg-world-insufficientmanaforsoulbind");
                    }
                }
                //item is tier3
                else if (slot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                {
                    //is mana sufficient?
                    if (entityplayeryy.WatchedAttributes.GetInt(this.CurrentManaTextOnly, 0) >= SoulboundManaCost)
                    {
                        //spawn particles, clientside
                        if (entityplayeryy.World.Side == EnumAppSide.Client)
                        {
                            ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 3);
                        }

                        if (secondsUsed < 5f)
                        {
                            return true;
                        }
                        else
                        {
                            //the second count has been reached; inform the action that the soulbinding is complete (or should be)
                        }
                    }
                    else
                    {
                        //insufficient mana
                        RMUtilities.ServerToPlayerSendMessage(entityplayeryy, "msg-world-insufficientmanaforsoulbind");
                    }
                }
                //item is tier2b
                else if (slot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                {
                    //is mana sufficient?
                    if (entityplayeryy.WatchedAttributes.GetInt(this.CurrentManaTextOnly, 0) >= SoulboundManaCost)
                    {
                        //spawn particles, clientside
                        if (entityplayeryy.World.Side == EnumAppSide.Client)
                        {
                            ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 2);
                        }

                        if (secondsUsed < 5f)
                        {
                            return true;
                        }
                        else
                        {
                            //the second count has been reached; inform the action that the soulbinding is complete (or should be)
                        }
                    }
                    else
                    {
                        //insufficient mana
                        RMUtilities.ServerToPlayerSendMessage(entityplayeryy, "msg-world-insufficientmanaforsoulbind");
                    }
                }
                //item is tier1 shoes
                else if (slot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                {
                    //is mana sufficient?
                    if (entityplayeryy.WatchedAttributes.GetInt(this.CurrentManaTextOnly, 0) >= SoulboundManaCost)
                    {
                        //spawn particles, clientside
                        if (entityplayeryy.World.Side == EnumAppSide.Client)
                        {
                            ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                        }

                        if (secondsUsed < 5f)
                        {
                            return true;
                        }
                        else
                        {
                            //the second count has been reached; inform the action that the soulbinding is complete (or should be)
                        }
                    }
                    else
                    {
                        //insufficient mana
                        RMUtilities.ServerToPlayerSendMessage(entityplayeryy, "msg-world-insufficientmanaforsoulbind");
                    }
                }
                //generic armor items, do the standard "on or off" check
                else
                {
                    //is mana sufficient?
                    if (entityplayeryy.WatchedAttributes.GetInt(this.CurrentManaTextOnly, 0) >= SoulboundManaCost)
                    {
                        //spawn particles, clientside
                        if (entityplayeryy.World.Side == EnumAppSide.Client)
                        {
                            ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                        }

                        if (secondsUsed < 5f)
                        {
                            return true;
                        }
                        else
                        {
                            //the second count has been reached; inform the action that the soulbinding is complete (or should be)
                        }
                    }
                    else
                    {
                        //insufficient mana
                        RMUtilities.ServerToPlayerSendMessage(entityplayeryy, "msg-world-insufficientmanaforsoulbind");
                    }
                }
            }

            // Every branch that reaches here, including a completed 5-second hold and insufficient
            // mana, ends the hold.
            return false;   //cancel the action
        }

        //args:
        //secondsUsed: time spent using the item
        //slot: "art slot" which denotes the location of the item in the player hand slot
        //byEntity
        //blockSel: denotes the block that the player is targeting
        //entitySel: denotes the entity that the player is targetting
        //cancelReason: reason for cancel

        //what it does: this method is called when a action is cancelled due to the player moving the camera angle, etc.
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, ref EnumHandling handled)
        {
            if (byEntity == null)
            {
                return false;
            }

            // Returns false on both paths regardless of the reason given.
            return false;   //cancel the action
        }

        //args:
        //secondsUsed: time spent using the item
        //slot: "art slot" which denotes the location of the item in the player hand slot
        //byEntity
        //blockSel: denotes the block that the player is targeting
        //entitySel: denotes the entity that the player is targetting

        //what it does: this method is called when a action is completed when the player lifts their finger off the mouse button. 
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling)
        {
            if (byEntity == null)
            {
                return;
            }

            if (byEntity is EntityPlayer entityplayeryy)
            {
                //magic not unlocked = "this is beyond your comprehension!"
                if ((!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
                    (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                    !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))) &&
                    SoulboundManaCost > 0)
                {
                    return;
                }

                //item belongs to someone else, never rebind it
                if (IsSoulboundToAnotherPlayer(slot, entityplayeryy))
                {
                    return;
                }

                //mana cost is 0, player is the only magical one in the world! No Soulbinding required!
                if (SoulboundManaCost <= 0)
                {
                    //spawn particles, clientside
                    if (entityplayeryy.World.Side == EnumAppSide.Client)
                    {
                        ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                    }

                    // Claims the event before the time check so a short hold also stops other
                    // behaviors here.
                    handling = EnumHandling.PreventDefault;  //allow checks after the event

                    //remain in the soulbound state for second or longer, else "fizzle"
                    if (secondsUsed < 5f)
                    {
                        return;
                    }

                    RunTierConversion(entityplayeryy, "none");
                    return;
                }

                // Paid path, reached only with the magic flag true.
                if (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
                {
                    if (byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                    {
                        //spawn particles, clientside
                        if (entityplayeryy.World.Side == EnumAppSide.Client)
                        {
                            ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 1);
                        }

                        //remain in the soulbound state for second or longer, else "fizzle"
                        if (secondsUsed < 5f)
                        {
                            return;
                        }
                        else
                        {
                            //exotic outfit, tier1 attunementcore
                            if (slot.Itemstack.Item.Code.Path.Contains("attunementcore-"))
                            {
                                RunTierConversion(entityplayeryy, "attunementcore");
                            }
                            //robe, bottom, shoes tier3
                            else if (slot.Itemstack.Item.Code.Path.Contains("-tier3"))
                            {
                                RunTierConversion(entityplayeryy, "3");
                            }
                            //top, gloves tier2
                            else if (slot.Itemstack.Item.Code.Path.Contains("-tier2"))
                            {
                                RunTierConversion(entityplayeryy, "2");
                            }
                            //shoes tier1
                            else if (slot.Itemstack.Item.Code.Path.Contains("-tier1"))
                            {
                                RunTierConversion(entityplayeryy, "1");
                            }
                            //generic armor items
                            else
                            {
                                RunTierConversion(entityplayeryy, "none");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the slot is not empty, both binding attributes exist, the bound
        /// flag is true and the stored UID equals the player's UID; every other case returns false,
        /// which callers treat as needing a bind.
        /// </summary>
        protected bool CheckIfPlayerCanUseSoulboundItem(ItemSlot slot, Entity entityIn)
        {
            if (entityIn is EntityPlayer)
            {
                EntityPlayer playerIn = (EntityPlayer)entityIn;

                // An item without both attributes counts as unbound and falls through to false.
                if (slot.Empty == false && slot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly) && slot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                {
                    //item is bound to us
                    if (slot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly))
                    {
                        // Compares the player's UID against the stored string.
                        if (playerIn.PlayerUID.Equals(slot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly)) == true)
                        {
                            return true;
                        }
                        else
                        {
                            // The warning about another owner is sent by a client-to-server
                            // packet, so it only goes out on the client side.
                            if (playerIn.World.Side == EnumAppSide.Client)
                            {
                                //send packet
                                NetworkHandlerRM.clientChannel.SendPacket(new PCSendMessageToPlayer() { inputMessage = "msg-soulbound-thisitemissouldboundtoanotherplayer" });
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
        private bool IsSoulboundToAnotherPlayer(ItemSlot slot, EntityPlayer playerIn)
        {
            return slot.Empty == false &&
                slot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly) &&
                slot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly) &&
                !playerIn.PlayerUID.Equals(slot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly));
        }

        /// <summary>
        /// Finishes a completed bind: optionally swaps a generic piece for a random variant, stamps
        /// the owner on the active hand stack, and on the client reports mana and an achievement
        /// selected by tierIn.
        /// </summary>
        private void RunTierConversion(EntityPlayer playerIn, string tierIn)
        {
            //upconvert "generic item type" to "type with particular stat bonus" if specific slot and job conditions are correct. Only do this once per generic item.
            if ((collObj.Code.Path.Contains("armorarm-") || collObj.Code.Path.Contains("armorwaist-") || collObj.Code.Path.Contains("armorneck-")) &&
                collObj.Code.Path.Contains("-generic"))
            {
                //get a random stat variant
                int variant = playerIn.World.Rand.Next(1, 9);
                string typeToSpawn = "rot";

                switch (variant)
                {
                    case 1:
                        typeToSpawn = "maxmana";
                        break;
                    case 2:
                        typeToSpawn = "manaregen";
                        break;
                    case 3:
                        typeToSpawn = "manacost";
                        break;
                    case 4:
                        typeToSpawn = "casttime";
                        break;
                    case 5:
                        typeToSpawn = "duration";
                        break;
                    case 6:
                        typeToSpawn = "damage";
                        break;
                    case 7:
                        typeToSpawn = "stats";
                        break;
                    case 8:
                        typeToSpawn = "runspeed";
                        break;
                }

                // Swaps the "variant" part of this item's code for the chosen type and looks the
                // item up; when no such item is registered the lookup gives null and the held item
                // stays as it is.
                Item itemToSpawn = playerIn.World.GetItem(new AssetLocation(collObj.CodeWithVariant("variant", typeToSpawn)));

                //try to spawn the item
                if (itemToSpawn != null)
                {
                    // The new stack is created already bound to this player.
                    ItemStack spawningItemStack = new ItemStack(itemToSpawn);
                    spawningItemStack.Attributes.SetBool("item-attribute-soulbound_rm", true);
                    spawningItemStack.Attributes.SetString("item-attribute-soulbound-playerid_rm", playerIn.PlayerUID);

                    if (spawningItemStack != null)
                    {
                        // Replaces whatever is in the right hand and marks the slot dirty so the
                        // change is synced.
                        playerIn.RightHandItemSlot.Itemstack = spawningItemStack;
                        playerIn.RightHandItemSlot.MarkDirty();
                    }
                }
            }

            // Then binds whatever sits in the active hand slot, which is the new variant when that
            // slot is the right hand, or the original item when no conversion happened.
            if (playerIn.ActiveHandItemSlot.Empty == false)
            {
                var itemstack = playerIn.ActiveHandItemSlot.Itemstack;
                itemstack.Attributes.SetBool("item-attribute-soulbound_rm", true);
                itemstack.Attributes.SetString("item-attribute-soulbound-playerid_rm", playerIn.PlayerUID);
            }


            // Particles, mana and achievements are sent only from the client, as packets; the
            // binding attributes above are written on whichever side runs this.
            if (playerIn.World.Side == EnumAppSide.Client)
            {
                //spawn particles, clientside
                ParticleSystem.SpawnParticleItemUseStop(playerIn.World, playerIn, true, 1);

                if (playerIn.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
                {
                    if (playerIn.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                    {
                        // Mana is only reported for a positive cost and one of the four tier
                        // values; "none" skips all of them.
                        if (SoulboundManaCost > 0)
                        {
                            //consume mana
                            if (tierIn.Equals("attunementcore"))
                            {
                                // Attunement cores report the cost and unlock the elemental
                                // attunement achievement.
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, SoulboundManaCost);

                                //send achievement
                                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, dravolor.src.system.enums.EAchievementTriggers.achievementelementalattunement.ToString(), true);
                            }
                            else if (tierIn.Equals("3"))
                            {
                                // Tiers 3, 2 and 1 each report the same cost and unlock the mage
                                // armor achievement.
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, SoulboundManaCost);

                                //send achievement
                                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, dravolor.src.system.enums.EAchievementTriggers.achievementmagearmor.ToString(), true);
                            }
                            else if (tierIn.Equals("2"))
                            {
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, SoulboundManaCost);

                                //send achievement
                                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, dravolor.src.system.enums.EAchievementTriggers.achievementmagearmor.ToString(), true);
                            }
                            else if (tierIn.Equals("1"))
                            {
                                RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, SoulboundManaCost);

                                //send achievement
                                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(playerIn.World, dravolor.src.system.enums.EAchievementTriggers.achievementmagearmor.ToString(), true);
                            }
                        }
                    }
                }
            }

            // The confirmation is sent on every completed bind, whatever the tier.
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-thisitemisnowsoulboundtoyou");
        }
    }
}
