using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System;
using System.Data.Common;
using System.Linq;
using System.Reflection.Metadata;
using System.Resources;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.X86;
using System.Text;
using System.Timers;
using System.Xml.Serialization;
using dravolor.src.common.entity;
using dravolor.src.system.particles;
using dravolor.src.common.block;
using dravolor.src.common.particle;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using static System.Net.Mime.MediaTypeNames;
using dravolor.src.client;

namespace dravolor.src.common.item.resource
{
	/// <summary>
	/// Held with sneak for ten seconds by a player whose magic is unlocked, this tool strips
	/// unlocked magic, mana, research and traits, deals heavy damage and calls five lightning
	/// flashes around the player.
	/// </summary>
	public class ItemToolRemoveMagicRM : Item
	{
        #region Attributes
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Null on a dedicated server, since the cast to ICoreClientAPI fails there; only read it
        /// on the client side.
        /// </summary>
        private ICoreClientAPI capi { get; set; }
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        private string RustMageClassName = "rustmage";
        private string WACharacterClassStringName = "characterClass";
        /// <summary>
        /// Set only on the server; on the client it stays null, so lightning must never be summoned
        /// from the client path.
        /// </summary>
        protected WeatherSystemServer wsysServer;
        public MagicalTraitsRM MagicalTraitRM;
        #endregion

        // The name of the item
        public static string NAME { get; } = "ItemToolRemoveMagicRM";

		// The constructor for this item.
		public ItemToolRemoveMagicRM() : base()
		{
		}

        /// <summary>
        /// Called immediately after this item was instantiated.
        /// </summary>
        /// <param name="api"></param>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // The "as" cast yields null on the server, which is why every client-only use below is
            // guarded by a side check.
            this.capi = api as ICoreClientAPI;
            ParticlesRM = new ParticleSystemRM();
            this.ParticlesRM.InitEntityParticles();

            // One traits helper per item instance, built with the none trait, and used only to
            // strip all traits during the reset.
            MagicalTraitRM = new MagicalTraitsRM(EMagicalTraits.none.ToString());

            // Only get the modsystem on the server.
            if (this.api.World.Side.IsServer())
            {
                // The true argument throws if the weather system is not loaded, rather than
                // handing back null.
                this.wsysServer = (this.api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
            }
        }

        /// <summary>
		/// Method to get the string to display in the hover over text in game.
		/// This is overriden to provide detailed information about this item.
		/// </summary>
		/// <param name="inSlot"></param>
		/// <param name="dsc"></param>
		/// <param name="world"></param>
		/// <param name="withDebugInfo"></param>
		public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
		{
            // The first code part picks the tooltip language key, so the item code must match the
            // key in the language file.
            string NameType = inSlot.Itemstack.Collectible.FirstCodePart();

            if (this.api.World.Side.IsClient())
            {
                // Only the local player's attributes are read here, so the tooltip reflects
                // whoever is looking at the item.
                ICoreClientAPI capi = this.api as ICoreClientAPI;
                //Player only text first
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + NameType + "-1"));
                }
                else
                {
                    // Players without unlocked magic see a generic message in place of the real
                    // description.
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));

                }

            }

            // Universal Text Second
            dsc.AppendLine(Lang.Get(" "));

            //Call at the end so it shows up after my extra line.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
		}

        /// <summary>
        /// Called before a player tries to click on something while
        /// holding the item. Used to allow for interactions. The world
        /// interaction style is used to indicate extra interactions you can do in a bouncing help text
        /// that dances under the item slot when it is in your off-hand.
        /// Overriden in this class to show the sneak interaction while the player's magic is not unlocked.
        /// </summary>
        /// <param name="inSlot"></param>
        /// <returns></returns>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            // The help text reads the local player, which exists only on the client; the server
            // always gets an empty list.
            if (this.api.World.Side.IsClient())
            {
                //Only give this interaction if magic is not unlocked.
                if (!this.capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || this.capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && this.capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == false)
                {
                    WorldInteraction[] interactions =
                    [
                    new WorldInteraction
                    {
                        ActionLangCode = "dravolor:heldinteraction-world-unlockmagic",
                        HotKeyCode = "sneak",
                        MouseButton = EnumMouseButton.Right,
                    }
                    ];
                    return interactions;
                }
                else
                {
                    return new WorldInteraction[0];
                }
            }
            else
            {
                return new WorldInteraction[0];
            }
        }

        #region Right Click Interactions
        /// <summary>
        /// Right click interaction for this item. If the player's magic is unlocked and they are sneaking, the use starts;
        /// if they are not sneaking, they are told to sneak to use it.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="byEntity"></param>
        /// <param name="blockSel"></param>
        /// <param name="entitySel"></param>
        /// <param name="firstEvent"></param>
        /// <param name="handHandling"></param>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Only handle the first event.
            if (!firstEvent)
            {
                // Later repeat events are ignored so the start checks and messages run once per
                // press.
                return;
            }
            if (byEntity == null)
            {
                return;
            }
            // Get the players magic unlocked bool.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer EntityForPlayer = byEntity as EntityPlayer;
                // Magic unlocked
                if (EntityForPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true)
                {
                    // Is Sneaking
                    if (EntityForPlayer.Controls.Sneak == true)
                    {
                        // Preventing the default action keeps the use going, so the step and stop
                        // handlers run with the hold timer.
                        handHandling = EnumHandHandling.PreventDefaultAction;
                        return;
                    }
                    // IS NOT Sneaking - Send a verify/message
                    else
                    {
                        // Without sneak the use is not handled, so nothing else happens beyond the
                        // message.
                        RMHelpers.SendPacketPlayerMessage(EntityForPlayer.World, "msg-world-sneaktouse");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }
                }
            }
            // Non-players and players without unlocked magic fall through here and get no use at
            // all.
            handHandling = EnumHandHandling.NotHandled;
        }

        /// <summary>
        /// Runs each tick while held; returning false ends the use and triggers the stop handler
        /// with the elapsed seconds.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity != null)
            {
                if (byEntity is EntityPlayer)
                {
                    EntityPlayer byEntityIn = (EntityPlayer)byEntity;
                    // Don't do anything if the player causes an Interaction Interruption. (Moves, Jumps).
                    if (byEntityIn.Controls.TriesToMove == true || byEntityIn.Controls.Jump == true)
                    {
                        // Moving or jumping ends the use early, so the stop handler sees under ten
                        // seconds and does nothing.
                        SendServerToPlayerMessage(byEntityIn, "msg-world-useinterrupted");
                        return false;
                    }
                    // Player checks...
                    if (byEntityIn.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true)
                    {
                        // Tell the player they must be sneaking to use.
                        if (byEntityIn.Controls.Sneak == false)
                        {
                            // Letting go of sneak mid-hold also cancels, so the whole ten seconds
                            // must be spent sneaking.
                            SendServerToPlayerMessage(byEntityIn, "msg-world-staysneakingtouse");
                            return false;
                        }
                        // Spawn Effect on the client side.
                        if (byEntityIn.World.Side == EnumAppSide.Client)
                        {
                            // Particles are only spawned on the client, since the server has
                            // nothing to render them.
                            this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, scrolltierIn: 4);
                        }
                        // Check if held for at least 10 seconds.
                        if (secondsUsed < 10f)
                        {
                            // Under ten seconds keeps the use going; at ten or more the step
                            // returns false, ending the use and firing the stop handler.
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            // Returning false refuses the cancel, so the use can only end through the step's own
            // checks.
            return false;
        }

        /// <summary>
        /// Both sides run this, so the reset runs on client and server, each doing its own side's
        /// part.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityIn = (EntityPlayer)byEntity;
                // Player affinity check
                if (byEntityIn.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true)
                {
                    // Check if held for at least 10 seconds.
                    if (secondsUsed < 10f)
                    {
                        // Early release, for example at 9.5 seconds, leaves the player untouched.
                        return;
                    }
                    ResetAllMagic(byEntityIn);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing on the client, so the step messages are only sent once, by the server.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                var serverPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                // The cast to IServerPlayer assumes the UID resolves to an online player on the
                // server.
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup,
                Lang.Get("dravolor:" + messageIn),
                    EnumChatType.Notification);
            }
        }

        /// <summary>
        /// Removes all magic traits and removes unlocking science through accomplishments for the player.
        /// Clears magically researched ciphers, all magic, resets to 0, and damages the player.
        /// </summary>
        private void ResetAllMagic(EntityPlayer byEntity)
        {
            //Damage Self
            byEntity.ReceiveDamage(new DamageSource()
            {
                Source = EnumDamageSource.Internal,
                Type = EnumDamageType.Injury
            }, 9999f);
            //Remove Magic Traits
            byEntity.WatchedAttributes.SetBool(IsMagicUnlockedTextOnly, false);
            // Empty arrays are stored rather than removing the keys, so later reads find the
            // attribute and see no entries.
            byEntity.WatchedAttributes.SetStringArray("entitybehavior-player-knownspellciphersfromresearch_rm", new string[] { });
            byEntity.WatchedAttributes.SetInt(CurrentManaTextOnly, 0);
            byEntity.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", 0);
            byEntity.WatchedAttributes.SetInt("entitybehavior-resource-researchedmaxmana_rm", 0);
            byEntity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0);
            byEntity.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", new string[] { });
            byEntity.WatchedAttributes.SetStringArray("extraResearchedMaxManaTraits", new string[] { });

            // Marking everything dirty sends the whole attribute tree so clients pick up every
            // reset value at once.
            byEntity.WatchedAttributes.MarkAllDirty();

            //Remove all researched spell Ciphers
            if (byEntity.World.Side == EnumAppSide.Client)
            {
                // The forget-spells packet is sent from the client so the server side clears the
                // player's researched spells as well.
                NetworkHandlerRM.clientChannel.SendPacket(new PCAdminToolPlayerForgetAllSpells());
            }
            //Remove the magical traits from the player
            this.MagicalTraitRM.RemoveAllMagicalTraits(byEntity);

            // This flag tells HUD code elsewhere to rebuild; the path is marked dirty so the flag
            // alone syncs.
            byEntity.WatchedAttributes.SetBool("entity-watchedattributes-resethud_rm", true);
            byEntity.WatchedAttributes.MarkPathDirty("entity-watchedattributes-resethud_rm");

            // Client Side Clean up if it's the client.
            if (byEntity.World.Side.IsClient())
            {
                // The list is copied first so clearing composers cannot change the collection
                // while it is walked.
                var LoadedGuis = capi.Gui.LoadedGuis.ToList();
                if (LoadedGuis != null && LoadedGuis.Count > 0)
                {
                    foreach (var item in LoadedGuis)
                    {
                        // Only the three mana and cast bars are cleared; other loaded GUIs are
                        // left alone.
                        if (item is HudPlayerManaBarRM)
                        {
                            item.ClearComposers();
                        }
                        if (item is HudPlayerMaxManaExpBarRM)
                        {
                            item.ClearComposers();
                        }
                        if (item is HudPlayerCastBarRM)
                        {
                            item.ClearComposers();
                        }
                    }
                }
            }

            //Translated message all server-side games recieve no matter what game they're on.
            if (byEntity.World.Side == EnumAppSide.Server)
            {
                if (byEntity != null)
                {
                    // The end message goes only to this player, from the server, so it is not sent
                    // twice.
                    var serverPlayer = byEntity.World.PlayerByUid(byEntity.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup,
                    Lang.Get("dravolor:msg-world-allmagicreturnstothevoid"),
                        EnumChatType.Notification);
                }
            }

            // Lightning Strikes
            this.SummonLightningStrike(byEntity.Pos.XYZ);
            // Four extra flashes at the diagonal corners one block off surround the player, for
            // example at (x+1, z-1).
            this.SummonLightningStrike(byEntity.Pos.XYZ.AddCopy(1, 0, 1));
            this.SummonLightningStrike(byEntity.Pos.XYZ.AddCopy(-1, 0, -1));
            this.SummonLightningStrike(byEntity.Pos.XYZ.AddCopy(1, 0, -1));
            this.SummonLightningStrike(byEntity.Pos.XYZ.AddCopy(-1, 0, 1));



        }

        /// <summary>
        /// Summons a lightning strike at the position.
        /// </summary>
        private void SummonLightningStrike(Vec3d posIn)
        {
            if (this.api.World.Side.IsServer())
            {
                // The mod system is looked up again before each flash, so this works even if the
                // stored reference was never set.
                this.wsysServer = (this.api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                this.wsysServer.SpawnLightningFlash(posIn);
            }
        }
        #endregion

    } //end ItemToolRemoveMagicRM
} //end namespace
