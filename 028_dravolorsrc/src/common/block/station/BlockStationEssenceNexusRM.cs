/*
 * Defines the essence nexus station block. Right-clicks and placement are forwarded to its block
 * entity, and the block also provides selection boxes, selection colour, tooltips and interaction
 * help. On the client it spawns particles that depend on which essence lacrima item is in the
 * entity's input slot. The block acts as its own texture source: GenMesh stores nineteen material
 * texture codes in fields and then tessellates with this block as the source, so the indexer must
 * only be asked after GenMesh has set them. While a meditating player looks at the block,
 * OnBeingLookedAt runs a per-player timer that grants a research trait once enough in-game hours
 * have passed.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using static System.Net.Mime.MediaTypeNames;


namespace dravolor.src.common.block.station
{
    public class BlockStationEssenceNexusRM : BlockStationGenericRM, ITexPositionSource
    {
        public static new string NAME
        {
            get;
        } = "BlockStationEssenceNexusRM";
        /// <summary>
        /// Created in OnLoaded for the essence nexus research trait; OnBeingLookedAt uses it both
        /// to check whether the player knows the trait and to grant it.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;
        Dictionary<string, CompositeTexture> textures;
        CompositeShape cshape;
        /// <summary>
        /// The tesselator's texture source for this block, set at the start of GenMesh; the indexer
        /// reads it, so it stays null until GenMesh has run once.
        /// </summary>
        ITexPositionSource tmpTextureSource;
        /// <summary>
        /// Texture codes that replace the shape's "material1" to "material7" and "material11" to
        /// "material22" codes during tessellation, filled in by GenMesh from its arguments.
        /// </summary>
        string curmatmaterial1;
        string curmatmaterial2;
        string curmatmaterial3;
        string curmatmaterial4;
        string curmatmaterial5;
        string curmatmaterial6;
        string curmatmaterial7;
        string curmatmaterial11;
        string curmatmaterial12;
        string curmatmaterial13;
        string curmatmaterial14;
        string curmatmaterial15;
        string curmatmaterial16;
        string curmatmaterial17;
        string curmatmaterial18;
        string curmatmaterial19;
        string curmatmaterial20;
        string curmatmaterial21;
        string curmatmaterial22;


        /// <summary>
        /// Set in GenMesh to the client block texture atlas size, as ITexPositionSource requires.
        /// </summary>
        public Vintagestory.API.MathTools.Size2i AtlasSize { get; set; }

        /// <summary>
        /// Called by the tesselator for each texture code in the shape while GenMesh tessellates;
        /// each known material code is swapped for its stored code before the lookup.
        /// </summary>
        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                if (textureCode == "material1") {
                    return this.tmpTextureSource[this.curmatmaterial1];
                }
                else if (textureCode == "material2") {
                    return this.tmpTextureSource[this.curmatmaterial2];
                }
                else if (textureCode == "material3") {
                    return this.tmpTextureSource[this.curmatmaterial3];
                }
                else if (textureCode == "material4") {
                    return this.tmpTextureSource[this.curmatmaterial4];
                }
                else if (textureCode == "material5") {
                    return this.tmpTextureSource[this.curmatmaterial5];
                }
                else if (textureCode == "material6") {
                    return this.tmpTextureSource[this.curmatmaterial6];
                }
                else if (textureCode == "material7") {
                    return this.tmpTextureSource[this.curmatmaterial7];
                }
                else if (textureCode == "material11") {
                    return this.tmpTextureSource[this.curmatmaterial11];
                }
                else if (textureCode == "material12") {
                    return this.tmpTextureSource[this.curmatmaterial12];
                }
                else if (textureCode == "material13") {
                    return this.tmpTextureSource[this.curmatmaterial13];
                }
                else if (textureCode == "material14") {
                    return this.tmpTextureSource[this.curmatmaterial14];
                }
                else if (textureCode == "material15") {
                    return this.tmpTextureSource[this.curmatmaterial15];
                }
                else if (textureCode == "material16") {
                    return this.tmpTextureSource[this.curmatmaterial16];
                }
                else if (textureCode == "material17") {
                    return this.tmpTextureSource[this.curmatmaterial17];
                }
                else if (textureCode == "material18") {
                    return this.tmpTextureSource[this.curmatmaterial18];
                }
                else if (textureCode == "material19") {
                    return this.tmpTextureSource[this.curmatmaterial19];
                }
                else if (textureCode == "material20") {
                    return this.tmpTextureSource[this.curmatmaterial20];
                }
                else if (textureCode == "material21") {
                    return this.tmpTextureSource[this.curmatmaterial21];
                }
                else if (textureCode == "material22") {
                    return this.tmpTextureSource[this.curmatmaterial22];
                }
                // Any other code, including material8 to material10 which have no field, is looked
                // up unchanged.
                return this.tmpTextureSource[textureCode];
            }
        }
        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetZ = 0.02f;
        public float GetModelOffsetY = 0.46f;
        public BlockStationEssenceNexusRM() { }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Starts the shared meditation state at zero on load; OnBeingLookedAt then overwrites
            // it from each player's saved values.
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
            MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchessencenexus.ToString());
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first code part picks the per-block tooltip key, for example
            // "dravolor:tooltip-block-<part>-1".
            string code = inSlot.Itemstack.Collectible.FirstCodePart(0);
            // The tooltip text needs both the attribute to exist and its value to be true;
            // otherwise only the placeholder message is shown.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true) {
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-" + code + "-1"));
            }
            else {
                dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-ismagicstation"));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // When the block entity exists, its OnInteract result alone decides the outcome and
            // the base handler is not called.
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationEssenceNexusRM befiller) {
                return befiller.OnInteract(byPlayer, blockSel);
            }
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            bool didplace = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
            if (didplace) {
                BlockEntityStationEssenceNexusRM besmelteryrm = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationEssenceNexusRM;
                if (besmelteryrm != null) {
                    // If placement was offset from the clicked block, step back one block against
                    // the clicked face so HitPosition, which is relative to the clicked block, is
                    // measured from the right corner.
                    BlockPos pos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;
                    double dx = byPlayer.Entity.Pos.X - (pos.X + blockSel.HitPosition.X);
                    double dz = (float)byPlayer.Entity.Pos.Z - (pos.Z + blockSel.HitPosition.Z);
                    // Horizontal angle from the hit point to the player, measured so that
                    // atan2(dx, dz) is 0 when the player is straight along +Z.
                    double angleHor = (float)Math.Atan2(dx, dz);
                    float deg90 = GameMath.PIHALF;
                    // Snaps the angle to the nearest quarter turn, for example dx=1, dz=0.2 gives
                    // atan2 ≈ 1.373, and 1.373 / 1.571 ≈ 0.87 rounds to 1, so rotateBy = π/2.
                    float rotateBy = (int)Math.Round(angleHor / deg90) * deg90;
                    besmelteryrm.MeshAngleRad = rotateBy;
                    // The mesh angle is set on the entity before its OnBlockPlaced is called.
                    besmelteryrm.OnBlockPlaced(byItemStack);
                }
            }
            return didplace;
        }
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity == null) {
            }
        }
        public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
        }
        /// <summary>
        /// The meditation timer and particle flag are kept on the block per player, not on the block
        /// entity, so every nexus block of this type shares each player's.
        /// </summary>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // A player with no saved entry starts with a timer of 0 and no pending particles.
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            // If the player is not meditating, the timer and particle flag are cleared, so the
            // countdown must start over the next time they meditate.
            if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm") == false) {
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
            }
            else {
                // The first tick of looking at the block restarts the countdown, so looking away
                // and back resets it even during meditation.
                if (firstTick == true) {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }
                // Covers a timer still at 0 after a reset when this is not the first look tick.
                if (MeditationInsightResearchTimer == 0) {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }
                // Nothing is shown or granted once the player already knows the trait.
                if (MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait) == false) {
                    // The particle effect is sent once per countdown start, because the flag is
                    // cleared here and only set again when the timer restarts.
                    if (byPlayer.Entity.World.Side.IsClient() == true && blockSel != null && MeditationInsightResearchTimerSpawnParticles == true) {
                        MeditationInsightResearchTimerSpawnParticles = false;
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5f, EParticleSpellEffects.meditationinsight.ToString());
                    }
                    // The research time setting is scaled by 0.01 into in-game hours; with a
                    // setting of 50, the trait is added once more than 0.5 hours have passed since
                    // the timer started, and on every later look tick while the trait still reads
                    // as unknown.
                    if (MeditationInsightResearchTimer + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01 < byPlayer.Entity.World.Calendar.TotalHours) {
                        MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                    }
                }
            }
            // Writes the shared fields back under this player's UID so the next call, possibly for
            // another player, restores the right values.
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }
        public override void OnCollected(ItemStack stack, Entity entity)
        {
        }
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Only code paths containing "-normal" can get the coloured outline, and then only
            // when the lacrima input slot holds an item.
            if (Code.Path.Contains("-normal")) {
                if (capi.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityStationEssenceNexusRM besmelteryrm) {
                    if (besmelteryrm.inventory[besmelteryrm.SlotEssenceLacrimaInput].Empty == false) {
                        return new Vec4f(0, 255, 255, 1); //colorturqoise
                    }
                }
            }
            return new Vec4f(0, 0, 0, 1); //black
        }
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            // With UsableSlots set, two boxes are returned: a zero-size box at index 0 and the
            // full cube at index 1. RunWorldInteraction compares SelectionBoxIndex against slot
            // numbers, so this order matters.
            if ((blockAccessor.GetBlockEntity(pos) as BlockEntityStationEssenceNexusRM)?.UsableSlots != null) {
                List<Cuboidf> boxes = [
                    new Cuboidf(0, 0, 0, 0, 0, 0),
                    new Cuboidf(0, 0, 0, 1, 1, 1)
                ];
                for (int i = 0; i < boxes.Count; i++) {
                    // Each box is rotated around the block centre by the mesh angle in degrees; a
                    // missing entity gives no rotation.
                    boxes[i] = boxes[i].RotatedCopy(0, ((blockAccessor.GetBlockEntity(pos) as BlockEntityStationEssenceNexusRM)?.MeshAngleRad * GameMath.RAD2DEG) ?? 0, 0, new Vec3d(0.5, 0.5, 0.5));
                }
                return [.. boxes];
            }
            // Without usable slots the block is a half-depth slab (z from 0 to 0.5); for example,
            // a mesh angle of π/2 turns it by 90° so it covers half of the x range instead.
            return [
                new Cuboidf(0, 0, 0, 1, 1, 0.5f).RotatedCopy(0, ((blockAccessor.GetBlockEntity(pos) as BlockEntityStationEssenceNexusRM)?.MeshAngleRad * GameMath.RAD2DEG)??0, 0, new Vec3d(0.5, 0.5, 0.5))
            ];
        }
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            if ((world.BlockAccessor.GetBlockEntity(selection.Position) as BlockEntityStationEssenceNexusRM) != null) {
                // Help is built the same way whether or not the block entity is present.
                return RunWorldInteraction(selection, world);
            }
            return RunWorldInteraction(selection, world);
        }
        protected WorldInteraction[] RunWorldInteraction(BlockSelection blockSel, IWorldAccessor world)
        {
            WorldInteraction[] interactions = [];
            // Note this checks "-normal-" with a trailing hyphen, narrower than the "-normal"
            // check used for the selection colour.
            if (Code.Path.Contains("-normal-")) {
                // A player without magic unlocked gets an empty array; no hint is shown.
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true) {
                    if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationEssenceNexusRM besmelteryrm) {
                        int selectionIndex = blockSel.SelectionBoxIndex;
                        // Both the mana transfer box and any other box give the same right-click
                        // hint for the lacrima.
                        if (blockSel.SelectionBoxIndex == besmelteryrm.SlotManaTransfer) {
                            interactions = [
                                new WorldInteraction() {
                                    ActionLangCode = "dravolor:blockhelp-essencenexus-essencelacrima",
                                    MouseButton = EnumMouseButton.Right
                                }
                            ];
                        }
                        else {
                            interactions = [
                                new WorldInteraction() {
                                    ActionLangCode = "dravolor:blockhelp-essencenexus-essencelacrima",
                                    MouseButton = EnumMouseButton.Right
                                }
                            ];
                        }
                    }
                    return interactions;
                }
                else {
                    return interactions;
                }
            }
            else {
                return interactions;
            }
        }
        public MeshData GenMesh(ICoreClientAPI capi, string material1In, string material2In, string material3In, string material4In, string material5In, string material6In, string material7In, string material11In, string material12In, string material13In, string material14In, string material15In, string material16In, string material17In, string material18In, string material19In, string material20In, string material21In, string material22In, Shape shape = null, ITesselatorAPI tesselator = null)
        {
            //supply tesselator if not provided
            if (tesselator == null) {
                tesselator = capi.Tesselator;
            }

            // The texture source is fetched before the shape is resolved, so tmpTextureSource is
            // set even when this call then returns null.
            tmpTextureSource = tesselator.GetTextureSource(this);

            //supply shape if not provided
            if (shape == null) {
                // Without a shape argument, the path is built from the block's own shape path as
                // "dravolor:shapes/<path>.json".
                shape = Vintagestory.API.Common.Shape.TryGet(capi, "dravolor:shapes/" + this.Shape.Base.Path + ".json");
            }

            // A shape that cannot be loaded gives a null mesh; callers must handle that.
            if (shape == null) return null;

            this.AtlasSize = capi.BlockTextureAtlas.Size;
            // These fields must be set before TesselateShape, because the tesselator queries this
            // block's indexer while it builds the mesh.
            this.curmatmaterial1 = material1In;
            this.curmatmaterial2 = material2In;
            this.curmatmaterial3 = material3In;
            this.curmatmaterial4 = material4In;
            this.curmatmaterial5 = material5In;
            this.curmatmaterial6 = material6In;
            this.curmatmaterial7 = material7In;
            this.curmatmaterial11 = material11In;
            this.curmatmaterial12 = material12In;
            this.curmatmaterial13 = material13In;
            this.curmatmaterial14 = material14In;
            this.curmatmaterial15 = material15In;
            this.curmatmaterial16 = material16In;
            this.curmatmaterial17 = material17In;
            this.curmatmaterial18 = material18In;
            this.curmatmaterial19 = material19In;
            this.curmatmaterial20 = material20In;
            this.curmatmaterial21 = material21In;
            this.curmatmaterial22 = material22In;

            // The mesh is rotated by the block's configured shape rotation.
            tesselator.TesselateShape("blockstationessencenexus", shape, out MeshData modeldata, this, new Vec3f(Shape.rotateX, Shape.rotateY, Shape.rotateZ));
            return modeldata;
        }
        public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
        {
            base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
        }
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Every client asks for particle ticks for this block, whatever the slot holds; the
            // particles themselves are decided in the tick.
            isWindAffected = false;
            return true;
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityStationEssenceNexusRM beesensenexus) {
                // With no inventory or no input slot, this returns before the base tick is called.
                if (beesensenexus.inventory == null || beesensenexus.inventory[beesensenexus.SlotEssenceLacrimaInput] == null) {
                    return;
                }
                else {
                    ItemSlot inslots = beesensenexus.inventory[beesensenexus.SlotEssenceLacrimaInput];
                    if (inslots.Empty == false) {
                        CollectibleObject collectibleObject = inslots.Itemstack.Collectible;
                        if (collectibleObject == null) {
                            return;
                        }
                        else {
                            // The neutral, light and dark checks run independently on the item
                            // code path, so a path containing more than one of those names spawns
                            // particles for each.
                            if (collectibleObject.Code.Path.Contains(ELinkedEssenceProvider.neutral.ToString())) {
                                int spawnparticlevallue = 10;
                                // Ten particles per tick at the block centre, or one in reduced
                                // particle mode.
                                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) {
                                    spawnparticlevallue = 1;
                                }
                                for (int i = 0; i < spawnparticlevallue; i++) {
                                    ParticlesRM.SpawnParticleEssenceNexusLacrima(capi.World.Player.Entity.World, pos.ToVec3d().AddCopy(0.5, 0.5, 0.5), true, ELinkedEssenceProvider.neutral.ToString());
                                }
                            }
                            if (collectibleObject.Code.Path.Contains(ELinkedEssenceProvider.light.ToString())) {
                                int spawnparticlevallue = 10;
                                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) {
                                    spawnparticlevallue = 1;
                                }
                                for (int i = 0; i < spawnparticlevallue; i++) {
                                    ParticlesRM.SpawnParticleEssenceNexusLacrima(capi.World.Player.Entity.World, pos.ToVec3d().AddCopy(0.5, 0.5, 0.5), true, ELinkedEssenceProvider.light.ToString());
                                }
                            }
                            if (collectibleObject.Code.Path.Contains(ELinkedEssenceProvider.dark.ToString())) {
                                int spawnparticlevallue = 10;
                                if (DravoLor.config.REDUCEDPARTICLES_MODE == true) {
                                    spawnparticlevallue = 1;
                                }
                                for (int i = 0; i < spawnparticlevallue; i++) {
                                    ParticlesRM.SpawnParticleEssenceNexusLacrima(capi.World.Player.Entity.World, pos.ToVec3d().AddCopy(0.5, 0.5, 0.5), true, ELinkedEssenceProvider.dark.ToString());
                                }
                            }
                        }
                    }
                }
            }
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
        public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
        {
            //Get all the model ref variants
            Dictionary<string, MultiTextureMeshRef> modelrefs = ObjectCacheUtil.GetOrCreate(capi, "blockEssenceNexusGuiMeshRefs", () => new Dictionary<string, MultiTextureMeshRef>());

            // Each material is given its own code, so the indexer resolves it to the tesselator's
            // texture of that same name; the key is therefore always
            // "material1-material2-…-material22", and only one GUI mesh is ever built and
            // uploaded.
            string material1 = "material1";
            string material2 = "material2";
            string material3 = "material3";
            string material4 = "material4";
            string material5 = "material5";
            string material6 = "material6";
            string material7 = "material7";
            string material11 = "material11";
            string material12 = "material12";
            string material13 = "material13";
            string material14 = "material14";
            string material15 = "material15";
            string material16 = "material16";
            string material17 = "material17";
            string material18 = "material18";
            string material19 = "material19";
            string material20 = "material20";
            string material21 = "material21";
            string material22 = "material22";

            string key = material1 + "-" + material2 + "-" + material3 + "-" + material4 + "-" + material5 + "-" + material6 + "-" + material7 + "-" + material11 + "-" + material12 + "-" + material13 + "-" + material14 + "-" + material15 + "-" + material16 + "-" + material17 + "-" + material18 + "-" + material19 + "-" + material20 + "-" + material21 + "-" + material22;

            if (!modelrefs.TryGetValue(key, out MultiTextureMeshRef meshref)) {
                // The shape is passed explicitly here, so GenMesh's "dravolor:shapes/" fallback
                // path is not used for the GUI mesh.
                AssetLocation shapeLocation = Shape.Base.CopyWithPathPrefixAndAppendixOnce("shapes/", ".json");
                Shape shape = Vintagestory.API.Common.Shape.TryGet(capi, shapeLocation);
                MeshData meshdata = GenMesh(capi, material1, material2, material3, material4, material5, material6, material7, material11, material12, material13, material14, material15, material16, material17, material18, material19, material20, material21, material22, shape);
                // The uploaded mesh is stored under the key, so later renders reuse it without
                // tessellating again.
                meshref = modelrefs[key] = capi.Render.UploadMultiTextureMesh(meshdata);
            }
            renderinfo.ModelRef = meshref;
            // Face culling is turned off for this held and GUI model.
            renderinfo.CullFaces = false;
        }
    }
}
