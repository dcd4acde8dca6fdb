/*
 * Client-side dialog for a spellforge block entity, with an input slot (inventory slot 0), an
 * output slot (slot 1), and a per-frame overlay that shows remaining processing time and percent
 * read from a synced attribute tree. The constructor and OnGuiOpened build the main composer, and
 * OnBeforeRenderFrame3D rebuilds the overlay every frame on top of it. When any slot changes, the
 * tier is worked out again from the input item's code. If the forge was powered on at that point,
 * a power-off packet goes out, the current time is reset and the main dialog is queued for a
 * rebuild. The power methods send the same packet type, carrying the selected spell key and the
 * block coordinates.
 */
using System;
using System.Collections.Generic;
using Cairo;
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.abstracts;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;


namespace dravolor.src.client.dialog.stations
{
  public class GuiDialogStationSpellforgeRM : GuiDialogBlockEntity
  {

    /// <summary>
    /// Block entity passed in by the caller; the slot handler and power methods write
    /// BlockPoweredOn on it directly and mark it dirty, while the layout methods read power state
    /// fresh through the block accessor.
    /// </summary>
    public BlockEntityStationSpellforgeRM Spellforge { get; set; }

    private long lastRedrawMs;
    private EnumPosFlag screenPos;
    public string OutputItem;
    public float ManaCost;
    public float Time;
    private string[] values { get; set; }
    private string[] codes { get; set; }
    public EntityPlayer OwningPlayer { get; set; }
    /// <summary>
    /// Spell key sent in every power packet and used by RunSpellForgeSpellTierToCraft to look up a
    /// tier; it starts as a single space and is replaced by onDurationChanged.
    /// </summary>
    private string selectedcipherending { get; set; }
    /// <summary>
    /// Tier 1 to 4 taken from the input item's code, or 0 when the slot is empty or the code ends
    /// in anything else.
    /// </summary>
    private int SpellTierFromScroll { get; set; }

    protected string KnownSpellCiphersFromResearchTextOnly { get; } = "entitybehavior-player-knownspellciphersfromresearch_rm";
    protected string SpellForgeCurrentTimeTextOnly { get; } = "blockentity-arcanealtar-timecurrent_rm";
    protected string SpellForgeMaxTimeTextOnly { get; } = "blockentity-arcanealtar-timemax_rm";
    protected string GuiDialogSpellForgeMainTextOnly { get; } = "gui-dialog-arcanealtar-main_rm";
    protected string SpellForgeInputItemCostTextOnly { get; } = "blockentity-arcanealtar-inputitemcost_rm";
    protected string SpellForgeInputItemProcessingTimeMaxTextOnly { get; } = "blockentity-arcanealtar-inputitemprocessingtime_rm";
    protected string SpellForgeInputItemProcessingTimeCurrentTextOnly { get; } = "blockentity-arcanealtar-inputitemprocesscounter_rm";
    protected string SpellForgeCurrentStoredNexusEssenceTextOnly { get; } = "blockentity-arcanealtar-storedmanacurrent_rm";
    protected string SpellForgeStoredManaMaxTextOnly {get; } = "blockentity-arcanealtar-storedmanamax_rm";
    protected string SpellForgePoweredOnTextOnly { get; } = "blockentity-arcanealtar-poweredon_rm";
    /// <summary>
    /// Current and max processing seconds in the synced tree; CalcFuelTime subtracts them, while
    /// CalcFuelPercent and OnBgDraw divide current by max.
    /// </summary>
    protected string SpellForgeProcessingCurrentTimeTextOnly { get; } = "blockentity-spellforge-processingtimecurrent_rm";
    protected string SpellForgeProcessingMaxTimeTextOnly { get; } = "blockentity-spellforge-processingtimemax_rm";

    /// <summary>
    /// Registers OnAttributesModified on the tree and assigns Attributes before building, since the
    /// overlay and the Calc methods read that tree.
    /// </summary>
    public GuiDialogStationSpellforgeRM(string dialogTitleIn, EntityPlayer playerIn, BlockEntityStationSpellforgeRM SpellForgeIn, InventoryBase InventoryIn, BlockPos BlockEntityPositionIn, SyncedTreeAttribute treeIn, ICoreClientAPI capiIn) : base(dialogTitleIn, InventoryIn, BlockEntityPositionIn, capiIn)
    {
      // When the base reports a duplicate dialog, the constructor stops here, so Spellforge,
      // OwningPlayer and the selection stay unset and no composer is built.
      if (IsDuplicate) { return; }
      Spellforge = SpellForgeIn;
      OwningPlayer = playerIn;
      treeIn.OnModified.Add(new TreeModifiedListener()
      { listener = new Action(OnAttributesModified) });
      Attributes = treeIn;
      values = new string[] { " " };
      codes = new string[] { " " };
      selectedcipherending = " ";
      SpellTierFromScroll = 0;
      // Builds the main composer right away; OnGuiOpened builds it again each time the dialog
      // opens.
      RunAllSetupDialogs();
    }


    /// <summary>
    /// Single entry point for rebuilding the main dialog, called from the constructor, on open and
    /// after each power toggle; the overlay is rebuilt separately every frame.
    /// </summary>
    private void RunAllSetupDialogs()
    {

      SetupDialogMain();

    }


    /// <summary>
    /// Replaces SingleComposer with a 250 by 230 shaded background, a title bar, a background image
    /// and two one-slot grids, and adds a hint over the input slot only while slot 0 is empty.
    /// </summary>
    private void SetupDialogMain()
    {
      ElementBounds textBounds = ElementBounds.Fixed(0.0, 0.0, 250.0, 230.0);
      ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(0.0);
      bgBounds.BothSizing = ElementSizing.FitToChildren;
      bgBounds.WithChildren(new ElementBounds[] { textBounds });
      ElementBounds MainDialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

      int powerRequired;
      int posOffsetX;
      int posOffsetY;
      int posOffsetZ;


      bool poweredOn = false;
      // Power state comes from whatever block entity is at the dialog's position; if none is there
      // or it has another type, it stays false.
      BlockEntityStationSpellforgeRM blockEntity = capi.World.BlockAccessor.GetBlockEntity(BlockEntityPosition) as BlockEntityStationSpellforgeRM;
      if (blockEntity != null)
      {
        poweredOn = blockEntity.BlockPoweredOn;
      }

      // Fixed offsets: powerRequired moves the powered-on bounds up to y 114 - 62 = 52, and
      // posOffsetY puts both slot rows at y 134 - 24 + 62 = 172.
      powerRequired = -62;
      posOffsetX = 0;
      posOffsetY = -24;
      posOffsetZ = 0;

      int leftMargin = 0;

      ElementBounds progressBarBg = ElementBounds.Fixed(73 + leftMargin, 237, 120, 30);
      ElementBounds elementBoundspoweredon = ElementBounds.Fixed(65, 114 + powerRequired, 120, 32);
      ElementBounds elementBoundsactiveslotborder = ElementBounds.Fixed(101, 80 + posOffsetY, 100, 100);
      ElementBounds textBoundsfuel = ElementStdBounds.SlotGrid(EnumDialogArea.LeftTop, 6.0, 52.0, 1, 1);
      ElementBounds slotBoundsInput = ElementStdBounds.SlotGrid(EnumDialogArea.None, 40, 134 + posOffsetY + 62, 1, 1);
      ElementBounds fuelSlotBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 162, 134 + posOffsetY + 62, 1, 1);
      // The background image area starts 30 units down and matches the 250 by 230 size of the text
      // bounds.
      ElementBounds dialogarea = ElementBounds.Fixed(0, 30, 250, 230);


      double[] patterncolorstroke = ColorUtil.Hex2Doubles("#ffffff");
      double[] colorstroke = ColorUtil.Hex2Doubles("#000000");
      ElementBounds textBoundsprompt = ElementBounds.Fixed(0.0 + 48, 0.0 + 78, 186, 25);


      // Slot grids pass DoSendPacket, so slot clicks reach the block entity at this position.
      // AddIf reads Inventory[0].Empty only at compose time, so the hint changes only when this
      // method runs again, for example after the queued rebuild on a slot change.
      SingleComposer = capi.Gui.CreateCompo(GuiDialogSpellForgeMainTextOnly, MainDialogBounds)
                    .AddShadedDialogBG(bgBounds.WithFixedSize(250.0, 230.0), true, 5.0, 0.75f)
                    .AddDialogTitleBar(Lang.Get("dravolor:gui-spellforge"), new Action(OnTitleBarClose), CairoFont.WhiteSmallishText(), null, null)

                    .BeginChildElements(bgBounds)
                    .AddStaticImage(new AssetLocation("dravolor:dialogs/spellforge/spellforgebg.png"), dialogarea, operatorenum: Operator.Over)
                    .AddItemSlotGrid(Inventory, DoSendPacket, 1, new int[1] { 0 }, slotBoundsInput, "slotinput")
                    .AddItemSlotGrid(Inventory, DoSendPacket, 1, new int[1] { 1 }, fuelSlotBounds, "slotoutput").AddIf(Inventory[0].Empty)
                    .AddAutoSizeHoverText(Lang.Get("dravolor:gui-spellforge-insertblankspellcipher"), CairoFont.WhiteSmallishText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(patterncolorstroke).WithStroke(colorstroke, 3), 180, slotBoundsInput, "fuelhovertext1")
                    .EndIf()
                    .EndChildElements();

      SingleComposer.Compose();
      // Records when the main composer was last built.
      lastRedrawMs = capi.ElapsedMilliseconds;
    }

    /// <summary>
    /// Builds a second composer under the main key plus "-overlay" that holds only the
    /// time-remaining hover text; it is called every frame from OnBeforeRenderFrame3D, so the text
    /// always shows the latest attribute values.
    /// </summary>
    private void SetupDialogMainOverlay()
    {
      ElementBounds textBounds = ElementBounds.Fixed(0.0, 0.0, 250.0, 230.0);
      ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(0.0);
      bgBounds.BothSizing = ElementSizing.FitToChildren;
      bgBounds.WithChildren(new ElementBounds[] { textBounds });
      ElementBounds MainDialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

      int leftMargin;
      int rightMargin;
      int powerRequired;

      bool poweredOn = false;
      BlockEntityStationSpellforgeRM blockEntity = capi.World.BlockAccessor.GetBlockEntity(BlockEntityPosition) as BlockEntityStationSpellforgeRM;

      ItemStack itemstack = null;
      if (blockEntity != null)
      {
        poweredOn = blockEntity.BlockPoweredOn;
        if (blockEntity.OutputItemResult != null)
        {
          itemstack = blockEntity.OutputItemResult;
        }
      }

      leftMargin = 0;
      rightMargin = 0;
      powerRequired = 0;

      double[] fuelcolorstroke = ColorUtil.Hex2Doubles("#6ebaff");
      double[] colorstroke = ColorUtil.Hex2Doubles("#000000");
      ElementBounds textBoundsfuel = ElementBounds.Fixed(78.0 + leftMargin + rightMargin, 68, 120, 30);
      ElementBounds elementBoundsfuelcost1 = ElementBounds.Fixed(82.0 + leftMargin, 68, 120, 30);
      ElementBounds elementBoundsfuelcost2 = ElementBounds.Fixed(88, 68, 120, 30);
      ElementBounds textBoundsfuelcost1 = ElementBounds.Fixed(53, 247 + 10, 220, 30);
      ElementBounds textBoundsfuelcost2 = ElementBounds.Fixed(142, 247, 75, 30);
      ElementBounds textBoundsfuelcost3 = ElementBounds.Fixed(53 + 18 + 32, 247, 30, 10);
      ElementBounds textBoundsfuelcost4 = ElementBounds.Fixed(186, 247, 30, 10);
      ElementBounds slotBounds2 = ElementBounds.Fixed(109 + 0, 105, 32, 32).WithAlignment(EnumDialogArea.LeftTop);
      // 48 by 64 hover area at (100, 86) that carries the remaining-time text.
      ElementBounds activeslotbounds = ElementBounds.Fixed(100, 86, 48, 64);

      // Assigning by key replaces the previous frame's overlay composer instead of adding another.
      Composers[GuiDialogSpellForgeMainTextOnly + "-overlay"] = capi.Gui.CreateCompo(GuiDialogSpellForgeMainTextOnly + "-overlay", MainDialogBounds)

                    .BeginChildElements(bgBounds)
                    .AddIf(Attributes.GetFloat(SpellForgeProcessingCurrentTimeTextOnly, 0f) > 0f)
                    .AddHoverText(Lang.Get("dravolor:gui-spellforge-timeremaining", CalcFuelTime(), CalcFuelPercent()), Vintagestory.API.Client.CairoFont.WhiteSmallishText().WithFontSize(17).WithWeight(FontWeight.Bold).WithColor(fuelcolorstroke).WithStroke(colorstroke, 3), 130, activeslotbounds)
                    .EndIf()
                    .EndChildElements();

      // Parenting to SingleComposer's bounds keeps the overlay aligned with the main dialog, so
      // SingleComposer must already exist; the constructor and OnGuiOpened ensure that.
      Composers[GuiDialogSpellForgeMainTextOnly + "-overlay"].Bounds.WithParent(SingleComposer.Bounds);
      Composers[GuiDialogSpellForgeMainTextOnly + "-overlay"].Compose();
    }

    /// <summary>
    /// Copies one spell from DravoLor.FullSpellDictionary into the given dictionary, but only when
    /// the name is missing there and present in the full dictionary; duplicates and unknown names
    /// are skipped, so Add never meets an existing key.
    /// </summary>
    protected void BuildDictionaryFromKeyString(string spellnameIn, IDictionary<string, SpellBase> learnedspelldictionaryIn)
    {
      if (!learnedspelldictionaryIn.ContainsKey(spellnameIn))
      {
        if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn))
        {
          learnedspelldictionaryIn.Add(spellnameIn, DravoLor.FullSpellDictionary[spellnameIn]);
        }
      }
    }

    //Event Handlers
    private void OnAttributesModified()
    {
      // Attribute changes already show through the per-frame overlay rebuild, so an open dialog
      // needs no extra work here.
      if (!IsOpened()) return;

    }

    /// <summary>
    /// Draws a flame outline, then clips to a strip rising from the bottom in proportion to current
    /// over max time and fills the flame with a gradient. Example: current 30 and max 60 give
    /// ylevel = 210 - 105 = 105, so the clip covers y 105 to 210, the lower half.
    /// </summary>
    private void OnBgDraw(Context ctx, ImageSurface surface, ElementBounds currentBounds)
    {
      ctx.Save();
      Matrix m = ctx.Matrix;
      // Translating and then scaling by 0.25 shrinks the flame's drawing space (about 0 to 210
      // tall) to a quarter, placed at (5, 53).
      m.Translate(GuiElement.scaled(5), GuiElement.scaled(53));
      m.Scale(GuiElement.scaled(0.25), GuiElement.scaled(0.25));
      ctx.Matrix = m;

      capi.Gui.Icons.DrawFlame(ctx, 3, true, true);

      #region progress

      double ylevel;
      ylevel = 210 - (210 * (Attributes.GetFloat(SpellForgeProcessingCurrentTimeTextOnly, 0)
      / Attributes.GetFloat(SpellForgeProcessingMaxTimeTextOnly, 0)));

      // Clip height 210 - ylevel reaches from ylevel down to the bottom; Save and Restore around
      // this block undo both the matrix change and the clip.
      ctx.Rectangle(0, ylevel, 200, 210 - ylevel);
      ctx.Clip();
      var gradient = new LinearGradient(0, GuiElement.scaled(250), 0, 0);
      gradient.AddColorStop(0, new Cairo.Color(1, 0.5, 1, 1));
      gradient.AddColorStop(1, new Cairo.Color(0.25, 0.25, 1, 1));
      ctx.SetSource(gradient);
      capi.Gui.Icons.DrawFlame(ctx, 0, false, false);
      gradient.Dispose();
      #endregion

      ctx.Restore();
    }

    /// <summary>
    /// On any slot change, the tier is read again, and a powered forge is switched off. The server
    /// is told first, then the local flag and current time are reset. The main dialog rebuild is
    /// queued to the main thread under the code "setupdlgarcanealtar".
    /// </summary>
    private void OnInventorySlotModified(int slotid)
    {

      RunSpellForgeSpellTierFromScroll();

      if (Spellforge.BlockPoweredOn)
      {

        // The packet carries false, the current spell key and the block coordinates, matching the
        // packets sent by the power methods.
        NetworkHandlerRM.clientChannel.SendPacket<PCBlockEntitySpellForgePoweredOn>(new PCBlockEntitySpellForgePoweredOn()
        {
          inputBoolPoweredOn = false,
          inputStringSpellToCreate = selectedcipherending,
          inputIntPosX = BlockEntityPosition.X,
          inputIntPosY = BlockEntityPosition.Y,
          inputIntPosZ = BlockEntityPosition.Z,

        });

        Spellforge.BlockPoweredOn = false;
        Attributes.SetFloat(SpellForgeProcessingCurrentTimeTextOnly, 0);

        // Passes true here, whereas the power methods call MarkDirty() with no argument.
        Spellforge.MarkDirty(true);

      }

      capi.Event.EnqueueMainThreadTask(new Action(SetupDialogMain), "setupdlgarcanealtar");
    }

    /// <summary>
    /// Sends slot-grid packets as block entity packets addressed by coordinates, so they reach the
    /// block entity at this dialog's position.
    /// </summary>
    private void DoSendPacket(object packet)
    {
      capi.Network.SendBlockEntityPacket(BlockEntityPosition.X, BlockEntityPosition.Y, BlockEntityPosition.Z, packet);
    }

    private void OnTitleBarClose()
    {
      TryClose();
    }

    /// <summary>
    /// Stores the chosen code in both the dialog and the block entity's SelectedSpellNameFromGui;
    /// the selected flag is not read.
    /// </summary>
    private void onDurationChanged(string code, bool selected)
    {
      selectedcipherending = code;
      Spellforge.SelectedSpellNameFromGui = selectedcipherending;
    }

    // Called when the GUI is opened.
    public override void OnGuiOpened()
    {
      base.OnGuiOpened();
      // Each open adds this handler and each close removes it; without the removal, a reopen would
      // add a second subscription and the handler would run twice per change.
      Inventory.SlotModified += new System.Action<int>(OnInventorySlotModified);
      // Claims a free "smallblockgui" screen position, which OnGuiClosed releases.
      screenPos = GetFreePos("smallblockgui");
      OccupyPos("smallblockgui", screenPos);
      RunAllSetupDialogs();
    }

    // Called when the GUI is closed.
    public override void OnGuiClosed()
    {
      Inventory.SlotModified -= OnInventorySlotModified;
      var SpellForgeCompo = SingleComposer;
      // Slot grids are found by the names "slotinput" and "slotoutput" given in SetupDialogMain,
      // so renaming one there means renaming it here; both are closed before base.OnGuiClosed.
      SpellForgeCompo.GetSlotGrid("slotinput").OnGuiClosed(capi);
      SpellForgeCompo.GetSlotGrid("slotoutput").OnGuiClosed(capi);
      base.OnGuiClosed();
      FreePos("smallblockgui", screenPos);
    }

    /// <summary>
    /// Sends a power-on packet with the current spell key, sets the local flag, resets current time
    /// to 0 so progress starts fresh, marks the entity dirty and rebuilds; it always returns true.
    /// </summary>
    private bool OnPoweredOn()
    {
      bool state = true;
      NetworkHandlerRM.clientChannel.SendPacket<PCBlockEntitySpellForgePoweredOn>(new PCBlockEntitySpellForgePoweredOn()
      {
        inputBoolPoweredOn = state,
        inputStringSpellToCreate = selectedcipherending,
        inputIntPosX = BlockEntityPosition.X,
        inputIntPosY = BlockEntityPosition.Y,
        inputIntPosZ = BlockEntityPosition.Z,
      });

      Spellforge.BlockPoweredOn = state;
      Attributes.SetFloat(SpellForgeProcessingCurrentTimeTextOnly, 0);

      Spellforge.MarkDirty();
      RunAllSetupDialogs();
      return true;
    }

    /// <summary>
    /// Same steps as OnPoweredOn, but with false.
    /// </summary>
    private bool OnPoweredOff()
    {
      bool state = false;
      NetworkHandlerRM.clientChannel.SendPacket<PCBlockEntitySpellForgePoweredOn>(new PCBlockEntitySpellForgePoweredOn()
      {
        inputBoolPoweredOn = state,
        inputStringSpellToCreate = selectedcipherending,
        inputIntPosX = BlockEntityPosition.X,
        inputIntPosY = BlockEntityPosition.Y,
        inputIntPosZ = BlockEntityPosition.Z,
      });

      Spellforge.BlockPoweredOn = state;
      Attributes.SetFloat(SpellForgeProcessingCurrentTimeTextOnly, 0);

      Spellforge.MarkDirty();
      RunAllSetupDialogs();
      return true;
    }

    // Called at each render frame after Compose was called at least once.
    public override void OnBeforeRenderFrame3D(float deltaTime)
    {
      base.OnBeforeRenderFrame3D(deltaTime);
      // Rebuilds and composes the overlay on every frame, which keeps the remaining time and
      // percent current.
      SetupDialogMainOverlay();
    }

    /// <summary>
    /// Returns the Tier of the selected spell from the full dictionary, or 0 when the selection or
    /// dictionary is null or the key is absent; for example, the initial single-space key gives 0
    /// unless a spell is stored under it.
    /// </summary>
    protected int RunSpellForgeSpellTierToCraft()
    {
      int tierIn = 0;

      IDictionary<string, SpellBase> fullspelldictionarycopy = DravoLor.FullSpellDictionary;

      if (selectedcipherending != null && fullspelldictionarycopy != null)
      {
        if (fullspelldictionarycopy.ContainsKey(selectedcipherending))
        {
          tierIn = fullspelldictionarycopy[selectedcipherending].Tier;
        }
      }

      return tierIn;
    }

    /// <summary>
    /// Resets the tier to 0 first, so emptying the slot clears an old value. It then matches the
    /// last part of the input item's code, so a code ending in "-tier3" gives 3. The slot index
    /// comes from Spellforge.SlotInput.
    /// </summary>
    public int RunSpellForgeSpellTierFromScroll()     //based off input
    {

      SpellTierFromScroll = 0;
      if (!Inventory[Spellforge.SlotInput].Empty)
      {
        string tierlevelenum = Inventory[Spellforge.SlotInput].Itemstack.Collectible.LastCodePart(0);
        if (tierlevelenum.Equals("tier1"))
        {
          SpellTierFromScroll = 1;
        }
        if (tierlevelenum.Equals("tier2"))
        {
          SpellTierFromScroll = 2;
        }
        if (tierlevelenum.Equals("tier3"))
        {
          SpellTierFromScroll = 3;
        }
        if (tierlevelenum.Equals("tier4"))
        {
          SpellTierFromScroll = 4;
        }
      }
      return SpellTierFromScroll;
    }

    private string CalcFuelTime()
    {
      string zr;

      // Remaining whole seconds are max minus current, truncated to int. Example: max 150 and
      // current 25.5 give 124, which formats as "02m:04s"; 3725 gives "01h:02m:05s". Under one
      // second the result is "00s", which is shown as "---".
      int fuelTime = (int)(Attributes.GetFloat(SpellForgeProcessingMaxTimeTextOnly, 0) - Attributes.GetFloat(SpellForgeProcessingCurrentTimeTextOnly, 0));
      TimeSpan ts = TimeSpan.FromSeconds(fuelTime);
      if (ts.Hours > 0)
      {
        zr = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", ts.Hours, ts.Minutes, ts.Seconds);
      }
      else if (ts.Minutes > 0)
      {
        zr = string.Format("{0:D2}m:{1:D2}s", ts.Minutes, ts.Seconds);
      }
      else
      {
        zr = string.Format("{0:D2}s", ts.Seconds);
      }
      if (zr == "00s")
      {
        zr = "---";
      }
      return zr;
    }

    private string CalcFuelPercent()
    {
      // Percent is current over max times 100, rounded with Math.Round's default to-even rule.
      // Example: 25.5 of 150 is 17, and 12.5 would round to 12.
      var CompletionPerc = Attributes.GetFloat(SpellForgeProcessingCurrentTimeTextOnly, 0) / Attributes.GetFloat(SpellForgeProcessingMaxTimeTextOnly, 0) * 100;
      return Math.Round(CompletionPerc).ToString();
    }


  }

}
