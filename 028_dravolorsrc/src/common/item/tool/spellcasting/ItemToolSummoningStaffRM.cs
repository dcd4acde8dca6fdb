/*
 * Drives a companion staff through the held-interaction cycle: OnHeldInteractStart picks the
 * spell, stores its name in a player watched attribute and primes the cast timer,
 * OnHeldInteractStep keeps the cast alive or aborts it, and OnHeldInteractCancel or
 * OnHeldInteractStop settle it, each handing off to the spell object looked up by name in
 * DravoLor.FullSpellDictionary. Later stages read the spell through
 * GetSelectedSpellForCasting, so the stored name holds them to one spell until an exit path
 * removes it. Cast progress and saved companion data live in watched attributes, marked dirty on
 * the server; the tooltip reads them, and particle helpers run only on the client.
 */
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.companions;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System;
using System.Diagnostics;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.tool.spellcasting;

/// <summary>
/// Staff item built on ItemToolSpellcastingRM, whose inherited members supply the cast-timer,
/// casting-state, channeling-ring and prism helpers and the shared attribute keys used below. Each
/// spell stage here is a thin wrapper: it gates and bookkeeps, then forwards to the spell object
/// keyed by the name GetSelectedSpellForCasting returns.
/// </summary>
public class ItemToolSummoningStaffRM : ItemToolSpellcastingRM
{
    
	/// <summary>
	/// Static string equal to the class name, readable without an instance of the item.
	/// </summary>
	public static string NAME { get; } = "ItemToolSummoningStaffRM";

    #region Fields
    
    /// <summary>
    /// Set to the string form of EnumMagicElement.none in OnLoaded, and nothing in this class
    /// changes it afterwards.
    /// </summary>
    public string LeftHandSlotElement { get; set; }
    
	//Artifact-based Variables
    private int SoulboundManaCostInert { get; set; }
    private int SoulboundManaCostTier1 { get; set; }
    private int SoulboundManaCostTier2 { get; set; }
    private int SoulboundManaCostTier3 { get; set; }

    // Companion-staff text-only sync attributes.
    protected string CompanionStaffLockedSpellTextOnly { get; } = "companionstafflockedspell_rm";
    /// <summary>
    /// Watched-attribute key for the entity id of the companion currently in the world. Every
    /// reader here treats a value of 0 or less, including the default when the attribute is absent,
    /// as no manifested companion, and that single test decides between summon and the other
    /// companion actions.
    /// </summary>
    protected string CompanionEntityIdTextOnly { get; } = "activecompanionentityid_rm";
    protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
    protected string CastingToolCurrentlySelectedWandTier1SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm";
    protected string CastingToolCurrentlySelectedWandTier2SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm";
    protected string CastingToolCurrentlySelectedWandTier3SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm";

    #endregion

    #region Particle Properties
    public static SimpleParticleProperties spiral = new(1f, 1f, ColorUtil.ColorFromRgba(220, 220, 220, 255), new Vec3d(), new Vec3d(), new Vec3f(), new Vec3f(), 1f, 1f, 1f, 1f, EnumParticleModel.Cube);

	#endregion

    #region Core Methods
    
	public ItemToolSummoningStaffRM()
	{

	}

	/// <summary>
	/// Runs once when the item type loads on each side, before any held interaction, so the values
	/// set here are in place for every later callback.
	/// </summary>
	public override void OnLoaded(ICoreAPI api)
	{
		//Run the base game logic
		base.OnLoaded(api);

        // Holds the client API on the client; on the server the cast yields null, and the tooltip
        // path fetches its own client API from this.api instead of relying on this field.
        capi = api as ICoreClientAPI;

        SoulboundManaCostInert = 10;
        SoulboundManaCostTier1 = 70;
		SoulboundManaCostTier2 = 120;
		SoulboundManaCostTier3 = 160;

		// Amount of durability that OnCreatedByCrafting adds back when a repair recipe outputs
		// this staff.
		this.RepairCost = 50;
		this.LeftHandSlotElement = EnumMagicElement.none.ToString();

		// Sets up entity particle data through ParticleSystem before any cast can spawn effects.
		ParticleSystem.InitEntityParticles();
		// Cast-time calculations in OnHeldInteractStart go through this modifier system, so it has
		// to exist before the first interaction.
		SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
	}
	
	/// <summary>
	/// Builds the hover tooltip from the viewing player's watched attributes rather than from the
	/// item stack. The server gets the base tooltip only; on the client the text stops early for a
	/// player without magic or without a saved companion uid, uses a short unformed layout when the
	/// saved form is None, and otherwise lists type, state, soul stability and, when the companion
	/// entity is loaded, its accessory slots. Every path ends by appending the base tooltip.
	/// </summary>
	public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
	{

        var whatStaffVariant = inSlot.Itemstack.Collectible.FirstCodePart(0);
        var whatTierVariant = inSlot.Itemstack.Collectible.FirstCodePart(1);

		//Anything other than the client only shows the base tooltip
        if (world.Side != EnumAppSide.Client)
		{
			// Only the client can see the local player's watched attributes, so other sides skip
			// all companion text and just show the base lines.
			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
			return;
		}

		//Run client side tooltip info here
		if (world.Side.IsClient())
		{
			// A local client API taken from this.api; the tooltip describes the viewer's own bond,
			// so two players holding the same staff can see different text.
			var capi = this.api as ICoreClientAPI;

			// A player without magic unlocked sees only the locked message and the base tooltip;
			// no companion data is read.
			if (!capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
			{
				dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                
				//Just a spacer
				dsc.AppendLine(Lang.Get(" "));
				
				base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
				return;
			}

			// An empty or whitespace saved companion uid means no bond exists yet, so the same
			// locked message is shown instead of companion details.
			if (string.IsNullOrWhiteSpace(capi.World.Player.Entity.WatchedAttributes.GetString("savedcompanionuid_rm", string.Empty)))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine();

                base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                return;
            }
            
            // Same player entity as above, reached through the client world accessor; all saved
            // companion attributes below are read from it.
            var byPlayer = (world as IClientWorldAccessor).Player.Entity;

            // Lang key is built from the first code part of the item, so each staff variant needs
            // its own "dravolor:tooltip-item-<part>-1" entry in the lang files.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + whatStaffVariant + "-1"));
            dsc.AppendLine(Lang.Get(" "));
			dsc.AppendLine(Lang.Get("==============================="));
			dsc.AppendLine("<font color=\"#c58cff\"><strong>Animus Bond</strong></font>");
			dsc.AppendLine(Lang.Get("==============================="));
            
			//Get the stored companion summon data from saved attributes
            var companionForm = (ECompanionFormRM)byPlayer.WatchedAttributes.GetInt("savedcompanionform_rm", 0);
            // Missing attributes fall back to 0 for form and calling, which the casts turn into
            // the enum members with value 0, to an empty variant, to 0 soul stability and to a
            // maximum of 3.
            var companionCalling = (ECompanionCallingRM)byPlayer.WatchedAttributes.GetInt("savedcompanioncalling_rm", 0);
            var companionVariant = byPlayer.WatchedAttributes.GetString("savedcompanionvariant_rm", string.Empty);
            var companionSoulCurrent = byPlayer.WatchedAttributes.GetInt("savedcompanionsoulstabilitycurrent_rm", 0);
            var companionSoulMax = byPlayer.WatchedAttributes.GetInt("savedcompanionsoulstabilitymaximum_rm", 3);

			//Special-case this until the companion system is properly enforced everywhere
			if (companionForm == ECompanionFormRM.None)
            {
                // Unformed companions skip the Type line and show Form and Calling separately;
                // calling uses the same space-splitting formatter as the full type line.
                dsc.AppendLine($"<font color=\"#99c9f9\">• Form: </font>Unformed");
                dsc.AppendLine($"<font color=\"#99c9f9\">• Calling: </font>{FormatCompanionCallingName(companionCalling)}");

                // If soul stability is 0, the companion has fractured/shattered
                if (companionSoulCurrent <= 0)
                {
                    // Soul stability of 0 or less picks the Fractured branch, shown in red
                    // together with the rebinding hint, e.g. 0/3.
                    dsc.AppendLine($"<font color=\"#99c9f9\">• State: </font><font color=\"#ff8484\">Fractured</font>");
                    dsc.AppendLine($"<font color=\"#99c9f9\">• Soul Stability: </font><font color=\"#ff8484\">{companionSoulCurrent}/{companionSoulMax}</font>");
					dsc.AppendLine("<font color=\"#b8b8b8\">Your Animus must be rebound with the 'Ritual of Binding' before it can inhabit another vessel.</font>");
                }
                else
                {
                    // Any positive stability means the animus still exists without a vessel; it is
                    // shown as Unbound.
                    dsc.AppendLine($"<font color=\"#99c9f9\">• State: </font>Unbound");

                    // Stability of exactly 1 is coloured red as a warning, e.g. 1/3; 2/3 and above
                    // use the plain colour.
                    if (companionSoulCurrent <= 1)
                    {
                        dsc.AppendLine($"<font color=\"#99c9f9\">• Soul Stability: </font><font color=\"#ff8484\">{companionSoulCurrent}/{companionSoulMax}</font>");
                    }
                    else
                    {
                        dsc.AppendLine($"<font color=\"#99c9f9\">• Soul Stability: </font>{companionSoulCurrent}/{companionSoulMax}");
                    }
						dsc.AppendLine("<font color=\"#b8b8b8\">Your Animus has no physical vessel.</font>");
                }
                
				dsc.AppendLine("");

				// The unformed layout ends here, so no state, type or accessory lines follow.
				base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
				return;
            }

            //Generic tooltip value, but may add more details in the future
            var dismissed = byPlayer.WatchedAttributes.GetBool("savedcompaniondismissed_rm", false);
            // The entity id is read with a 0 default, so an absent attribute counts as no
            // companion in the world.
            var activeEntityId = byPlayer.WatchedAttributes.GetLong(CompanionEntityIdTextOnly, 0L);
            // Dismissed wins over everything: dismissed=true with id 42 shows Dismissed;
            // dismissed=false with id 42 shows Active; dismissed=false with id 0 shows
            // Unavailable.
            var companionStateText = dismissed ? "Dismissed" : activeEntityId > 0 ? "Active" : "Unavailable";

            // Type joins variant, form and calling, e.g. variant "plain" gives "Form Calling"
            // while any other variant gives "Variant Form Calling".
            dsc.AppendLine($"<font color=\"#99c9f9\">• Type: </font>{FormatCompanionTypeName(companionForm, companionCalling, companionVariant)}");
            dsc.AppendLine($"<font color=\"#99c9f9\">• State: </font>{companionStateText}");
			
			// Companion current stability
			if (companionSoulCurrent <= 1)
			{
				// Same warning rule as the unformed branch: stability at or below 1 is printed in
				// red.
				dsc.AppendLine($"<font color=\"#99c9f9\">• Soul Stability: </font><font color=\"#ff8484\">{companionSoulCurrent}/{companionSoulMax}</font>");
			}
			else 
			{
				dsc.AppendLine($"<font color=\"#99c9f9\">• Soul Stability: </font>{companionSoulCurrent}/{companionSoulMax}");
			}
            dsc.AppendLine(Lang.Get("==============================="));
            
			//Equipped accessories
			var companionRideableAccessories = GetCompanionRideableAccessoriesForTooltip(byPlayer, capi);
			// Null when no companion id is stored, when the entity is not loaded on this client,
			// or when it has no accessories behavior or inventory; the whole Accessories block is
			// then left out.
			if (companionRideableAccessories != null)
			{
				dsc.AppendLine("<font color=\"#c58cff\">Accessories</font>");
				for (var slotId = 0; slotId < companionRideableAccessories.Count; slotId++)
				{
					// Default label is 1-based, so slot index 4 reads "Slot 5"; the first four
					// indices are overridden with fixed names below.
					var slotName = $"Slot {slotId + 1}";
					if (slotId == 0)
					{
						slotName = "Right Hand";
					}
					else if (slotId == 1)
					{
						slotName = "Left Hand";
					}
					else if (slotId == 2)
					{
						slotName = "Back Slot";
					}
					else if (slotId == 3)
					{
						slotName = "Armor Slot";
					}

					// Prints either the stack name or "Empty" for this slot; out-of-range indices
					// are ignored by the helper.
					AppendCompanionEquipmentLine(dsc, companionRideableAccessories, slotId, slotName);
				}

				dsc.AppendLine(Lang.Get("==============================="));
			}

            dsc.AppendLine();
			
			// The full layout also ends with the base tooltip so the usual durability and item
			// lines follow the companion block.
			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
			return;
		}
	}

    /// <summary>
    /// Composes the display name for the Type line from three parts. Form and calling are always
    /// present; the variant is prefixed only when it is non-blank and not "plain" in any letter
    /// case. For example, variant "darkOak" gives "Dark Oak &lt;form&gt; &lt;calling&gt;", while
    /// "Plain" or "" gives just "&lt;form&gt; &lt;calling&gt;".
    /// </summary>
    private string FormatCompanionTypeName(ECompanionFormRM companionForm, ECompanionCallingRM companionCalling, string companionVariant)
        {
            var form = FormatCompanionFormName(companionForm);
            var calling = FormatCompanionCallingName(companionCalling);

            // Case-insensitive comparison, so "PLAIN" and "plain" are both treated as having no
            // variant prefix.
            if (string.IsNullOrWhiteSpace(companionVariant) || companionVariant.Equals("plain", StringComparison.OrdinalIgnoreCase))
            {
                return $"{form} {calling}";
            }

            var variant = FormatCompanionVariantName(companionVariant);
            return $"{variant} {form} {calling}";
        }

    /// <summary>
    /// Turns the enum member name into words by putting a space before every uppercase letter after
    /// the first character. For a member named "AlphaBeta" the loop yields "Alpha Beta"; a name
    /// with consecutive capitals such as "ABc" becomes "A Bc", since every capital after index 0
    /// gets its own space.
    /// </summary>
    private string FormatCompanionCallingName(ECompanionCallingRM companionCalling)
    {
        var raw = companionCalling.ToString();
        var builder = new StringBuilder();
        for (var i = 0; i < raw.Length; i++)
        {
            // Index 0 is never preceded by a space, so the result never starts with one.
            if (i > 0 && char.IsUpper(raw[i]))
            {
                builder.Append(' ');
            }

            builder.Append(raw[i]);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Capitalises the first letter of the stored variant string and then splits it into words with
    /// the same rule as the enum formatters. Example: "darkOak" becomes "DarkOak" and then "Dark
    /// Oak". Blank input returns an empty string before any indexing, so companionVariant[0] is
    /// only read on non-empty text.
    /// </summary>
    private string FormatCompanionVariantName(string companionVariant)
    {
        if (string.IsNullOrWhiteSpace(companionVariant))
        {
            return string.Empty;
        }

        // Upper-casing the first character first makes a lower-case start such as "dark" display
        // as "Dark" without adding a leading space in the loop.
        var normalized = char.ToUpperInvariant(companionVariant[0]) + companionVariant.Substring(1);

        var builder = new StringBuilder();
        for (var i = 0; i < normalized.Length; i++)
        {
            if (i > 0 && char.IsUpper(normalized[i]))
            {
                builder.Append(' ');
            }

            builder.Append(normalized[i]);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Fetches the live accessory inventory of the player's companion for the tooltip. It only
    /// works while the companion entity is loaded in the client world and is an EntityCompanionRM
    /// with an EntityBehaviorRideableAccessories that has an inventory; every other case returns
    /// null so the tooltip omits the section.
    /// </summary>
    private Vintagestory.API.Common.InventoryBase GetCompanionRideableAccessoriesForTooltip(EntityPlayer player, ICoreClientAPI capi)
    {
        if (player == null || capi == null)
        {
            return null;
        }

        // The stored id is the only link from player to companion; 0 or a negative value skips the
        // lookup entirely.
        var entityId = player.WatchedAttributes.GetLong(CompanionEntityIdTextOnly, 0L);
        if (entityId > 0)
        {
            // Returns null when the companion is outside the client's loaded range, which the type
            // check below treats like no companion.
            var entity = capi.World.GetEntityById(entityId);
            if (entity is EntityCompanionRM companionEntity)
            {
                var behavior = companionEntity.GetBehavior<EntityBehaviorRideableAccessories>();
                if (behavior?.Inventory != null)
                {
                    return behavior.Inventory;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Appends one formatted line for a single accessory slot. Null builder or inventory and an
    /// index outside 0..Count-1 produce no output at all, so the caller's loop can safely pass any
    /// index.
    /// </summary>
    private void AppendCompanionEquipmentLine(StringBuilder dsc, Vintagestory.API.Common.InventoryBase inventory, int slotId, string slotName)
    {
        if (dsc == null || inventory == null || slotId < 0 || slotId >= inventory.Count)
        {
            return;
        }

        var slot = inventory[slotId];
        // An empty slot still gets a grey "Empty" line, so every slot index in the inventory
        // appears in the tooltip.
        if (slot == null || slot.Empty || slot.Itemstack == null)
        {
            dsc.AppendLine($"<font color=\"#99c9f9\">• {slotName}: </font><font color=\"#777777\">Empty</font>");
            return;
        }

        var itemName = slot.Itemstack.GetName();
        var quantity = slot.Itemstack.StackSize;
        // Stack size is only shown above 1, e.g. a stack of 3 reads "Name x3" and a single item
        // reads "Name".
        if (quantity > 1)
        {
            itemName = $"{itemName} x{quantity}";
        }

        dsc.AppendLine($"<font color=\"#99c9f9\">• {slotName}: </font>{itemName}");
    }

    private Vintagestory.API.Common.InventoryBase GetCompanionInventoryForTooltip(EntityPlayer player, ICoreClientAPI capi)
    {
        if (player == null || capi == null)
        {
            return null;
        }

        if (player.WatchedAttributes["savedcompanioninventory_rm"] is not TreeAttribute savedInventoryTree)
        {
            return null;
        }

        var snapshotInventory = new InventoryGeneric(18, "companioninventory_rm-tooltip", capi);
        snapshotInventory.FromTreeAttributes(savedInventoryTree);
        return snapshotInventory;
    }

    /// <summary>
    /// Same space-before-capitals formatting as FormatCompanionCallingName, applied to the form
    /// enum; for a member named "None" it would simply return "None".
    /// </summary>
    private string FormatCompanionFormName(ECompanionFormRM companionForm)
    {
        var raw = companionForm.ToString();
        var builder = new StringBuilder();
        for (var i = 0; i < raw.Length; i++)
        {
            if (i > 0 && char.IsUpper(raw[i]))
            {
                builder.Append(' ');
            }

            builder.Append(raw[i]);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Supplies the on-screen interaction hints while held. Code paths containing "-stick",
    /// "-bamboostakes" or "-bone" show only the base hints; every other variant prepends a
    /// select-spell hint.
    /// </summary>
    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
        var whatStaffVariant = inSlot.Itemstack.Collectible.FirstCodePart(0);
        var whatTierVariant = inSlot.Itemstack.Collectible.FirstCodePart(1);

        //Plain staff variants only show the base interaction help
        if (((inSlot.Itemstack.Collectible.Code.Path.Contains("-stick"))) || 
            ((inSlot.Itemstack.Collectible.Code.Path.Contains("-bamboostakes"))) ||
            ((inSlot.Itemstack.Collectible.Code.Path.Contains("-bone"))))
        {
            // Appending the base array to an empty one returns just the base hints.
            return new WorldInteraction[0].Append(base.GetHeldInteractionHelp(inSlot));
        }

        // The extra hint has MouseButton None, so it is shown as a plain text prompt rather than
        // bound to a mouse action, and it always appears before the base hints.
        return new WorldInteraction[]
        {
            new WorldInteraction
            {
                ActionLangCode = "dravolor:heldinteraction-world-selectspell",
                MouseButton = EnumMouseButton.None,
            }
        }.Append(base.GetHeldInteractionHelp(inSlot));
    }

	#endregion

	#region Casting-Stage Methods

    /// <summary>
    /// Entry point of a cast. Runs once per press: it checks the caster's state, resolves which
    /// companion spell applies from context, stores that choice as the locked spell, verifies mana,
    /// primes the shared cast-timer attributes and hands over to the spell's OnCastStart. Setting
    /// handling to PreventDefault is what lets the game keep calling the step and stop callbacks;
    /// leaving NotHandled ends the interaction here.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
	{
		// Base logic always runs first, before any of the gates below, so base-class effects
		// happen even when this staff then refuses to cast.
		base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

		// Only the initial press is processed; repeated start events while the button is held
		// return without changing state.
		if (!firstEvent)
        {
            return;
        }

        if (byEntity == null)
        {
            return;
        }

        // Magic counts as locked both when the attribute is missing and when it is present but
        // false.
        if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly)))
        {
            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            return;
        }

		// No saved companion uid means there is no bond to act on, so no spell is locked and
		// nothing is cast.
		if (string.IsNullOrWhiteSpace(byEntity.WatchedAttributes.GetString("savedcompanionuid_rm", string.Empty)))
		{
			RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
			return;
		}

        // Sitting on the floor silently blocks casting; the step callback applies the same check
        // mid-cast.
        if (byEntity.Controls.FloorSitting) { return; }

		//Casting is only processed for players whose magic has been unlocked
		if (byEntity is EntityPlayer byEntityPlayer1)
		{
            // Global cooldown blocks quietly with no message, unlike silence below which informs
            // the player.
            if (StatusEffects.IsEffectActive(byEntityPlayer1, ESpellNames.globalcooldown.ToString()))
            {
	            return;
            }

			// Silence is reported to the player and ends the attempt before any spell is locked.
			if (StatusEffects.IsEffectActive(byEntityPlayer1, ESpellNames.silence.ToString()))
			{
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-youaresilenced");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
			}
				
			//Make sure the server and client perceives Magic on the player as unlocked before any further processing is done
			if (byEntityPlayer1.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
			{
				// Only an unlocked player reaches the locking and cast setup; a present but false
				// attribute falls through to NotHandled at the end.
				if (byEntityPlayer1.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
				{
                    // The entity under the cursor is passed on so the choice between dismiss,
                    // unbind and recall can use the hit the game already computed instead of a new
                    // ray trace.
                    var lockedCompanionSpell = GetContextualCompanionSpell(byEntityPlayer1, entitySel?.Entity);
                    // Storing the name pins the spell for this whole cast: step, cancel and stop
                    // all read it back through GetSelectedSpellForCasting, so moving the cursor or
                    // releasing Sneak mid-cast cannot switch between dismiss and unbind.
                    byEntityPlayer1.WatchedAttributes.SetString(CompanionStaffLockedSpellTextOnly, lockedCompanionSpell);
                    // Marking dirty only on the server pushes the locked name to the client; the
                    // client has already set its own copy.
                    if (byEntityPlayer1.World.Side.IsServer())
                    {
                        byEntityPlayer1.WatchedAttributes.MarkPathDirty(CompanionStaffLockedSpellTextOnly);
                    }

                    // Every refusal from here on also clears the locked spell, so a failed start
                    // never leaves a stale lock for the next press.
                    if (GetSelectedSpellForCasting(byEntity as EntityPlayer).Equals(ESpellNames.nospell.ToString()))
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-nospellselected");
                        ClearCompanionStaffLockedSpell(byEntityPlayer1);
                        return;
                    }
                    
                    //Check to see if the spell has been disabled before continuing with the rest of the logic
                    foreach (var item in DravoLor.DisabledSpellStatusDictionary)
					{
						// The disabled-spell table maps spell names to flags, and a false value
						// for the locked spell blocks the cast.
						if (GetSelectedSpellForCasting(byEntityPlayer1).Equals(item.Key))
						{
							if (!item.Value)
							{
								RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisspellhasbeendisabled");
                                ClearCompanionStaffLockedSpell(byEntityPlayer1);
                                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
								return;
							}
						}
					}
					
					// Mana is checked up front here and checked again every step, so running out
					// mid-cast also stops it.
					if(!CheckAvailableMana(byEntityPlayer1))
					{
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-insufficientmana");
                        ClearCompanionStaffLockedSpell(byEntityPlayer1);
                        return;
					}

                    // Cast time comes from the modifier system for the locked spell, so caster
                    // modifiers can lengthen or shorten it.
                    var timetoRun = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(byEntityPlayer1, GetSelectedSpellForCasting(byEntityPlayer1));

                    // Negative results are clamped to 0. A zero duration makes the step callback
                    // return false on its first call, ending the hold right away.
                    timetoRun = Math.Max(timetoRun, 0f);
					
					//Setup the casting timer
                    SetCurrentCastTimer(byEntityPlayer1, 0f);
					// Timer 0 and duration set together describe a fresh cast; the step callback
					// then advances the timer up to this duration.
					SetCurrentCastDuration(byEntityPlayer1, timetoRun);
					SetCastingState(byEntityPlayer1, true);
                    // Reset so the flag only becomes true when a later stage completes the cast.
                    byEntityPlayer1.WatchedAttributes.SetBool(CastNaturallyCompletedTextOnly, false);
					
    				// The four progress attributes are synced from the server so the client sees
    				// the cast state change.
    				if (byEntityPlayer1.World.Side.IsServer())
    				{
    					byEntityPlayer1.WatchedAttributes.MarkPathDirty(CurrentSpellCastTimerTextOnly);
    					byEntityPlayer1.WatchedAttributes.MarkPathDirty(CurrentSpellCastDurationTextOnly);
    					byEntityPlayer1.WatchedAttributes.MarkPathDirty(IsCastingSpellTextOnly);
                        byEntityPlayer1.WatchedAttributes.MarkPathDirty(CastNaturallyCompletedTextOnly);
    				}

					#region Initiate Recoil Timer
                        
					//Check if the Player has the Recoil debuff
					if (StatusEffects.IsEffectActive(byEntityPlayer1, ESpellNames.recoil.ToString()))
					{
						// Raising the flag here arms, for this player, the recoil penalty that
						// OnHeldInteractStep applies after one second of holding.
						RecoilArmedPlayers.Add(byEntityPlayer1.EntityId);
					}
					#endregion
                    
                    //Run any pre-cast logic here
                    StartChannelingRing(byEntityPlayer1);

                    //We pass the values to controlling common API logic here with boolean overrides, since this tooltip can also set outside values: We have to pass the spell name here as well: This functionality makes alternative IO easier in the future 
                    DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].OnCastStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling, false ,false ,false, timetoRun, GetSelectedSpellForCasting(byEntity as EntityPlayer));
                    
                    // PreventDefault keeps the held interaction going, so the game continues to
                    // call OnHeldInteractStep.
                    handling = EnumHandHandling.PreventDefault;
                    
					return;
				}
			}
		}

		//Making sure that we receive no further interactions from a player who isn't marked as Magic Unlocked
		handling = EnumHandHandling.NotHandled;
		// Reached for a non-player entity or when the magic attribute is missing, so the game
		// stops routing this hold to the staff.
		return;
	}

	/// <summary>
	/// Keep-alive tick while the use button is held. It returns false, ending the hold, when the
	/// cast has no duration, when global cooldown, floor sitting or silence appears, when a spell
	/// that forbids movement sees movement or jumping, when mana runs out, or when the armed recoil
	/// fires; every early exit stops the channeling ring. Otherwise it clamps the timer attribute
	/// and forwards the tick to the spell's OnCastStep.
	/// </summary>
	public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
	{
		var handledCorrectly = false;

        //If the first argument isn't null: The player is actively casting something
        if (byEntity != null)
        {
            //Make sure the cast target is actually a player instead of something else
            if (byEntity is EntityPlayer cp)
            {
               
                // Duration written by OnHeldInteractStart; 0 or less means no cast was primed, so
                // the hold ends at once.
                var castDuration = GetCurrentCastDuration(cp);
                // Read but not used in the decisions below; the shared duration attribute decides
                // instead.
                var isCasting = cp.WatchedAttributes.GetBool(IsCastingSpellTextOnly);

                //OnHeldInteractStep runs every X amount of time while the player is to use the item (in this case, casting) to keep the state alive
                //We want to return if the player has something we don't want them to have from OnHeldInteractStart, mostly because it will stop something we don't want to be stopped
                if (castDuration <= 0f)
                {
	                // Ends the hold immediately when the duration is 0 or negative, including the
	                // case where the start clamped it to 0.
	                return false;
                }

				//We need to bail out of the keep-alive cast loop immediately if either silence or global cooldown lands mid-cast.
				//Otherwise the cast can survive with players still blocked from re-equipping the "correct" spell path.
				if (StatusEffects.IsEffectActive(cp, ESpellNames.globalcooldown.ToString()))
				{
					// Effects landing mid-cast are re-checked every tick, not only at the start.
					StopChannelingRing(cp);
					return false;
				}

				// Sitting down mid-cast ends the hold after stopping the ring, matching the
				// start-time gate.
				if (byEntity.Controls.FloorSitting) { StopChannelingRing(cp); return false; }

				// Silence ends the cast without the message the start path sends.
				if (StatusEffects.IsEffectActive(cp, ESpellNames.silence.ToString()))
				{
					StopChannelingRing(cp);
					return false;
				}
				
				#region Things that trigger an automatic cancel on the Process (As opposed to the base functionality of the Cancel function)
				
				//Store the string name of the spell we are using
                var spellNameKey = GetSelectedSpellForCasting(cp);
                
				//Get the actual spell for use
                var spellForCasting = DravoLor.FullSpellDictionary[spellNameKey];

				//Some spells allow this, so we check the spell first, if we are moving and the spell only allows standing still
				if (!spellForCasting.MoveWhileCasting && ((cp.Controls.TriesToMove || cp.Controls.Jump)))
				{
					// The interruption message is sent only for this movement case; mana or effect
					// aborts end silently.
					StopChannelingRing(cp);
                    RMUtilities.ServerToPlayerSendMessage(cp, "msg-world-spellinterrupted");
					return false;
				}
				
				//We need to see if any conditions are met to allow casting to proceed (IE: Do we have any mana?)
				if (!CheckAvailableMana(cp))
				{
					// Same mana check as at the start, repeated each tick so the cast stops as
					// soon as mana is insufficient.
					StopChannelingRing(cp);
                    return false;
				}

				//if a recoil is triggered (meaning we tried casting while we had the recoil debuff status), the recoil damage gets applied and the cast stops
				if (RecoilArmedPlayers.Contains(cp.EntityId))
				{
					//Only once more than 1 second has been used
					if (secondsUsed > 1f)
					{
						//Create fake entity position (lol) to shake the player's most likely focused camera view to the center of the screen while to punish them
						var fakeEntityPos = cp.Pos.AheadCopy(0.25);
						
						// Cleared before the damage so the penalty fires once per armed cast even
						// if this callback runs again.
						RecoilArmedPlayers.Remove(cp.EntityId);
						// Deals 0.25 injury damage with knockback 1.5 from a point 0.25 blocks
						// ahead of the caster and 2 blocks below, pushing the player back and
						// upward, then ends the cast. Before secondsUsed passes 1 second the flag
						// stays armed and the cast goes on normally.
						cp.ReceiveDamage(new DamageSource
						{
							Source = EnumDamageSource.Block,
							Type = EnumDamageType.Injury,
							SourcePos = fakeEntityPos.XYZ.Add(0, -2, 0),
							KnockbackStrength = 1.5f
						}, 0.25f);

                        StopChannelingRing(cp);
                        return false;
					}
				}
				#endregion

				//Set the cast timer to something less than the full amount required to accomplish successful casting
                SetCurrentCastTimer(cp, Math.Min(secondsUsed, castDuration));
                
				//This condition can actually run the cast internally, but won't always (since that results in 20+ times cast per second, we limit whether or not to run the cast while we hold the key)
                //There may also be buffs that allow to bypass the cast-time mitigation, so we make sure our timer data is saved before casting with that condition anyway
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(cp)].OnCastStep(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false);
                
                // Only a player caster that survived every abort check gets true, which keeps the
                // hold alive for another tick.
                handledCorrectly = true;
			}
			
			// A non-player entity keeps handledCorrectly false, so its hold ends on the first
			// tick.
			return handledCorrectly;
		}
		else
		{
			// Null entity cannot be casting anything, so the hold ends.
			return false;
		}
		
	}

	/// <summary>
	/// Decides whether the game may cancel the hold and cleans up when it does. Spells with
	/// MoveWhileCasting refuse every cancel reason except releasing the mouse. A mouse release
	/// allows the cancel, clearing the locked spell only when released before the cast duration;
	/// any other reason runs the full teardown:
	/// cancel packet from the client, ring stop, picking-range reset, recoil reset and the spell's
	/// OnCastCancel.
	/// </summary>
	public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
	{
		var handledCorrectly = false;
		
		if (byEntity != null)
		{
			if (byEntity is EntityPlayer cp)
			{
				// Uses the locked spell name, so the cancel goes to the same spell that started.
				var selectedSpellName = GetSelectedSpellForCasting(cp);
				var spellForCasting = DravoLor.FullSpellDictionary[selectedSpellName];
				var castDuration = GetCurrentCastDuration(cp);
				// Releasing the mouse is the only reason treated as the player's own choice; all
				// other reasons take the forced teardown below.
				var releasedIntentionally = cancelReason == EnumItemUseCancelReason.ReleasedMouse;
				
				//Spells that allow movement are only canceled by releasing the mouse
				if (spellForCasting.MoveWhileCasting && cancelReason != EnumItemUseCancelReason.ReleasedMouse)
				{
					// Returning false refuses the cancel, so a movement-tolerant spell keeps
					// casting through reasons other than releasing the mouse.
					return false;
				}

                // Early release, e.g. 1.2 s held of a 2.0 s cast, tells the player the cast
                // stopped; releasing after the full duration sends no message.
                if (releasedIntentionally && secondsUsed < castDuration)
                {
						RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcastingstopped");
                }

				if (releasedIntentionally)
				{
					// An early release clears the lock here; a full-length release keeps it so
					// OnHeldInteractStop resolves the same spell and clears it. Either way this
					// returns true without the teardown below, so no cancel packet is sent and the
					// spell's OnCastCancel is not called on this path.
					if (secondsUsed < castDuration)
					{
						ClearCompanionStaffLockedSpell(cp);
					}
					return true;
				}

                // Only the client sends the cancellation packet, so the server learns of
                // client-side cancels.
                if (cp.World.Side.IsClient())
                {
                    // Packet is sent before the local teardown and the spell callback run.
                    RMHelpers.SendPacketSpellCastCancelled(cp.World, cp);
                }
                
                //Run any Post-cast logic here
                StopChannelingRing(cp);


                // Reset player pick tile range to default upon process cancellation in any phase 
                cp.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

                // Forwards with the inherited prism flags, unlike start, step and stop, which pass
                // false for all three.
                DravoLor.FullSpellDictionary[selectedSpellName].OnCastCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, IsInsideOfPrismOfDuplication);
                // True lets the game cancel the hold after the teardown has run.
                handledCorrectly = true;
			}
			else
			{
				// Non-player entities are always allowed to cancel, since no cast state was set
				// for them.
				handledCorrectly = true;
			}
		}
		
		// False only when byEntity is null.
		return handledCorrectly;
	}

	/// <summary>
	/// Final stage of a hold. Cleanup of the ring, picking range, cast-progress attributes and
	/// recoil flag always runs first. The cast then resolves only if it was not broken by forbidden
	/// movement and was held for at least the full duration; otherwise the locked spell is cleared
	/// and the method returns. A resolved cast may spawn spell-specific particles, calls
	/// the spell's OnCastStop, clears the lock and, on the server outside Creative, damages the
	/// staff.
	/// </summary>
	public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
	{
		if (byEntity != null)
		{
			if (byEntity is EntityPlayer cp)
			{

				// Read while the lock is still set, so stop resolves against the same spell that
				// started, even though ClearCurrentCastState runs before any resolution check.
				var SpellNameKey = GetSelectedSpellForCasting(cp);
                var SpellForCasting = DravoLor.FullSpellDictionary[SpellNameKey];
                var castDuration = GetCurrentCastDuration(cp);
				// Movement is sampled at release time, so a player still moving when letting go
				// fails a spell that forbids movement.
				var isMoving = cp.Controls.TriesToMove || cp.Controls.Jump;

                //Run any Post-cast logic here
                StopChannelingRing(cp);


                // Reset player pick tile range to default after casting everything
                cp.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                
                // Always clear shared cast-progress attributes on stop.
                ClearCurrentCastState(cp);
				
				//Check and ensure we allow casting to stop as a result of moving, and we don't allow to move in our current spell
				if (!SpellForCasting.MoveWhileCasting & isMoving)
				{
					// Both failure paths clear the lock, but skip OnCastStop and durability loss.
					ClearCompanionStaffLockedSpell(cp);
					return;
				}

				//Check and ensure we allow casting to stop as a result of NOT holding down left click for the required time it takes to cast our current spell
				if (secondsUsed < castDuration)
				{
					// Held time short of the duration, e.g. 1.5 s of a 2.0 s cast, discards the
					// cast; holding 2.0 s or longer proceeds.
					ClearCompanionStaffLockedSpell(cp);
					return;
				}
				
				//Particle FX experiments

                #region Sphere Particles At Selected Block

                var randomcolTier1 = 0;
                // Colour components start at 0 and are only filled by a matching spell branch; for
                // spells with no branch they stay unused.
                var randomcolTier2 = 0;
                var randomcolTier3 = 0;
                var randomcolAlpha = 0;

                #region Transmutation Selected Graphical FX
                // Particle branches only run when the locked spell matches one of these names, so
                // the companion spells chosen by GetContextualCompanionSpell skip them all.
                if (GetSelectedSpellForCasting(cp).Equals(ESpellNames.transmutation1.ToString()))
                {
                    // Random RGB in the ranges 20 to 144, 180 to 259 and 210 to 249, with alpha
                    // 220 to 254, from Rand.Next's exclusive upper bound.
                    randomcolTier1 = 20 + api.World.Rand.Next(125);
                    randomcolTier2 = 180 + api.World.Rand.Next(80);
                    randomcolTier3 = 210 + api.World.Rand.Next(40);
                    randomcolAlpha = 220 + api.World.Rand.Next(35);
                    
                    // Converted to HSV because the particle helpers feed these values into
                    // HsvaColor.
                    var hsvRGBa = ColorUtil.RgbToHsvInts(randomcolTier1, randomcolTier2, randomcolTier3);

                    // Entity ray trace along the look direction; a hit suppresses the sphere
                    // bursts, a miss spawns them around the targeted block.
                    var lookAtPos = RayTraceDestinationSelectedEntityAgent(cp, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);

                    if (lookAtPos != null)
                    {
	                    randomcolTier1 = 180 + api.World.Rand.Next(50);
	                    randomcolTier2 = 00 + api.World.Rand.Next(1);
	                    randomcolTier3 = 20 + api.World.Rand.Next(40);
	                    randomcolAlpha = 220 + api.World.Rand.Next(35);

					}
					else
					{
						// Tier-1 burst: 30 shell particles on a 0.9 radius sphere plus 60
						// stationary-outward ones on 0.85, both with finishedIn true so the passed
						// radius is used.
						TrySpawnSphereSelectParticlesOuterShellTier1(cp, 30, true, hsvRGBa[0], hsvRGBa[1], hsvRGBa[2], randomcolAlpha, 0.9f);
						TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier1(cp, 60, true, hsvRGBa[0], hsvRGBa[1],hsvRGBa[2], randomcolAlpha, 0.85f);
					}
                }
                
                // Tier 2 uses bigger spheres and more particles: 100 on 1.85 and 350 on 1.85.
                if (GetSelectedSpellForCasting(cp).Equals(ESpellNames.transmutation2.ToString()))
                {
                    randomcolTier1 = 20 + api.World.Rand.Next(125);
                    randomcolTier2 = 180 + api.World.Rand.Next(80);
                    randomcolTier3 = 210 + api.World.Rand.Next(40);
                    randomcolAlpha = 220 + api.World.Rand.Next(35);
                    
                    var hsvRGBa = ColorUtil.RgbToHsvInts(randomcolTier1, randomcolTier2, randomcolTier3);
                    
                    var lookAtPos = RayTraceDestinationSelectedEntityAgent(cp, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);

                    if (lookAtPos != null)
                    {
                        
                    }
                    else
                    {
						// Only reached when the entity ray trace hits nothing.
						TrySpawnSphereSelectParticlesOuterShellTier2(cp, 100, true, hsvRGBa[0], hsvRGBa[1], hsvRGBa[2], randomcolAlpha, 1.85f);
						TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier2(cp, 350, true, hsvRGBa[0], hsvRGBa[1],hsvRGBa[2], randomcolAlpha, 1.85f);
                    }
                }
                
                // Tier 3 is the largest: 150 particles on 2.95 and 500 on 2.85.
                if (GetSelectedSpellForCasting(cp).Equals(ESpellNames.transmutation3.ToString()))
                {
                    randomcolTier1 = 20 + api.World.Rand.Next(125);
                    randomcolTier2 = 180 + api.World.Rand.Next(80);
                    randomcolTier3 = 210 + api.World.Rand.Next(40);
                    randomcolAlpha = 220 + api.World.Rand.Next(35);
                    
                    var hsvRGBa = ColorUtil.RgbToHsvInts(randomcolTier1, randomcolTier2, randomcolTier3);
                    
                    var lookAtPos = RayTraceDestinationSelectedEntityAgent(cp, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);
                    
                    if (lookAtPos != null)
                    {
                        
                    }
                    else
                    {
						// Same miss-only rule as the lower tiers.
						TrySpawnSphereSelectParticlesOuterShellTier3(cp, 150, true, hsvRGBa[0], hsvRGBa[1], hsvRGBa[2], randomcolAlpha, 2.95f);
						TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier3(cp, 500, true, hsvRGBa[0], hsvRGBa[1],hsvRGBa[2], randomcolAlpha, 2.85f);
                    }
                }
                #endregion

                #region Serenity Selected Graphical FX
                // Warm colour range, red 220 to 244, green 200 to 224, blue 130 to 134, for the
                // serenity spells.
                if (GetSelectedSpellForCasting(cp).Equals(ESpellNames.serenity1.ToString()))
                {
                    randomcolTier1 = 220 + api.World.Rand.Next(25);
                    randomcolTier2 = 200 + api.World.Rand.Next(25);
                    randomcolTier3 = 130 + api.World.Rand.Next(5);
                    randomcolAlpha = 220 + api.World.Rand.Next(35);
                    
                    var hsvRGBa = ColorUtil.RgbToHsvInts(randomcolTier1, randomcolTier2, randomcolTier3);
						// 250 particles on a 1.75 radius sphere around the targeted block; this
						// helper ignores any per-particle recolouring and uses the colour passed
						// in.
						TrySpawnSphereSelectParticlesOuterShellStationaryTier3(cp, 250, true, hsvRGBa[0], hsvRGBa[1],hsvRGBa[2], randomcolAlpha, 1.75f);
                }
                
                // Second serenity tier uses the same colours, count and radius as the first.
                if (GetSelectedSpellForCasting(cp).Equals(ESpellNames.serenity2.ToString()))
                {
                    randomcolTier1 = 220 + api.World.Rand.Next(25);
                    randomcolTier2 = 200 + api.World.Rand.Next(25);
                    randomcolTier3 = 130 + api.World.Rand.Next(5);
                    randomcolAlpha = 220 + api.World.Rand.Next(35);
                    
                    var hsvRGBa = ColorUtil.RgbToHsvInts(randomcolTier1, randomcolTier2, randomcolTier3);

						TrySpawnSphereSelectParticlesOuterShellStationaryTier3(cp, 250, true, hsvRGBa[0], hsvRGBa[1],hsvRGBa[2], randomcolAlpha, 1.75f);
                }
                #endregion

                #endregion

                //"Helpers" - Universal Callbacks
                DravoLor.FullSpellDictionary[SpellNameKey].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, false ,false ,false, 0);
                // Cleared after OnCastStop so the spell's stop logic still resolves the locked
                // name.
                ClearCompanionStaffLockedSpell(cp);

                //We don't want players to wear out their tools from just a few casts in survival or 300+ casts in creative lol
                if (cp.World.Side.IsServer())
				{
					// Creative players never lose durability from casting; the check runs only on
					// the server, which owns item state.
					if(cp.Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
					{
                        // One DamageItem call per resolved cast, followed by MarkDirty on the slot
                        // so the new durability reaches the client.
                        slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot);
                        slot.MarkDirty(); //Could work to fix blanks for some people
                    }
				}

			}
		}
	}

	/// <summary>
	/// Left-click handling while holding the staff. For players it stops the "sneakidle" and
	/// "petlarge" animations and restores the default picking range; for any entity it prevents the
	/// default attack so the staff never acts as a normal weapon or tool.
	/// </summary>
	public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
	{
		if (byEntity is EntityPlayer cp)
		{
			//This makes the "small pet" idle state available, but we have to stop this effect in its tracks below if our current spell requires it for an overlay effect (core animation as well, it looks really bad otherwise)
			byEntity.StopAnimation("sneakidle");
            // Both animations are stopped unconditionally, whether or not they were playing.
            byEntity.StopAnimation("petlarge");


            // Reset player pick tile range to default upon finishing or canceling any phase of casting
            cp.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
		}
		
		// Set for every entity, not only players, so the base attack path never runs for this
		// item.
		handling = EnumHandHandling.PreventDefault;
	}
	
	/// <summary>
	/// ValneTix Magic item tools cannot be placed in crafting recipe input grids, and are output-only! Like a true magical weapon should be!
	/// </summary>
	public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe) => false;
	#endregion

	#region System Save-Stage Methods
	/// <summary>
	/// Empty override with no base call, so picking up the staff runs no collection logic.
	/// </summary>
	public override void OnCollected(ItemStack stack, Entity entity)
	{
	}

	/// <summary>
	/// Post-crafting hook that only acts on repair recipes. The output slot's durability is raised
	/// by RepairCost without passing the maximum: with max 200, remaining 100 becomes 150;
	/// remaining 170 would pass 200, so it is set to exactly 200. A full staff is left unchanged.
	/// </summary>
	public override void OnCreatedByCrafting(ItemSlot[] inSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
	{
		//Safeguard: When this item is output from the mixing bowl interface, it kind of panics, since we are loading empty player data, but it works 100% fine otherwise LOL
		if (outputSlot is DummySlot)
		{
			// DummySlot outputs are returned early, so no durability is touched there.
			return;
		}
		
		// in recipes we define a repair value, so that we can check if we've output the repair result. yes... somewhat hacky
		if (byRecipe.Name.Path.Contains("repair"))
		{
			// Remaining durability decides whether a repair is needed; the write below adds to the
			// stored "durability" attribute, read with a default of 0.
			var remainingDurability = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
			var maxDurability = GetMaxDurability(outputSlot.Itemstack);
			
			// Only damaged staffs get repaired; at full durability the recipe output keeps its
			// current value.
			if (remainingDurability < maxDurability)
			{
				//We can apply repairs without exceeding the maxDurability cap
                if (remainingDurability + RepairCost <= maxDurability)
                {
                    // Adds RepairCost to the stored value when the sum fits within the maximum.
                    outputSlot.Itemstack.Attributes.SetInt("durability", RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability", 0));
                }
                else
                {
                    // Caps at the maximum when a full RepairCost would overshoot it.
                    outputSlot.Itemstack.Attributes.SetInt("durability", maxDurability);
                }
			}
		}
	}

	#endregion
    #region Stat-based & Casting-Tool Logic
    
	/// <summary>
	/// Returns a coloured text for a damage figure scaled by the player's blended modifiers. The
	/// generic damage stat is added to the stat for the locked spell's essence type, and the damage
	/// is multiplied by that sum minus 1. Example: damage 10, generic 1.0, light bonus 0.5 gives
	/// sum 1.5 and result 10 × 0.5 = 5.0, shown in orange because 5.0 &lt; 10.
	/// </summary>
	protected string ApplyDamageModifiers(EntityPlayer player, float damage)
	{
		var totalValue = damage;
		// GetBlended returns the combined stat value, used here as the base of the additive
		// multiplier.
		var modeAdditiveMultiplier = player.Stats.GetBlended("genericmodifierdamage");
		
        // At most one essence branch matches, since all three compare against the same EssenceType
        // string.
        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.light.ToString()))
        {
            var typeAttackMultiplier = player.Stats.GetBlended("lightattackdamagemodifier");
            modeAdditiveMultiplier += typeAttackMultiplier;
        }

        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
        {
            var typeAttackMultiplier = player.Stats.GetBlended("neutralattackdamagemodifier");
            modeAdditiveMultiplier += typeAttackMultiplier;
        }

        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
        {
            var typeAttackMultiplier = player.Stats.GetBlended("darkattackdamagemodifier");
            modeAdditiveMultiplier += typeAttackMultiplier;
        }
		
		// Multiplying by the sum minus 1 means a sum of exactly 2 reproduces the input, e.g. 10 ×
		// (2 − 1) = 10.
		totalValue *= modeAdditiveMultiplier - 1;
		
		var sColor = "<font color=\"#e4d9ca\">";
		
		// Green when the result exceeds the input, orange when below; an equal value keeps the
		// neutral beige colour.
		if (totalValue > damage) //Positive
		{ 
			sColor = "<font color=\"#00ff9b\">"; 
		}

		if (totalValue < damage) //Negative
		{ 
			sColor = "<font color=\"#ff6a00\">"; 
		}
		
		// Formatted with one decimal, e.g. 7.25 becomes "7.3", wrapped in the chosen font tag.
		return sColor + totalValue.ToString("0.0") + "</font>";
	}	
	//report back to player (tooltip)
	public string GetRemainingTime(EntityPlayer player, float maxduration)
	{
		// Same modifier pattern as ApplyDamageModifiers but for durations: the generic and essence
		// duration stats are summed, the input is multiplied by the sum minus 1, coloured by
		// comparison with the input and printed as a compact time string. Example: maxduration 60
		// with sum 2.5 gives 90 seconds, green, shown as "1m 30s".
		var totalValue = maxduration;
		
		//get modifier up-front to avoid recalculating all the time
		var modeAdditiveMultiplier = player.Stats.GetBlended("genericmodifierduration");
		
        // Only the locked spell's essence type adds its own duration stat.
        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.light.ToString()))
        {
	        var typeMultiplier = player.Stats.GetBlended("lightbuffdurationmodifier");
	        modeAdditiveMultiplier += typeMultiplier;
        }

        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
        {
        	var typeMultiplier = player.Stats.GetBlended("neutralbuffdurationmodifier");
        	modeAdditiveMultiplier += typeMultiplier;
        }

        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
        {
        	var typeMultiplier = player.Stats.GetBlended("darkbuffdurationmodifier");
        	modeAdditiveMultiplier += typeMultiplier;
        }
		
		// Sum 1.5 turns 60 seconds into 30, which the colour check below marks orange.
		totalValue *= modeAdditiveMultiplier - 1;
		
		var sColor = "<font color=\"#e4d9ca\">";
		
		// Green for a longer result, orange for a shorter one, beige when equal.
		if (totalValue > maxduration) //Positive
		{ 
			sColor = "<font color=\"#00ff9b\">"; 
		}

		if (totalValue < maxduration) //Negative
		{ 
			sColor = "<font color=\"#ff6a00\">"; 
		}
		
		//Get our "raw" time data and begin running the conversion process, we don't consider ticks but rather full seconds
        var milliSecondTimestamp = totalValue * 1000;
        
		//Anything less that 0, do nothing to avoid meaningless processing
		if (milliSecondTimestamp <= 0)
		{
			// Zero or negative durations short-circuit to "0s" in the chosen colour, before any
			// TimeSpan is built.
			return sColor + "0s</font>";
		}

        //Take the total value and figure out the "MINUTES" with some math, and add that to remainingseconds (in this case)
		var tSpan = TimeSpan.FromMilliseconds(milliSecondTimestamp);
		
		// Two-digit hours from 10 upward, e.g. "12h 05m 09s"; one digit below, e.g. "3h 07m 00s".
		if(tSpan.Hours > 9)
		{
			return sColor + $"{tSpan.Hours:D2}h {tSpan.Minutes:D2}m {tSpan.Seconds:D2}s</font>";
		}
		else if(tSpan.Hours > 0 )
		{
			return sColor + $"{tSpan.Hours:D1}h {tSpan.Minutes:D2}m {tSpan.Seconds:D2}s</font>";
		}
		else if(tSpan.Minutes > 9)
		{
			// Whole minutes print without seconds, e.g. 600 seconds gives "10m" while 605 gives
			// "10m 05s".
			if(tSpan.Seconds > 0)
			{
				return sColor + $"{tSpan.Minutes:D1}m {tSpan.Seconds:D2}s</font>";
			}
			else
			{
				return sColor + $"{tSpan.Minutes:D1}m</font>";
			}
		}
		else if(tSpan.Minutes > 0 )
		{
			if(tSpan.Seconds > 0)
			{
				return sColor + $"{tSpan.Minutes:D1}m {tSpan.Seconds:D2}s</font>";
			}
			else
			{
				return sColor + $"{tSpan.Minutes:D1}m</font>";
			}
		}
		else if(tSpan.Seconds > 9)
		{
			// Under a minute, 10 seconds and above print as two digits such as "45s"; below 10,
			// one digit such as "7s".
			return sColor + $"{tSpan.Seconds:D2}s</font>";
		}
		else
		{
			return sColor + $"{tSpan.Seconds:D1}s</font>";
		}
		
	}
    #endregion
    #region Custom Methodology
    
    //We leave the "radius" or something for inaccuracies to happen/spells to expand the target grasp zone, since the average person does not start out with particularly steady-handing...
	protected BlockPos RayTraceDestinationSelectedBlockPosition(Entity sourceentityIn, float maxDist)
    {
        sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
        sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;
		
        // Ray traces from the caster's eye along its pitch and yaw, up to maxDist, and returns a
        // block position. Blocks in the Meta render pass are ignored; entities must be alive,
        // interactable or carry a "netCaughtItemCode" attribute, and cannot be the caster. When a
        // block is hit its position is returned; otherwise the point maxDist ahead along the look
        // direction, rounded to a block position.
        var EntityPos = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
        var maxDistance = maxDist;
    	
        // Both selections are passed by ref, so the ray trace can fill them in or null them out.
        var targetedBlockSelectionDest = new BlockSelection();
        var targetedEntitySelection = new EntitySelection();

        //Checking for target: Should return as positive when look at position is held in sight
        sourceentityIn.World.RayTraceForSelection(EntityPos, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxDistance, ref targetedBlockSelectionDest, ref targetedEntitySelection, new BlockFilter((pos, block) => block == null || block.RenderPass != EnumChunkRenderPass.Meta), new EntityFilter((e) => e.Alive && (e.IsInteractable || e.Properties.Attributes?["netCaughtItemCode"].Exists == true) && e.EntityId != sourceentityIn.EntityId ));
        
        // Starts as the eye position and is always replaced by one of the two branches below.
        var TargetZeroVectors = EntityPos;
    			
        //Process positive block selections separately
        if (targetedBlockSelectionDest != null)
        {
        	// A block hit yields that block's corner position; the particle helpers add 0.5 per
        	// axis to reach its centre.
        	TargetZeroVectors = targetedBlockSelectionDest.Position.ToVec3d();
        }
        else
        {
        	// Without a block hit, e.g. maxDist 10 looking straight ahead, the target becomes the
        	// point 10 blocks out along the look direction.
        	TargetZeroVectors = EntityPos.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
        }
    	
        // Converted to a block position, so any fractional part of the fallback point is dropped
        // to the containing block.
        return TargetZeroVectors.AsBlockPos;
    }

    /// <summary>
    /// Spawns maxloopIn particles on a sphere around the targeted block, each fired outward from
    /// the centre. The ray trace uses the locked spell's Range. One particle properties object is
    /// reused and mutated every iteration, and each SpawnParticles call uses its state at that
    /// moment.
    /// </summary>
    private void TrySpawnSphereSelectParticlesOuterShellTier1(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        // Particles are visual only, so the server returns before doing any ray trace.
        if (player.World.Side.IsServer())
        {
            return;
        }

        //We have to reverse-lookup to the casters world position with a continuous one-line raytrace per frame to ensure accurate particle positioning, probably need an accurator factor increase
        var hitPosition = RayTraceDestinationSelectedBlockPosition(player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);
        
        //Initial appearance random selection
        var minColr = rIn;
        var ming = gIn;
        var minb = bIn;
        var mina = aIn;
        
        
        // Base settings shared by every spawn: no gravity, quad model, fading opacity, shrinking
        // size and a very short 0.05 s life unless finishedIn lengthens it.
        var fxburst = new AdvancedParticleProperties()
        {
            HsvaColor = new[]
            {
                NatFloat.createUniform(minColr, 0),
                NatFloat.createUniform(ming, 0),
                NatFloat.createUniform(minb, 0),
                NatFloat.createUniform(mina, 0)
            },

            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            
            //Top level
			Velocity = new[] { 
			    NatFloat.createUniform(-0.2f, 0.4f),
			    NatFloat.createUniform(-0.2f, 0.4f),
			    NatFloat.createUniform(-0.2f, 0.4f)
			    },
            
	          //Child level
	          VelocityEvolve = new[] 
	          { 
	              EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) 
	          },

            
            
            Size = NatFloat.createUniform(0.5f, 0.15f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };

        // Quantity around 1.2 per spawn call, so each loop iteration emits about one particle.
        fxburst.Quantity.avg = 1.20f;
        fxburst.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
        fxburst.Velocity[1].avg = ((float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2.0f);
        fxburst.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
        // Each axis keeps a 0.8 variance around whatever average is written below, so velocities
        // scatter around the computed direction.
        fxburst.Velocity = new[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        // Zero offset variance pins each particle exactly at the basePos set in the loop.
        fxburst.PosOffset[0].var = 0.0f;
        fxburst.PosOffset[1].var = 0.0f;
        fxburst.PosOffset[2].var = 0.0f;
        
        //To get this effect to work, you just HAVE to have comparable world/blockpos positions inside all of the callbacks/continuos loops it seems!...'
        var selectedBlockPosition = hitPosition.ToVec3d();

        
        // Each pass picks a fresh random colour, so particles within one burst vary in shade.
        for (int i = 0; i < maxloopIn; i++)
        {
            //Set initial random color data here FIRST, apparently...!
            minColr = 20 + api.World.Rand.Next(125);
            ming = 180 + api.World.Rand.Next(80);
            minb = 210 + api.World.Rand.Next(40);
            mina = 220 + api.World.Rand.Next(35);
            
            // HSV conversion because the properties take HsvaColor, while alpha passes through
            // unchanged.
            var hsvRGBa = ColorUtil.RgbToHsvInts(minColr, ming, minb);

            //Setup NatFloat's - Color
            fxburst.HsvaColor = new[]
            {
                NatFloat.createUniform(hsvRGBa[0], 0),
                NatFloat.createUniform(hsvRGBa[1], 0),
                NatFloat.createUniform(hsvRGBa[2], 0),
                NatFloat.createUniform(mina, 0)
            };
            
            //Half-Block Center high hit
			var blockPosCenter = hitPosition.ToVec3d().Add(0.5, 0.5, 0.5);
			
			//Pinned to the surface using "AddCopy(x,y,z)" plane
			var vec = new Vec3f((float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5)).Normalize();
            // Radius 0.75 applies when finishedIn is false; otherwise the caller's radius, e.g.
            // 0.9 for tier 1.
            var radiusOfOrbit = 0.75f;

            if (finishedIn)
            {
	            radiusOfOrbit = radiusIn;
            }

            
            // A random unit direction scaled by the radius gives a point on the sphere surface,
            // e.g. centre (10.5, 64.5, 20.5), direction (0.6, 0, 0.8) and radius 0.9 give (11.04,
            // 64.5, 21.22).
            var mustAchieve = blockPosCenter.AddCopy(vec.X * radiusOfOrbit, vec.Y * radiusOfOrbit, vec.Z * radiusOfOrbit);


			
            // Particle origin becomes that surface point.
            fxburst.basePos.Set(mustAchieve.X, mustAchieve.Y, mustAchieve.Z);

			// Unit vector from the surface point back toward the centre; for the example it is
			// (-0.6, 0, -0.8).
			var Yadds = new Vec3f((float) (blockPosCenter.X - mustAchieve.X), (float) (blockPosCenter.Y - mustAchieve.Y), (float) (blockPosCenter.Z - mustAchieve.Z)).Normalize();

			if (finishedIn)
			{

				// Tier-1 speed; tier 2 uses 35 and tier 3 uses 50.
				float speedmult = 11f;
				var felt = Yadds * speedmult;
				
				// Negating the inward vector fires particles outward: the example gets velocity
				// averages (6.6, 0, 8.8).
				fxburst.Velocity[0].avg = -felt.X;
				fxburst.Velocity[1].avg = -felt.Y;
				fxburst.Velocity[2].avg = -felt.Z;
				// Life is raised to about 0.25 s and terrain collision is off, so particles pass
				// through blocks.
				fxburst.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
				fxburst.TerrainCollision = false;
			}

            
            // Spawned inside the loop, so the burst total equals maxloopIn.
            player.World.SpawnParticles(fxburst);
        }
            
    }

	/// <summary>
	/// Tier-2 variant of the outward shell burst. Same flow as tier 1, but the base size is 0.75
	/// with variance 0.25, and with finishedIn the outward speed is 35 with a 0.15 s life instead
	/// of 11 and 0.25 s.
	/// </summary>
	private void TrySpawnSphereSelectParticlesOuterShellTier2(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
	{
		if (player.World.Side.IsServer())
		{
			return;
		}

		//We have to reverse-lookup to the casters world position with a continuous one-line raytrace per frame to ensure accurate particle positioning, probably need an accurator factor increase
		var hitPosition = RayTraceDestinationSelectedBlockPosition(player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);
		
		//Initial appearance random selection
		var minColr = rIn;
		var ming = gIn;
		var minb = bIn;
		var mina = aIn;
        
        
		var fxburst = new AdvancedParticleProperties()
		{
			HsvaColor = new[]
			{
				NatFloat.createUniform(minColr, 0),
				NatFloat.createUniform(ming, 0),
				NatFloat.createUniform(minb, 0),
				NatFloat.createUniform(mina, 0)
			},

			Quantity = NatFloat.createUniform(0.8f, 0.1f),
            
			//Top level
			Velocity = new[] { 
				NatFloat.createUniform(-0.2f, 0.4f),
				NatFloat.createUniform(-0.2f, 0.4f),
				NatFloat.createUniform(-0.2f, 0.4f)
			},
            
			//Child level
			VelocityEvolve = new[] 
			{ 
				EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
				EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
				EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) 
			},

            
            
			Size = NatFloat.createUniform(0.75f, 0.25f),
			SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            
			OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
			VertexFlags = 250,
			GravityEffect = NatFloat.createUniform(0f, 0f),
			LifeLength = NatFloat.createUniform(0.05f, 0.05f),
			ParticleModel = EnumParticleModel.Quad,
			SelfPropelled = true,
			DieInLiquid = false,
			DieInAir = false
		};

		fxburst.Quantity.avg = 1.20f;
		fxburst.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
		fxburst.Velocity[1].avg = ((float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2.0f);
		fxburst.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
		fxburst.Velocity = new[]
		{
			NatFloat.createUniform(-0.4f, 0.8f),
			NatFloat.createUniform(-0.4f, 0.8f),
			NatFloat.createUniform(-0.4f, 0.8f)
		};
		fxburst.PosOffset[0].var = 0.0f;
		fxburst.PosOffset[1].var = 0.0f;
		fxburst.PosOffset[2].var = 0.0f;
        
		//To get this effect to work, you just HAVE to have comparable world/blockpos positions inside all of the callbacks/continuos loops it seems!...'
		var selectedBlockPosition = hitPosition.ToVec3d();

        
		for (int i = 0; i < maxloopIn; i++)
		{
			//Set initial random color data here FIRST, apparently...!
			minColr = 20 + api.World.Rand.Next(125);
			ming = 180 + api.World.Rand.Next(80);
			minb = 210 + api.World.Rand.Next(40);
			mina = 220 + api.World.Rand.Next(35);
            
			var hsvRGBa = ColorUtil.RgbToHsvInts(minColr, ming, minb);

			//Setup NatFloat's - Color
			fxburst.HsvaColor = new[]
			{
				NatFloat.createUniform(hsvRGBa[0], 0),
				NatFloat.createUniform(hsvRGBa[1], 0),
				NatFloat.createUniform(hsvRGBa[2], 0),
				NatFloat.createUniform(mina, 0)
			};
            
			//Half-Block Center high hit
			var blockPosCenter = hitPosition.ToVec3d().Add(0.5, 0.5, 0.5);
			
			//Pinned to the surface using "AddCopy(x,y,z)" plane
			var vec = new Vec3f((float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5)).Normalize();
			var radiusOfOrbit = 0.75f;

			if (finishedIn)
			{
				radiusOfOrbit = radiusIn;
			}

            
			var mustAchieve = blockPosCenter.AddCopy(vec.X * radiusOfOrbit, vec.Y * radiusOfOrbit, vec.Z * radiusOfOrbit);

			fxburst.basePos.Set(mustAchieve.X, mustAchieve.Y, mustAchieve.Z);

			var Yadds = new Vec3f((float) (blockPosCenter.X - mustAchieve.X), (float) (blockPosCenter.Y - mustAchieve.Y), (float) (blockPosCenter.Z - mustAchieve.Z)).Normalize();

			if (finishedIn)
			{
				// Higher speed with a shorter life makes tier-2 particles travel farther in less
				// time than tier 1.
				float speedmult = 35f;
				var felt = Yadds * speedmult;
				
				fxburst.Velocity[0].avg = -felt.X;
				fxburst.Velocity[1].avg = -felt.Y;
				fxburst.Velocity[2].avg = -felt.Z;
				fxburst.LifeLength = NatFloat.createUniform(0.15f, 0.05f);
				fxburst.TerrainCollision = false;
			}


			player.World.SpawnParticles(fxburst);
		}
	}

	/// <summary>
	/// Tier-3 variant of the outward shell burst: same size as tier 2, and with finishedIn the
	/// outward speed rises to 50 with a 0.15 s life.
	/// </summary>
	private void TrySpawnSphereSelectParticlesOuterShellTier3(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
	{
		if (player.World.Side.IsServer())
		{
			return;
		}

		//We have to reverse-lookup to the casters world position with a continuous one-line raytrace per frame to ensure accurate particle positioning, probably need an accurator factor increase
		var hitPosition = RayTraceDestinationSelectedBlockPosition(player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);
		
		//Initial appearance random selection
		var minColr = rIn;
		var ming = gIn;
		var minb = bIn;
		var mina = aIn;
        
        
		var fxburst = new AdvancedParticleProperties()
		{
			HsvaColor = new[]
			{
				NatFloat.createUniform(minColr, 0),
				NatFloat.createUniform(ming, 0),
				NatFloat.createUniform(minb, 0),
				NatFloat.createUniform(mina, 0)
			},

			Quantity = NatFloat.createUniform(0.8f, 0.1f),
            
			//Top level
			Velocity = new[] { 
				NatFloat.createUniform(-0.2f, 0.4f),
				NatFloat.createUniform(-0.2f, 0.4f),
				NatFloat.createUniform(-0.2f, 0.4f)
			},
            
			//Child level
			VelocityEvolve = new[] 
			{ 
				EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
				EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
				EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f) 
			},

            
            
			Size = NatFloat.createUniform(0.75f, 0.25f),
			SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            
			OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
			VertexFlags = 250,
			GravityEffect = NatFloat.createUniform(0f, 0f),
			LifeLength = NatFloat.createUniform(0.05f, 0.05f),
			ParticleModel = EnumParticleModel.Quad,
			SelfPropelled = true,
			DieInLiquid = false,
			DieInAir = false
		};

		fxburst.Quantity.avg = 1.20f;
		fxburst.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
		fxburst.Velocity[1].avg = ((float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2.0f);
		fxburst.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
		fxburst.Velocity = new[]
		{
			NatFloat.createUniform(-0.4f, 0.8f),
			NatFloat.createUniform(-0.4f, 0.8f),
			NatFloat.createUniform(-0.4f, 0.8f)
		};
		fxburst.PosOffset[0].var = 0.0f;
		fxburst.PosOffset[1].var = 0.0f;
		fxburst.PosOffset[2].var = 0.0f;
        
		//To get this effect to work, you just HAVE to have comparable world/blockpos positions inside all of the callbacks/continuos loops it seems!...'
		var selectedBlockPosition = hitPosition.ToVec3d();

        
		for (int i = 0; i < maxloopIn; i++)
		{
			//Set initial random color data here FIRST, apparently...!
			minColr = 20 + api.World.Rand.Next(125);
			ming = 180 + api.World.Rand.Next(80);
			minb = 210 + api.World.Rand.Next(40);
			mina = 220 + api.World.Rand.Next(35);
            
			var hsvRGBa = ColorUtil.RgbToHsvInts(minColr, ming, minb);

			//Setup NatFloat's - Color
			fxburst.HsvaColor = new[]
			{
				NatFloat.createUniform(hsvRGBa[0], 0),
				NatFloat.createUniform(hsvRGBa[1], 0),
				NatFloat.createUniform(hsvRGBa[2], 0),
				NatFloat.createUniform(mina, 0)
			};
            
			//Half-Block Center high hit
			var blockPosCenter = hitPosition.ToVec3d().Add(0.5, 0.5, 0.5);
			
			//Pinned to the surface using "AddCopy(x,y,z)" plane
			var vec = new Vec3f((float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5)).Normalize();
			var radiusOfOrbit = 0.75f;

			if (finishedIn)
			{
				radiusOfOrbit = radiusIn;
			}

            
			var mustAchieve = blockPosCenter.AddCopy(vec.X * radiusOfOrbit, vec.Y * radiusOfOrbit, vec.Z * radiusOfOrbit);

			fxburst.basePos.Set(mustAchieve.X, mustAchieve.Y, mustAchieve.Z);

			var Yadds = new Vec3f((float) (blockPosCenter.X - mustAchieve.X), (float) (blockPosCenter.Y - mustAchieve.Y), (float) (blockPosCenter.Z - mustAchieve.Z)).Normalize();

			if (finishedIn)
			{
				// Fastest of the three shell tiers; a unit direction becomes a velocity average of
				// length 50.
				float speedmult = 50f;
				var felt = Yadds * speedmult;
				
				fxburst.Velocity[0].avg = -felt.X;
				fxburst.Velocity[1].avg = -felt.Y;
				fxburst.Velocity[2].avg = -felt.Z;
				fxburst.LifeLength = NatFloat.createUniform(0.15f, 0.05f);
				fxburst.TerrainCollision = false;
			}


			player.World.SpawnParticles(fxburst);
		}
	}

	/// <summary>
	/// Spawns a sphere of particles around the targeted block that, with finishedIn, travel inward
	/// toward its centre at random speeds. The loop never recolours, so every particle uses the HSV
	/// values passed in. Velocity evolves quadratically and the base life is 0.45 s until
	/// finishedIn sets 0.25 s.
	/// </summary>
	private void TrySpawnSphereSelectParticlesOuterShellStationaryTier3(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        if (player.World.Side.IsServer())
        {
            return;
        }

        //We have to reverse-lookup to the casters world position with a continuous one-line raytrace per frame to ensure accurate particle positioning, probably need an accurator factor increase
        var hitPosition = RayTraceDestinationSelectedBlockPosition(player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);
        
        //Initial appearance random selection
        var minColr = rIn;
        var ming = gIn;
        var minb = bIn;
        var mina = aIn;
        
        
        var fxburst = new AdvancedParticleProperties()
        {
            HsvaColor = new[]
            {
                NatFloat.createUniform(minColr, 0),
                NatFloat.createUniform(ming, 0),
                NatFloat.createUniform(minb, 0),
                NatFloat.createUniform(mina, 0)
            },

            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            
            //Top level
			Velocity = new[] { 
			    NatFloat.createUniform(-0.2f, 0.4f),
			    NatFloat.createUniform(-0.2f, 0.4f),
			    NatFloat.createUniform(-0.2f, 0.4f)
			    },
            
	          //Child level
	          VelocityEvolve = new[] 
	          { 
	              EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f) 
	          },

            
            
            Size = NatFloat.createUniform(0.75f, 0.25f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.45f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };

        fxburst.Quantity.avg = 1.20f;
        fxburst.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
        fxburst.Velocity[1].avg = ((float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2.0f);
        fxburst.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
        fxburst.Velocity = new[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        fxburst.PosOffset[0].var = 0.0f;
        fxburst.PosOffset[1].var = 0.0f;
        fxburst.PosOffset[2].var = 0.0f;
        
        //To get this effect to work, you just HAVE to have comparable world/blockpos positions inside all of the callbacks/continuos loops it seems!...'
        var selectedBlockPosition = hitPosition.ToVec3d();

        
        for (int i = 0; i < maxloopIn; i++)
        {
	        
	        //Half-Block Center high hit
			var blockPosCenter = hitPosition.ToVec3d().Add(0.5, 0.5, 0.5);

			//Pinned to the surface using "AddCopy(x,y,z)" plane = on the "OUTSIDE" going in towards the THE CENTER/DIRECT BLOCK POSITION
			var vec = new Vec3f((float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5)).Normalize();
            var radiusOfOrbit = 0.75f;

            if (finishedIn)
            {
	            radiusOfOrbit = radiusIn;
            }

            
            var mustAchieve = blockPosCenter.AddCopy(vec.X * radiusOfOrbit, vec.Y * radiusOfOrbit, vec.Z * radiusOfOrbit);

            fxburst.basePos.Set(mustAchieve.X, mustAchieve.Y, mustAchieve.Z);
            
            //Particle movement to goal-FINISH
            var Yadds = new Vec3f((float) (blockPosCenter.X - mustAchieve.X), (float) (blockPosCenter.Y - mustAchieve.Y), (float) (blockPosCenter.Z - mustAchieve.Z)).Normalize();

			if (finishedIn)
			{
				//We generate a random number every time to cheat in the velocity-direction, since VelocityEvolve is calculated relative to the NORMALIZED vector on the plane
				float speedmult = 100f * (float) api.World.Rand.NextDouble();
				var felt = Yadds * speedmult;
				
				// Positive direction here points from the surface toward the centre, e.g. (-0.6,
				// 0, -0.8) scaled by 50 gives averages (-30, 0, -40).
				fxburst.Velocity[0].avg = felt.X;
				fxburst.Velocity[1].avg = felt.Y;
				fxburst.Velocity[2].avg = felt.Z;
				fxburst.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
				fxburst.TerrainCollision = false;
			}

            
            player.World.SpawnParticles(fxburst);
        }
    }

	//Transmutation
	private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier1(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        // Tier-1 inward burst with per-particle random colours: points on the sphere move toward
        // the block centre at a random speed from 0 to 15. Server sides return at once; the caster
        // is cast to EntityPlayer to look up the locked spell's Range.
        if (entityIn.World.Side.IsServer())
        {
            return;
        }

        //We have to reverse-lookup to the casters world position with a continuous one-line raytrace per frame to ensure accurate particle positioning, probably need an accurator factor increase
        var hitPosition = RayTraceDestinationSelectedBlockPosition(entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);
        
        //Initial appearance random selection
        var minColr = rIn;
        var ming = gIn;
        var minb = bIn;
        var mina = aIn;
        
        
        var fxburst = new AdvancedParticleProperties()
        {
            HsvaColor = new[]
            {
                NatFloat.createUniform(minColr, 0),
                NatFloat.createUniform(ming, 0),
                NatFloat.createUniform(minb, 0),
                NatFloat.createUniform(mina, 0)
            },

            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            
            //Top level
			Velocity = new[] { 
			    NatFloat.createUniform(-0.2f, 0.4f),
			    NatFloat.createUniform(-0.2f, 0.4f),
			    NatFloat.createUniform(-0.2f, 0.4f)
			    },
            
	          //Child level
	          VelocityEvolve = new[] 
	          { 
	              EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f) 
	          },

            
            
            Size = NatFloat.createUniform(0.4f, 0.15f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.45f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };

        fxburst.Quantity.avg = 1.20f;
        fxburst.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
        fxburst.Velocity[1].avg = ((float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2.0f);
        fxburst.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
        fxburst.Velocity = new[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        fxburst.PosOffset[0].var = 0.0f;
        fxburst.PosOffset[1].var = 0.0f;
        fxburst.PosOffset[2].var = 0.0f;
        
        //To get this effect to work, you just HAVE to have comparable world/blockpos positions inside all of the callbacks/continuos loops it seems!...'
        var selectedBlockPosition = hitPosition.ToVec3d();

        
        for (int i = 0; i < maxloopIn; i++)
        {

            //Set initial random color data here FIRST, apparently...!
            minColr = 20 + api.World.Rand.Next(125);
            ming = 180 + api.World.Rand.Next(80);
            minb = 210 + api.World.Rand.Next(40);
            mina = 220 + api.World.Rand.Next(35);
            
            var hsvRGBa = ColorUtil.RgbToHsvInts(minColr, ming, minb);

            //Setup NatFloat's - Color
            fxburst.HsvaColor = new[]
            {
                NatFloat.createUniform(hsvRGBa[0], 0),
                NatFloat.createUniform(hsvRGBa[1], 0),
                NatFloat.createUniform(hsvRGBa[2], 0),
                NatFloat.createUniform(mina, 0)
            };
	        
	        //Half-Block Center high hit
			var blockPosCenter = hitPosition.ToVec3d().Add(0.5, 0.5, 0.5);

			//Pinned to the surface using "AddCopy(x,y,z)" plane = on the "OUTSIDE" going in towards the THE CENTER/DIRECT BLOCK POSITION
			var vec = new Vec3f((float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5)).Normalize();
            var radiusOfOrbit = 0.75f;

            if (finishedIn)
            {
	            radiusOfOrbit = radiusIn;
            }

            
            var mustAchieve = blockPosCenter.AddCopy(vec.X * radiusOfOrbit, vec.Y * radiusOfOrbit, vec.Z * radiusOfOrbit);
            
            fxburst.basePos.Set(mustAchieve.X, mustAchieve.Y, mustAchieve.Z);
            
            //Particle movement to goal-FINISH
            var Yadds = new Vec3f((float) (blockPosCenter.X - mustAchieve.X), (float) (blockPosCenter.Y - mustAchieve.Y), (float) (blockPosCenter.Z - mustAchieve.Z)).Normalize();

			if (finishedIn)
			{
				//We generate a random number every time to cheat in the velocity-direction, since VelocityEvolve is calculated relative to the NORMALIZED vector on the plane
				float speedmult = 100.00f * (float) api.World.Rand.NextDouble();
				// Random speed from 0 to 100 along the inward vector before scaling.
				var felt = Yadds * speedmult;

				// Scaling by 0.15 limits the inward speed to at most 15, e.g. a random speed of 60
				// becomes 9.
				var scalefelta = 0.15f;
				fxburst.Velocity[0].avg = felt.X * scalefelta;
				fxburst.Velocity[1].avg = felt.Y * scalefelta;
				fxburst.Velocity[2].avg = felt.Z * scalefelta;
				fxburst.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
				fxburst.TerrainCollision = false;
			}

            
            entityIn.World.SpawnParticles(fxburst);
        }
    }

	/// <summary>
	/// Tier-2 inward burst, identical in setup to tier 1; the larger sphere and particle count come
	/// from the caller's arguments.
	/// </summary>
	private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier2(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
	{
		if (entityIn.World.Side.IsServer())
		{
			return;
		}

		//We have to reverse-lookup to the casters world position with a continuous one-line raytrace per frame to ensure accurate particle positioning, probably need an accurator factor increase
		var hitPosition = RayTraceDestinationSelectedBlockPosition(entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);
		
		//Initial appearance random selection
		var minColr = rIn;
		var ming = gIn;
		var minb = bIn;
		var mina = aIn;
        
        
		var fxburst = new AdvancedParticleProperties()
		{
			HsvaColor = new[]
			{
				NatFloat.createUniform(minColr, 0),
				NatFloat.createUniform(ming, 0),
				NatFloat.createUniform(minb, 0),
				NatFloat.createUniform(mina, 0)
			},

			Quantity = NatFloat.createUniform(0.8f, 0.1f),
            
			//Top level
			Velocity = new[] { 
				NatFloat.createUniform(-0.2f, 0.4f),
				NatFloat.createUniform(-0.2f, 0.4f),
				NatFloat.createUniform(-0.2f, 0.4f)
			},
            
			//Child level
			VelocityEvolve = new[] 
			{ 
				EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
				EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
				EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f) 
			},

            
            
			Size = NatFloat.createUniform(0.4f, 0.15f),
			SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            
			OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
			VertexFlags = 250,
			GravityEffect = NatFloat.createUniform(0f, 0f),
			LifeLength = NatFloat.createUniform(0.45f, 0.05f),
			ParticleModel = EnumParticleModel.Quad,
			SelfPropelled = true,
			DieInLiquid = false,
			DieInAir = false
		};

		fxburst.Quantity.avg = 1.20f;
		fxburst.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
		fxburst.Velocity[1].avg = ((float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2.0f);
		fxburst.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
		fxburst.Velocity = new[]
		{
			NatFloat.createUniform(-0.4f, 0.8f),
			NatFloat.createUniform(-0.4f, 0.8f),
			NatFloat.createUniform(-0.4f, 0.8f)
		};
		fxburst.PosOffset[0].var = 0.0f;
		fxburst.PosOffset[1].var = 0.0f;
		fxburst.PosOffset[2].var = 0.0f;
        
		//To get this effect to work, you just HAVE to have comparable world/blockpos positions inside all of the callbacks/continuos loops it seems!...'
		var selectedBlockPosition = hitPosition.ToVec3d();

        
		for (int i = 0; i < maxloopIn; i++)
		{

			//Set initial random color data here FIRST, apparently...!
			minColr = 20 + api.World.Rand.Next(125);
			ming = 180 + api.World.Rand.Next(80);
			minb = 210 + api.World.Rand.Next(40);
			mina = 220 + api.World.Rand.Next(35);
            
			var hsvRGBa = ColorUtil.RgbToHsvInts(minColr, ming, minb);

			//Setup NatFloat's - Color
			fxburst.HsvaColor = new[]
			{
				NatFloat.createUniform(hsvRGBa[0], 0),
				NatFloat.createUniform(hsvRGBa[1], 0),
				NatFloat.createUniform(hsvRGBa[2], 0),
				NatFloat.createUniform(mina, 0)
			};
	        
			//Half-Block Center high hit
			var blockPosCenter = hitPosition.ToVec3d().Add(0.5, 0.5, 0.5);

			//Pinned to the surface using "AddCopy(x,y,z)" plane = on the "OUTSIDE" going in towards the THE CENTER/DIRECT BLOCK POSITION
			var vec = new Vec3f((float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5)).Normalize();
			var radiusOfOrbit = 0.75f;

			if (finishedIn)
			{
				radiusOfOrbit = radiusIn;
			}

            
			var mustAchieve = blockPosCenter.AddCopy(vec.X * radiusOfOrbit, vec.Y * radiusOfOrbit, vec.Z * radiusOfOrbit);
            
			fxburst.basePos.Set(mustAchieve.X, mustAchieve.Y, mustAchieve.Z);
            
			//Particle movement to goal-FINISH
			var Yadds = new Vec3f((float) (blockPosCenter.X - mustAchieve.X), (float) (blockPosCenter.Y - mustAchieve.Y), (float) (blockPosCenter.Z - mustAchieve.Z)).Normalize();

			if (finishedIn)
			{
				//We generate a random number every time to cheat in the velocity-direction, since VelocityEvolve is calculated relative to the NORMALIZED vector on the plane
				float speedmult = 100.00f * (float) api.World.Rand.NextDouble();
				var felt = Yadds * speedmult;
				var scalefelta = 0.15f;

				fxburst.Velocity[0].avg = felt.X * scalefelta;
				fxburst.Velocity[1].avg = felt.Y * scalefelta;
				fxburst.Velocity[2].avg = felt.Z * scalefelta;
				fxburst.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
				fxburst.TerrainCollision = false;
			}

            
			entityIn.World.SpawnParticles(fxburst);
		}
	}
	
	/// <summary>
	/// Tier-3 inward burst, identical to tiers 1 and 2 apart from the radius and count the caller
	/// supplies.
	/// </summary>
	private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier3(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
	{
		if (entityIn.World.Side.IsServer())
		{
			return;
		}

		//We have to reverse-lookup to the casters world position with a continuous one-line raytrace per frame to ensure accurate particle positioning, probably need an accurator factor increase
		var hitPosition = RayTraceDestinationSelectedBlockPosition(entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);
		
		//Initial appearance random selection
		var minColr = rIn;
		var ming = gIn;
		var minb = bIn;
		var mina = aIn;
        
        
		var fxburst = new AdvancedParticleProperties()
		{
			HsvaColor = new[]
			{
				NatFloat.createUniform(minColr, 0),
				NatFloat.createUniform(ming, 0),
				NatFloat.createUniform(minb, 0),
				NatFloat.createUniform(mina, 0)
			},

			Quantity = NatFloat.createUniform(0.8f, 0.1f),
            
			//Top level
			Velocity = new[] { 
				NatFloat.createUniform(-0.2f, 0.4f),
				NatFloat.createUniform(-0.2f, 0.4f),
				NatFloat.createUniform(-0.2f, 0.4f)
			},
            
			//Child level
			VelocityEvolve = new[] 
			{ 
				EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
				EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
				EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f) 
			},

            
            
			Size = NatFloat.createUniform(0.4f, 0.15f),
			SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            
			OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
			VertexFlags = 250,
			GravityEffect = NatFloat.createUniform(0f, 0f),
			LifeLength = NatFloat.createUniform(0.45f, 0.05f),
			ParticleModel = EnumParticleModel.Quad,
			SelfPropelled = true,
			DieInLiquid = false,
			DieInAir = false
		};

		fxburst.Quantity.avg = 1.20f;
		fxburst.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
		fxburst.Velocity[1].avg = ((float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble()) * 2.0f);
		fxburst.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4f;
		fxburst.Velocity = new[]
		{
			NatFloat.createUniform(-0.4f, 0.8f),
			NatFloat.createUniform(-0.4f, 0.8f),
			NatFloat.createUniform(-0.4f, 0.8f)
		};
		fxburst.PosOffset[0].var = 0.0f;
		fxburst.PosOffset[1].var = 0.0f;
		fxburst.PosOffset[2].var = 0.0f;
        
		//To get this effect to work, you just HAVE to have comparable world/blockpos positions inside all of the callbacks/continuos loops it seems!...'
		var selectedBlockPosition = hitPosition.ToVec3d();

        
		for (int i = 0; i < maxloopIn; i++)
		{

			//Set initial random color data here FIRST, apparently...!
			minColr = 20 + api.World.Rand.Next(125);
			ming = 180 + api.World.Rand.Next(80);
			minb = 210 + api.World.Rand.Next(40);
			mina = 220 + api.World.Rand.Next(35);
            
			var hsvRGBa = ColorUtil.RgbToHsvInts(minColr, ming, minb);

			//Setup NatFloat's - Color
			fxburst.HsvaColor = new[]
			{
				NatFloat.createUniform(hsvRGBa[0], 0),
				NatFloat.createUniform(hsvRGBa[1], 0),
				NatFloat.createUniform(hsvRGBa[2], 0),
				NatFloat.createUniform(mina, 0)
			};
	        
			//Half-Block Center high hit
			var blockPosCenter = hitPosition.ToVec3d().Add(0.5, 0.5, 0.5);

			//Pinned to the surface using "AddCopy(x,y,z)" plane = on the "OUTSIDE" going in towards the THE CENTER/DIRECT BLOCK POSITION
			var vec = new Vec3f((float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5), (float) (api.World.Rand.NextDouble() - 0.5)).Normalize();
			var radiusOfOrbit = 0.75f;

			if (finishedIn)
			{
				radiusOfOrbit = radiusIn;
			}

            
			var mustAchieve = blockPosCenter.AddCopy(vec.X * radiusOfOrbit, vec.Y * radiusOfOrbit, vec.Z * radiusOfOrbit);
            
			fxburst.basePos.Set(mustAchieve.X, mustAchieve.Y, mustAchieve.Z);
            
			//Particle movement to goal-FINISH
			var Yadds = new Vec3f((float) (blockPosCenter.X - mustAchieve.X), (float) (blockPosCenter.Y - mustAchieve.Y), (float) (blockPosCenter.Z - mustAchieve.Z)).Normalize();

			if (finishedIn)
			{
				//We generate a random number every time to cheat in the velocity-direction, since VelocityEvolve is calculated relative to the NORMALIZED vector on the plane
				float speedmult = 100.00f * (float) api.World.Rand.NextDouble();
				var felt = Yadds * speedmult;
				var scalefelta = 0.15f;

				fxburst.Velocity[0].avg = felt.X * scalefelta;
				fxburst.Velocity[1].avg = felt.Y * scalefelta;
				fxburst.Velocity[2].avg = felt.Z * scalefelta;
				fxburst.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
				fxburst.TerrainCollision = false;
			}

            
			entityIn.World.SpawnParticles(fxburst);
		}
	}
	
	/// <summary>
	/// Ray traces from the caster's eye along its look direction up to maxDist and returns the
	/// entity hit, or null. Candidates must be interactable or carry a "netCaughtItemCode"
	/// attribute and cannot be the caster. It underlies both the own-companion check and the
	/// transmutation hit test.
	/// </summary>
	protected Entity RayTraceDestinationSelectedEntityAgent(Entity sourceentityIn, float maxDist)
	{
		sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
		sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;

		var EntityPos = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
		var maxDistance = maxDist;
    	
		var targetedBlockSelectionDest = new BlockSelection();
		var targetedEntitySelection = new EntitySelection();

		//Checking for target: Should return as positive when look at position is held in sight
		sourceentityIn.World.RayTraceForSelection(EntityPos, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxDistance, ref targetedBlockSelectionDest, ref targetedEntitySelection, new BlockFilter((pos, block) => block == null || block.RenderPass != EnumChunkRenderPass.Meta), new EntityFilter((e) => (e.IsInteractable || e.Properties.Attributes?["netCaughtItemCode"].Exists == true) && e.EntityId != sourceentityIn.EntityId ));
        

		// Stays null when the ray trace reports no entity selection.
		Entity ReturnEntity = null;
		
		//Process positive entity selections
		if (targetedEntitySelection != null)
		{
			// A blocking block can stop the ray first, in which case no entity is selected.
			ReturnEntity = targetedEntitySelection.Entity;
		}
    	
		// Callers treat null as no target.
		return ReturnEntity;
	}
	#endregion

		// Primary entry point for active spell identifier retrieval.
		// Priority:
		// 1) Stored lock key (`companionstafflockedspell_rm`) captured at interaction start.
		// 2) Contextual fallback based on current companion state.
		protected override string GetSelectedSpellForCasting(EntityPlayer byPlayer)
		{
			// Null caster maps to nospell, which the start path rejects with a message.
			if (byPlayer == null)
			{
				return ESpellNames.nospell.ToString();
			}

			// Locked name set by OnHeldInteractStart; while present it overrides any context
			// change, so one cast stays on one spell.
			var lockedSpell = byPlayer.WatchedAttributes.GetString(CompanionStaffLockedSpellTextOnly, string.Empty);
			if (!string.IsNullOrEmpty(lockedSpell))
			{
				return lockedSpell;
			}

			// Without a lock, e.g. for tooltip or modifier lookups outside a cast, the spell is
			// resolved again from context with no preselected entity, which triggers a ray trace.
			return GetContextualCompanionSpell(byPlayer, null);
		}

		// Contextually chooses Summon/Recall/Dismiss/Unbind based on:
		// - active companion presence,
		// - targeted entity when applicable,
		// - Sneak when targeting own companion (Unbind override).
		private string GetContextualCompanionSpell(EntityPlayer byPlayer, Entity selectedEntity)
		{
			// No active companion id always means summon, whatever is targeted.
			if (!DoesPlayerHaveManifestedCompanion(byPlayer))
			{
				return ESpellNames.summoncompanion1.ToString();
			}

			// Own companion targeted: Sneak picks unbind, otherwise dismiss.
			if (IsPlayerTargetingOwnCompanion(byPlayer, selectedEntity))
			{
                // Set via the Sneak modifier
				if (byPlayer.Controls.Sneak)
				{
					// Sneak is read at the moment of resolution; once the start path stores the
					// result, releasing Sneak does not change it.
					return ESpellNames.unbindcompanionvessel1.ToString();
				}

				// Looking at the own companion without Sneak dismisses it.
				return ESpellNames.dismisscompanion1.ToString();
			}

			// A companion exists but is not targeted, including when another entity is targeted,
			// so the staff recalls it.
			return ESpellNames.recallcompanion1.ToString();
		}

		// Companion existence gate used by contextual selection:
		// a companion is manifested when an active companion entity id is stored on the player.
		private bool DoesPlayerHaveManifestedCompanion(EntityPlayer byPlayer)
		{
			// Null caster is treated as having no companion, which sends selection to summon.
			if (byPlayer == null)
			{
				return false;
			}

			// An id above 0 is the only sign of a manifested companion; the tooltip's dismissed
			// flag plays no part in it.
			var activeCompanionEntityId = byPlayer.WatchedAttributes.GetLong(CompanionEntityIdTextOnly, 0L);
			return activeCompanionEntityId > 0;
		}

		// Player-own targeting gate used by contextual selection.
		// Resolution order:
		// 1) The caller's selectedEntity parameter (no ray needed)
		// 2) Otherwise a raytrace from the player's current eye position
		private bool IsPlayerTargetingOwnCompanion(EntityPlayer byPlayer, Entity selectedEntity)
		{
			// Null caster never targets anything.
			if (byPlayer == null)
			{
				return false;
			}
			
			var activeCompanionEntityId = byPlayer.WatchedAttributes.GetLong(CompanionEntityIdTextOnly, 0L);
			// Without a stored companion id there is nothing to compare against, so no ray trace
			// happens.
			if (activeCompanionEntityId <= 0)
			{
				return false;
			}
			
			// Prefer entity hit info already present from the interaction callback.
			// Only attempt raycast if no entity hit was provided by caller.
			if (selectedEntity == null) 
			{ 
				// Fallback ray trace uses the dismiss spell's base range, so targeting beyond it
				// counts as not targeting and yields recall.
				selectedEntity = RayTraceDestinationSelectedEntityAgent(byPlayer, DravoLor.configSpell.DISMISSCOMPANION1_BASE_RANGE); 
			}
			
			// No hit at all means not targeting the companion; otherwise the hit entity's id is
			// compared with the stored one.
			if (selectedEntity == null)
			{
				return false;
			}
			
			// Companion is current if and only if: the hit entity ID matches saved ID.
			return selectedEntity.EntityId == activeCompanionEntityId;
		}

		/// <summary>
		/// Removes the locked spell so the next interaction resolves its spell from context again.
		/// Every refusal path in OnHeldInteractStart, both failure exits and the normal end of
		/// OnHeldInteractStop, and the early mouse-release path of OnHeldInteractCancel all call it.
		/// </summary>
		private void ClearCompanionStaffLockedSpell(EntityPlayer byPlayer)
		{
			if (byPlayer == null)
			{
				return;
			}

			// Removing the attribute, rather than writing an empty string, makes GetString return
			// the empty default and so trigger the contextual fallback.
			byPlayer.WatchedAttributes.RemoveAttribute(CompanionStaffLockedSpellTextOnly);
			if (byPlayer.World.Side.IsServer())
			{
				// Dirty marking on the server propagates the removal so the client also drops its
				// lock.
				byPlayer.WatchedAttributes.MarkPathDirty(CompanionStaffLockedSpellTextOnly);
			}
		}
   }
