/*
 * An item that works as a chalk. Its selectable tool mode picks one of eighteen blocks (a rune
 * block or one of seventeen ritual sigils), and right-clicking places that block on top of the
 * targeted block. Right-clicking a ground storage that holds a tier 2 or tier 3 spell cipher
 * instead changes or erases the cipher's school. OnLoaded resolves the block codes into the
 * BlockSkill fields and builds the mode menu once per variant through the object cache.
 * GetToolModes, GetToolMode and SetToolMode expose that menu and keep the chosen index in the
 * stack's "toolMode" attribute, which OnHeldInteractStart reads to choose the block. Unlock state
 * comes from a watched boolean on the player, and messages, inventory swaps, mana use and
 * achievements are all requested through RMHelpers packet calls.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using dravolor.src.system;
using Vintagestory.API.Config;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;


namespace dravolor.src.common.item.tool
{
    /// <summary>
    /// Subclass of the game's Item whose behaviour comes from the overrides below. The per-variant
    /// state, meaning the BlockSkill fields and ToolModes, is filled only in OnLoaded, so placing
    /// blocks and showing the mode menu both depend on OnLoaded having run first on the same side.
    /// </summary>
    public class ItemMagicChalkRM : Item
    {
        public static string NAME { get; } = "ItemMagicChalkRM";

        /// <summary>
        /// Key of a boolean in the player entity's watched attributes. The tooltip and the
        /// interaction both treat magic as unlocked only when the key exists and its value is true.
        /// A missing key and a false value both lead to the refusal message.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        /// <summary>
        /// Assigned in OnLoaded only when the api is a client api, so on a dedicated server it
        /// stays null. The render lambdas and GetHeldItemInfo cast the api to a client api
        /// themselves rather than reading this field.
        /// </summary>
        private ICoreClientAPI capi;
        /// <summary>
        /// Mode menu entries in mode-number order: index 0 is the rune block and indices 1 to 17
        /// are the sigils. It holds the array returned by the object cache, so every chalk of one
        /// variant on one side refers to the same instance.
        /// </summary>
        private SkillItem[] ToolModes;

        /// <summary>
        /// Blocks placed for modes 0 to 17, one field per mode number, resolved by code in
        /// OnLoaded. OnHeldInteractStart copies the field whose number equals the stack's toolMode
        /// into a local and calls TryPlaceBlock on it.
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

        /// <summary>
        /// Block codes for the normal chalk, in the same order as the mode menu. Mode 0 is the
        /// normal rune block, and modes 1 to 17 are sigil blocks, each code naming the -north
        /// variant.
        /// </summary>
        private AssetLocation skill0 = new AssetLocation("dravolor:magicruneblock-normal");
        private AssetLocation skill1 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofdecay-north");
        private AssetLocation skill2 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofworldessence-north");
        private AssetLocation skill3 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofpurification-north");
        private AssetLocation skill4 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofcorruption-north");
        private AssetLocation skill5 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofrunicpower1-north");
        private AssetLocation skill6 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofrunicpower2-north");
        private AssetLocation skill7 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofrunicpower3-north");
        private AssetLocation skill8 = new AssetLocation("dravolor:ritualsigil-chalk-minorritualofcreation-north");
        private AssetLocation skill9 = new AssetLocation("dravolor:ritualsigil-chalk-minorritualofdestruction-north");
        private AssetLocation skill10 = new AssetLocation("dravolor:ritualsigil-chalk-minorritualofbalance-north");
        private AssetLocation skill11 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofelementalinfusion-north");
        private AssetLocation skill12 = new AssetLocation("dravolor:ritualsigil-chalk-ritualoftherust-north");
        private AssetLocation skill13 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofpyrolysis-north");
        private AssetLocation skill14 = new AssetLocation("dravolor:ritualsigil-chalk-ritualoforebringer-north");
        private AssetLocation skill15 = new AssetLocation("dravolor:ritualsigil-chalk-spellritualofwarding-north");
        private AssetLocation skill16 = new AssetLocation("dravolor:ritualsigil-chalk-spellritualofgrace-north");
        private AssetLocation skill17 = new AssetLocation("dravolor:ritualsigil-chalk-spellritualofresonance-north");

        /// <summary>
        /// Codes for the temporal chalk. The temporal branch of OnLoaded resolves mode 0 from
        /// temporalskill0 and takes modes 1 to 17 from skill1 to skill17. Both chalks therefore
        /// offer the same seventeen sigils in the same order and differ only in mode 0.
        /// </summary>
        private AssetLocation temporalskill0 = new AssetLocation("dravolor:magicruneblock-temporal");
        private AssetLocation temporalskill1 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofworldessence-north");
        private AssetLocation temporalskill2 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofpurification-north");
        private AssetLocation temporalskill3 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofcorruption-north");
        private AssetLocation temporalskill4 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofdecay-north");
        private AssetLocation temporalskill5 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofrunicpower1-north");
        private AssetLocation temporalskill6 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofrunicpower2-north");
        private AssetLocation temporalskill7 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofrunicpower3-north");
        private AssetLocation temporalskill8 = new AssetLocation("dravolor:ritualsigil-chalk-minorritualofcreation-north");
        private AssetLocation temporalskill9 = new AssetLocation("dravolor:ritualsigil-chalk-minorritualofdestruction-north");
        private AssetLocation temporalskill10 = new AssetLocation("dravolor:ritualsigil-chalk-minorritualofbalance-north");
        private AssetLocation temporalskill11 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofelementalinfusion-north");
        private AssetLocation temporalskill12 = new AssetLocation("dravolor:ritualsigil-chalk-ritualoftherust-north");
        private AssetLocation temporalskill13 = new AssetLocation("dravolor:ritualsigil-chalk-ritualofpyrolysis-north");
        private AssetLocation temporalskill14 = new AssetLocation("dravolor:ritualsigil-chalk-ritualoforebringer-north");
        private AssetLocation temporalskill15 = new AssetLocation("dravolor:ritualsigil-chalk-spellritualofwarding-north");
        private AssetLocation temporalskill16 = new AssetLocation("dravolor:ritualsigil-chalk-spellritualofgrace-north");
        private AssetLocation temporalskill17 = new AssetLocation("dravolor:ritualsigil-chalk-spellritualofresonance-north");
        /// <summary>
        /// Mana needed to give a school to a tier 2 or tier 3 spell cipher in OnHeldInteractStart.
        /// OnLoaded sets them to 50 and 200, replacing any earlier value. Changing them after
        /// loading changes both the amount charged and the amount shown in the failure message.
        /// </summary>
        public int SpellCipherManaCostTier2 { get; set; }
        public int SpellCipherManaCostTier3 { get; set; }

        /// <summary>
        /// No setup happens here; everything that needs the world is done in OnLoaded, once an api
        /// is available.
        /// </summary>
        public ItemMagicChalkRM() : base() { }

        /// <summary>
        /// Runs on each side as the item loads. It resolves the eighteen blocks for this variant
        /// and wraps each one in a one-item DummySlot. It then builds or fetches the cached menu
        /// array, whose entries capture those slots to get their names and draw their icons.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            // The base load runs first; the block lookups below go through this.api rather than
            // the parameter.
            base.OnLoaded(api);

            // Only the client has a client api; on the server capi is left unset.
            if (api is ICoreClientAPI)
            {
                capi = api as ICoreClientAPI;
            }

            // Fixed costs: a tier 2 cipher needs 50 mana and a tier 3 cipher needs 200.
            SpellCipherManaCostTier2 = 50;
            SpellCipherManaCostTier3 = 200;

            // The variant is chosen by substring. Any code path containing "-normal" takes this
            // branch, and every other path, whatever it contains, takes the temporal branch below.
            if (this.Code.Path.Contains("-normal"))
            {
                // Mode 0 block. Each block is paired with a DummySlot holding a stack of one. That
                // lets the menu entry read a display name through GetStackName and draw the block
                // as an icon without a real inventory.
                BlockSkill0 = this.api.World.GetBlock(skill0);
                DummySlot dummySlot0 = new DummySlot();
                dummySlot0.Itemstack = new ItemStack(BlockSkill0, 1);

                BlockSkill1 = this.api.World.GetBlock(skill1);
                DummySlot dummySlot1 = new DummySlot();
                dummySlot1.Itemstack = new ItemStack(BlockSkill1, 1);

                BlockSkill2 = this.api.World.GetBlock(skill2);
                DummySlot dummySlot2 = new DummySlot();
                dummySlot2.Itemstack = new ItemStack(BlockSkill2, 1);

                BlockSkill3 = this.api.World.GetBlock(skill3);
                DummySlot dummySlot3 = new DummySlot();
                dummySlot3.Itemstack = new ItemStack(BlockSkill3, 1);

                BlockSkill4 = this.api.World.GetBlock(skill4);
                DummySlot dummySlot4 = new DummySlot();
                dummySlot4.Itemstack = new ItemStack(BlockSkill4, 1);

                BlockSkill5 = this.api.World.GetBlock(skill5);
                DummySlot dummySlot5 = new DummySlot();
                dummySlot5.Itemstack = new ItemStack(BlockSkill5, 1);

                BlockSkill6 = this.api.World.GetBlock(skill6);
                DummySlot dummySlot6 = new DummySlot();
                dummySlot6.Itemstack = new ItemStack(BlockSkill6, 1);

                BlockSkill7 = this.api.World.GetBlock(skill7);
                DummySlot dummySlot7 = new DummySlot();
                dummySlot7.Itemstack = new ItemStack(BlockSkill7, 1);

                BlockSkill8 = this.api.World.GetBlock(skill8);
                DummySlot dummySlot8 = new DummySlot();
                dummySlot8.Itemstack = new ItemStack(BlockSkill8, 1);

                BlockSkill9 = this.api.World.GetBlock(skill9);
                DummySlot dummySlot9 = new DummySlot();
                dummySlot9.Itemstack = new ItemStack(BlockSkill9, 1);

                BlockSkill10 = this.api.World.GetBlock(skill10);
                DummySlot dummySlot10 = new DummySlot();
                dummySlot10.Itemstack = new ItemStack(BlockSkill10, 1);

                BlockSkill11 = this.api.World.GetBlock(skill11);
                DummySlot dummySlot11 = new DummySlot();
                dummySlot11.Itemstack = new ItemStack(BlockSkill11, 1);

                BlockSkill12 = this.api.World.GetBlock(skill12);
                DummySlot dummySlot12 = new DummySlot();
                dummySlot12.Itemstack = new ItemStack(BlockSkill12, 1);

                BlockSkill13 = this.api.World.GetBlock(skill13);
                DummySlot dummySlot13 = new DummySlot();
                dummySlot13.Itemstack = new ItemStack(BlockSkill13, 1);

                BlockSkill14 = this.api.World.GetBlock(skill14);
                DummySlot dummySlot14 = new DummySlot();
                dummySlot14.Itemstack = new ItemStack(BlockSkill14, 1);

                BlockSkill15 = this.api.World.GetBlock(skill15);
                DummySlot dummySlot15 = new DummySlot();
                dummySlot15.Itemstack = new ItemStack(BlockSkill15, 1);

                BlockSkill16 = this.api.World.GetBlock(skill16);
                DummySlot dummySlot16 = new DummySlot();
                dummySlot16.Itemstack = new ItemStack(BlockSkill16, 1);

                // Last of the eighteen lookups; the menu entries below capture every slot created
                // in this branch.
                BlockSkill17 = this.api.World.GetBlock(skill17);
                DummySlot dummySlot17 = new DummySlot();
                dummySlot17.Itemstack = new ItemStack(BlockSkill17, 1);

                // Each variant uses its own cache key, so the first chalk of a variant to load on
                // a side builds the array. Every later chalk of that variant on that side receives
                // that same array, including its captured dummy slots.
                ToolModes = ObjectCacheUtil.GetOrCreate(api, "MagicChalkToolModes", () =>
                {
                    // Mode 0 entry: its Code copies the block code, its Name is the stack name
                    // passed through Lang.Get, and its RenderHandler draws the block icon. With a
                    // scaled slot size of 48, the icon is centred at atPosX + 24, atPosY + 24,
                    // with size 24 and depth 50.
                    SkillItem xSkill0 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill0.Code),
                        Description = "0 | TEST Description! <3", Name=Lang.Get(dummySlot0.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            // Recomputed on every draw, so the icon follows the current GUI scale
                            // rather than the scale in effect at load time.
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            // Casts the api captured from OnLoaded rather than reading the capi
                            // field, so the handler uses whichever api built the cached array.
                            var capi = api as ICoreClientAPI;
                            // Mode 0 passes false as the first of the three trailing flags, while
                            // every other entry in both branches passes true there.
                            capi.Render.RenderItemstackToGui(dummySlot0, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, false, false, false);
                        },
                    };

                    // Linebreak true starts a new row in the mode dialog. Entries 1, 8 and 11 set
                    // it, so the menu is laid out as a row with mode 0, a row with modes 1 to 7, a
                    // row with 8 to 10 and a row with 11 to 17.
                    SkillItem xSkill1 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill1.Code),
                        Description = "dravolor:test", Name=Lang.Get(dummySlot1.GetStackName()),
                        Linebreak = true,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot1, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    // Entries 2 to 17 follow the same pattern, each with its own block and dummy
                    // slot; only the index, the description text and Linebreak change.
                    SkillItem xSkill2 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill2.Code),
                        Description = "2 | TEST Description! <3", Name=Lang.Get(dummySlot2.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot2, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill3 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill3.Code),
                        Description = "3 | TEST Description! <3", Name=Lang.Get(dummySlot3.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot3, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill4 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill4.Code),
                        Description = "4 | TEST Description! <3", Name=Lang.Get(dummySlot4.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot4, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill5 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill5.Code),
                        Description = "5 | TEST Description! <3", Name=Lang.Get(dummySlot5.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot5, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill6 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill6.Code),
                        Description = "6 | TEST Description! <3", Name=Lang.Get(dummySlot6.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot6, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill7 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill7.Code),
                        Description = "7 | TEST Description! <3", Name=Lang.Get(dummySlot7.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot7, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    // Second row break: mode 8 begins a new row in the dialog.
                    SkillItem xSkill8 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill8.Code),
                        Description = "8 | TEST Description! <3", Name=Lang.Get(dummySlot8.GetStackName()),
                        Linebreak = true,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot8, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill9 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill9.Code),
                        Description = "9 | TEST Description! <3", Name=Lang.Get(dummySlot9.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot9, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill10 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill10.Code),
                        Description = "10 | TEST Description! <3", Name=Lang.Get(dummySlot10.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot10, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    // Third row break: mode 11 starts the last row, which runs to mode 17.
                    SkillItem xSkill11 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill11.Code),
                        Description = "11 | TEST Description! <3", Name=Lang.Get(dummySlot11.GetStackName()),
                        Linebreak = true,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot11, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill12 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill12.Code),
                        Description = "12 | TEST Description! <3", Name=Lang.Get(dummySlot12.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot12, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill13 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill13.Code),
                        Description = "13 | TEST Description! <3", Name=Lang.Get(dummySlot13.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot13, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill14 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill14.Code),
                        Description = "14 | TEST Description! <3", Name=Lang.Get(dummySlot14.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot14, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill15 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill15.Code),
                        Description = "15 | TEST Description! <3", Name=Lang.Get(dummySlot15.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot15, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill16 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill16.Code),
                        Description = "16 | TEST Description! <3", Name=Lang.Get(dummySlot16.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot16, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill17 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill17.Code),
                        Description = "17 | TEST Description! <3", Name=Lang.Get(dummySlot17.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot17, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    // Array position is the mode number. SetToolMode stores an index into this
                    // array, and OnHeldInteractStart maps the same number to BlockSkill0 to
                    // BlockSkill17. Adding a mode means adding a field, a code, an entry here and
                    // a branch there, all in the same order.
                    SkillItem[] modes = new SkillItem[] { xSkill0, xSkill1, xSkill2, xSkill3, xSkill4, xSkill5, xSkill6, xSkill7, xSkill8 ,xSkill9, xSkill10, xSkill11, xSkill12, xSkill13, xSkill14, xSkill15, xSkill16, xSkill17};
                    return modes;
                });
            }
            else //Temporal
            {
                // Temporal variant: mode 0 is resolved from temporalskill0, and the remaining
                // modes use the same skill1 to skill17 codes as the normal branch. Only entry 0
                // differs between the two cached menus.
                BlockSkill0 = this.api.World.GetBlock(temporalskill0);
                DummySlot dummySlot0 = new DummySlot();
                dummySlot0.Itemstack = new ItemStack(BlockSkill0, 1);

                // From here to mode 17 the lookups match the normal branch line for line.
                BlockSkill1 = this.api.World.GetBlock(skill1);
                DummySlot dummySlot1 = new DummySlot();
                dummySlot1.Itemstack = new ItemStack(BlockSkill1, 1);

                BlockSkill2 = this.api.World.GetBlock(skill2);
                DummySlot dummySlot2 = new DummySlot();
                dummySlot2.Itemstack = new ItemStack(BlockSkill2, 1);

                BlockSkill3 = this.api.World.GetBlock(skill3);
                DummySlot dummySlot3 = new DummySlot();
                dummySlot3.Itemstack = new ItemStack(BlockSkill3, 1);

                BlockSkill4 = this.api.World.GetBlock(skill4);
                DummySlot dummySlot4 = new DummySlot();
                dummySlot4.Itemstack = new ItemStack(BlockSkill4, 1);

                BlockSkill5 = this.api.World.GetBlock(skill5);
                DummySlot dummySlot5 = new DummySlot();
                dummySlot5.Itemstack = new ItemStack(BlockSkill5, 1);

                BlockSkill6 = this.api.World.GetBlock(skill6);
                DummySlot dummySlot6 = new DummySlot();
                dummySlot6.Itemstack = new ItemStack(BlockSkill6, 1);

                BlockSkill7 = this.api.World.GetBlock(skill7);
                DummySlot dummySlot7 = new DummySlot();
                dummySlot7.Itemstack = new ItemStack(BlockSkill7, 1);

                BlockSkill8 = this.api.World.GetBlock(skill8);
                DummySlot dummySlot8 = new DummySlot();
                dummySlot8.Itemstack = new ItemStack(BlockSkill8, 1);

                BlockSkill9 = this.api.World.GetBlock(skill9);
                DummySlot dummySlot9 = new DummySlot();
                dummySlot9.Itemstack = new ItemStack(BlockSkill9, 1);

                BlockSkill10 = this.api.World.GetBlock(skill10);
                DummySlot dummySlot10 = new DummySlot();
                dummySlot10.Itemstack = new ItemStack(BlockSkill10, 1);

                BlockSkill11 = this.api.World.GetBlock(skill11);
                DummySlot dummySlot11 = new DummySlot();
                dummySlot11.Itemstack = new ItemStack(BlockSkill11, 1);

                BlockSkill12 = this.api.World.GetBlock(skill12);
                DummySlot dummySlot12 = new DummySlot();
                dummySlot12.Itemstack = new ItemStack(BlockSkill12, 1);

                BlockSkill13 = this.api.World.GetBlock(skill13);
                DummySlot dummySlot13 = new DummySlot();
                dummySlot13.Itemstack = new ItemStack(BlockSkill13, 1);

                BlockSkill14 = this.api.World.GetBlock(skill14);
                DummySlot dummySlot14 = new DummySlot();
                dummySlot14.Itemstack = new ItemStack(BlockSkill14, 1);

                BlockSkill15 = this.api.World.GetBlock(skill15);
                DummySlot dummySlot15 = new DummySlot();
                dummySlot15.Itemstack = new ItemStack(BlockSkill15, 1);

                BlockSkill16 = this.api.World.GetBlock(skill16);
                DummySlot dummySlot16 = new DummySlot();
                dummySlot16.Itemstack = new ItemStack(BlockSkill16, 1);

                BlockSkill17 = this.api.World.GetBlock(skill17);
                DummySlot dummySlot17 = new DummySlot();
                dummySlot17.Itemstack = new ItemStack(BlockSkill17, 1);

                // Uses its own cache key, separate from the normal branch, so each variant keeps
                // its own menu contents.
                ToolModes = ObjectCacheUtil.GetOrCreate(api, "MagicChalkToolModesTemporal", () =>
                {
                    // Temporal mode 0 entry. It is built the same way as the normal one, but it
                    // names and draws the temporal rune block held in this branch's dummySlot0.
                    SkillItem xSkill0 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill0.Code),
                        Description = "0 | TEST Description! <3", Name=Lang.Get(dummySlot0.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot0, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, false, false, false);
                        },
                    };

                    SkillItem xSkill1 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill1.Code),
                        Description = "dravolor:test", Name=Lang.Get(dummySlot1.GetStackName()),
                        Linebreak = true,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot1, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill2 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill2.Code),
                        Description = "2 | TEST Description! <3", Name=Lang.Get(dummySlot2.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot2, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill3 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill3.Code),
                        Description = "3 | TEST Description! <3", Name=Lang.Get(dummySlot3.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot3, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill4 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill4.Code),
                        Description = "4 | TEST Description! <3", Name=Lang.Get(dummySlot4.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot4, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill5 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill5.Code),
                        Description = "5 | TEST Description! <3", Name=Lang.Get(dummySlot5.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot5, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill6 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill6.Code),
                        Description = "6 | TEST Description! <3", Name=Lang.Get(dummySlot6.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot6, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill7 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill7.Code),
                        Description = "7 | TEST Description! <3", Name=Lang.Get(dummySlot7.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot7, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill8 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill8.Code),
                        Description = "8 | TEST Description! <3", Name=Lang.Get(dummySlot8.GetStackName()),
                        Linebreak = true,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot8, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill9 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill9.Code),
                        Description = "9 | TEST Description! <3", Name=Lang.Get(dummySlot9.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot9, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill10 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill10.Code),
                        Description = "10 | TEST Description! <3", Name=Lang.Get(dummySlot10.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot10, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill11 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill11.Code),
                        Description = "11 | TEST Description! <3", Name=Lang.Get(dummySlot11.GetStackName()),
                        Linebreak = true,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot11, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill12 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill12.Code),
                        Description = "12 | TEST Description! <3", Name=Lang.Get(dummySlot12.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot12, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill13 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill13.Code),
                        Description = "13 | TEST Description! <3", Name=Lang.Get(dummySlot13.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot13, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill14 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill14.Code),
                        Description = "14 | TEST Description! <3", Name=Lang.Get(dummySlot14.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot14, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill15 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill15.Code),
                        Description = "15 | TEST Description! <3", Name=Lang.Get(dummySlot15.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot15, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill16 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill16.Code),
                        Description = "16 | TEST Description! <3", Name=Lang.Get(dummySlot16.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot16, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    SkillItem xSkill17 = new SkillItem
                    {
                        Code = new AssetLocation(BlockSkill17.Code),
                        Description = "17 | TEST Description! <3", Name=Lang.Get(dummySlot17.GetStackName()),
                        Linebreak = false,
                        RenderHandler = (code, dt, atPosX, atPosY) =>
                        {
                            float dsize = (float)GuiElement.scaled(GuiElementPassiveItemSlot.unscaledSlotSize);
                            var capi = api as ICoreClientAPI;
                            capi.Render.RenderItemstackToGui(dummySlot17, atPosX + dsize / 2, atPosY + dsize / 2, 50, dsize / 2, ColorUtil.WhiteArgb, true, false, false);
                        },
                    };

                    // Same eighteen-entry order as the normal branch, so a given mode number means
                    // the same sigil on either chalk; only mode 0 places a different block.
                    SkillItem[] modes = new SkillItem[] { xSkill0, xSkill1, xSkill2, xSkill3, xSkill4, xSkill5, xSkill6, xSkill7, xSkill8, xSkill9, xSkill10, xSkill11, xSkill12, xSkill13, xSkill14, xSkill15, xSkill16, xSkill17 };
                    return modes;
                });
            }
        }

        /// <summary>
        /// Builds the tooltip. On the client it adds lore lines when magic is unlocked for the
        /// local player and a refusal line when it is not. On both sides it then appends a blank
        /// line and the base item info.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // First and second dash-separated parts of the code path, used to build the lang keys.
            // For a path of the form a-b-rest, the first line's key is dravolor:tooltip-item-a-b-1
            // and the temporal second line's key ends in -2.
            string firstCodePart = inSlot.Itemstack.Collectible.FirstCodePart();
            string secondCodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Only the client has a local player to check, so on the server the tooltip gets just
            // the blank line and the base info.
            if (api.World.Side.IsClient())
            {
                var capi = api as ICoreClientAPI;

                // Reads the local player's attribute, so the text shown depends on who is viewing
                // the tooltip.
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    // Temporal chalks get a blank line and then a second line, with the configured
                    // consumption chance passed to Lang.Get as its format argument.
                    if(inSlot.Itemstack.Collectible.Code.Path.Contains("-temporal"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + firstCodePart + "-" + secondCodePart + "-1"));
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + firstCodePart + "-" + secondCodePart + "-2", DravoLor.config.BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + firstCodePart + "-" + secondCodePart + "-1"));
                    }
                }
                else
                {
                    // Shown instead of any lore when the unlock key is missing or false.
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }
            // Blank line separating this text from the base info that follows.
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Picks the on-screen hint by code path: a path containing "-inert" shows sneak plus right
        /// click, and any other path shows a plain right click. Both append the base item's hints
        /// after their own.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            if (inSlot.Itemstack.Collectible.Code.Path.Contains("-inert"))
            {
                return new WorldInteraction[]
                {
                new WorldInteraction()
                {
                    // Shown together with the sneak hotkey and the right mouse button.
                    ActionLangCode = "dravolor:heldinteraction-world-soulbinditem",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right,
                }
                }.Append(base.GetHeldInteractionHelp(inSlot));
            }
            else
            {
                return new WorldInteraction[]
                {
                new WorldInteraction()
                {
                    ActionLangCode = Lang.Get("dravolor:heldinteraction-item-magicchalk-1"),
                    MouseButton = EnumMouseButton.Right,
                }
                }.Append(base.GetHeldInteractionHelp(inSlot));
            }
            
        }

        /// <summary>
        /// Handles right click with the chalk held, in a fixed order. Non-players stop at once, and
        /// locked players get a message. A missing block selection goes to base. A ground-storage
        /// spell cipher may then have its school changed. Only after all that is the block for the
        /// current mode placed one above the target.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Non-player entities return at once, without a base call and with handling left as it
            // came in.
            if (!(byEntity is EntityPlayer))
                return;
            EntityPlayer entityPlayer = byEntity as EntityPlayer;

            #region If Casting NO SPELL UNLOCK
            // Equivalent to "not (key present and value true)". A missing key is refused by the
            // first clause, and a key that is present but false is refused by the second. Present
            // and true makes both clauses false, so the code carries on.
            if (!entityPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || entityPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !entityPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                // Base still runs after the refusal message and handling is left as given, so
                // nothing is placed.
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
            #endregion
            // Null when nothing is aimed at, or when an entity is aimed at instead; there is no
            // block to edit or place on, so the call goes straight to base.
            if (blockSel == null)
            {
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
            #region SpellCipher Edit
            if (blockSel != null)
            {
                if (blockSel.Block != null)
                {
                    // Only ground storage block entities are examined, and only their slot 0. Any
                    // other block, or a ground storage whose slot 0 is empty, skips the cipher
                    // edit and falls through to placing a block.
                    if (byEntity.World.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityGroundStorage be)
                    {

                        if (!be.Inventory[0].Empty)
                        {
                            ItemStack itemStack = be.Inventory[0].Itemstack;
                            string itemstackCode = itemStack.Collectible.Code.Path;

                            // The cipher edit applies to stacks whose path contains
                            // "spellcipherempty-" plus either "-tier2-" or "-tier3-". Any other
                            // stack in slot 0 falls through to placement.
                            if (itemstackCode.Contains("spellcipherempty-"))
                            {
                                if (itemstackCode.Contains("-tier2-") || itemstackCode.Contains("-tier3-"))
                                {
                                    // Tier 3 is checked last, so a path holding both markers
                                    // counts as tier 3 and costs the tier 3 amount.
                                    int tier = 0;
                                    if (itemstackCode.Contains("-tier2-"))
                                    {
                                        tier = 2;
                                    }
                                    if (itemstackCode.Contains("-tier3-"))
                                    {
                                        tier = 3;
                                    }

                                    // A path containing "-none" has no school yet and takes one
                                    // from the attunement core, paying mana. Any other path goes
                                    // to the else branch, which erases the school at no cost.
                                    if (itemstackCode.Contains("-none"))
                                    {
                                        //If None, see if player has a "AttunementCore" equipped with a "valid" school of magic set. A valid school of magic will consume mana.
                                        IInventory inventory = entityPlayer.Player.InventoryManager.GetOwnInventory("character");
                                        // Slot 7 of the character inventory holds the attunement
                                        // core. When it is empty the player gets the message, and
                                        // the method returns with no base call and handling
                                        // unchanged.
                                        if (inventory[7].Empty)
                                        {
                                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-requiresanattunementcoretobeequip");
                                            return;
                                        }

                                        // Read only after the emptiness check, so stack holds an
                                        // item here.
                                        ItemSlot slot = inventory[7]; //Attunement Core Slot
                                        ItemStack stack = slot.Itemstack;
                                        CollectibleObject collectible = stack.Collectible;
                                        AssetLocation code = collectible.Code;
                                        string codePath = code.Path;

                                        if (collectible != null && code != null && codePath != null)
                                        {
                                            // The core must come from the dravolor domain
                                            // and have "attunementcore-" in its path. Any other
                                            // item in that slot gives the same message as an empty
                                            // slot.
                                            if (code.Domain.Equals("dravolor") && codePath.Contains("attunementcore-"))
                                            {
                                                // Starts as the cipher's code with its school
                                                // variant set to none, and is replaced only when the
                                                // core names one of the four schools.
                                                AssetLocation assetresearchtopicId = itemStack.Collectible.CodeWithVariant("school", "none");
                                                
                                                bool result = false;
                                                bool casterroleresult = false;

                                                // Schools are tested in the order evocation,
                                                // alteration, incantation, conjuration, each by
                                                // looking for a dash followed by the enum name in
                                                // the core path; the first match wins. A core path
                                                // such as attunementcore-evocation gives the
                                                // evocation variant of the cipher.
                                                if (codePath.Contains("-" + ESpellSchool.evocation.ToString()))
                                                {
                                                    assetresearchtopicId = itemStack.Collectible.CodeWithVariant("school", ESpellSchool.evocation.ToString());
                                                    result = true;
                                                }
                                                else if (codePath.Contains("-" + ESpellSchool.alteration.ToString()))
                                                {
                                                    assetresearchtopicId = itemStack.Collectible.CodeWithVariant("school", ESpellSchool.alteration.ToString());
                                                    result = true;
                                                }
                                                else if (codePath.Contains("-" + ESpellSchool.incantation.ToString()))
                                                {
                                                    assetresearchtopicId = itemStack.Collectible.CodeWithVariant("school", ESpellSchool.incantation.ToString());
                                                    result = true;
                                                }
                                                else if (codePath.Contains("-" + ESpellSchool.conjuration.ToString()))
                                                {
                                                    assetresearchtopicId = itemStack.Collectible.CodeWithVariant("school", ESpellSchool.conjuration.ToString());
                                                    result = true;
                                                }
                                                
                                                // A core that names none of the four schools gets
                                                // the same message as a missing core.
                                                if(result == false)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-requiresanattunementcoretobeequip");
                                                    return;
                                                }

                                                //Check if entity has the amount of currentMana to do this.
                                                int cost = 0;
                                                // At this point tier is 2 or 3, so cost always takes
                                                // one of the two property values.
                                                if (tier == 2)
                                                {
                                                    cost = SpellCipherManaCostTier2;
                                                }
                                                if (tier == 3)
                                                {
                                                    cost = SpellCipherManaCostTier3;
                                                }

                                                // Compared with the player's current mana in the
                                                // watched int, which defaults to 0. For tier 2 with
                                                // 50 mana the check passes, since 50 <= 50. With 49
                                                // mana it fails, and the failure message carries the
                                                // text 50.
                                                if(cost <= entityPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0)) 
                                                {
                                                    casterroleresult = true;
                                                }

                                                // On failure the method returns before any swap
                                                // request, success message or mana request is sent.
                                                if (casterroleresult == false)
                                                {
                                                    RMHelpers.SendPacketPlayerMessageWithVariable(byEntity.World, "msg-world-creationfailedinsufficientmanawithattribute", cost.ToString());
                                                    return;
                                                }

                                                // The message is chosen from the new code: a path
                                                // that still contains "-none" reports the school as
                                                // erased, and any other path reports it as changed.
                                                if (assetresearchtopicId.Path.Contains("-none"))
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcipherschoolhasbeenerased");
                                                }
                                                else
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcipherschoolhasbeenchanged");
                                                }
                                                // The school change is done by asking for the stack
                                                // in ground storage slot 0 to be swapped for the
                                                // item with this path in the dravolor domain.
                                                // The code itself never edits the inventory.
                                                RMHelpers.SendPacketSwapInventoryInGroundStorageBlockEntity(byEntity.World, "dravolor", assetresearchtopicId.Path, 0, blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z);
                                                // Order of requests: the message first, then the
                                                // swap, then handling is set to PreventDefault, then
                                                // the mana request, and finally the base call.
                                                handling = EnumHandHandling.PreventDefault;
                                                // The check above only read the mana value; this
                                                // packet is the one step here that asks for cost
                                                // mana to be taken.
                                                RMHelpers.SendPacketPlayerManaConsumed(byEntity.World, cost);
                                                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                                return;
                                            }
                                            else
                                            {
                                                // Reached when slot 7 holds something other than a
                                                // dravolor item whose path contains
                                                // "attunementcore-".
                                                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-requiresanattunementcoretobeequip");
                                                return;
                                            }
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        // The cipher already has a school, so it is set back to
                                        // none with no core check and no mana cost. The erased
                                        // message follows the swap request.
                                        AssetLocation assetresearchtopicId = itemStack.Collectible.CodeWithVariant("school", "none");
                                        RMHelpers.SendPacketSwapInventoryInGroundStorageBlockEntity(byEntity.World, "dravolor", assetresearchtopicId.Path, 0, blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z);
                                        handling = EnumHandHandling.PreventDefault;
                                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcipherschoolhasbeenerased");
                                        base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Fallback block. Each mode from 0 to 17 overwrites it below, so it is placed only
            // when toolMode lies outside 0 to 17; for example, a stored value of 20 places the
            // normal rune block.
            Block BlockSkill = byEntity.World.GetBlock(new AssetLocation("dravolor:magicruneblock-normal"));
            // Reads 0 when the stack has never had a mode set, the same default that GetToolMode
            // uses, so the entry shown as selected is the one placed.
            int toolMode = itemslot.Itemstack.Attributes.GetInt("toolMode", 0);
            // Mode 0 on a chalk whose path contains "temporal" looks up the temporal rune block by
            // code; otherwise it uses BlockSkill0 as resolved in OnLoaded.
            if (toolMode == 0)
            {
                BlockSkill = BlockSkill0;

                if (itemslot.Itemstack.Collectible.Code.Path.Contains("temporal"))
                {
                    BlockSkill = byEntity.World.GetBlock(new AssetLocation("dravolor:magicruneblock-temporal"));
                }
            }
            // At most one of these tests matches, since each compares toolMode with a different
            // number.
            if (toolMode == 1)
            {
                BlockSkill = BlockSkill1;
            }
            if (toolMode == 2)
            {
                BlockSkill = BlockSkill2;
            }
            if (toolMode == 3)
            {
                BlockSkill = BlockSkill3;
            }
            if (toolMode == 4)
            {
                BlockSkill = BlockSkill4;
            }
            if (toolMode == 5)
            {
                BlockSkill = BlockSkill5;
            }
            if (toolMode == 6)
            {
                BlockSkill = BlockSkill6;
            }
            if (toolMode == 7)
            {
                BlockSkill = BlockSkill7;
            }
            if (toolMode == 8)
            {
                BlockSkill = BlockSkill8;
            }
            if (toolMode == 9)
            {
                BlockSkill = BlockSkill9;
            }
            if (toolMode == 10)
            {
                BlockSkill = BlockSkill10;
            }
            if (toolMode == 11)
            {
                BlockSkill = BlockSkill11;
            }
            if (toolMode == 12)
            {
                BlockSkill = BlockSkill12;
            }
            if (toolMode == 13)
            {
                BlockSkill = BlockSkill13;
            }
            if (toolMode == 14)
            {
                BlockSkill = BlockSkill14;
            }
            if (toolMode == 15)
            {
                BlockSkill = BlockSkill15;
            }
            if (toolMode == 16)
            {
                BlockSkill = BlockSkill16;
            }
            if (toolMode == 17)
            {
                BlockSkill = BlockSkill17;
            }

            // Sneaking skips placement after the mode has been read; base runs and handling stays
            // as it was.
            if (byEntity.Controls.ShiftKey)
            {
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }


            // A null block places nothing and leaves handling unchanged.
            if (BlockSkill != null)
            {
                IPlayer byPlayer = null;
                // byEntity is an EntityPlayer here because of the check at the start of the
                // method, so the player is looked up by its uid.
                if (byEntity is EntityPlayer) byPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);

                // The placement target is the block above the clicked one; clicking a block at Y
                // 64 places at Y 65.
                blockSel = blockSel.Clone();
                blockSel.Position.Up();  //Raises it by 1

                // Passed to TryPlaceBlock by reference, which may set it; it starts empty.
                string failureCode = "";
                // The chalk's own stack is passed as the held stack, while BlockSkill decides what
                // is placed.
                bool canplaceBlock = BlockSkill.TryPlaceBlock(api.World, byPlayer, itemslot.Itemstack, blockSel, ref failureCode);

                // On failure nothing is consumed and no sound plays; the only feedback is the
                // client-side error below.
                if (!canplaceBlock)
                {
                    ICoreClientAPI capi = api as ICoreClientAPI;
                    // Errors are shown only on the client, and a code of "__ignore__" is not
                    // shown. The text comes from the lang key "placefailure-" followed by the
                    // code.
                    if (capi != null && failureCode != null && failureCode != "__ignore__")
                    {
                        capi.TriggerIngameError(this, failureCode, Lang.Get("placefailure-" + failureCode));
                    }
                }
                else
                {
                    // Plays the dirt sound over the centre of the placed block: x and z are offset
                    // by 0.5, and y is taken from InternalY.
                    byEntity.World.PlaySoundAt(new AssetLocation("sounds/block/dirt1"), blockSel.Position.X + 0.5f, blockSel.Position.InternalY, blockSel.Position.Z + 0.5f, byPlayer);
                    // Only a client player gets the first-person animation; elsewhere the cast
                    // yields null and the call is skipped.
                    IClientPlayer cltP = (byEntity as EntityPlayer)?.Player as IClientPlayer;
                    cltP?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);

                    // Anyone not in creative mode wears the chalk by the default damage amount. A
                    // null player also takes this path, since null differs from Creative.
                    // MarkDirty flags the slot so the change is sent on.
                    if (byPlayer?.WorldData?.CurrentGameMode != EnumGameMode.Creative)
                    {
                        itemslot.Itemstack.Item.DamageItem(byEntity.World, byEntity, itemslot);
                        itemslot.MarkDirty();
                    }
                }
                
                // Set whenever a block was resolved, whether or not placement succeeded.
                handling = EnumHandHandling.PreventDefault;
            }

        }

        /// <summary>
        /// Returns the array built in OnLoaded, which is shared with other chalks of the same
        /// variant through the cache.
        /// </summary>
        public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel)
        {
            // The slot, player and selection are not consulted, so every chalk of a variant shows
            // the same menu whatever it targets.
            return ToolModes;
        }

        /// <summary>
        /// Clamps only from above: with eighteen modes, a stored 25 reads as 17. A stack without
        /// the attribute reads as 0. OnHeldInteractStart reads the raw attribute instead of calling
        /// this method.
        /// </summary>
        public override int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            return Math.Min(ToolModes.Length-1, slot.Itemstack.Attributes.GetInt("toolMode"));
        }

        public override void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode)
        {
            // Stores the index picked in the dialog as it is, with no range check; GetToolMode and
            // OnHeldInteractStart both read this key.
            slot.Itemstack.Attributes.SetInt("toolMode", toolMode);
        }

        public override void OnUnloaded(ICoreAPI api)
        {
            // Disposes every menu entry, skipping null entries and a null array. The array comes
            // from the object cache, so these are the same entries that other chalks of the
            // variant point to.
            for (int i = 0; ToolModes != null && i < ToolModes.Length; i++) ToolModes[i]?.Dispose();
            
        }

        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            // Each call sends the basic rituals achievement packet through the world and then
            // returns false.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementbasicrituals.ToString(), true);
            return false;
        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // When an entity collects the chalk, the same achievement is sent from the server for
            // that entity.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementbasicrituals.ToString(), true);
        }
    }
}
