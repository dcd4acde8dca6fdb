/*
 * Keeps a pedestal linked to an oculus core and shows that core's synthesis state on the pedestal.
 * It renders the core's next ingredient and spell cipher as floating meshes, and it builds a hover
 * tooltip from the core's power status, recipe and essence needs. The link is a stored position,
 * not a reference: ConnectedOculusCorePos is saved in the tree attributes, and each method looks
 * the core up again through the block accessor, treating a missing core block entity as no link.
 * On the client, timers, slot changes and loading call GenInventoryMesh and GenInventoryCipherMesh
 * to rebuild plane0 and plane1, which OnTesselation then hands to the chunk mesher. A shift
 * right-click resets the linked core and drops its contents, and breaking the pedestal clears the
 * core's link back to it.
 */
using System;
using dravolor.src.common.block.station;
using dravolor.src.common.item;
using dravolor.src.common.item.spell;
using dravolor.src.common.item.tool;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.station
{
    /// <summary>
    /// Pedestal block entity that reads its state mostly from the linked
    /// BlockEntityStationOculusCoreRM. Apart from the link position and its own inventory, it holds
    /// little of the synthesis state itself.
    /// </summary>
    public class BlockEntityStationOculusPedestalRM : BEMSEssenceConsumerRM
    {
        public static string NAME { get; } = "BlockEntityStationOculusPedestalRM";
        #region Meshdata/Variables
        /// <summary>
        /// Mesh of the core's next recipe ingredient, built by GenInventoryMesh. It is null until
        /// first built and is later cleared rather than nulled when nothing should show, so
        /// OnTesselation still adds it.
        /// </summary>
        MeshData plane0;
        /// <summary>
        /// Mesh of the spell cipher in the core's first slot, built by GenInventoryCipherMesh and
        /// added to the mesher after plane0.
        /// </summary>
        MeshData plane1;
        #endregion
        #region STATIC TEXT Variables
        /// <summary>
        /// Prefix for the inventory ID. Initialize appends the block coordinates to it so that each
        /// pedestal's inventory gets a distinct ID.
        /// </summary>
        protected string OculusInventoryIDTextOnly { get; } = "blockentity-oculus-pedestalinventoryid_rm";
        /// <summary>
        /// This and the following keys name the tree attributes that ToTreeAttributes writes the
        /// matching state properties under. Renaming one changes the saved format, so worlds saved
        /// earlier would no longer supply that value under the new key.
        /// </summary>
        protected string OculusStoredManaCurrentTextOnly { get; } = "blockentity-oculus-storedmanacurrent_rm";
        protected string OculusStoredManaMaxTextOnly { get; } = "blockentity-oculus-storedmanamax_rm";
        protected string OculusPoweredOnTextOnly { get; } = "blockentity-oculus-poweredon_rm";
        protected string OculusInputItemCostTextOnly { get; } = "blockentity-oculus-inputitemcost_rm";
        protected string OculusInputItemProcessingTimeTextOnly { get; } = "blockentity-oculus-inputitemprocessingtime_rm";
        protected string OculusInputItemProcessCounterTextOnly { get; } = "blockentity-oculus-inputitemprocesscounter_rm";
        protected string OculusSelectedTierToCraftTextOnly { get; } = "blockentity-oculus-selectedtiertocraft_rm";
        protected string OculusProcessingTimeCurrentTextOnly { get; } = "blockentity-oculus-processingtime-current_rm";
        protected string OculusProcessingTimeMaxTextOnly { get; } = "blockentity-oculus-processingtime-max_rm";
        #endregion
        #region Inventory Variables
        /// <summary>
        /// Exposes the generic inventory built in the constructor to the base class and to the
        /// inventory system.
        /// </summary>
        public override InventoryBase Inventory => inventory;
        /// <summary>
        /// Class name the inventory system uses for this container.
        /// </summary>
        public override string InventoryClassName => "StationOculusContents";
        /// <summary>
        /// Dialog title, translated through Lang at each read.
        /// </summary>
        public virtual string DialogTitle => Lang.Get("Oculus");
        /// <summary>
        /// Slot index the constructor's slot factory compares against.
        /// </summary>
        public int SlotInput = 0;
        public int ItemCostInput1 = 4;
        public int ItemCostInput2 = 4;
        public int ItemCostFuel = 8;
        #endregion
        #region Variables
        /// <summary>
        /// Reset to 0 in Initialize each time the block entity is initialized.
        /// </summary>
        int counterrotate
        {
            get;
            set;
        }
        /// <summary>
        /// Set to 1 in the constructor.
        /// </summary>
        public int BaseTick
        {
            get;
            set;
        }
        /// <summary>
        /// Saved by ToTreeAttributes under OculusPoweredOnTextOnly.
        /// </summary>
        public bool AltarBlockPoweredOn
        {
            get;
            set;
        }
        public float StoredManaCurrent
        {
            get;
            set;
        }
        public float StoredManaMax
        {
            get;
            set;
        }
        public float InputItemCost
        {
            get;
            set;
        }
        public float InputItemProcessingTime
        {
            get;
            set;
        }
        public float InputItemProcessCounter
        {
            get;
            set;
        }
        public ItemStack OutputItemResult
        {
            get;
            set;
        }
        public int SelectedTierToCraft
        {
            get;
            set;
        }
        public float ProcessingTimeCurrent
        {
            get;
            set;
        }
        public float ProcessingTimeMax
        {
            get;
            set;
        }
        public long lastOwnPlayerCollideMs
        {
            get; 
            private set;
        }
        /// <summary>
        /// Overwritten with the world's elapsed milliseconds on every OnInfusionTick, on both
        /// client and server.
        /// </summary>
        public long lastEntityCollideMs
        {
            get; 
            private set;
        }
        /// <summary>
        /// Position of the linked oculus core; null means not linked. Most methods here resolve it
        /// to a block entity and skip their work when the lookup does not yield a core. It is saved
        /// and loaded with the tree attributes.
        /// </summary>
        public Vec3i ConnectedOculusCorePos
        {
            get; 
            set;
        }
        /// <summary>
        /// Listener ID of the one-shot mesh refresh, kept so OnRefreshMeshTick can unregister
        /// itself after its first run.
        /// </summary>
        public long refreshmeshListenerId
        {
            get; 
            set;
        }
        #endregion Tick Variables
        /// <summary>
        /// Builds the four-slot inventory and subscribes to its events before Initialize runs. Api
        /// is still unset at this point, so nothing here may touch the world.
        /// </summary>
        public BlockEntityStationOculusPedestalRM() : base()
        {
            //GameTick
            MaxSlots = 4;
            BaseTick = 1;
            // Both branches of the slot factory return a plain ItemSlot, so all four slots behave
            // the same regardless of SlotInput.
            inventory = new InventoryGeneric(MaxSlots, null, null, delegate (int id, InventoryGeneric self)
                {
                    if (id == SlotInput)
                    {
                        return new ItemSlot(self);
                    }
                    return new ItemSlot(self);
                });
                // Any change to a slot runs OnSlotModified, which refreshes the meshes and marks
                // the chunk as modified.
                inventory.SlotModified += this.OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }
        /// <summary>
        /// Sets up the inventory ID, tick listeners, client-side particles and sound, then builds
        /// the meshes once. base.Initialize runs first so that Api and Pos are available to the
        /// steps that follow.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // The inventory needs the block position before LateInitialize so that it is tied to
            // this pedestal.
            inventory.Pos = Pos;
            // For a pedestal at 10, 5, 20 the ID becomes
            // "blockentity-oculus-pedestalinventoryid_rm-10/5/20".
            inventory.LateInitialize(OculusInventoryIDTextOnly + "-" + Pos.X.ToString() + "/" + Pos.Y.ToString() + "/" + Pos.Z.ToString(), api);
            counterrotate = 0;

            // OnInfusionTick runs every 1000 ms starting right away, and On1000msTick runs every
            // 1000 ms after a 1000 ms initial delay. Both are registered on both sides, and each
            // of them checks the side itself.
            RegisterGameTickListener(OnInfusionTick, 1000, 0);
            RegisterGameTickListener(On1000msTick, 1000, (1000));
            // Fires once, 250 ms after initialization, to rebuild the meshes when the core is more
            // likely to be loaded, then unregisters itself using this ID.
            refreshmeshListenerId = RegisterGameTickListener(OnRefreshMeshTick, 1000, (250));

            if (api.World.Side.IsClient())
            {
                // Particles exist only on the client. Server-side code must not assume ParticlesRM
                // is set.
                ParticlesRM = new ParticleSystemRM();
                ParticlesRM.InitEntityParticles();
            }

            if (api.World.Side == EnumAppSide.Client)
            {
                // Loads a looping positional sound at half volume with a range of 2 blocks. It is
                // only loaded here, not started.
                translocatingSound = ((api as ICoreClientAPI).World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:sounds/effect/translocate-active.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f(),
                    RelativePosition = false,
                    DisposeOnFinish = false,
                    Volume = 0.5f,
                    Range = 2
                }));
            }
            // On the server, or while ConnectedOculusCorePos is still null, both mesh builders
            // return at once, so this call only has an effect on a client with a stored link.
            GenInventoryMesh();
            GenInventoryCipherMesh();
        }
        /// <summary>
        /// Builds the hover text. Players without the magic flag see only one line. Otherwise the
        /// text shows the connection count, optionally the linked positions, and a status section
        /// driven by the core's PowerStatus string, then the essence requirements and a footer.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, System.Text.StringBuilder dsc)
        {
            // A missing attribute and a false value both give the same message. The attribute is
            // checked for presence before GetBool reads it.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            else if (!forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            else
            {
                //Display counts (Conenected things)
                base.GetBlockInfo(forPlayer, dsc);
                // Without a stored core position, only the base info and the no-core line are
                // printed.
                if (ConnectedOculusCorePos != null)
                {
                    // The core is looked up on each call. If no core block entity stands at the
                    // stored position, nothing beyond the base info is added.
                    BlockEntityStationOculusCoreRM bec = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                    if (bec != null)
                    {
                        // Counts which of the core's two links are set, giving 0 to 2. With both
                        // set, the count is 2 and the line gets the "full" suffix.
                        int playerConnectedTo = 0;
                        if (bec.ConnectedEssenceProviderPos != null)
                        {
                            playerConnectedTo += 1;
                        }
                        if (bec.ConnectedOculusPedestalPos != null)
                        {
                            playerConnectedTo += 1;
                        }
                        if (playerConnectedTo >= 2)
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + playerConnectedTo + " " + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
                        }
                        else
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + " " + playerConnectedTo);
                        }
                        dsc.AppendLine("================================");
                        // Holding sneak adds the name, distance and map-relative position of the
                        // core and of its essence provider.
                        if (forPlayer.Entity.Controls.Sneak)
                        {
                            if (ConnectedOculusCorePos != null)
                            {
                                AddLeylineInfoToInfoBox(ConnectedOculusCorePos, dsc);
                            }
                            else
                            {
                                dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-nogatewaycore"));
                            }
                            if (bec.ConnectedEssenceProviderPos != null)
                            {
                                // This passes the core's ConnectedEssenceProviderPos that was
                                // just null-checked.
                                // AddLeylineInfoToInfoBox skips null, so a null here prints
                                // nothing.
                                AddLeylineInfoToInfoBox(bec.ConnectedEssenceProviderPos, dsc);
                            }
                            else
                            {
                                dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-noessencegenerator"));
                            }
                            if (ConnectedOculusCorePos != null || ConnectedEssenceProviderPos != null)
                            {
                                dsc.AppendLine("================================");
                            }
                        }
                    }
                    if (bec != null)
                    {
                        // PowerStatus is stored as a string, so each state is matched against the
                        // enum member's name.
                        if (bec.PowerStatus.Equals(EOculusCorePowerStatus.incomplete.ToString()))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-incomplete"));
                        }
                        else if (bec.PowerStatus.Equals(EOculusCorePowerStatus.off.ToString()))
                        {
                            // This dot animation is repeated throughout the method. The array
                            // holds one, two and three dots, and the index is the elapsed whole
                            // seconds mod 3, so at 4500 ms it is 4 % 3 = 1 and two dots show.
                            string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-idle") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-idle") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-idle") + "..." };
                            dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                            dsc.AppendLine("<font color=\"#eaa0ff\">Throw in a spell cipher to start synthesis.</font>");
                            dsc.AppendLine("================================");
                        }
                        else if (bec.PowerStatus.Equals(EOculusCorePowerStatus.on.ToString()))
                        {
                            // The next ingredient code is tried as an item first, and the block
                            // branch below runs only if no item has that code. If neither
                            // resolves, the "on" state prints nothing in this section.
                            if (Api.World.GetItem(new AssetLocation(bec.NextIngredientInRecipe)) != null)
                            {
                                //Chaotic recipe
                                if (!forPlayer.Entity.Controls.Sneak)
                                {
                                    // Any wrong item given to the core forces the chaotic label,
                                    // whatever the tier gap.
                                    if (bec.WrongItemCounter > 0)
                                    {
                                        string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + "..." };
                                        dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                        dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                        dsc.AppendLine("================================");
                                    }
                                    else
                                    {
                                        // The label follows how far the recipe tier exceeds the
                                        // tier cap. With recipe tier 4 and cap 1 the gap is 3,
                                        // which gives chaotic; a gap of 2 gives volatile, 1 gives
                                        // unreliable, and no gap gives stable.
                                        if (bec.RunestoneTierCaps < bec.RunestoneTierRecipe)
                                        {
                                            int result = bec.RunestoneTierRecipe - bec.RunestoneTierCaps;
                                            if (result >= 3)
                                            {
                                                string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + "..." };
                                                dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                                dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                                dsc.AppendLine("================================");
                                            }
                                            else if (result >= 2)
                                            {
                                                string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-volatile") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-volatile") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-volatile") + "..." };
                                                dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                                dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                                dsc.AppendLine("================================");
                                            }
                                            else if (result >= 1)
                                            {
                                                string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-unreliable") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-unreliable") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-unreliable") + "..." };
                                                dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                                dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                                dsc.AppendLine("================================");
                                            }
                                        }
                                        else
                                        {
                                            string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-stable") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-stable") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-stable") + "..." };
                                            dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                            dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                            dsc.AppendLine("================================");
                                        }
                                    }
                                }
                                // The recipe is named after the stack in the core's first slot.
                                if (!bec.Inventory[0].Empty)
                                {
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-recipe") + " <font color=\"#99c9f9\">" + bec.Inventory[0].Itemstack.GetName() + "</font>");
                                    dsc.AppendLine("================================");
                                }
                                if (forPlayer.Entity.Controls.Sneak)
                                {
                                    if (!bec.inventory[0].Empty)
                                    {
                                        // The recipe key is the second code part of the item in
                                        // the core's first slot, used as the index into
                                        // DravoLor.OculusRecipes.
                                        OculusRecipes recipeByName = DravoLor.OculusRecipes[bec.inventory[0].Itemstack.Collectible.FirstCodePart(1)];
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-ingredientlist"));
                                        // Ingredients are listed in ESynthesisRecipeSlot
                                        // declaration order, and slots the recipe does not define
                                        // are skipped.
                                        foreach (ESynthesisRecipeSlot value in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                                        {
                                            if (recipeByName != null && recipeByName.IngredientItems.ContainsKey(value.ToString()))
                                            {
                                                AssetLocation tempag = recipeByName.IngredientItems[value.ToString()];
                                                int tempnum = recipeByName.IngredientAmounts[value.ToString()];
                                                // The item and block lookups are independent. If a
                                                // code resolved as both, the ingredient would be
                                                // listed twice.
                                                if (Api.World.GetItem(tempag) != null)
                                                {
                                                    dsc.AppendLine("<font color=\"#99c9f9\">• " + new ItemStack(Api.World.GetItem(tempag), tempnum).GetName() + " x" + new ItemStack(Api.World.GetItem(tempag), tempnum).StackSize + "</font>");
                                                }
                                                if (Api.World.GetBlock(tempag) != null)
                                                {
                                                    dsc.AppendLine("<font color=\"#99c9f9\">• " + new ItemStack(Api.World.GetBlock(tempag), tempnum).GetName() + " x" + new ItemStack(Api.World.GetBlock(tempag), tempnum).StackSize + "</font>");
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without sneak, only the single next ingredient is shown,
                                    // with its stack size fixed at 1.
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-nextingredient"));
                                    dsc.AppendLine("<font color=\"#99c9f9\">    • " + new ItemStack(Api.World.GetItem(new AssetLocation(bec.NextIngredientInRecipe)), 1).GetName() + "</font>");
                                }
                                dsc.AppendLine("================================");
                            }
                            else if (Api.World.GetBlock(new AssetLocation(bec.NextIngredientInRecipe)) != null)
                            {
                                if (!forPlayer.Entity.Controls.Sneak)
                                {
                                    //Chaotic recipe
                                    if (bec.WrongItemCounter > 0)
                                    {
                                        string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + "..." };
                                        dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                        dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                        dsc.AppendLine("================================");
                                    }
                                    else
                                    {
                                        if (bec.RunestoneTierCaps < bec.RunestoneTierRecipe)
                                        {
                                            int result = bec.RunestoneTierRecipe - bec.RunestoneTierCaps;
                                            if (result >= 3)
                                            {
                                                string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-chaotic") + "..." };
                                                dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                                dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                                dsc.AppendLine("================================");
                                            }
                                            else if (result >= 2)
                                            {
                                                string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-volatile") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-volatile") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-volatile") + "..." };
                                                dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                                dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                                dsc.AppendLine("================================");
                                            }
                                            else if (result >= 1)
                                            {
                                                string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-unreliable") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-unreliable") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-unreliable") + "..." };
                                                dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                                dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                                dsc.AppendLine("================================");
                                            }
                                        }
                                        else
                                        {
                                            string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-stable") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-stable") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-stable") + "..." };
                                            dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                                            dsc.AppendLine("<font color=\"#eaa0ff\">Creating a grimoire via synthesis.</font>");
                                            dsc.AppendLine("================================");
                                        }
                                    }
                                }
                                if (!bec.Inventory[0].Empty)
                                {
                                    // Unlike the item branch, this heading prints the recipe
                                    // stack's name on its own line.
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-recipe"));
                                    dsc.AppendLine("<font color=\"#99c9f9\">    • " + bec.Inventory[0].Itemstack.GetName() + "</font>");
                                    dsc.AppendLine("================================");
                                }
                                // Blank spacer line between the recipe and the ingredient list.
                                dsc.AppendLine(" ");
                                if (forPlayer.Entity.Controls.Sneak)
                                {
                                    if (!bec.inventory[0].Empty)
                                    {
                                        OculusRecipes recipeByName = DravoLor.OculusRecipes[bec.inventory[0].Itemstack.Collectible.FirstCodePart(1)];
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-ingredientlist"));
                                        foreach (ESynthesisRecipeSlot value in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                                        {
                                            if (recipeByName != null && recipeByName.IngredientItems.ContainsKey(value.ToString()))
                                            {
                                                AssetLocation tempag = recipeByName.IngredientItems[value.ToString()];
                                                int tempnum = recipeByName.IngredientAmounts[value.ToString()];
                                                if (Api.World.GetItem(tempag) != null)
                                                {
                                                    dsc.AppendLine("<font color=\"#99c9f9\">• " + new ItemStack(Api.World.GetItem(tempag), tempnum).GetName() + " x" + new ItemStack(Api.World.GetItem(tempag), tempnum).StackSize + "</font>");
                                                }
                                                if (Api.World.GetBlock(tempag) != null)
                                                {
                                                    dsc.AppendLine("<font color=\"#99c9f9\">• " + new ItemStack(Api.World.GetBlock(tempag), tempnum).GetName() + " x" + new ItemStack(Api.World.GetBlock(tempag), tempnum).StackSize + "</font>");
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-nextingredient"));
                                    // The next ingredient is resolved as a block here, matching
                                    // the condition that chose this branch.
                                    dsc.AppendLine("<font color=\"#99c9f9\">    • " + new ItemStack(Api.World.GetBlock(new AssetLocation(bec.NextIngredientInRecipe)), 1).GetName() + "</font>");
                                }
                                dsc.AppendLine("================================");
                            }
                        }

                        ////////////////////
                        ////////////////////
                        //REQUIRED ESSENCE
                        ////////////////////
                        ////////////////////
                        int essencenn = 0;
                        int essencelight = 0;
                        int essencedark = 0;
                        int essencetotal = 0;
                        // Each positive amount overwrites essencetotal in neutral, light, dark
                        // order, so the last positive one is kept. For example, neutral 5 and dark
                        // 3 leave it at 3.
                        if (bec.RequireEssenceNeutralAmount > 0)
                        {
                            essencenn = bec.RequireEssenceNeutralAmount;
                            essencetotal = bec.RequireEssenceNeutralAmount;
                        }
                        if (bec.RequireEssenceLightAmount > 0)
                        {
                            essencelight = bec.RequireEssenceLightAmount;
                            essencetotal = bec.RequireEssenceLightAmount;
                        }
                        if (bec.RequireEssenceDarkAmount > 0)
                        {
                            essencedark = bec.RequireEssenceDarkAmount;
                            essencetotal = bec.RequireEssenceDarkAmount;
                        }
                        // Each onrequires status prints the same synthesizing header and recipe
                        // line, then the amount of its own essence type and a line about the
                        // linked essence provider.
                        if (bec.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
                        {
                            if (bec.RequireEssenceNeutralAmount > 0)
                            {
                                essencenn = bec.RequireEssenceNeutralAmount;
                            }
                            string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + "..." };
                            dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                            dsc.AppendLine("<font color=\"#eaa0ff\">Finalizing grimoire synthesis.</font>");
                            dsc.AppendLine("================================");
                            if (!bec.Inventory[0].Empty)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-recipe") + " <font color=\"#99c9f9\">" + bec.Inventory[0].Itemstack.GetName() + "</font>");
                                dsc.AppendLine("================================");
                            }
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-requiredessence") + " <font color=\"#99c9f9\">" + essencenn + " " + Lang.Get("dravolor:tooltip-block-oculuspedestal-requiredessenceneutral") + "</font>");
                            dsc.AppendLine("================================");
                            // The message for a missing provider names the provider kind this
                            // essence type needs. The light and dark branches use their own keys.
                            if (bec.ConnectedEssenceProviderPos == null)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-noobeliskconnected"));
                            }
                            else
                            {
                                // If the core points at a position without an essence nexus, the
                                // transmutation prompt is shown instead of a provider message.
                                BlockEntityStationEssenceNexusRM beer = Api.World.BlockAccessor.GetBlockEntity(bec.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                                if (beer != null)
                                {
                                    // The provider message depends on the neutral requirement
                                    // here. With no neutral essence required, the nolacrima line
                                    // always shows.
                                    if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()) && essencenn > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-casttransmutationonthisblock"));
                                    }
                                    else if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()) && essencenn > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexuswronglacrima"));
                                    }
                                    else if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()) && essencenn > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexuswronglacrima"));
                                    }
                                    else
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexusnolacrima"));
                                    }
                                }
                                else
                                {
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-casttransmutationonthisblock"));
                                }
                            }
                        }
                        // In this branch the light provider gets the transmutation prompt, neutral
                        // and dark get the wrong-lacrima message, and a zero light requirement
                        // gives the no-lacrima message.
                        if (bec.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
                        {
                            if (bec.RequireEssenceLightAmount > 0)
                            {
                                essencelight = bec.RequireEssenceLightAmount;
                            }
                            string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + "..." };
                            dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                            dsc.AppendLine("<font color=\"#eaa0ff\">Finalizing grimoire synthesis.</font>");
                            dsc.AppendLine("================================");
                            if (!bec.Inventory[0].Empty)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-recipe") + " <font color=\"#99c9f9\">" + bec.Inventory[0].Itemstack.GetName() + "</font>");
                                dsc.AppendLine("================================");
                            }
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-requiredessence") + " <font color=\"#99c9f9\">" + essencelight + " " + Lang.Get("dravolor:tooltip-block-oculuspedestal-requiredessencelight") + "</font>");
                            dsc.AppendLine("================================");
                            if (bec.ConnectedEssenceProviderPos == null)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-nocelestialprismconnected"));
                            }
                            else
                            {
                                BlockEntityStationEssenceNexusRM beer = Api.World.BlockAccessor.GetBlockEntity(bec.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                                if (beer != null)
                                {
                                    if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()) && essencelight > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexuswronglacrima"));
                                    }
                                    else if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()) && essencelight > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-casttransmutationonthisblock"));
                                    }
                                    else if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()) && essencelight > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexuswronglacrima"));
                                    }
                                    else
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexusnolacrima"));
                                    }
                                }
                                else
                                {
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-casttransmutationonthisblock"));
                                }
                            }
                        }
                        // In this branch the dark provider gets the transmutation prompt, neutral
                        // and light get the wrong-lacrima message, and a zero dark requirement
                        // gives the no-lacrima message.
                        if (bec.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
                        {
                            if (bec.RequireEssenceDarkAmount > 0)
                            {
                                essencedark = bec.RequireEssenceDarkAmount;
                            }
                            string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + "..." };
                            dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                            dsc.AppendLine("<font color=\"#eaa0ff\">Finalizing grimoire synthesis.</font>");
                            dsc.AppendLine("================================");
                            if (!bec.Inventory[0].Empty)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-recipe") + " <font color=\"#99c9f9\">" + bec.Inventory[0].Itemstack.GetName() + "</font>");
                                dsc.AppendLine("================================");
                            }
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-requiredessence") + " <font color=\"#99c9f9\">" + essencedark + " " + Lang.Get("dravolor:tooltip-block-oculuspedestal-requiredessencedark") + "</font>");
                            dsc.AppendLine("================================");
                            if (bec.ConnectedEssenceProviderPos == null)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-nodevouringvoidconnected"));
                            }
                            else
                            {
                                BlockEntityStationEssenceNexusRM beer = Api.World.BlockAccessor.GetBlockEntity(bec.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                                if (beer != null)
                                {
                                    if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()) && essencedark > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexuswronglacrima"));
                                    }
                                    else if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()) && essencedark > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexuswronglacrima"));
                                    }
                                    else if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()) && essencedark > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-casttransmutationonthisblock"));
                                    }
                                    else
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexusnolacrima"));
                                    }
                                }
                                else
                                {
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-casttransmutationonthisblock"));
                                }
                            }
                        }
                        // Any essence type is accepted in this state.
                        if (bec.PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
                        {
                            // A positive RequiredEssenceAmount replaces the value essencetotal
                            // picked up from the typed amounts above.
                            if (bec.RequiredEssenceAmount > 0)
                            {
                                essencetotal = bec.RequiredEssenceAmount;
                            }
                            string[] messages = { Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + ".", Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + "..", Lang.Get("dravolor:tooltip-block-oculuspedestal-statussynthesizing") + "..." };
                            dsc.AppendLine(messages[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
                            dsc.AppendLine("<font color=\"#eaa0ff\">Finalizing grimoire synthesis.</font>");
                            dsc.AppendLine("================================");
                            if (!bec.Inventory[0].Empty)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-recipe") + " <font color=\"#99c9f9\">" + bec.Inventory[0].Itemstack.GetName() + "</font>");
                                dsc.AppendLine("================================");
                            }
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-requiredessence") + " <font color=\"#99c9f9\">" + essencetotal + " " + Lang.Get("dravolor:tooltip-block-oculuspedestal-requiredessenceany") + "</font>");
                            dsc.AppendLine("================================");
                            if (bec.ConnectedEssenceProviderPos == null)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-noessencegeneratorconnected"));
                            }
                            else
                            {
                                BlockEntityStationEssenceNexusRM beer = Api.World.BlockAccessor.GetBlockEntity(bec.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                                if (beer != null)
                                {
                                    if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()) && essencelight > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexuswronglacrima"));
                                    }
                                    else if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()) && essencelight > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-casttransmutationonthisblock"));
                                    }
                                    else if (beer.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()) && essencelight > 0)
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexuswronglacrima"));
                                    }
                                    else
                                    {
                                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-essencenexusnolacrima"));
                                    }
                                }
                                else
                                {
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-casttransmutationonthisblock"));
                                }
                            }
                        }
                        // The two closing hint lines show only while not sneaking and only for
                        // states other than incomplete and off.
                        if (!forPlayer.Entity.Controls.Sneak)
                        {
                            if (!bec.PowerStatus.Equals(EOculusCorePowerStatus.incomplete.ToString()))
                            {
                                if (!bec.PowerStatus.Equals(EOculusCorePowerStatus.off.ToString()))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-message1"));
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-message2"));
                                }
                            }
                        }
                    }
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-oculuspedestal-nooculuscoredetected"));
                }
            }
        }
        /// <summary>
        /// Appends two lines for a linked block: its placed name with its distance from this
        /// pedestal, and its coordinates. A null position adds nothing.
        /// </summary>
        public void AddLeylineInfoToInfoBox(Vec3i posIn, System.Text.StringBuilder dsc)
        {
            if (posIn != null)
            {
                // The distance is rounded to one decimal. A block 3.162 blocks away shows as 3.2m.
                dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y, posIn.Z, 0)).GetPlacedBlockName(Api.World, new BlockPos(posIn.X, posIn.Y, posIn.Z, 0))) + " ]</font> " + Math.Round(posIn.DistanceTo(Pos.AsVec3i), 1) + "m");
                // X and Z are shown relative to the map centre. With MapSizeX 1024000, half is
                // 512000, so an absolute X of 512100 shows as 100; Y is shown unchanged.
                dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" + (posIn.X - (Api.World.BlockAccessor.MapSizeX / 2)) + ", " + posIn.Y + ", " + (posIn.Z - (Api.World.BlockAccessor.MapSizeZ / 2)) + "</font>");
            }
        }
        /// <summary>
        /// Restores the inventory and the core link, then rebuilds the meshes. The mesh builders
        /// return at once while Api is null, so on first load the rebuild waits for Initialize and
        /// the tick listeners.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // The inventory is read from the "inventory" subtree that ToTreeAttributes writes.
            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // Api is null when this runs before Initialize, and in that case the AfterBlocksLoaded
            // step is skipped.
            if (Api != null)
            {
                inventory.AfterBlocksLoaded(Api.World);
            }
            // Uses the same key ToTreeAttributes writes. If the key was not saved because the
            // pedestal was unlinked, the link is read from a missing entry.
            ConnectedOculusCorePos = TreeAttributeUtil.GetVec3i(tree, "blockentity-oculus-connectedoculus-blockpos_rm");
            GenInventoryMesh();
            GenInventoryCipherMesh();
        }
        /// <summary>
        /// Saves the inventory as a subtree, then each state property under its key constant, and
        /// writes the core position only when a link exists.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            ITreeAttribute invtree = new TreeAttribute();
            inventory.ToTreeAttributes(invtree);
            // The subtree is stored under "inventory", the key FromTreeAttributes reads.
            tree["inventory"] = invtree;
            tree.SetBool(OculusPoweredOnTextOnly, AltarBlockPoweredOn);
            tree.SetFloat(OculusStoredManaCurrentTextOnly, StoredManaCurrent);
            tree.SetFloat(OculusStoredManaMaxTextOnly, StoredManaMax);
            tree.SetFloat(OculusInputItemCostTextOnly, InputItemCost);
            tree.SetFloat(OculusInputItemProcessingTimeTextOnly, InputItemProcessingTime);
            tree.SetFloat(OculusInputItemProcessCounterTextOnly, InputItemProcessCounter);
            tree.SetInt(OculusSelectedTierToCraftTextOnly, SelectedTierToCraft);
            tree.SetFloat(OculusProcessingTimeCurrentTextOnly, ProcessingTimeCurrent);
            tree.SetFloat(OculusProcessingTimeMaxTextOnly, ProcessingTimeMax);
            if (ConnectedOculusCorePos != null)
            {
                TreeAttributeUtil.SetVec3i(tree, "blockentity-oculus-connectedoculus-blockpos_rm", ConnectedOculusCorePos);
            }
        }
        private void OnInvOpened(IPlayer player)
        {
        }
        /// <summary>
        /// Drops the dialog reference and marks the chunk as modified so the inventory change gets
        /// saved.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            invDialog?.Dispose();
            invDialog = null;
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }
        /// <summary>
        /// Runs on every slot change on either side. It refreshes the cached block, requests a
        /// client redraw only when running on the server, rebuilds the meshes, and marks the chunk
        /// as modified for saving.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            // Re-reads the block at Pos so that Block, which the cipher mesh uses for facing,
            // matches the world.
            base.Block = Api.World.BlockAccessor.GetBlock(Pos);
            MarkDirty(Api.Side == EnumAppSide.Server);
            GenInventoryMesh();
            GenInventoryCipherMesh();
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }
        public int getInventoryStackLimit()
        {
            // A fixed stack limit of 64.
            return 64;
        }
        /// <summary>
        /// Handles right-clicks. It rejects players without magic and lets resonator or
        /// spellcasting tools through unhandled. With a linked core, a shift-click resets the
        /// core's synthesis. It returns true only for that reset.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }
            // With a resonator or spellcasting tool in hand, the click is left unhandled here, so
            // nothing else in this method runs.
            if (!byPlayer.Entity.RightHandItemSlot.Empty)
            {
                if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
                {
                    if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM)
                    {
                        return false;
                    }
                    if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
                    {
                        return false;
                    }
                }
            }
            if (ConnectedOculusCorePos != null)
            {
                BlockEntityStationOculusCoreRM besc = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                if (besc != null)
                {
                    // Only a shift-click does anything with the linked core. A plain click on a
                    // linked pedestal falls through and returns false.
                    if (byPlayer.Entity.Controls.ShiftKey)
                    {
                        // The drop point starts at the core and is moved by the core's facing
                        // suffix. For a north-facing core at 100, 60, 100 it becomes 100, 57, 102,
                        // and items drop at the block centre 100.5, 57.5, 102.5.
                        BlockPos dropPos = besc.Pos.AddCopy(0, 0, 0);
                        if (besc.Block.LastCodePart().Equals("north"))
                        {
                            dropPos = besc.Pos.AddCopy(0, -3, 2);
                        }
                        if (besc.Block.LastCodePart().Equals("south"))
                        {
                            dropPos = besc.Pos.AddCopy(0, -3, -2);
                        }
                        if (besc.Block.LastCodePart().Equals("east"))
                        {
                            dropPos = besc.Pos.AddCopy(-2, -3, 0);
                        }
                        if (besc.Block.LastCodePart().Equals("west"))
                        {
                            dropPos = besc.Pos.AddCopy(2, -3, 0);
                        }
                        // The reset order is: clear the next ingredient, drop the core's items,
                        // set the core off, run its reset, rebuild this pedestal's mesh (which
                        // clears plane0 now that the core is off), then mark both block entities
                        // dirty so clients redraw.
                        besc.NextIngredientInRecipe = "none";
                        besc.Inventory.DropAll(new Vec3d(dropPos.X + 0.5f, dropPos.Y + 0.5f, dropPos.Z + 0.5f), 0);
                        besc.PowerStatus = EOculusCorePowerStatus.off.ToString();
                        besc.RunOculusResetItemBlockCreationProcess();
                        GenInventoryMesh();
                        besc.MarkDirty(true);
                        MarkDirty(true);
                        return true;
                    }
                }
            }
            else
            {
                // Clicking an unlinked pedestal sends the connect-to-a-core message.
                RMHelpers.SendPacketPlayerMessage(Api.World, "msg-world-connecttoacore");
            }
            return false;
        }
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
        }
        /// <summary>
        /// On removal, only the disconnect effect is sent to the core. The core's link to this
        /// pedestal is not changed here.
        /// </summary>
        public override void OnBlockRemoved()
        {
            if (ConnectedOculusCorePos != null)
            {
                // The core is looked up with a BlockPos built from the stored coordinates on
                // dimension 0.
                BlockEntityStationOculusCoreRM besc = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(ConnectedOculusCorePos.X, ConnectedOculusCorePos.Y, ConnectedOculusCorePos.Z, 0)) as BlockEntityStationOculusCoreRM;
                if (besc != null)
                {
                    // Sends the resonator-disconnect particle effect at the core's position.
                    RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedOculusCorePos.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                }
            }
            base.OnBlockRemoved();
        }
        /// <summary>
        /// On breaking, besides the effect, the core's ConnectedOculusPedestalPos is cleared and
        /// the core marked dirty so clients see the unlinked state. The base call always receives
        /// null for the player.
        /// </summary>
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            if (ConnectedOculusCorePos != null)
            {
                BlockEntityStationOculusCoreRM besc = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                if (besc != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedOculusCorePos.AsBlockPos, 3, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    besc.ConnectedOculusPedestalPos = null;
                    besc.MarkDirty(true);
                }
            }
            base.OnBlockBroken(null);
        }
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
        }
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
            // Packet 1001 closes this inventory for the client player and then closes and disposes
            // any open dialog.
            if (packetid == 1001)
            {
                (Api.World as IClientWorldAccessor)?.Player.InventoryManager.CloseInventory(Inventory);
                invDialog?.TryClose();
                invDialog?.Dispose();
                invDialog = null;
            }
        }
        /// <summary>
        /// Rebuilds both meshes and then clears them, so the end result is empty planes whatever
        /// the rebuild produced, followed by a redraw request.
        /// </summary>
        public void ClearMeshData()
        {
            GenInventoryMesh();
            GenInventoryCipherMesh();
            plane0?.Clear();
            plane1?.Clear();
            MarkDirty(true);
        }
        /// <summary>
        /// Builds plane0 from the core's next ingredient on the client. Every state except a
        /// running, unpaused core with a real next ingredient clears plane0 and does not call
        /// MarkDirty.
        /// </summary>
        public void GenInventoryMesh()
        {
            // Api is null before Initialize, and the server never renders, so both cases return.
            if (Api == null || Api.Side == EnumAppSide.Server)
            {
                return;
            }
            if (ConnectedOculusCorePos == null)
            {
                return;
            }
            BlockEntityStationOculusCoreRM besc = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
            if (besc == null)
            {
                return;
            }
            // Off, paused, any status other than "on", and the "none" or "game:rot" placeholders
            // all clear the mesh instead of showing an ingredient.
            if (besc.PowerStatus.Equals(EOculusCorePowerStatus.off.ToString()))
            {
                plane0?.Clear();
            }
            else if (besc.CraftingRecipePaused)
            {
                plane0?.Clear();
            }
            else if (!besc.PowerStatus.Equals(EOculusCorePowerStatus.on.ToString()))
            {
                plane0?.Clear();
            }
            else if (besc.NextIngredientInRecipe.Equals("none"))
            {
                plane0?.Clear();
            }
            else if (besc.NextIngredientInRecipe.Equals("game:rot"))
            {
                plane0?.Clear();
            }
            else
            {
                if (besc.NextIngredientInRecipe == null)
                {
                    return;
                }
                if (besc.NextIngredientInRecipe.Equals("none"))
                {
                    return;
                }
                ItemStack stack;
                // The stack defaults to the rot item and is replaced when the code resolves as an
                // item or, failing that, as a block.
                stack = new(Api.World.GetItem(new AssetLocation("game:rot")), 1);
                if (Api.World.GetItem(new AssetLocation(besc.NextIngredientInRecipe)) != null)
                {
                    stack = new(Api.World.GetItem(new AssetLocation(besc.NextIngredientInRecipe)), 1);
                }
                else if (Api.World.GetBlock(new AssetLocation(besc.NextIngredientInRecipe)) != null)
                {
                    stack = new(Api.World.GetBlock(new AssetLocation(besc.NextIngredientInRecipe)), 1);
                }
                if (stack != null)
                {
                    // Blocks use their default block mesh, cloned so that the transforms below do
                    // not change the shared cached mesh. The mesh is lifted 1.25 blocks and scaled
                    // to half around the block centre.
                    if (stack.Class == EnumItemClass.Block)
                    {
                        plane0 = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
                        plane0.Translate(0, 1.25f, 0);
                        // All angles are zero, so this rotation leaves the mesh unchanged.
                        plane0.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, 0, 0);
                        plane0.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.5f, 0.5f, 0.5f);
                    }
                    if (stack.Class == EnumItemClass.Item)
                    {
                        // nowTesselatingItem is set before TesselateItem, which receives this
                        // block entity as its texture source.
                        nowTesselatingItem = stack.Item;
                        if (nowTesselatingItem.Shape == null || nowTesselatingItem.Shape.VoxelizeTexture)
                        {
                            capi.Tesselator.TesselateItem(nowTesselatingItem, out plane0, this);
                            // Every vertex is set to render pass value 2.
                            plane0.RenderPassesAndExtraBits.Fill((short)2);
                            // Voxelized or shapeless items are placed higher and further out than
                            // shaped items: 2.5 up and 1 along Z, against 1.25 up.
                            plane0.Translate(0, 2.5f, 1);
                            plane0.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, 0, 0);
                            plane0.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.5f, 0.5f, 0.5f);
                        }
                        else
                        {
                            // The item's cached shape is set before tesselation, for the texture
                            // source.
                            nowTesselatingShape = capi.TesselatorManager.GetCachedShape(stack.Item.Shape.Base);
                            capi.Tesselator.TesselateItem(stack.Item, out plane0, this);
                            plane0.RenderPassesAndExtraBits.Fill((short)2);
                            plane0.Translate(0, 1.25f, 0);
                            plane0.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, 0, 0);
                            plane0.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.5f, 0.5f, 0.5f);
                        }
                    }
                }
                // Requests a client redraw so that OnTesselation adds the new plane0.
                MarkDirty(true);
            }
        }
        /// <summary>
        /// Builds plane1 from the spell cipher in the core's first slot. Only an off core clears
        /// plane1. An empty slot, a block, or an item that is not ItemSpellCipherRM returns without
        /// touching it, so plane1 keeps its last mesh in those cases.
        /// </summary>
        public void GenInventoryCipherMesh()
        {
            if (Api == null || Api.Side == EnumAppSide.Server)
            {
                return;
            }
            if (ConnectedOculusCorePos == null)
            {
                return;
            }
            BlockEntityStationOculusCoreRM besc = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
            if (besc == null)
            {
                return;
            }
            if (besc.PowerStatus.Equals(EOculusCorePowerStatus.off.ToString()))
            {
                plane1?.Clear();
                return;
            }
            else if (besc.Inventory[0].Empty)
            {
                return;
            }
            else if (besc.Inventory[0].Itemstack.Class != EnumItemClass.Item)
            {
                return;
            }
            else if (besc.Inventory[0].Itemstack.Item is not ItemSpellCipherRM)
            {
                return;
            }
            // At this point the slot holds an ItemSpellCipherRM item.
            ItemStack stack = besc.Inventory[0].Itemstack;
            if (stack != null)
            {
                if (stack.Class == EnumItemClass.Block)
                {
                    plane1 = capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
                    plane1.Translate(0, -0.3f, 1.875f);
                    plane1.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, 0, 0);
                    plane1.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 1, 1, 1);
                }
                if (stack.Class == EnumItemClass.Item)
                {
                    nowTesselatingItem = stack.Item;
                    if (nowTesselatingItem.Shape == null || nowTesselatingItem.Shape.VoxelizeTexture)
                    {
                        capi.Tesselator.TesselateItem(nowTesselatingItem, out plane1, this);
                        plane1.RenderPassesAndExtraBits.Fill((short)2);
                        plane1.Translate(0, 2.5f, 1);
                        plane1.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0, 0, 0);
                        plane1.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 1, 1, 1);
                    }
                    else
                    {
                        // The cipher's shape is cached for the texture source, then tesselated.
                        nowTesselatingShape = capi.TesselatorManager.GetCachedShape(stack.Item.Shape.Base);
                        capi.Tesselator.TesselateItem(stack.Item, out plane1, this);
                        plane1.RenderPassesAndExtraBits.Fill((short)2);
                        // Cipher items get this small offset, which is applied before the facing
                        // rotation below.
                        if (besc.Inventory[0].Itemstack.Item is ItemSpellCipherRM)
                        {
                            plane1.Translate(0.01f, -0.06f, -0.375f);
                        }
                        else
                        {
                            plane1.Translate(0.001f, -0.0716f, -0.38f);
                        }
                        // The facing rotation follows this pedestal's own block code suffix, not
                        // the core's. North uses 270° about X and 180° about Y; south uses 90°
                        // about X; east and west add 270° and 90° about Z respectively. All of
                        // them turn about the block centre.
                        if (Block.LastCodePart() == "north")
                        {
                            plane1.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 270 * GameMath.DEG2RAD, 180 * GameMath.DEG2RAD, 0 * GameMath.DEG2RAD);
                        }
                        if (Block.LastCodePart() == "south")
                        {
                            plane1.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 90 * GameMath.DEG2RAD, 0 * GameMath.DEG2RAD, 0 * GameMath.DEG2RAD);
                        }
                        if (Block.LastCodePart() == "east")
                        {
                            plane1.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 90 * GameMath.DEG2RAD, 0 * GameMath.DEG2RAD, 270 * GameMath.DEG2RAD);
                        }
                        if (Block.LastCodePart() == "west")
                        {
                            plane1.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 90 * GameMath.DEG2RAD, 0 * GameMath.DEG2RAD, 90 * GameMath.DEG2RAD);
                        }
                        // Scales to three quarters around the block centre, after the rotation.
                        plane1.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.75f, 0.75f, 0.75f);
                    }
                }
            }
            MarkDirty(true);
        }
        /// <summary>
        /// One-shot: rebuilds both meshes 250 ms after Initialize, then removes its own listener,
        /// so it never runs again for this instance.
        /// </summary>
        void OnRefreshMeshTick(float dt)
        {
            GenInventoryMesh();
            GenInventoryCipherMesh();
            UnregisterGameTickListener(refreshmeshListenerId);
        }
        /// <summary>
        /// Adds whichever planes exist to the chunk mesh. Returning false lets the block's own
        /// shape still be tesselated alongside them.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if (plane0 != null)
            {
                mesher.AddMeshData(plane0, 1);
            }
            if (plane1 != null)
            {
                mesher.AddMeshData(plane1, 2);
            }
            return false;
        }
        /// <summary>
        /// Client-only, once per second. If the stored core no longer resolves, the meshes are
        /// cleared and nothing else runs; otherwise only the ingredient mesh is rebuilt, and the
        /// cipher mesh is left as it is.
        /// </summary>
        private void On1000msTick(float dt)
        {
            if (Api is ICoreClientAPI)
            {
                if (ConnectedOculusCorePos != null)
                {
                    BlockEntityStationOculusCoreRM besc = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                    if (besc == null)
                    {
                        ClearMeshData();
                        return;
                    }
                    GenInventoryMesh();
                }
            }
        }
        /// <summary>
        /// Records the elapsed time on both sides. On the client, it clears the meshes when the
        /// stored core no longer resolves, which overlaps with the check in On1000msTick.
        /// </summary>
        private void OnInfusionTick(float dt)
        {
            lastEntityCollideMs = Api.World.ElapsedMilliseconds;
            if (Api is ICoreClientAPI)
            {
                if (ConnectedOculusCorePos != null)
                {
                    BlockEntityStationOculusCoreRM besc = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                    if (besc == null)
                    {
                        ClearMeshData();
                    }
                }
            }
        }
        /// <summary>
        /// Sends a message packet only when called on the client. On the server this does nothing.
        /// </summary>
        void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
        }
    }
}
