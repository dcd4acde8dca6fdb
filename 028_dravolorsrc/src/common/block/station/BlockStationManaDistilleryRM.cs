/*
 * Defines a mana distillery block type whose work is mostly delegated to its block entity. The
 * block routes interaction to the entity and, at placement, snaps the entity's mesh angle to the
 * quarter turn nearest the player. It shapes selection boxes from the entity's slots and angle,
 * hurts players standing in a linked distillery, and emits coloured client particles that depend
 * on the linked provider block. While a meditating player looks at it, it times a per-player
 * research countdown that grants a trait. It also acts as its own texture source, so it can build
 * and cache the held-item mesh.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.block.station
{
    /// <summary>
    /// Implements ITexPositionSource so that the tesselator can call this block's indexer for
    /// texture positions while GenMesh runs.
    /// </summary>
    public class BlockStationManaDistilleryRM : BlockStationGenericRM, ITexPositionSource
    {
        public static string NAME { get; } = "BlockStationManaDistilleryRM";

        #region Variables
        #region Variables - Magical Traits
        /// <summary>
        /// Created in OnLoaded and used in OnBeingLookedAt, so it is null until the block has
        /// loaded.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;
        #endregion
        #endregion

        #region Constructor
        public BlockStationManaDistilleryRM() { }
        #endregion

        #region Behaviour
        #region Behaviour - Initialize
        #region Behaviour - Initialize - Magical Traits
        // <summary>
        // Initialize the magical traits instances for the block.
        // </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            // Calls the base first so that inherited setup is complete before the research state
            // below is reset.
            base.OnLoaded(api);

            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
            // The trait is identified by the enum member's name as a string.
            MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchmanadistillery.ToString());
        }
        #endregion
        #endregion
        #region Behaviour - Menu Tooltip Displays
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first code part picks the tooltip key: a first part of X gives the key
            // dravolor:tooltip-block-X-1.
            string thisblockfirstpathname = inSlot.Itemstack.Collectible.FirstCodePart();

            // Both checks are needed. A player whose attributes lack the unlock flag, or have it
            // set to false, gets the obscured message instead of the real description.
            if ((capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")) && 
                (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + thisblockfirstpathname + "-1"));
            }
            else
            {  
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            // Appends a blank separator line between the description and the station tag.
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));

            // The base text is added after this block's own lines, so it appears below them.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        #endregion
        #region Behaviour - OnInteract
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // The as cast yields null when there is no block entity at the position or it is of
            // another type.
            BlockEntityStationManaDistilleryRM be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationManaDistilleryRM;

            if (be != null)
            {
                // The entity's return value decides whether the interaction counts as handled.
                return be.OnInteract(byPlayer, blockSel);
            }
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }
        #endregion
        #region Behaviour - OnPlaceBlock
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            // The block entity exists only once the base placement succeeds, so everything below
            // depends on it.
            bool didPlacementGoThrough = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
            if (didPlacementGoThrough)
            {
                if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationManaDistilleryRM BEBlockStationManaDistilleryRM)
                {
                    BlockPos position;
                    // When the selection was offset onto a neighbour, the hit position is measured
                    // from the block one step back across the face. Otherwise it is measured from
                    // the selected position itself.
                    if (blockSel.DidOffset)
                    {
                        position = blockSel.Position.AddCopy(blockSel.Face.Opposite);
                    }
                    else
                    {
                        position = blockSel.Position;
                    }

                    // dx and dz run from the hit point to the player. Atan2(dx, dz) then gives the
                    // player's bearing around the vertical axis.
                    double dx = byPlayer.Entity.Pos.X - (position.X + blockSel.HitPosition.X);
                    double dz = (float)byPlayer.Entity.Pos.Z - (position.Z + blockSel.HitPosition.Z);
                    double angleHor = (float)Math.Atan2(dx, dz);

                    float deg90 = GameMath.PIHALF;
                    // Snaps the bearing to the nearest multiple of 90 degrees. For example, 2.0
                    // rad divided by 1.5708 is 1.27, which rounds to 1 and gives PI/2. A bearing
                    // of 2.5 rad gives 1.59, which rounds to 2 and gives PI.
                    float roundRad = ((int)Math.Round(angleHor / (double)deg90)) * deg90;
                    BEBlockStationManaDistilleryRM.MeshAngleRad = roundRad;
                    // The angle is stored before OnBlockPlaced so that the entity already knows
                    // its facing when it handles placement.
                    BEBlockStationManaDistilleryRM.OnBlockPlaced(byItemStack);
                }
            }
            // Returns the base result even when the block entity was missing and no angle was set.
            return didPlacementGoThrough;
        }
    #endregion
    #region Behaviour - On Destroyed
    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }
    #endregion
    #region Behaviour - Magical Traits - In-Game Entity Walk point
    /// <summary>
    /// While a distillery is linked to a provider, any player inside the block takes 0.5 blunt
    /// damage with a 5% chance on each call. Other entities are never hurt.
    /// </summary>
    public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity == null)
            {
                return;
            }

            if (world.BlockAccessor.GetBlockEntity(pos) is not BlockEntityStationManaDistilleryRM eBlockStationObeliskRM)
            {
                return;
            }
            else
            {
                // Only a distillery with a connected provider position can hurt anyone.
                if (eBlockStationObeliskRM.ConnectedEssenceProviderPos != null)
                {
                    if (world.Rand.NextDouble() < 0.05) { 
                             
                        if (entity is EntityPlayer)
                        {
                            entity.ReceiveDamage(new DamageSource
                            {
                                Source = EnumDamageSource.Block,
                                SourceBlock = this,
                                Type = EnumDamageType.BluntAttack,
                                SourcePos = pos.ToVec3d()
                            }, 0.5f);                            
                        }
                    }
                }
            }
        }
        #endregion
        #region Behaviour - Magical Traits - Discovery Through World Interaction
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // The timer and particle flag are shared fields, so each call first loads this
            // player's saved values. A player with no saved values starts at 0 and false.
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            // A player who is not meditating has both values reset, and the reset values are saved
            // at the end, so the next meditation starts a fresh countdown.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))           
            {
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
            }
            else
            {
                // On the first tick of looking at the block, the countdown restarts from the
                // current total game hours. Looking away and back therefore starts it over.
                if (firstTick)
                {
                    // The timer and particle flag are fields on the block type, not on the block
                    // entity, kept per player, so every placed distillery shares each player's
                    // values.
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }

                // A timer of 0 means no countdown is running, so the current time is stamped as
                // the start even when this is not the first tick.
                if (MeditationInsightResearchTimer == 0.0d)
                {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }
                
                // Nothing further happens once the player already knows this trait.
                if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
                {
                    if (byPlayer.Entity.World.Side.IsClient())
                    {
                        if (blockSel != null)
                        {
                            // Clearing the flag right after sending means the particle effect is
                            // sent once per countdown start, not on every tick.
                            if (MeditationInsightResearchTimerSpawnParticles == true) 
                            { 
                                MeditationInsightResearchTimerSpawnParticles = false;
                                RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5.0f, EParticleSpellEffects.meditationinsight.ToString());
                            }
                        }
                    }
                    
                    // The configured research time is scaled by 0.01 into game hours. A setting of
                    // 100 grants the trait one game hour after the start. Until the trait is
                    // known, the grant call repeats on every later tick.
                    if (MeditationInsightResearchTimer + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01 < byPlayer.Entity.World.Calendar.TotalHours)
                    {
                        MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                    }                   
                }
            }               
            // Writes the shared fields back under this player's id so that the next call restores
            // them.
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }

        #endregion
        #region Behaviour - OnCollectedByPlayer
        public override void OnCollected(ItemStack stack, Entity entity)
        {
        }
       
        #endregion
        #endregion
        #region Overriding Selectionboxes, Inventory, 
        /// <summary>
        /// With usable slots present, returns four boxes: body, rune ring, base plate and lift.
        /// Otherwise it returns one box covering half the block. Every box is rotated to the
        /// entity's mesh angle.
        /// </summary>
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityStationManaDistilleryRM blockEntityStationManaDistilleryRM = blockAccessor.GetBlockEntity(pos) as BlockEntityStationManaDistilleryRM;

            if (blockEntityStationManaDistilleryRM?.UsableSlots != null)
            {
                List<Cuboidf> boxes = new List<Cuboidf>();
                // main hitbox
                boxes.Add(new Cuboidf(0.1875f, 0f, 0.1875f, 0.8125f, 0.6f, 0.8125f));

                // rune ring hitbox
                boxes.Add(new Cuboidf(0.1875f, 0.6f, 0.1875f, 0.8125f, 0.7f, 0.8125f));



                // lower basement
                boxes.Add(new Cuboidf(0f, 0, 0f, 1f, 0.0625f, 1f));


                // artifact supporting lift
                boxes.Add(new Cuboidf(0.3125f, 0.7f, 0.3125f, 0.6875f, 0.85f, 0.6875f));
                

                // rotate for mesh angle
                for (int index = 0; index < boxes.Count; index++)
                {
                    // Each box is rotated about the block centre by the mesh angle converted to
                    // degrees. PI/2 becomes 90, and a missing entity gives 0.
                    boxes[index] = boxes[index].RotatedCopy(0, (blockEntityStationManaDistilleryRM?.MeshAngleRad ?? 0) * GameMath.RAD2DEG, 0, new Vec3d(0.5, 0.5, 0.5));
                }

                return boxes.ToArray();
            }

            // The fallback box spans z from 0 to 0.5, so its rotation decides which half of the
            // block stays selectable.
            return new Cuboidf[] { new Cuboidf(0, 0, 0, 1, 1f, 0.5f).RotatedCopy(0, (blockEntityStationManaDistilleryRM?.MeshAngleRad ?? 0) * GameMath.RAD2DEG, 0, new Vec3d(0.5, 0.5, 0.5)) };

        }
        #endregion
        #region On Crafting
        public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            // Crafting this block sends a magical achievement unlock packet with the named trigger
            // to the world.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(this.api.World, EAchievementTriggers.achievementcraftthaumicworkbench.ToString());      //#magicalachievement
        }
        #endregion
        #region ITexSource implementation;
        public Size2i AtlasSize { get; set; }

        /// <summary>
        /// Maps the five placeholder codes to the material codes stored by GenMesh. Any other code
        /// is looked up unchanged in the tesselator's source.
        /// </summary>
        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                if (textureCode == "material1") { return tmpTextureSource[curmatmaterial1]; }
                else if (textureCode == "material2") { return tmpTextureSource[curmatmaterial2]; }
                else if (textureCode == "material3") { return tmpTextureSource[curmatmaterial3]; }
                else if (textureCode == "material4") { return tmpTextureSource[curmatmaterial4]; }
                else if (textureCode == "material5") { return tmpTextureSource[curmatmaterial5]; }
                else return tmpTextureSource[textureCode];
            }
        }

        /// <summary>
        /// Assigned in GenMesh before tesselation begins, because the indexer reads it.
        /// </summary>
        private ITexPositionSource tmpTextureSource;
        private string curmatmaterial1;
        private string curmatmaterial2;
        private string curmatmaterial3;
        private string curmatmaterial4;
        private string curmatmaterial5;


        /// <summary>
        /// The texture source is prepared first, then the shape is resolved, then the materials are
        /// stored, and only then is the shape tesselated. Returns null when no shape can be found.
        /// </summary>
        public MeshData GenMesh(ICoreClientAPI capi, string material1In, string material2In, string material3In, string material4In, string material5In, Shape shape = null, ITesselatorAPI tesselator = null)
        {
            if (tesselator == null)
            {
                tesselator = capi.Tesselator;
            }

            // Takes the tesselator's texture source for this block so the indexer can fall back to
            // it.
            tmpTextureSource = tesselator.GetTextureSource(this);

            if (shape == null)
            {
                // When the caller gave no shape, loads one from the dravolor shapes folder using
                // the base path of the block's own shape.
                shape = Shape.TryGet(capi, "dravolor:shapes/" + this.Shape.Base.Path + ".json");
            }

            if (shape == null)
            {
                return null;
            }

            AtlasSize = capi.BlockTextureAtlas.Size;
            curmatmaterial1 = material1In;
            curmatmaterial2 = material2In;
            curmatmaterial3 = material3In;
            curmatmaterial4 = material4In;
            // The material codes must be set before TesselateShape, since the indexer reads them
            // during that call.
            curmatmaterial5 = material5In;


            // Rotates the mesh by the rotation angles of the block's own shape.
            tesselator.TesselateShape("blockstationManaDistillery", shape, out var meshdata, this, new Vec3f(Shape.rotateX, Shape.rotateY, Shape.rotateZ));
            return meshdata;
        }
        #endregion

        #region
        public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
        {
            base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
        }

        #endregion

        #region Mechanic - Particles;

        /// <summary>
        /// Always opts in, without wind influence, so the client keeps calling
        /// OnAsyncClientParticleTick for each of these blocks.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;
            return true;
        }

        //allows appending particles to be rendered by the game engine
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // This runs on the async particle thread, so block data is read through the manager's
            // block accessor.
            BlockEntityStationManaDistilleryRM bEStationManaDistilleryRM = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationManaDistilleryRM;

            if (bEStationManaDistilleryRM != null)
            {
                if (bEStationManaDistilleryRM.ConnectedEssenceProviderPos != null)
                {
                    // The provider block's type selects the particle colour. Processing particles
                    // are added to the idle ones only while EssenceProcessingTimeCurrent is above
                    // zero.
                    Block providerBlock = manager.BlockAccess.GetBlock(new BlockPos(bEStationManaDistilleryRM.ConnectedEssenceProviderPos.X, bEStationManaDistilleryRM.ConnectedEssenceProviderPos.Y, bEStationManaDistilleryRM.ConnectedEssenceProviderPos.Z));
                    if (providerBlock is BlockStationObeliskRM)
                    {
                        // Next(25) adds 0 to 24, so this range gives B 30 to 54, G 120 to 144, R
                        // 230 to 254 and A 220 to 254.
                        int colorB = 30 + Random.Shared.Next(25);
                        int colorG = 120 + Random.Shared.Next(25); ;
                        int colorR = 230 + Random.Shared.Next(25); ;
                        int colorA = 220 + Random.Shared.Next(35); ;
                        ParticlesRM.SpawnParticleManaDistilleryIdle(manager, api.World, pos, colorB, colorG, colorR, colorA);              //RGB-A Colors
                        if (bEStationManaDistilleryRM.EssenceProcessingTimeCurrent > 0.0f)
                        {
                            ParticlesRM.SpawnParticleManaDistilleryProcessing(manager, api.World, pos, colorB, colorG, colorR, colorA);              //RGB-A Colors
                        }
                    }
                    if (providerBlock is BlockStationCelestialPrismRM)
                    {
                        // All three colour channels fall between 150 and 174 here, giving a grey
                        // tone.
                        int colorB = 150 + Random.Shared.Next(25); ;
                        int colorG = 150 + Random.Shared.Next(25); ;
                        int colorR = 150 + Random.Shared.Next(25); ;
                        int colorA = 220 + Random.Shared.Next(35); ;
                        ParticlesRM.SpawnParticleManaDistilleryIdle(manager, api.World, pos, colorB, colorG, colorR, colorA);
                        if (bEStationManaDistilleryRM.EssenceProcessingTimeCurrent > 0.0f)
                        {
                            ParticlesRM.SpawnParticleManaDistilleryProcessing(manager, api.World, pos, colorB, colorG, colorR, colorA);              //RGB-A Colors
                        }
                    }
                    if (providerBlock is BlockStationDevouringVoidRM)
                    {
                        // Here B is 150 to 174, G is 0 to 24 and R is 120 to 144.
                        int colorB = 150 + Random.Shared.Next(25);
                        int colorG = 0 + Random.Shared.Next(25);
                        int colorR = 120 + Random.Shared.Next(25);
                        int colorA = 220 + Random.Shared.Next(35);
                        ParticlesRM.SpawnParticleManaDistilleryIdle(manager, api.World, pos, colorB, colorG, colorR, colorA);              //RGB-A Colors
                        if (bEStationManaDistilleryRM.EssenceProcessingTimeCurrent > 0.0f)
                        {
                            ParticlesRM.SpawnParticleManaDistilleryProcessing(manager, api.World, pos, colorB, colorG, colorR, colorA);              //RGB-A Colors
                        }
                    }
                    
                }
            }
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
        #endregion


               

        #region
        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetZ = 0.02f;
        public float GetModelOffsetY = 0.46f;
        public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
        {
            // The dictionary is cached in the client API under a fixed key, so uploaded mesh
            // references survive across render calls.
            Dictionary<string, MultiTextureMeshRef> orCreate = ObjectCacheUtil.GetOrCreate(capi, "blockManaDistilleryGuiMeshRefs", () => new Dictionary<string, MultiTextureMeshRef>());
            
            // The materials are the placeholder codes themselves. The indexer therefore resolves
            // material1 to the source's own material1 texture, and the cache key below is always
            // the same single string.
            string material1In = "material1";
            string material2In = "material2";
            string material3In = "material3";
            string material4In = "material4";
            string material5In = "material5";


            string cacheKey = material1In + "-" + material2In + "-" + material3In + "-" + material4In + "-" + material5In;

            if (!orCreate.TryGetValue(cacheKey, out var value))
            {
                // Turns the shape base into a path under shapes/ that ends in .json.
                var xyz = Shape.Base.CopyWithPathPrefixAndAppendixOnce("shapes/", ".json");
                var shape = Shape.TryGet(capi, xyz);
                var meshdata = GenMesh(capi, material1In, material2In, material3In, material4In, material5In, shape);

                // The mesh is uploaded once per cache key and reused on every later render.
                value = (orCreate[cacheKey] = capi.Render.UploadMultiTextureMesh(meshdata));
            }

            renderinfo.ModelRef = value;
            // Face culling is turned off for this item render.
            renderinfo.CullFaces = false;

        }
        #endregion

    }
}
