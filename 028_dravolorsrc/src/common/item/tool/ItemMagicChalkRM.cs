/*
 * Lets a player with magic unlocked right-click with the chalk to place one of a fixed set of
 * blocks one position above the clicked block, with the choice taken from a "toolMode" integer
 * stored on the held stack. OnLoaded resolves those blocks from asset codes and builds the
 * matching SkillItem array through the API object cache. GetToolModes, GetToolMode and SetToolMode
 * expose that array and store the selected index that OnHeldInteractStart later reads. Before
 * placing, OnHeldInteractStart checks whether the clicked block is ground storage holding a tier 2
 * or tier 3 empty spell cipher; if so it swaps that cipher for a variant whose school comes from
 * the item in character inventory slot 7, or resets it to none, charging mana through RMHelpers
 * packet calls. The tooltip and the interaction gate on the same watched boolean attribute, while
 * the crafting and pickup hooks only send achievement packets.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.common.item.tool
{
    /// <summary>
    /// Holds per-instance block references and a cached mode array that are filled once in
    /// OnLoaded. Every other member reads them, so OnLoaded must have run before modes are shown or
    /// a block is placed.
    /// </summary>
    public class ItemMagicChalkRM : Item
    {
        public static string NAME { get; } = nameof(ItemMagicChalkRM);
        private ICoreClientAPI capi;
        /// <summary>
        /// Key of a watched boolean on the player entity. Every read uses a default of false, so a
        /// player who lacks the attribute is handled exactly like one whose magic is locked.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// The index into this array is the toolMode value. OnLoaded assigns it from the API object
        /// cache, so every instance taking the same OnLoaded branch against the same API receives
        /// the same array object, and
        /// disposing it in OnUnloaded affects all of them.
        /// </summary>
        private SkillItem[] ToolModes;
        /// <summary>
        /// Asset codes whose position in this sequence matches the tool mode number. Mode 0 is the
        /// normal rune block and modes 1 to 18 are chalk sigil blocks, all in their north-facing
        /// variant. OnLoaded turns each code into the BlockSkill field with the same number.
        /// </summary>
        private AssetLocation skill0 = new("dravolor:magicruneblock-normal"); //Magic Rune Block
        private AssetLocation skill1 = new("dravolor:ritualsigil-chalk-ritualofdecay-north"); //Ritual of Decay
        private AssetLocation skill2 = new("dravolor:ritualsigil-chalk-ritualofworldessence-north"); //Ritual of Foundation
        private AssetLocation skill3 = new("dravolor:ritualsigil-chalk-ritualofpurification-north"); //Ritual of Growth
        private AssetLocation skill4 = new("dravolor:ritualsigil-chalk-ritualofcorruption-north"); //Ritual of Corruption
        private AssetLocation skill5 = new("dravolor:ritualsigil-chalk-ritualofrunicpower1-north"); //Ritual of Runic Power
        private AssetLocation skill6 = new("dravolor:ritualsigil-chalk-ritualofrunicpower2-north"); //Ritual of Runic Power II
        private AssetLocation skill7 = new("dravolor:ritualsigil-chalk-ritualofrunicpower3-north"); //Ritual of Runic Power III
        private AssetLocation skill8 = new("dravolor:ritualsigil-chalk-minorritualofcreation-north"); //Minor Ritual of Creation
        private AssetLocation skill9 = new("dravolor:ritualsigil-chalk-minorritualofdestruction-north"); //Minor Ritual of Destruction
        private AssetLocation skill10 = new("dravolor:ritualsigil-chalk-minorritualofbalance-north"); //Minor Ritual of Balance
        private AssetLocation skill11 = new("dravolor:ritualsigil-chalk-ritualofelementalinfusion-north"); //Ritual of Elemental Infusion
        private AssetLocation skill12 = new("dravolor:ritualsigil-chalk-ritualoftherust-north"); //Ritual of the Rust
        private AssetLocation skill13 = new("dravolor:ritualsigil-chalk-ritualofpyrolysis-north"); //Ritual of Pyrolysis
        private AssetLocation skill14 = new("dravolor:ritualsigil-chalk-ritualoforebringer-north"); //Ritual of the Orebringer
        private AssetLocation skill15 = new("dravolor:ritualsigil-chalk-spellritualofwarding-north"); //Ritual of Warding
        private AssetLocation skill16 = new("dravolor:ritualsigil-chalk-spellritualofgrace-north"); //Ritual of Grace
        private AssetLocation skill17 = new("dravolor:ritualsigil-chalk-spellritualofresonance-north"); //Ritual of Resonance
        private AssetLocation skill18 = new("dravolor:ritualsigil-chalk-ritualofbinding-north"); //Ritual of Binding
        /// <summary>
        /// Rune block code that the temporal chalk uses for mode 0. OnHeldInteractStart also
        /// resolves this same code by literal string when the held stack's path contains
        /// "temporal".
        /// </summary>
        private AssetLocation temporalskill0 = new("dravolor:magicruneblock-temporal"); //Magic Rune Block
        private AssetLocation temporalskill1 = new("dravolor:ritualsigil-chalk-ritualofworldessence-north"); //Ritual of Foundation
        private AssetLocation temporalskill2 = new("dravolor:ritualsigil-chalk-ritualofpurification-north"); //Ritual of Growth
        private AssetLocation temporalskill3 = new("dravolor:ritualsigil-chalk-ritualofcorruption-north"); //Ritual of Corruption
        private AssetLocation temporalskill4 = new("dravolor:ritualsigil-chalk-ritualofdecay-north"); //Ritual of Decay
        private AssetLocation temporalskill5 = new("dravolor:ritualsigil-chalk-ritualofrunicpower1-north"); //Ritual of Runic Power
        private AssetLocation temporalskill6 = new("dravolor:ritualsigil-chalk-ritualofrunicpower2-north"); //Ritual of Runic Power II
        private AssetLocation temporalskill7 = new("dravolor:ritualsigil-chalk-ritualofrunicpower3-north"); //Ritual of Runic Power III
        private AssetLocation temporalskill8 = new("dravolor:ritualsigil-chalk-minorritualofcreation-north"); //Minor Ritual of Creation
        private AssetLocation temporalskill9 = new("dravolor:ritualsigil-chalk-minorritualofdestruction-north"); //Minor Ritual of Destruction
        private AssetLocation temporalskill10 = new("dravolor:ritualsigil-chalk-minorritualofbalance-north"); //Minor Ritual of Balance
        private AssetLocation temporalskill11 = new("dravolor:ritualsigil-chalk-ritualofelementalinfusion-north"); //Ritual of Elemental Infusion
        private AssetLocation temporalskill12 = new("dravolor:ritualsigil-chalk-ritualoftherust-north"); //Ritual of the Rust
        private AssetLocation temporalskill13 = new("dravolor:ritualsigil-chalk-ritualofpyrolysis-north"); //Ritual of Pyrolysis
        private AssetLocation temporalskill14 = new("dravolor:ritualsigil-chalk-ritualoforebringer-north"); //Ritual of the Orebringer
        private AssetLocation temporalskill15 = new("dravolor:ritualsigil-chalk-spellritualofwarding-north"); //Ritual of Warding
        private AssetLocation temporalskill16 = new("dravolor:ritualsigil-chalk-spellritualofgrace-north"); //Ritual of Grace
        private AssetLocation temporalskill17 = new("dravolor:ritualsigil-chalk-spellritualofresonance-north"); //Ritual of Resonance
        private AssetLocation temporalskill18 = new("dravolor:ritualsigil-chalk-ritualofbinding-north"); //Ritual of Binding
        /// <summary>
        /// Blocks resolved from the skill codes in OnLoaded. OnHeldInteractStart maps toolMode 0 to
        /// 18 onto these fields. A field that holds null leaves the chosen block null, and the
        /// placement step then does nothing because it checks the block for null first.
        /// </summary>
        private Block BlockSkill0;
        private Block BlockSkill1;
        private Block BlockSkill2;
        private Block BlockSkill3;
        private Block BlockSkill4;
        private Block BlockSkill5;
        private Block BlockSkill6;
        private Block BlockSkill7;
        private Block BlockSkill8;
        private Block BlockSkill9;
        private Block BlockSkill10;
        private Block BlockSkill11;
        private Block BlockSkill12;
        private Block BlockSkill13;
        private Block BlockSkill14;
        private Block BlockSkill15;
        private Block BlockSkill16;
        private Block BlockSkill17;
        private Block BlockSkill18;
        /// <summary>
        /// Mana charged when a school is written onto an empty tier 2 cipher. OnLoaded sets this to
        /// 50 and the tier 3 cost to 200 on every load, which replaces any value assigned earlier
        /// through the setter.
        /// </summary>
        public int SpellCipherManaCostTier2 { get; set; }
        public int SpellCipherManaCostTier3 { get; set; }
        /// <summary>
        /// Runs on both sides once the item is loaded. base.OnLoaded comes first because it assigns
        /// this.api, and every block lookup below goes through this.api.World.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Only the client keeps a typed client API. On a dedicated server this field stays
            // null.
            if (api is ICoreClientAPI)
            {
                this.capi = api as ICoreClientAPI;

            }

            // Fixed costs that OnHeldInteractStart reads. For example, a tier 3 cipher needs at
            // least 200 current mana before its school is written.
            SpellCipherManaCostTier2 = 50;
            SpellCipherManaCostTier3 = 200;

            // This item's own code path decides the mode set. A path containing "-normal" builds
            // 19 entries (modes 0 to 18). Every other variant, such as a temporal one, takes the
            // else branch and builds 18 entries.
            if (Code.Path.Contains("-normal"))
                {
                    // Each block is looked up and wrapped in a DummySlot holding a stack of one.
                    // Both the localized name and the GUI renderer below work from a slot rather
                    // than a bare block.
                    BlockSkill0 = this.api.World.GetBlock(this.skill0);
                    ItemSlot dummySlot0 = new DummySlot();
                    // The slot is captured by that entry's render delegate, so the same stack is
                    // drawn each time the entry is rendered and is never rebuilt.
                    dummySlot0.Itemstack = new ItemStack(BlockSkill0, 1);
                    BlockSkill1 = this.api.World.GetBlock(this.skill1);
                    ItemSlot dummySlot1 = new DummySlot();
                    dummySlot1.Itemstack = new ItemStack(BlockSkill1, 1);
                    BlockSkill2 = this.api.World.GetBlock(this.skill2);
                    ItemSlot dummySlot2 = new DummySlot();
                    dummySlot2.Itemstack = new ItemStack(BlockSkill2, 1);
                    BlockSkill3 = this.api.World.GetBlock(this.skill3);
                    ItemSlot dummySlot3 = new DummySlot();
                    dummySlot3.Itemstack = new ItemStack(BlockSkill3, 1);
                    BlockSkill4 = this.api.World.GetBlock(this.skill4);
                    ItemSlot dummySlot4 = new DummySlot();
                    dummySlot4.Itemstack = new ItemStack(BlockSkill4, 1);
                    BlockSkill5 = this.api.World.GetBlock(this.skill5);
                    ItemSlot dummySlot5 = new DummySlot();
                    dummySlot5.Itemstack = new ItemStack(BlockSkill5, 1);
                    BlockSkill6 = this.api.World.GetBlock(this.skill6);
                    ItemSlot dummySlot6 = new DummySlot();
                    dummySlot6.Itemstack = new ItemStack(BlockSkill6, 1);
                    BlockSkill7 = this.api.World.GetBlock(this.skill7);
                    ItemSlot dummySlot7 = new DummySlot();
                    dummySlot7.Itemstack = new ItemStack(BlockSkill7, 1);
                    BlockSkill8 = this.api.World.GetBlock(this.skill8);
                    ItemSlot dummySlot8 = new DummySlot();
                    dummySlot8.Itemstack = new ItemStack(BlockSkill8, 1);
                    BlockSkill9 = this.api.World.GetBlock(this.skill9);
                    ItemSlot dummySlot9 = new DummySlot();
                    dummySlot9.Itemstack = new ItemStack(BlockSkill9, 1);
                    BlockSkill10 = this.api.World.GetBlock(this.skill10);
                    ItemSlot dummySlot10 = new DummySlot();
                    dummySlot10.Itemstack = new ItemStack(BlockSkill10, 1);
                    BlockSkill11 = this.api.World.GetBlock(this.skill11);
                    ItemSlot dummySlot11 = new DummySlot();
                    dummySlot11.Itemstack = new ItemStack(BlockSkill11, 1);
                    BlockSkill12 = this.api.World.GetBlock(this.skill12);
                    ItemSlot dummySlot12 = new DummySlot();
                    dummySlot12.Itemstack = new ItemStack(BlockSkill12, 1);
                    BlockSkill13 = this.api.World.GetBlock(this.skill13);
                    ItemSlot dummySlot13 = new DummySlot();
                    dummySlot13.Itemstack = new ItemStack(BlockSkill13, 1);
                    BlockSkill14 = this.api.World.GetBlock(this.skill14);
                    ItemSlot dummySlot14 = new DummySlot();
                    dummySlot14.Itemstack = new ItemStack(BlockSkill14, 1);
                    BlockSkill15 = this.api.World.GetBlock(this.skill15);
                    ItemSlot dummySlot15 = new DummySlot();
                    dummySlot15.Itemstack = new ItemStack(BlockSkill15, 1);
                    BlockSkill16 = this.api.World.GetBlock(this.skill16);
                    ItemSlot dummySlot16 = new DummySlot();
                    dummySlot16.Itemstack = new ItemStack(BlockSkill16, 1);
                    BlockSkill17 = this.api.World.GetBlock(this.skill17);
                    ItemSlot dummySlot17 = new DummySlot();
                    dummySlot17.Itemstack = new ItemStack(BlockSkill17, 1);
                    BlockSkill18 = this.api.World.GetBlock(this.skill18);
                    ItemSlot dummySlot18 = new DummySlot();
                    dummySlot18.Itemstack = new ItemStack(BlockSkill18, 1);

                    // GetOrCreate calls the factory only when "MagicChalkToolModes" is absent from
                    // the API's object cache. On later loads the cached array is returned
                    // unchanged, and its entries keep the blocks and slots captured by the first
                    // call.
                    this.ToolModes = ObjectCacheUtil.GetOrCreate<SkillItem[]>(api, "MagicChalkToolModes", (CreateCachableObjectDelegate<SkillItem[]>)(() => new SkillItem[19] {
                    new SkillItem() {
                    // The mode code and display name come from the block. The block code is
                    // wrapped in a new AssetLocation, and the name is the slot's stack name passed
                    // through Lang.Get.
                    Code = new AssetLocation(this.BlockSkill0.Code),
                    Description = "0 | TEST Description! <3",
                    Name = Lang.Get(dummySlot0.GetStackName(), Array.Empty<object>()),
                    Linebreak = false,
                    RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            // The delegate draws the block icon centred in its cell. The
                            // GUI-scaled slot size is halved, added to the top-left position and
                            // also used as the icon size. With a scaled slot of 48, an entry at
                            // (100, 200) is drawn centred at (124, 224) with size 24.
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            // Casting this.api to the client API holds because the mode picker
                            // only renders on the client, where the API is a client API.
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            // The temporal branch names these three flags showStackSize, rotate
                            // and showEffectively. Entry 0 passes false for all three, while every
                            // other entry passes true for the first.
                            // Depth 50 and color -1 are passed here. A value of -1 has every ARGB
                            // bit set, so the icon is drawn without a tint.
                            coreClientApi.Render.RenderItemstackToGui(dummySlot0, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, false, false, false);
                        })
                    },
                    new SkillItem()
                    {
                    Code = new AssetLocation(this.BlockSkill1.Code),
                    Description = "dravolor:test",
                    Name = Lang.Get(dummySlot1.GetStackName(), Array.Empty<object>()),
                    Linebreak = true,
                    RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            // Same centring as entry 0. The only difference is that true is passed
                            // as the first flag, which requests the stack size display.
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot1, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill2.Code),
                        Description = "2 | TEST Description! <3",
                        Name = Lang.Get(dummySlot2.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot2, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill3.Code),
                        Description = "3 | TEST Description! <3",
                        Name = Lang.Get(dummySlot3.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot3, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill4.Code),
                        Description = "4 | TEST Description! <3",
                        Name = Lang.Get(dummySlot4.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot4, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill5.Code),
                        Description = "5 | TEST Description! <3",
                        Name = Lang.Get(dummySlot5.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot5, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill6.Code),
                        Description = "6 | TEST Description! <3",
                        Name = Lang.Get(dummySlot6.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot6, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill7.Code),
                        Description = "7 | TEST Description! <3",
                        Name = Lang.Get(dummySlot7.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot7, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill8.Code),
                        Description = "8 | TEST Description! <3",
                        Name = Lang.Get(dummySlot8.GetStackName(), Array.Empty<object>()),
                        Linebreak = true,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot8, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill9.Code),
                        Description = "9 | TEST Description! <3",
                        Name = Lang.Get(dummySlot9.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot9, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill10.Code),
                        Description = "10 | TEST Description! <3",
                        Name = Lang.Get(dummySlot10.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot10, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill11.Code),
                        Description = "11 | TEST Description! <3",
                        Name = Lang.Get(dummySlot11.GetStackName(), Array.Empty<object>()),
                        Linebreak = true,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot11, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill12.Code),
                        Description = "12 | TEST Description! <3",
                        Name = Lang.Get(dummySlot12.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot12, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill13.Code),
                        Description = "13 | TEST Description! <3",
                        Name = Lang.Get(dummySlot13.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot13, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill14.Code),
                        Description = "14 | TEST Description! <3",
                        Name = Lang.Get(dummySlot14.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot14, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill15.Code),
                        Description = "15 | TEST Description! <3",
                        Name = Lang.Get(dummySlot15.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot15, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill16.Code),
                        Description = "16 | TEST Description! <3",
                        Name = Lang.Get(dummySlot16.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot16, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill17.Code),
                        Description = "17 | TEST Description! <3",
                        Name = Lang.Get(dummySlot17.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot17, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill18.Code),
                        Description = "18 | TEST Description! <3",
                        Name = Lang.Get(dummySlot18.GetStackName(), Array.Empty<object>()),
                        Linebreak = true,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            // Entry 18 is the last of the normal set, so 18 is the highest value
                            // GetToolMode can return when this 19-entry array is the one in the
                            // cache.
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot18, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    }
                    }));
                }
                else
                {
                    // In the temporal branch, mode 0 resolves the temporal rune block. Modes 1 and
                    // up resolve the same skill codes as the normal branch, so both chalk variants
                    // place identical sigils.
                    BlockSkill0 = this.api.World.GetBlock(this.temporalskill0);
                    ItemSlot dummySlot0 = new DummySlot();
                    dummySlot0.Itemstack = new ItemStack(BlockSkill0, 1);
                    BlockSkill1 = this.api.World.GetBlock(this.skill1);
                    ItemSlot dummySlot1 = new DummySlot();
                    dummySlot1.Itemstack = new ItemStack(BlockSkill1, 1);
                    BlockSkill2 = this.api.World.GetBlock(this.skill2);
                    ItemSlot dummySlot2 = new DummySlot();
                    dummySlot2.Itemstack = new ItemStack(BlockSkill2, 1);
                    BlockSkill3 = this.api.World.GetBlock(this.skill3);
                    ItemSlot dummySlot3 = new DummySlot();
                    dummySlot3.Itemstack = new ItemStack(BlockSkill3, 1);
                    BlockSkill4 = this.api.World.GetBlock(this.skill4);
                    ItemSlot dummySlot4 = new DummySlot();
                    dummySlot4.Itemstack = new ItemStack(BlockSkill4, 1);
                    BlockSkill5 = this.api.World.GetBlock(this.skill5);
                    ItemSlot dummySlot5 = new DummySlot();
                    dummySlot5.Itemstack = new ItemStack(BlockSkill5, 1);
                    BlockSkill6 = this.api.World.GetBlock(this.skill6);
                    ItemSlot dummySlot6 = new DummySlot();
                    dummySlot6.Itemstack = new ItemStack(BlockSkill6, 1);
                    BlockSkill7 = this.api.World.GetBlock(this.skill7);
                    ItemSlot dummySlot7 = new DummySlot();
                    dummySlot7.Itemstack = new ItemStack(BlockSkill7, 1);
                    BlockSkill8 = this.api.World.GetBlock(this.skill8);
                    ItemSlot dummySlot8 = new DummySlot();
                    dummySlot8.Itemstack = new ItemStack(BlockSkill8, 1);
                    BlockSkill9 = this.api.World.GetBlock(this.skill9);
                    ItemSlot dummySlot9 = new DummySlot();
                    dummySlot9.Itemstack = new ItemStack(BlockSkill9, 1);
                    BlockSkill10 = this.api.World.GetBlock(this.skill10);
                    ItemSlot dummySlot10 = new DummySlot();
                    dummySlot10.Itemstack = new ItemStack(BlockSkill10, 1);
                    BlockSkill11 = this.api.World.GetBlock(this.skill11);
                    ItemSlot dummySlot11 = new DummySlot();
                    dummySlot11.Itemstack = new ItemStack(BlockSkill11, 1);
                    BlockSkill12 = this.api.World.GetBlock(this.skill12);
                    ItemSlot dummySlot12 = new DummySlot();
                    dummySlot12.Itemstack = new ItemStack(BlockSkill12, 1);
                    BlockSkill13 = this.api.World.GetBlock(this.skill13);
                    ItemSlot dummySlot13 = new DummySlot();
                    dummySlot13.Itemstack = new ItemStack(BlockSkill13, 1);
                    BlockSkill14 = this.api.World.GetBlock(this.skill14);
                    ItemSlot dummySlot14 = new DummySlot();
                    dummySlot14.Itemstack = new ItemStack(BlockSkill14, 1);
                    BlockSkill15 = this.api.World.GetBlock(this.skill15);
                    ItemSlot dummySlot15 = new DummySlot();
                    dummySlot15.Itemstack = new ItemStack(BlockSkill15, 1);
                    BlockSkill16 = this.api.World.GetBlock(this.skill16);
                    ItemSlot dummySlot16 = new DummySlot();
                    dummySlot16.Itemstack = new ItemStack(BlockSkill16, 1);
                    BlockSkill17 = this.api.World.GetBlock(this.skill17);
                    ItemSlot dummySlot17 = new DummySlot();
                    dummySlot17.Itemstack = new ItemStack(BlockSkill17, 1);
                    // BlockSkill18 is resolved here as well. OnHeldInteractStart maps a stored
                    // toolMode of 18 to this field no matter how many picker entries exist.
                    BlockSkill18 = this.api.World.GetBlock(this.skill18);
                    ItemSlot dummySlot18 = new DummySlot();
                    dummySlot18.Itemstack = new ItemStack(BlockSkill18, 1);

                    // This array has 18 entries, so GetToolMode caps any stored value above 17 at
                    // 17 while this array is the cached one.
                    this.ToolModes = ObjectCacheUtil.GetOrCreate<SkillItem[]>(api, "MagicChalkToolModesNonNormal", (CreateCachableObjectDelegate<SkillItem[]>)(() => new SkillItem[18] {
                    new SkillItem() {
                    Code = new AssetLocation(this.BlockSkill0.Code),
                    Description = "0 | TEST Description! <3",
                    Name = Lang.Get(dummySlot0.GetStackName(), Array.Empty<object>()),
                    Linebreak = false,
                    RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            // Named locals show the order of RenderItemstackToGui's trailing
                            // flags: showStackSize, rotate, then showEffectively. Entry 0 passes
                            // false for all three.
                            bool showStackSize = false;
                            bool rotate = false;
                            bool showEffectively = false;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot0, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, showStackSize, rotate, showEffectively);
                        })
                    },
                    new SkillItem()
                    {
                    Code = new AssetLocation(this.BlockSkill1.Code),
                    Description = "dravolor:test",
                    Name = Lang.Get(dummySlot1.GetStackName(), Array.Empty<object>()),
                    Linebreak = true,
                    RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            // Matches entry 1 of the normal branch, including its line break and
                            // the true first flag.
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot1, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill2.Code),
                        Description = "2 | TEST Description! <3",
                        Name = Lang.Get(dummySlot2.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot2, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill3.Code),
                        Description = "3 | TEST Description! <3",
                        Name = Lang.Get(dummySlot3.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot3, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill4.Code),
                        Description = "4 | TEST Description! <3",
                        Name = Lang.Get(dummySlot4.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot4, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill5.Code),
                        Description = "5 | TEST Description! <3",
                        Name = Lang.Get(dummySlot5.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot5, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill6.Code),
                        Description = "6 | TEST Description! <3",
                        Name = Lang.Get(dummySlot6.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot6, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill7.Code),
                        Description = "7 | TEST Description! <3",
                        Name = Lang.Get(dummySlot7.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot7, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill8.Code),
                        Description = "8 | TEST Description! <3",
                        Name = Lang.Get(dummySlot8.GetStackName(), Array.Empty<object>()),
                        Linebreak = true,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot8, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill9.Code),
                        Description = "9 | TEST Description! <3",
                        Name = Lang.Get(dummySlot9.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot9, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill10.Code),
                        Description = "10 | TEST Description! <3",
                        Name = Lang.Get(dummySlot10.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot10, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill11.Code),
                        Description = "11 | TEST Description! <3",
                        Name = Lang.Get(dummySlot11.GetStackName(), Array.Empty<object>()),
                        Linebreak = true,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot11, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill12.Code),
                        Description = "12 | TEST Description! <3",
                        Name = Lang.Get(dummySlot12.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot12, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill13.Code),
                        Description = "13 | TEST Description! <3",
                        Name = Lang.Get(dummySlot13.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot13, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill14.Code),
                        Description = "14 | TEST Description! <3",
                        Name = Lang.Get(dummySlot14.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot14, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill15.Code),
                        Description = "15 | TEST Description! <3",
                        Name = Lang.Get(dummySlot15.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot15, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill16.Code),
                        Description = "16 | TEST Description! <3",
                        Name = Lang.Get(dummySlot16.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot16, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    },
                    new SkillItem()
                    {
                        Code = new AssetLocation(this.BlockSkill17.Code),
                        Description = "17 | TEST Description! <3",
                        Name = Lang.Get(dummySlot17.GetStackName(), Array.Empty<object>()),
                        Linebreak = false,
                        RenderHandler = (RenderSkillItemDelegate) ((code, dt, atPosX, atPosY) =>
                        {
                            float scaledSlotsize = (float) GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            ICoreClientAPI coreClientApi = (ICoreClientAPI) this.api;
                            coreClientApi.Render.RenderItemstackToGui(dummySlot17, atPosX + scaledSlotsize / 2.0, atPosY + scaledSlotsize / 2.0, 50.0, (float) (scaledSlotsize / 2.0), -1, true, false, false);
                        })
                    }
                    }));
                }
        }
        /// <summary>
        /// Builds the tooltip from lang keys formed from the first two hyphen-separated parts of
        /// the collectible's code path. Every variant gets a "-1" line, and a temporal path adds a
        /// "-2" line. For a path whose first two parts are "chalk" and "temporal", the keys are
        /// "dravolor:tooltip-item-chalk-temporal-1" and "-2". On the client a locked player
        /// sees only the comprehension message. On the server both client blocks are skipped and
        /// only the blank line and base info are appended.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // FirstCodePart() returns the first hyphen-separated part of the code path, and
            // FirstCodePart(1) returns the second. Both feed the lang key below.
            string firstCodePart = inSlot.Itemstack.Collectible.FirstCodePart();
            string secondCodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // Gated on the client because the check reads the local player's entity, which is only
            // available through the client API.
            if (world.Side.IsClient())
            {
                var capi = api as ICoreClientAPI;
                // GetBool with default false treats a missing attribute as locked. The early
                // return skips the variant text but still lets base.GetHeldItemInfo append its
                // info.
                if (!capi.World.Player.Entity.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // On the client this is reached only after the guard above has passed, so the unlocked
            // branch is the one taken there.
            if (api.World.Side.IsClient())
            {
                var capi = api as ICoreClientAPI;
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false))
                {
                    // Temporal detection uses the "-temporal" substring of the slotted stack's
                    // code path rather than a variant lookup.
                    if (inSlot.Itemstack.Collectible.Code.Path.Contains("-temporal"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + firstCodePart + "-" + secondCodePart + "-1"));
                        dsc.AppendLine(" ");
                        // The configured BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE is passed to
                        // Lang.Get as a format argument and fills the first placeholder of the
                        // "-2" entry.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + firstCodePart + "-" + secondCodePart + "-2", DravoLor.config.BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE));
                    } else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + firstCodePart + "-" + secondCodePart + "-1"));
                    }
                }
                else dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            // A blank line separates this item's text from whatever base.GetHeldItemInfo appends
            // after it.
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        /// <summary>
        /// Returns a sneak plus right-click soul-binding hint for "-inert" variants and a plain
        /// right-click hint otherwise. In both cases the hint comes before the entries returned by
        /// the base implementation.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        { 
            
            string firstCodePart = inSlot.Itemstack.Collectible.FirstCodePart();
            string secondCodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
            
            // The variant is read from the held stack's code path. An "-inert" code replaces the
            // chalk hint instead of adding to it, and the method returns early.
            if (inSlot.Itemstack.Collectible.Code.Path.Contains("-inert"))
            {
                return ArrayExtensions.Append<WorldInteraction>(new WorldInteraction[1]
                {
                    new()
                    {
                        ActionLangCode = "dravolor:heldinteraction-world-soulbinditem",
                        HotKeyCode = "sneak",
                        MouseButton = EnumMouseButton.Right
                    }
                }, base.GetHeldInteractionHelp(inSlot));

            }
            
            return ArrayExtensions.Append<WorldInteraction>(new WorldInteraction[1]
            {
                new()
                {
                    ActionLangCode = Lang.Get("dravolor:heldinteraction-item-magicchalk-1"),
                    MouseButton = EnumMouseButton.Right
                }
            }, base.GetHeldInteractionHelp(inSlot));
        }
        /// <summary>
        /// Runs when a right-click starts, on both sides. In order: non-players are ignored, and
        /// players without unlocked magic get a message. A null block selection defers to base. A
        /// ground storage block holding a tier 2 or 3 empty cipher is handled as a school change
        /// and returns. Anything else falls through to placing the block chosen by toolMode one
        /// position above the target, unless sneak is held.
        /// </summary>
        public override void OnHeldInteractStart(
            ItemSlot itemslot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool firstEvent,
            ref EnumHandHandling handling
        )   
        {
            // Only player entities continue. For any other entity the method returns without
            // calling base, so handling keeps the value it was passed.
            if (!(byEntity is EntityPlayer entityPlayer))
                return;

            // The condition reduces to "the attribute is missing or false", which matches the
            // GetBool default of false used in the tooltip.
            if (!entityPlayer.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly)
                || (entityPlayer.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly)
                    && !entityPlayer.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly)))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                // Base is still called after the message, so locked players get the default
                // held-item handling and nothing is placed.
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            }
            else
            {
                // With no block targeted there is nothing to inspect or place on, so only base
                // handling runs.
                if (blockSel == null)
                {
                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }
                
                if (blockSel != null && blockSel.Block != null)
                {
                    // Only a BlockEntityGroundStorage target is inspected for a cipher. Any other
                    // block entity, or none, gives null, and the code skips ahead to placement.
                    var blockEntityGroundStorage = byEntity.World.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGroundStorage;

                    if (blockEntityGroundStorage != null)
                    {
                        // Only inventory slot 0 of the ground storage is examined, and both swap
                        // packets below also target slot 0, so a cipher in another slot is never
                        // changed.
                        if (!blockEntityGroundStorage.Inventory[0].Empty)
                        {
                            // The stored stack is only read here. Any change to it happens later
                            // through the swap packet, which names a replacement code path.
                            ItemStack itemStack1 = blockEntityGroundStorage.Inventory[0].Itemstack;

                            // Only the path is used. The cipher's domain is not read here, and the
                            // swap packets send "dravolor" as the domain.
                            string itemStack1Code = itemStack1.Collectible.Code.Path;

                            // Matching uses a substring of the stored item's path. A path without
                            // "spellcipherempty-" skips the cipher branch, and the chalk is placed
                            // above the storage instead.
                            if (itemStack1Code.Contains("spellcipherempty-"))
                            {
                                // Ciphers of any other tier drop out of these nested ifs and reach
                                // the placement code, so chalk is drawn above them like any other
                                // block.
                                if (itemStack1Code.Contains("-tier2-") || itemStack1Code.Contains("-tier3-"))
                                {
                                    // The tier comes from the path. If both "-tier2-" and
                                    // "-tier3-" appeared, the later check would win and the tier
                                    // would be 3. The starting value of 0 is always replaced,
                                    // because this branch is entered only when one of the two
                                    // matches.
                                    var spellCipherTierRequirement = 0;
                                    if (itemStack1Code.Contains("-tier2-"))
                                        spellCipherTierRequirement = 2;

                                    if (itemStack1Code.Contains("-tier3-"))
                                        spellCipherTierRequirement = 3;

                                    // A "-none" path means the cipher has no school yet, so a
                                    // school is written and mana is charged. Any other path goes
                                    // to the else branch, which resets the school to none for free
                                    // and needs no attunement core.
                                    if (itemStack1Code.Contains("-none"))
                                    {
                                        // Slot 7 of the player's own "character" inventory is read
                                        // as the attunement core slot. If that slot is empty, the
                                        // requires-core message is sent and nothing changes.
                                        var attunmentCorneCheck = entityPlayer.Player.InventoryManager.GetOwnInventory("character");
                                       
                                        if (!attunmentCorneCheck[7].Empty)
                                        {
                                        // The core's collectible, code and path are unpacked into
                                        // locals for the domain, path and school checks that
                                        // follow.
                                        ItemSlot attunementCoreItemSlot = attunmentCorneCheck[7];
                                        ItemStack attunementCoreItemStack = attunementCoreItemSlot.Itemstack;
                                        CollectibleObject attunementCoreCollectibleObject = attunementCoreItemStack.Collectible;
                                        AssetLocation attunementCoreCollectibleCode = attunementCoreCollectibleObject.Code;
                                        string attunementCoreCodePath = attunementCoreCollectibleCode.Path;

                                        if (attunementCoreCollectibleObject != null && attunementCoreCollectibleCode != null && attunementCoreCodePath != null)
                                        {
                                            // The item must be in the dravolor domain and
                                            // its path must contain "attunementcore-". Any other
                                            // item in slot 7 gets the same requires-core message
                                            // and the method returns.
                                            if (attunementCoreCollectibleCode.Domain.Equals("dravolor") && attunementCoreCodePath.Contains("attunementcore-"))
                                            {
                                                // CodeWithVariant returns the cipher's code with its
                                                // "school" variant replaced. It starts as "none" and
                                                // is overwritten once a school is found.
                                                var newSpellCipherSchool = itemStack1.Collectible.CodeWithVariant("school", "none");
                                                    var schoolFound = false;
                                                    var manaCheckPassed = false;

                                                // Schools are tested in the order evocation,
                                                // alteration, incantation, conjuration. The first
                                                // whose "-" plus enum name appears in the core path
                                                // wins. For a core path ending in "-incantation",
                                                // the new cipher code receives school incantation.
                                                if (attunementCoreCodePath.Contains("-" + ESpellSchool.evocation.ToString()))
                                                {
                                                    newSpellCipherSchool = itemStack1.Collectible.CodeWithVariant("school", ESpellSchool.evocation.ToString());
                                                    schoolFound = true;
                                                }
                                                else if (attunementCoreCodePath.Contains("-" + ESpellSchool.alteration.ToString()))
                                                {
                                                    newSpellCipherSchool = itemStack1.Collectible.CodeWithVariant("school", ESpellSchool.alteration.ToString());
                                                    schoolFound = true;
                                                }
                                                else if (attunementCoreCodePath.Contains("-" + ESpellSchool.incantation.ToString()))
                                                {
                                                    newSpellCipherSchool = itemStack1.Collectible.CodeWithVariant("school", ESpellSchool.incantation.ToString());
                                                    schoolFound = true;
                                                }
                                                else if (attunementCoreCodePath.Contains("-" + ESpellSchool.conjuration.ToString()))
                                                {
                                                    newSpellCipherSchool = itemStack1.Collectible.CodeWithVariant("school", ESpellSchool.conjuration.ToString());
                                                    schoolFound = true;
                                                }
                                                // A core whose path names none of the four schools
                                                // is treated like a missing core: the message is
                                                // sent, the method returns, and handling keeps its
                                                // incoming value.
                                                if (!schoolFound)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-requiresanattunementcoretobeequip");
                                                    return;
                                                }
                                                else
                                                {
                                                   // The cost follows the tier found earlier. Tier 2
                                                   // charges SpellCipherManaCostTier2 and tier 3
                                                   // charges SpellCipherManaCostTier3, so with the
                                                   // values set in OnLoaded that is 50 or 200.
                                                   var manaCostToRemove = 0;
                                                   if (spellCipherTierRequirement == 2)
                                                        manaCostToRemove = SpellCipherManaCostTier2;
                                                   if (spellCipherTierRequirement == 3)
                                                        manaCostToRemove = SpellCipherManaCostTier3;
                                                    
                                                    // Current mana is read from a watched integer that
                                                    // defaults to 0, so a player without that attribute
                                                    // passes only when the cost is 0. With a cost of 200
                                                    // and 150 mana the check fails and the message
                                                    // carries "200"; exactly 200 mana passes.
                                                    if (manaCostToRemove <= entityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0))
                                                    {
                                                        manaCheckPassed = true;
                                                    }
                                                    else
                                                    {
                                                        // The failure message receives the cost as text. The
                                                        // method returns without setting handling, calling
                                                        // base or consuming mana.
                                                        RMHelpers.SendPacketPlayerMessageWithVariable(byEntity.World, "msg-world-creationfailedinsufficientmanawithattribute", manaCostToRemove.ToString());
                                                        return;
                                                    }

                                                    // This is always true when reached, because the
                                                    // failing branch above returns.
                                                    if (manaCheckPassed)
                                                    {
                                                        // Swap the stored cipher for the one with the new school
                                                        if(newSpellCipherSchool.Path.Contains("-none"))
                                                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcipherschoolhasbeenerased");
                                                        else RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcipherschoolhasbeenchanged");

                                                        // The swap packet carries the domain, the new code
                                                        // path, ground storage slot 0 and the clicked
                                                        // block's integer coordinates. The chat message goes
                                                        // out before it and the mana packet after it.
                                                        RMHelpers.SendPacketSwapInventoryInGroundStorageBlockEntity(byEntity.World, "dravolor", newSpellCipherSchool.Path, 0, blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z);
                                                        // PreventDefaultAction is set before base is called,
                                                        // so the default held-item action does not also run
                                                        // for this click.
                                                        handling = EnumHandHandling.PreventDefaultAction;
                                                        
                                                        // send packet to consume mana
                                                        RMHelpers.SendPacketPlayerManaConsumed(byEntity.World, manaCostToRemove);

                                                     // The method ends right after base, so no chalk
                                                     // block is placed on top of the cipher.
                                                     base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                                     return;
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-requiresanattunementcoretobeequip");
                                                return;
                                            }
                                        }
                                        else return;
                                        }
                                        else
                                        {
                                            // Reached when slot 7 of the character inventory is
                                            // empty.
                                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-requiresanattunementcoretobeequip");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Erasing resets a cipher that already has a school to
                                        // "none". It costs no mana and skips the attunement core
                                        // check. It uses the same ground storage swap as writing a
                                        // school, but here the message is sent after the swap
                                        // packet.
                                        var desiredSpellCipherCode = itemStack1.Collectible.CodeWithVariant("school", "none");
                                        RMHelpers.SendPacketSwapInventoryInGroundStorageBlockEntity(byEntity.World, "dravolor", desiredSpellCipherCode.Path, 0, blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z);
                                        handling = EnumHandHandling.PreventDefaultAction;
                                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcipherschoolhasbeenerased");
                                        base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                        return;
                                    }
                                }
                            }

                        }
                    }
                }

                // The default placement is the rune block matching this item's own code. It is
                // kept when toolMode is missing (read as -1), negative, or above 18.
                var block = byEntity.World.GetBlock(new AssetLocation("dravolor:magicruneblock-normal"));
                if (Code.Path.Contains("-temporal"))
                    block = byEntity.World.GetBlock(new AssetLocation("dravolor:magicruneblock-temporal"));

                // Reading with a default of -1 keeps a stack whose mode was never set apart from
                // mode 0. GetToolMode reads the same key with a default of 0.
                var toolMode = itemslot.Itemstack.Attributes.GetInt("toolMode", -1);
                // Mode 0 uses BlockSkill0, but if the held stack's path contains "temporal" (no
                // hyphen needed) the temporal rune block is looked up instead.
                if (toolMode == 0) 
                {
                    block = BlockSkill0;
                    if (itemslot.Itemstack.Collectible.Code.Path.Contains("temporal"))
                        block = byEntity.World.GetBlock(new AssetLocation("dravolor:magicruneblock-temporal"));
                } 
                // Modes 1 to 18 map directly onto the BlockSkill field with the same number. Each
                // test is independent, and at most one can match a given value.
                if (toolMode == 1)
                    block = BlockSkill1;
                if (toolMode == 2)
                    block = BlockSkill2;
                if (toolMode == 3)
                    block = BlockSkill3;
                if (toolMode == 4)
                    block = BlockSkill4;
                if (toolMode == 5)
                    block = BlockSkill5;
                if (toolMode == 6)
                    block = BlockSkill6;
                if (toolMode == 7)
                    block = BlockSkill7;
                if (toolMode == 8)
                    block = BlockSkill8;
                if (toolMode == 9)
                    block = BlockSkill9;
                if (toolMode == 10)
                    block = BlockSkill10;
                if (toolMode == 11)
                    block = BlockSkill11;
                if (toolMode == 12)
                    block = BlockSkill12;
                if (toolMode == 13)
                    block = BlockSkill13;
                if (toolMode == 14) //Ritual of the Orebringer
                    block = BlockSkill14;
                if (toolMode == 15)
                    block = BlockSkill15;
                if (toolMode == 16)
                    block = BlockSkill16;
                if (toolMode == 17)
                    block = BlockSkill17;
                if (toolMode == 18)
                    block = BlockSkill18;

                // Holding sneak skips placement entirely and runs only base handling, leaving
                // handling as base sets it.
                if (byEntity.Controls.ShiftKey)
                {
                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                }
                else
                {
                    {
                        // A null block, from a failed lookup, leaves handling unchanged and places
                        // nothing.
                        if (block != null)
                        {
                            // PlayerByUid finds the IPlayer for the entity. The type test always
                            // passes here, because non-players returned at the top of the method.
                            IPlayer byPlayer = null;
                            if (byEntity is EntityPlayer)
                            {
                                byPlayer =
                                    byEntity.World.PlayerByUid(
                                        ((EntityPlayer) byEntity).PlayerUID);
                            }

                            // The cloned selection's position is moved up one block, so the new
                            // block goes above the clicked block whichever face was hit.
                            blockSel = blockSel.Clone();
                            blockSel.Position.Up();

                            // failureCode starts empty and is filled by TryPlaceBlock when
                            // placement is refused.
                            string failureCode = "";
                            // TryPlaceBlock receives the chalk stack from the held slot, not a
                            // stack of the block being placed, along with the raised selection.
                            if (!block.TryPlaceBlock(api.World, byPlayer, itemslot.Itemstack, blockSel,
                                    ref failureCode))
                            {
                                // Only the client shows an error. A null code and "__ignore__" are
                                // suppressed, and the text is looked up as "placefailure-" plus
                                // the code.
                                var capi = api as ICoreClientAPI;
                                if (capi != null && failureCode != null && failureCode != "__ignore__")
                                {
                                    capi.TriggerIngameError(this, failureCode, Lang.Get("placefailure-" + failureCode));
                                }
                            }
                            else
                            {
                                // The sound plays at the horizontal centre of the new position,
                                // using InternalY for height and a range of 32.
                                byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/dirt1"),
                                    blockSel.Position.X + 0.5, blockSel.Position.InternalY, blockSel.Position.Z + 0.5,
                                    byPlayer, true, 32f);
                                ((byEntity as EntityPlayer)?.Player as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                                // A null byPlayer or missing world data also compares unequal to
                                // Creative, so the chalk is damaged in that case too. Creative
                                // players never lose durability here.
                                if (byPlayer?.WorldData?.CurrentGameMode !=
                                    EnumGameMode.Creative)
                                {
                                    // DamageItem applies durability loss to the held slot, and
                                    // MarkDirty flags the slot so the change is synced.
                                    itemslot.Itemstack.Item.DamageItem(byEntity.World, (Entity) byEntity,
                                        itemslot);
                                    itemslot.MarkDirty();
                                }
                            }

                            // Set whether or not placement succeeded, so a refused placement still
                            // suppresses the default action for this click.
                            handling = EnumHandHandling.PreventDefaultAction;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the same cached array for every slot, player and selection. The arguments are
        /// not read.
        /// </summary>
        public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel)
        {
            return this.ToolModes;
        }
        public override int GetToolMode(
            ItemSlot slot,
            IPlayer byPlayer,
            BlockSelection blockSel
        )
        {
            // Reads toolMode with GetInt's default of 0 and caps it at the last index. A stored 18
            // returns 17 with an 18-entry array and 18 with 19 entries. Negative values pass
            // through unchanged.
            return System.Math.Min(this.ToolModes.Length - 1,
                slot.Itemstack.Attributes.GetInt("toolMode"));
        }
        public override void SetToolMode(
            ItemSlot slot,
            IPlayer byPlayer,
            BlockSelection blockSel,
            int toolMode
        ) {
            // Stored on the stack's attributes, so the choice travels with that item stack.
            // OnHeldInteractStart reads it back under the same "toolMode" key.
            slot.Itemstack.Attributes.SetInt("toolMode", toolMode);
        }
        public override void OnUnloaded(ICoreAPI api)
        {
            // The loop condition tolerates a null array, and the null-conditional call skips empty
            // entries, so unloading before OnLoaded finished does not throw here.
            for (var index = 0; this.ToolModes != null && index < this.ToolModes.Length; ++index)
            {
                SkillItem toolMode = this.ToolModes[index];
                toolMode?.Dispose();
            }
        }
        /// <summary>
        /// Whenever a recipe using this item consumes ingredients, sends the basic-rituals
        /// achievement trigger through RMHelpers. It then returns false, which leaves ingredient
        /// consumption to the normal crafting path.
        /// </summary>
        public override bool ConsumeCraftingIngredients(
            ItemSlot[] slots,
            ItemSlot outputSlot,
            IRecipeBase matchingRecipe
        )
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementbasicrituals.ToString(), true);
            return false;
        }
        /// <summary>
        /// When an entity collects a stack of this item, the same achievement trigger is sent
        /// through the server-side helper for that entity.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementbasicrituals.ToString(), true);
        }
    }
}
