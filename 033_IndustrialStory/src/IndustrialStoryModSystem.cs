/*
 * Registers the mod's block, block entity, block behavior, collectible behavior and item classes
 * on both sides, plus a network channel for apparatus recipes. When a player joins, the server
 * sends the recipe file domains and texts held by ApparatusRecipeSystem. The client's handler
 * stores them, resolves them in its own world and then attaches the chemistry handbook behavior to
 * every collectible those recipes involve. AssetsFinalize builds the plate glass and casting sand
 * lookups on both sides, while the server alone registers its apparatus recipes and loads the
 * crucible, smelter, bloomery and retort registries. The server also adds two chat commands gated
 * by the gamemode privilege.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Newtonsoft.Json;
using OpenTK.Graphics.OpenGL;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class IndustrialStoryModSystem : ModSystem
    {
        private ICoreAPI api;
        /// <summary>
        /// Both sides register and look up the channel by this name, so the server's sends and the
        /// client's handler meet only while the two strings agree.
        /// </summary>
        private const string ApparatusChannel = "industrialstoryapparatus";

        /// <summary>
        /// These registries stay null until AssetsFinalize runs, and only the server builds the
        /// smelter, bloomery, retort and crucible ones, so on a client those four remain null.
        /// </summary>
        public SmallSmelterRecipeRegistry? SmelterRecipeRegistry { get; private set; }
        public SmallSmelterRecipeRegistry? BloomeryRecipeRegistry { get; private set; }
        public SmallSmelterRecipeRegistry? RetortRecipeRegistry { get; private set; }
        public CrucibleAlloyRecipeRegistry? CrucibleAlloyRegistry { get; private set; }
        /// <summary>
        /// Unlike the registries above, this one is built on both client and server.
        /// </summary>
        public PlateGlassRecipeRegistry? PlateGlassRegistry { get; private set; }

        public override void StartPre(ICoreAPI api)
        {
            base.StartPre(api);
        }

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            this.api = api;

            api.RegisterBlockClass("BlockPitFurnace", typeof(BlockPitFurnace));
            api.RegisterBlockEntityClass("PitFurnace", typeof(BlockEntityPitFurnace));
            api.RegisterBlockClass("BlockRoastingHeap", typeof(BlockRoastingHeap));
            api.RegisterBlockEntityClass("RoastingHeap", typeof(BlockEntityRoastingHeap));
            api.RegisterBlockClass("BlockBrickFurnace", typeof(BlockBrickFurnace));
            api.RegisterBlockEntityClass("BrickFurnace", typeof(BlockEntityBrickFurnace));
            api.RegisterBlockClass("BlockCupel", typeof(BlockCupel));
            api.RegisterBlockClass("BlockImpregnatedCupel", typeof(BlockImpregnatedCupel));
            api.RegisterBlockClass("BlockSmallSmelter", typeof(BlockSmallSmelter));
            api.RegisterBlockEntityClass("SmallSmelter", typeof(BlockEntitySmallSmelter));
            // The copper smelter codes map to the same block and block entity classes as the small
            // smelter, so two asset class names share one implementation.
            api.RegisterBlockClass("BlockCopperSmelter", typeof(BlockSmallSmelter));
            api.RegisterBlockEntityClass("CopperSmelter", typeof(BlockEntitySmallSmelter));
            api.RegisterBlockClass("BlockCastingSand", typeof(BlockCastingSand));
            api.RegisterBlockEntityClass("CastingSand", typeof(BlockEntityCastingSand));
            api.RegisterBlockClass("BlockDynamicCastingSand", typeof(BlockDynamicCastingSand));
            api.RegisterBlockEntityClass("DynamicCastingSand", typeof(BlockEntityDynamicCastingSand));
            api.RegisterBlockBehaviorClass("MultiblockBehavior", typeof(MultiblockBehavior));
            api.RegisterBlockClass("BlockMultiblockDummy", typeof(BlockMultiblockDummy));
            api.RegisterBlockEntityClass("BEMultiblockDummy", typeof(BEMultiblockDummy));
            api.RegisterBlockClass("BlockRetortSmelter", typeof(BlockRetortSmelter));
            api.RegisterBlockEntityClass("RetortSmelter", typeof(BlockEntityRetortSmelter));
            api.RegisterBlockClass("BlockStackKiln", typeof(BlockStackKiln));
            api.RegisterBlockEntityClass("StackKiln", typeof(BlockEntityStackKiln));
            api.RegisterBlockClass("BlockSaggar", typeof(BlockSaggar));
            api.RegisterBlockEntityClass("Saggar", typeof(BlockEntitySaggar));
            
            // Register shared collectible behavior for ground stone processing
            api.RegisterCollectibleBehaviorClass("AdvancedGroundProcessable", typeof(BehaviorAdvancedGroundProcessable));

            // Plate Glass table
            api.RegisterBlockClass("BlockPlateGlassTable", typeof(BlockPlateGlassTable));
            api.RegisterBlockEntityClass("PlateGlassTable", typeof(BlockEntityPlateGlassTable));

            // Register Stove (& stove-top) blocks
            api.RegisterBlockClass("BlockStove", typeof(BlockStove));
            api.RegisterBlockClass("BlockStoveTop", typeof(BlockStoveTop));
            api.RegisterBlockEntityClass("Stove", typeof(BlockEntityStove));

            // Apparatus (reaction vessel/condenser/flask)
            api.RegisterBlockClass("ApparatusReactionVessel", typeof(ApparatusReactionVessel));
            api.RegisterBlockEntityClass("ApparatusReactionVesselEntity", typeof(ApparatusReactionVesselEntity));
            api.RegisterBlockClass("ApparatusCondenser", typeof(ApparatusCondenser));
            api.RegisterBlockClass("ApparatusReceivingFlask", typeof(ApparatusReceivingFlask));
            api.RegisterBlockEntityClass("ApparatusReceivingFlaskEntity", typeof(ApparatusReceivingFlaskEntity));
            api.RegisterBlockClass("BlockGlassware", typeof(BlockGlassware));

            // Register ItemHeatingPan
            api.RegisterItemClass("ItemHeatingPan", typeof(ItemHeatingPan));

            // Stone hammer
            api.RegisterItemClass("ItemStoneHammer", typeof(ItemStoneHammer));

            // Metal mass
            api.RegisterItemClass("ItemMetalMass", typeof(ItemMetalMass));
            api.RegisterItemClass("ItemCrushedStone", typeof(ItemCrushedStone));
            api.RegisterItemClass("ItemShockableQuartz", typeof(ItemShockableQuartz));
            api.RegisterItemClass("ItemMeteoricIronPiece", typeof(ItemMeteoricIronPiece));
            api.RegisterItemClass("ItemMeteoricIronLayer", typeof(ItemMeteoricIronLayer));
            api.RegisterItemClass("ItemMeteoricIronDrawn", typeof(ItemMeteoricIronDrawn));
            api.RegisterItemClass("ItemRoastableNugget", typeof(ItemRoastableNugget));

            // Declaring the packet type in Start, which runs on both sides, lets the server's
            // GetChannel call and the client's SetMessageHandler use this channel later.
            api.Network.RegisterChannel(ApparatusChannel)
                .RegisterMessageType<ApparatusRecipeSyncPacket>();
        }

        public override void StartServerSide(ICoreServerAPI sapi)
        {
            base.StartServerSide(sapi);

            // Sync recipes to clients on login
            sapi.Event.PlayerNowPlaying += (IServerPlayer player) =>
            {
                // ToArray copies the kept lists as they are when this player joins, and the packet
                // goes only to that player.
                sapi.Network.GetChannel(ApparatusChannel).SendPacket(new ApparatusRecipeSyncPacket
                {
                    Domains = ApparatusRecipeSystem.SyncDomains.ToArray(),
                    Jsons = ApparatusRecipeSystem.SyncJsons.ToArray()
                }, player);
            };

            // /amcastexport - export the nearest stamped DynamicCastingSand mold shape to JSON
            sapi.ChatCommands.Create("amcastexport")
                .WithDescription("Export the nearest stamped DynamicCastingSand mold shape to a JSON file")
                .RequiresPrivilege(Privilege.gamemode)
                .HandleWith(args =>
                {
                    // Console callers are rejected because the search below is centred on the
                    // player's position.
                    if (args.Caller.Player is not IServerPlayer player)
                        return TextCommandResult.Error("Must be run by a player");

                    // Find the first DynamicCastingSand with a dynamic mold near the player
                    BlockEntityDynamicCastingSand bestMatch = null;
                    BlockPos playerPos = player.Entity.Pos.AsBlockPos;
                    // The scan covers 9 × 7 × 9 = 567 positions, and each loop condition stops
                    // once a match exists. The first hit in dx, dy, dz order wins, so a mold at dx
                    // = -4 is taken over one at dx = 0, despite the error text speaking of the
                    // nearest.
                    for (int dx = -4; dx <= 4 && bestMatch == null; dx++)
                    for (int dy = -3; dy <= 3 && bestMatch == null; dy++)
                    for (int dz = -4; dz <= 4 && bestMatch == null; dz++)
                    {
                        BlockPos pos = playerPos.AddCopy(dx, dy, dz);
                        var be = sapi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityDynamicCastingSand;
                        if (be != null && be.HasDynamicMold)
                            bestMatch = be;
                    }

                    if (bestMatch == null)
                        return TextCommandResult.Error("No stamped DynamicCastingSand block found within 4 blocks");

                    // A null return from the export is treated as failure; otherwise the text is
                    // the written file's path.
                    string path = bestMatch.ExportShapeJson();
                    if (path == null)
                        return TextCommandResult.Error("Export failed - see server log");

                    return TextCommandResult.Success("Shape exported to:\n" + path);
                });

            // /amsilvergrade <partsPer100> - debug: set the silver content on the held ore
            sapi.ChatCommands.Create("amsilvergrade")
                .WithDescription("Debug: set silver content (parts per 100) on held roasted copper/lead ore")
                .RequiresPrivilege(Privilege.gamemode)
                .WithArgs(sapi.ChatCommands.Parsers.Int("partsPer100"))
                .HandleWith(args =>
                {
                    if (args.Caller.Player is not IServerPlayer player)
                        return TextCommandResult.Error("Must be run by a player");

                    ItemSlot slot = player.InventoryManager.ActiveHotbarSlot;
                    ItemStack stack = slot?.Itemstack;
                    // With an empty hand the path becomes "", every substring test below fails and
                    // the command returns the error, so stack is never dereferenced while null.
                    string code = stack?.Collectible?.Code?.Path ?? "";
                    // Tetrahedrite/galena count as "ore"
                    bool isTetra = code.Contains("tetrahedrite") || code.Contains("galena");
                    bool isCuPb = (code.Contains("copper") || code.Contains("lead"))
                        && (code.StartsWith("roasted-") || code.StartsWith("metalbit-"));
                    bool isMixture = code.Contains("liquationmixture");
                    if (!isTetra && !isCuPb && !isMixture)
                        return TextCommandResult.Error("Held item must be tetrahedrite/galena ore, nugget or crushed; a roasted copper/lead nugget or crushed; a copper/lead bit; or a liquation mixture item");

                    // The integer is stored as a fraction, for example 25 becoming 0.25 under
                    // "silverGrade". Any int the parser accepts is stored unchanged, with no
                    // bounds applied here.
                    int partsPer100 = (int) args[0];
                    stack.Attributes.SetDouble("silverGrade", partsPer100 / 100.0);
                    // Marking the slot dirty makes the changed attribute reach the client.
                    slot.MarkDirty();

                    return TextCommandResult.Success($"Set silver content to {partsPer100} per 100 on {stack.GetName()}");
                });
        }

        public override void StartClientSide(ICoreClientAPI capi)
        {
            base.StartClientSide(capi);
            // The handler closes over capi so OnApparatusRecipeSync can resolve the recipes in the
            // client world.
            capi.Network.GetChannel(ApparatusChannel)
                .SetMessageHandler<ApparatusRecipeSyncPacket>(packet => OnApparatusRecipeSync(capi, packet));
        }

        /// <summary>
        /// Called when the server syncs apparatus recipes to this client.
        /// </summary>
        private void OnApparatusRecipeSync(ICoreClientAPI capi, ApparatusRecipeSyncPacket packet)
        {
            // LoadFromSync replaces the kept lists and stops at the shorter of the two arrays, or
            // leaves them empty if either is null. RegisterRecipes reads those lists, so it must
            // run second.
            ApparatusRecipeSystem.LoadFromSync(packet.Domains, packet.Jsons);
            // This rebuilds the client-side recipes and InvolvedCollectibleCodes from scratch,
            // which the handbook step below depends on.
            ApparatusRecipeSystem.RegisterRecipes(capi.World);
            // Attach the handbook behavior to any new variant codes registered by sync
            AttachChemistryHandbookBehaviors(capi);
        }

        /// <summary>
        /// Attach CollectibleBehaviorChemistryHandbook to all collectibles whose codes appear in any recipe.
        /// </summary>
        private static void AttachChemistryHandbookBehaviors(ICoreAPI api)
        {
            // Every collectible is checked against the code set built by RegisterRecipes, using
            // the full "domain:path" string.
            foreach (CollectibleObject item in api.World.Collectibles)
            {
                string code = item?.Code?.ToString();
                if (code == null) continue;
                if (!ApparatusRecipeSystem.InvolvedCollectibleCodes.Contains(code)) continue;
                // Skipping collectibles that already have the behavior keeps a repeated sync from
                // adding a second copy.
                if (item.GetBehavior<CollectibleBehaviorChemistryHandbook>() != null) continue;
                // Append yields a new array that replaces the old one, so the behavior list is
                // reassigned rather than changed in place.
                item.CollectibleBehaviors = item.CollectibleBehaviors.Append<CollectibleBehavior>(new CollectibleBehaviorChemistryHandbook(item));
            }
        }
        
        /// <summary>
        /// Called after all recipes have been registered by the engine.
        /// </summary>
        public override void AssetsFinalize(ICoreAPI api)
        {
            base.AssetsFinalize(api);
            
            // Load Plate Glass recipes (on both client and server)
            PlateGlassRegistry = new PlateGlassRecipeRegistry(api);
            // Plate glass recipes load on client and server alike, unlike the registries further
            // down.
            PlateGlassRegistry.LoadRecipes();
            
            // Build lookup tables for dynamic casting sand
            BlockEntityDynamicCastingSand.PopulateRegistry(api);

            // The server resolves apparatus recipes from the files already kept in SyncDomains and
            // SyncJsons. The client does this in OnApparatusRecipeSync when the packet arrives.
            if (api.Side == EnumAppSide.Server)
            {
                ApparatusRecipeSystem.RegisterRecipes(api.World);
            }
            
            // Everything past this point is server-only, which is why those registry properties
            // stay null on a client.
            if (api.Side != EnumAppSide.Server) return;
            
            CrucibleAlloyRegistry = new CrucibleAlloyRecipeRegistry(api);
            CrucibleAlloyRegistry.LoadRecipes();

            // One registry class serves three machines, distinguished only by the asset folder
            // each instance reads.
            SmelterRecipeRegistry = new SmallSmelterRecipeRegistry(api, "recipes/smelter/");
            SmelterRecipeRegistry.LoadRecipes();

            BloomeryRecipeRegistry = new SmallSmelterRecipeRegistry(api, "recipes/bloomery/");
            BloomeryRecipeRegistry.LoadRecipes();

            RetortRecipeRegistry = new SmallSmelterRecipeRegistry(api, "recipes/retort/");
            RetortRecipeRegistry.LoadRecipes();
        }

    }
}
