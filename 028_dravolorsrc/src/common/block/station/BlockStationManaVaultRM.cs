/*
 * Defines the mana vault station block. It turns itself toward the placing player in quarter turns
 * and hands right-clicks to its block entity. It also builds selection boxes, interaction hints, a
 * highlight and lacrima particles from that entity's slots. While a meditating player looks at it,
 * it times a research period per player and then grants the mana vault trait. GenMesh fills the
 * material fields and then tesselates with the block itself as texture source, so the indexer maps
 * each materialN code through those fields, and OnBeforeRender caches the uploaded GUI mesh
 * client-wide.
 */
using System.Text;
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.station;


/// <summary>
/// Acts as its own ITexPositionSource, so that tesselation in GenMesh asks this indexer for every
/// texture code of the shape.
/// </summary>
public class BlockStationManaVaultRM : BlockStationGenericRM, ITexPositionSource
{
    /// <summary>
    /// Created in OnLoaded for the researchmanavault trait; OnBeingLookedAt asks it whether the
    /// player already knows that trait and grants it once the research time has passed.
    /// </summary>
    public MagicalTraitsRM MeditationInsightDiscovery = null!;
    private Dictionary<string, CompositeTexture> textures = null!;
    private CompositeShape cshape = null!;
    /// <summary>
    /// Texture source of this block, fetched from the tesselator at the start of each GenMesh call;
    /// the indexer resolves every final texture code against it, so it must be set before
    /// tesselation begins.
    /// </summary>
    private ITexPositionSource tmpTextureSource = null!;
    /// <summary>
    /// Texture code substituted for shape code material1; each curmatmaterial field is written by
    /// GenMesh just before tesselation and read by the indexer, so they hold the values of the most
    /// recent GenMesh call.
    /// </summary>
    private string curmatmaterial1 = null!;
    private string curmatmaterial2 = null!;
    private string curmatmaterial3 = null!;
    private string curmatmaterial4 = null!;
    private string curmatmaterial5 = null!;
    private string curmatmaterial6 = null!;
    private string curmatmaterial7 = null!;
    private string curmatmaterial11 = null!;
    private string curmatmaterial12 = null!;
    private string curmatmaterial13 = null!;
    private string curmatmaterial14 = null!;
    private string curmatmaterial15 = null!;
    private string curmatmaterial16 = null!;
    private string curmatmaterial17 = null!;
    private string curmatmaterial18 = null!;
    private string curmatmaterial19 = null!;
    private string curmatmaterial20 = null!;
    private string curmatmaterial21 = null!;
    private string curmatmaterial22 = null!;

    /// <summary>
    /// Required by ITexPositionSource; GenMesh sets it to the block texture atlas size before
    /// tesselating.
    /// </summary>
    public Size2i AtlasSize { get; set; } = null!;

    /// <summary>
    /// Called by the tesselator for each texture code of the shape. Codes material1 to material7
    /// and material11 to material22 are redirected to the code stored in the matching field. In
    /// OnBeforeRender each code is passed as its own value, for example material1 -&gt; material1,
    /// so there the result equals the plain lookup.
    /// </summary>
    public TextureAtlasPosition this[string textureCode]
    {
        get
        {
            if (textureCode == "material1") return tmpTextureSource[curmatmaterial1];
            if (textureCode == "material2") return tmpTextureSource[curmatmaterial2];
            if (textureCode == "material3") return tmpTextureSource[curmatmaterial3];
            if (textureCode == "material4") return tmpTextureSource[curmatmaterial4];
            if (textureCode == "material5") return tmpTextureSource[curmatmaterial5];
            if (textureCode == "material6") return tmpTextureSource[curmatmaterial6];
            if (textureCode == "material7") return tmpTextureSource[curmatmaterial7];
            if (textureCode == "material11") return tmpTextureSource[curmatmaterial11];
            if (textureCode == "material12") return tmpTextureSource[curmatmaterial12];
            if (textureCode == "material13") return tmpTextureSource[curmatmaterial13];
            if (textureCode == "material14") return tmpTextureSource[curmatmaterial14];
            if (textureCode == "material15") return tmpTextureSource[curmatmaterial15];
            if (textureCode == "material16") return tmpTextureSource[curmatmaterial16];
            if (textureCode == "material17") return tmpTextureSource[curmatmaterial17];
            if (textureCode == "material18") return tmpTextureSource[curmatmaterial18];
            if (textureCode == "material19") return tmpTextureSource[curmatmaterial19];
            if (textureCode == "material20") return tmpTextureSource[curmatmaterial20];
            if (textureCode == "material21") return tmpTextureSource[curmatmaterial21];
            if (textureCode == "material22") return tmpTextureSource[curmatmaterial22];

            // Codes not redirected above are resolved directly in the block's texture source.
            return tmpTextureSource[textureCode];
        }
    }

    public float GetModelOffsetX = 0.06f;
    public float GetModelOffsetZ = 0.02f;
    public float GetModelOffsetY = 0.45999998f;

    public static string NAME { get; } = "BlockStationManaVaultRM";


    /// <summary>
    /// Resets the shared meditation timer and particle flag and builds the trait helper, which
    /// OnBeingLookedAt needs before its first call.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;
        MeditationInsightDiscovery =
            new MagicalTraitsRM(EMagicalTraits.researchmanavault.ToString());
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // The tooltip key is built from the first part of the item code, so variants sharing that
        // first part show the same text.
        var path = (inSlot.Itemstack.Collectible).FirstCodePart();

        // Both HasAttribute and GetBool must be true; a missing attribute falls into the else
        // branch and shows the locked message. The check reads the client's own player through
        // capi.
        if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
            capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{path}-1"));
        else
            dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));

        dsc.AppendLine(Lang.Get(""));
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

   
    /// <summary>
    /// Hands the click to the vault's block entity when one exists at the position and returns its
    /// result; otherwise the base behaviour applies.
    /// </summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationManaVaultRM be)
            return be.OnInteract(byPlayer, blockSel);

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel,
        ItemStack byItemStack)
    {
        // The base placement must succeed first so that the block entity exists before its angle
        // is set.
        var didPlace = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);

        if (!didPlace) return false;

        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationManaVaultRM bects)
        {
            // When placement was offset from the clicked block, stepping back along the opposite
            // face gives the clicked block, which the hit position is relative to.
            var onPos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;

            // Horizontal vector from the click point to the player, used to turn the vault toward
            // the player.
            var deltaX = (byPlayer.Entity.Pos.X - (onPos.X + blockSel.HitPosition.X));
            var deltaZ = (float)byPlayer.Entity.Pos.Z - (onPos.Z + blockSel.HitPosition.Z);

            // Yaw of that vector via Atan2(x, z), in radians between -π and π.
            double angleHor = (float)Math.Atan2(deltaX, deltaZ);


            var roundRad = GameMath.PIHALF;
            // Snaps the yaw to the nearest quarter turn. Example: deltaX 1 and deltaZ -1 give
            // atan2 ≈ 2.356, which is 1.5 after dividing by π/2; Math.Round rounds that to the
            // even 2, so the angle is π. With deltaX 0.2 and deltaZ 1: 0.197 → 0.126 → 0, so the
            // angle is 0.
            var roundAngle = (int)Math.Round(angleHor / roundRad) * roundRad;

            // The angle is stored before OnBlockPlaced so the entity already has its facing when
            // it handles the placed stack; GetSelectionBoxes later rotates by it.
            bects.MeshAngleRad = roundAngle;
            bects.OnBlockPlaced(byItemStack);
        }

        return didPlace;
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer,
        float dropQuantityMultiplier = 1)
    {
        return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
    }

    public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
    {
        if (entity == null) return;
        // Only players take damage, and only while the vault has a connected essence provider:
        // each call has a 5% chance of 0.5 fire damage, with this block and its position as
        // source.
        if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityStationManaVaultRM be)
            if (be.ConnectedEssenceProviderPos != null)
                if (world.Rand.NextDouble() < 0.05)
                    if (entity is EntityPlayer entplayer)
                        entity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Block,
                            SourceBlock = this,
                            Type = EnumDamageType.Fire,
                            SourcePos = pos.ToVec3d()
                        }, 0.5f);
    }

    public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot,
        IRecipeBase byRecipe)
    {
        // Crafting the vault sends an achievement unlock packet with the
        // achievementcraftthaumicworkbench trigger; the slots and recipe are not inspected.
        RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World,
            EAchievementTriggers.achievementcraftthaumicworkbench.ToString());
    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        // The timer and particle flag are fields shared by every vault, so each call first loads
        // the values saved for this player and writes them back at the end; a player without saved
        // values starts at 0 and false.
        MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
        MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
        // Stopping meditation resets the timer, so research progress is not kept between sessions.
        // Because the timer is a field on the Block, kept per player, all vaults share each player's.
        if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
        {
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else
        {
            // A new look at the block restarts the timer at the current in-game hour and re-arms
            // the particle effect, so looking away and back starts the research period again.
            if (firstTick)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Covers a player who starts meditating while already looking: firstTick has passed,
            // but the timer is still 0 from the reset branch.
            if (MeditationInsightResearchTimer == 0)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer,
                    MeditationInsightDiscovery.Trait))
            {
                // Only the client sends the particle effect, and the flag is cleared right after,
                // so the effect goes out once per arming rather than on every look tick.
                if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles)
                {
                    MeditationInsightResearchTimerSpawnParticles = false;
                    RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5,
                        EParticleSpellEffects.meditationinsight.ToString());
                }

                // The configured research time is scaled by 0.01 into in-game hours. Example: a
                // value of 100 means 1 hour, so a timer started at 10.0 grants the trait once
                // TotalHours passes 11.0; after that the known-trait check skips this block.
                if (MeditationInsightResearchTimer + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME *
                                                    0.01 < byPlayer.Entity.World.Calendar.TotalHours)
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer);
            }
        }
        // Saving after every branch keeps the per-player values in step with what this call set,
        // including a reset to 0.
        meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
        meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
    }

    public override void OnCollected(ItemStack stack, Entity entity)
    {
    }

    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
        // Highlights the selection in cyan only for block codes containing -normal whose input
        // slot holds an item; every other case returns black.
        if (Code.Path.Contains("-normal"))
            if (capi.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityStationManaVaultRM be)
                if (!be.inventory[be.SlotManaLacrimaInput].Empty)
                    return new Vec4f(0f, 255f, 255f, 1f);

        return new Vec4f(0f, 0f, 0f, 1f);
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        var be = blockAccessor.GetBlockEntity(pos) as BlockEntityStationManaVaultRM;

        // With usable slots the vault offers three boxes: a small top box, the main body and a
        // zero-size box. Their list index is the SelectionBoxIndex that RunWorldInteraction
        // compares against SlotManaTransfer.
        if (be?.UsableSlots != null)
        {
            var boxes = new List<Cuboidf>
            {
                new Cuboidf(0.3f, 0.75f, 0.3f, 0.7f, 1f, 0.7f),
                new Cuboidf(0.125f, 0f, 0.125f, 0.875f, 0.75f, 0.875f),
                new Cuboidf(0f, 0f, 0f, 0f, 0f, 0f)
            };

            // Each box turns about the block centre by the placement angle; 57.295776 converts
            // radians to degrees, so a MeshAngleRad of π/2 becomes 90°.
            for (var i = 0; i < boxes.Count; i++)
                boxes[i] = boxes[i].RotatedCopy(0f, (be?.MeshAngleRad ?? 0f) * 57.295776f, 0f,
                    new Vec3d(0.5, 0.5, 0.5));

            return boxes.ToArray();
        }

        // Without usable slots a single half-depth box is returned, turned by the same angle, or
        // by 0 when no block entity is present.
        return new[]
        {
            new Cuboidf(0f, 0f, 0f, 1f, 1f, 0.5f).RotatedCopy(0f, (be?.MeshAngleRad ?? 0f) * 57.295776f, 0f,
                new Vec3d(0.5, 0.5, 0.5))
        };
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection,
        IPlayer forPlayer)
    {
        return RunWorldInteraction(selection, world);
    }

    protected WorldInteraction[] RunWorldInteraction(BlockSelection blockSel, IWorldAccessor world)
    {
        var interactions = new WorldInteraction[] { };

        // Hints appear only for codes containing -normal- and for a client player whose
        // magic-unlocked attribute is true; otherwise the empty array is returned.
        if (Code.Path.Contains("-normal-"))
            if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))

                    if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationManaVaultRM beb)
                    {
                        var selectionBoxInteractIndex = blockSel.SelectionBoxIndex;

                        // Aiming at the box whose index equals SlotManaTransfer offers retrieving
                        // mana with right click and storing it with sneak plus right click; any
                        // other box offers the lacrima action.
                        if (blockSel.SelectionBoxIndex == beb.SlotManaTransfer)

                            interactions =
                            [
                                new WorldInteraction
                                {
                                    ActionLangCode = "dravolor:blockhelp-manavault-retrievemana",
                                    MouseButton = EnumMouseButton.Right,
                                },
                                new WorldInteraction
                                {
                                    ActionLangCode = "dravolor:blockhelp-manavault-storemana",
                                    MouseButton = EnumMouseButton.Right,
                                    HotKeyCode = "sneak"
                                }
                            ];
                        else

                            interactions =
                            [
                                new WorldInteraction
                                {
                                    ActionLangCode = "dravolor:blockhelp-manavault-manalacrima",
                                    MouseButton = EnumMouseButton.Right,
                                }
                            ];
                    }


        return interactions;
    }

    /// <summary>
    /// Builds the vault mesh with the given codes standing in for the shape's material textures.
    /// Shape and tesselator default to the block's own shape file under dravolor:shapes and the
    /// client tesselator. If no shape is found, it returns null before the atlas size or material
    /// fields are touched.
    /// </summary>
    public MeshData GenMesh(ICoreClientAPI capi,
        string material1In,
        string material2In,
        string material3In,
        string material4In,
        string material5In,
        string material6In,
        string material7In,
        string material11In,
        string material12In,
        string material13In,
        string material14In,
        string material15In,
        string material16In,
        string material17In,
        string material18In,
        string material19In,
        string material20In,
        string material21In,
        string material22In,
        Shape shape = null!,
        ITesselatorAPI tesselator = null!)
    {
        tesselator ??= capi.Tesselator;
        tmpTextureSource = tesselator.GetTextureSource(this);

        // The type is written in full because the simple name Shape inside this class resolves to
        // the block's shape property.
        shape ??= Vintagestory.API.Common.Shape.TryGet(capi, "dravolor:shapes/" + Shape.Base.Path + ".json");

        if (shape == null) return null!;

        AtlasSize = capi.BlockTextureAtlas.Size;

        // All codes are stored before tesselation, since the indexer reads them while the shape is
        // tesselated.
        curmatmaterial1 = material1In;
        curmatmaterial2 = material2In;
        curmatmaterial3 = material3In;
        curmatmaterial4 = material4In;
        curmatmaterial5 = material5In;
        curmatmaterial6 = material6In;
        curmatmaterial7 = material7In;
        curmatmaterial11 = material11In;
        curmatmaterial12 = material12In;
        curmatmaterial13 = material13In;
        curmatmaterial14 = material14In;
        curmatmaterial15 = material15In;
        curmatmaterial16 = material16In;
        curmatmaterial17 = material17In;
        curmatmaterial18 = material18In;
        curmatmaterial19 = material19In;
        curmatmaterial20 = material20In;
        curmatmaterial21 = material21In;
        curmatmaterial22 = material22In;

        // Passing this as texture source routes every face texture through the indexer; the
        // rotation is taken from the block's shape definition.
        tesselator.TesselateShape(
            "blockstationmanavault",
            shape, 
            out var modeldata, this,
            new Vec3f(Shape.rotateX, Shape.rotateY, Shape.rotateZ)
        );

        return modeldata;
    }

    public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource,
        ref MeshData decalModelData, ref MeshData blockModelData)
    {
        base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
    }

    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos,
        out bool isWindAffected)
    {
        // Always asks for client particle ticks; wind does not affect them.
        isWindAffected = false;
        return true;
    }

    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos,
        float windAffectednessAtPos, float secondsTicking)
    {
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityStationManaVaultRM be)
        {
            // Leaves without particles when the inventory or the input slot is missing; this and
            // the returns below also skip the base tick.
            if (be.inventory == null || be.inventory[be.SlotManaLacrimaInput] == null) return;

            var itemslot = be.inventory[be.SlotManaLacrimaInput];

            if (!itemslot.Empty)
            {
                var itemStack = itemslot.Itemstack;

                var collectibleObject = itemStack.Collectible;
                if (collectibleObject == null) return;

                var assetLocation = collectibleObject.Code;
                if (assetLocation == null) return;

                var itemName = assetLocation.Path;

                if (itemName == null) return;

                // The particle count grows with the tier found in the item path: 2, 5 or 20 per
                // tick, or 1, 2 or 3 in reduced mode, with larger last two arguments for higher
                // tiers. The three checks are separate ifs, so a path containing more than one
                // tier text spawns each batch.
                if (itemName.Contains("tier1"))
                {
                    var iterativenumb = 2;

                    if (DravoLor.config.REDUCEDPARTICLES_MODE) iterativenumb = 1;

                    for (var i = 0; i < iterativenumb; i++)
                        ParticlesRM.SpawnParticleManaVaultLacrima(capi.World.Player.Entity.World, pos,
                            true,"onrequiresessenceneutral", 0.15f, 0.22f);
                }

                if (itemName.Contains("tier2"))
                {
                    var iterativenumb = 5;

                    if (DravoLor.config.REDUCEDPARTICLES_MODE) iterativenumb = 2;

                    for (var i = 0; i < iterativenumb; i++)
                        ParticlesRM.SpawnParticleManaVaultLacrima(capi.World.Player.Entity.World, pos,
                            true,"onrequiresessenceneutral", 0.22f, 0.275f);
                }

                if (itemName.Contains("tier3"))
                {
                    var iterativenumb = 20;

                    if (DravoLor.config.REDUCEDPARTICLES_MODE) iterativenumb = 3;

                    for (var i = 0; i < iterativenumb; i++)
                        ParticlesRM.SpawnParticleManaVaultLacrima(capi.World.Player.Entity.World, pos,
                            true,"onrequiresessenceneutral", 0.35f, 0.35f);
                }
            }
        }

        // Reached when the block entity check fails or the slot handling finishes without an early
        // return.
        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }

    public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target,
        ref ItemRenderInfo renderinfo)
    {
        // Uploaded GUI meshes are cached client-wide under this name and keyed by the material
        // codes, so GenMesh and the upload run only on a cache miss.
        var meshrefs = ObjectCacheUtil.GetOrCreate(capi,
            "blockManaVaultGuiMeshRefs",
            () => new Dictionary<string, MultiTextureMeshRef>()
        );

       
        // Each code is its own texture name, so the indexer's substitution leaves the lookups
        // unchanged.
        var material1 = "material1";
        var material2 = "material2";
        var material3 = "material3";
        var material4 = "material4";
        var material5 = "material5";
        var material6 = "material6";
        var material7 = "material7";
        var material11 = "material11";
        var material12 = "material12";
        var material13 = "material13";
        var material14 = "material14";
        var material15 = "material15";
        var material16 = "material16";
        var material17 = "material17";
        var material18 = "material18";
        var material19 = "material19";
        var material20 = "material20";
        var material21 = "material21";
        var material22 = "material22";


        // All parts are fixed literals, so the key is the same material1-...-material22 string on
        // every call, and after the first miss every call reuses the same cached mesh.
        var key = 
            material1 + "-" + 
            material2 + "-" + 
            material3 + "-" + 
            material4 + "-" + 
            material5 + "-" + 
            material6 + "-" + 
            material7 + "-" +
            material11 + "-" + 
            material12 + "-" + 
            material13 + "-" + 
            material14 + "-" + 
            material15 + "-" + 
            material16 + "-" + 
            material17 + "-" + 
            material18 + "-" + 
            material19 + "-" + 
            material20 + "-" + 
            material21 + "-" + 
            material22;

        if (!meshrefs.TryGetValue(key, out var meshRef))
        {
            // The shape is loaded here and passed in so that GenMesh skips its own lookup under
            // the "dravolor:shapes/" path.
            var shapeloc = Shape.Base.CopyWithPathPrefixAndAppendixOnce("shapes/", ".json");
            var shape = Vintagestory.API.Common.Shape.TryGet(capi, shapeloc);
           
            var meshdata =
                GenMesh(capi,
                  
                    material1,
                    material2,
                    material3,
                    material4,
                    material5,
                    material6,
                    material7,
               
                    material11,
                    material12,
                    material13,
                    material14,
                    material15,
                    material16,
                    material17,
                    material18,
                    material19,
                    material20,
                    material21,
                    material22,
                    shape);

            // The uploaded reference is stored under the key, so later calls skip generation and
            // upload.
            meshRef = meshrefs[key] = capi.Render.UploadMultiTextureMesh(meshdata);
        }

        renderinfo.ModelRef = meshRef;
        // Face culling is turned off when this item model is rendered.
        renderinfo.CullFaces = false;
    }
}
