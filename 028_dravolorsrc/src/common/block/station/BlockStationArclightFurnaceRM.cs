/*
 * Implements the furnace block's behaviour. Placing it snaps its facing to a quarter turn and
 * stores that angle on the block entity. Single dropped items are pulled into the entity's input
 * slot one at a time, and standing inside while a provider is linked can burn a player. Client
 * code reads the entity's PowerStatus, ConnectedEssenceProviderPos and processing fields to choose
 * a selection tint, rotated hit boxes and particle colours for each kind of linked provider.
 * GenMesh stores five material codes and a texture source on the block, and the indexer reads them
 * back during tesselation, so GenMesh must set them first. The meditation research timer fields
 * belong to the block type and are kept per player, so every furnace position shares one timer
 * for each viewer.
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
using Vintagestory.GameContent;

namespace dravolor.src.common.block.station
{
    public class BlockStationArclightFurnaceRM : BlockStationGenericRM, ITexPositionSource
    {
        public static string NAME { get; } = "BlockStationArclightFurnaceRM";

        /// <summary>
        /// Research trait object built in OnLoaded from the researcharclightfurnace trait.
        /// OnBeingLookedAt checks whether a meditating player already knows it and grants it once
        /// enough time has passed.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        /// <summary>
        /// Texture source supplied by the tesselator and set in GenMesh before tesselation. The
        /// indexer forwards every lookup to it, so it has to be assigned before the indexer is
        /// used.
        /// </summary>
        private ITexPositionSource? tmpTextureSource;
        
        /// <summary>
        /// The five material codes are written by GenMesh and read by the indexer. Together they
        /// map the shape's material1 to material5 texture slots onto whatever codes the caller
        /// passed.
        /// </summary>
        private string? curmatmaterial1;

        private string? curmatmaterial2;

        private string? curmatmaterial3;

        private string? curmatmaterial4;

        private string? curmatmaterial5;

        /// <summary>
        /// Size of the block texture atlas, refreshed on every GenMesh call. It is part of the
        /// ITexPositionSource contract.
        /// </summary>
        public Size2i AtlasSize { get; set; }

        /// <summary>
        /// Queried by the tesselator for each texture code in the shape. The codes material1 to
        /// material5 are redirected to the codes GenMesh stored, and any other code is looked up
        /// unchanged. For example, after GenMesh is called with material1In set to material1, a
        /// request for material1 resolves to the block's own material1 texture.
        /// </summary>
        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                if (textureCode == "material1")
                {
                    return this.tmpTextureSource[this.curmatmaterial1];
                }
                else if (textureCode == "material2")
                {
                    return this.tmpTextureSource[this.curmatmaterial2];
                }
                else if (textureCode == "material3")
                {
                    return this.tmpTextureSource[this.curmatmaterial3];
                }
                else if (textureCode == "material4")
                {
                    return this.tmpTextureSource[this.curmatmaterial4];
                }
                else if (textureCode == "material5")
                {
                    return this.tmpTextureSource[this.curmatmaterial5];
                }
                else
                {
                    return this.tmpTextureSource[textureCode];
                }
            }
        }

        public float GetModelOffsetX = 0.06F;
        public float GetModelOffsetZ = 0.02F;
        public float GetModelOffsetY = 0.46F;

        public BlockStationArclightFurnaceRM() : base()
        {
        }

        /// <summary>
        /// Sets the research timer to zero and clears its particle flag, so the first meditating
        /// look in OnBeingLookedAt starts a fresh count. Then builds the trait object used for
        /// meditation research.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.MeditationInsightResearchTimer = 0;
            this.MeditationInsightResearchTimerSpawnParticles = false;
            this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researcharclightfurnace.ToString());
        }

        /// <summary>
        /// Builds the hover tooltip. blockCodeName is the first part of the held block's code and
        /// selects the language key tooltip-block-&lt;part&gt;-1. On the client, a player whose
        /// magic-unlocked watched attribute is false sees only the incomprehension line, a blank
        /// line and the base info. The server side skips that check and always writes the full
        /// text.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string blockCodeName = inSlot.Itemstack.Collectible.FirstCodePart(0);

            if (world.Side.IsClient())
            {
                ICoreClientAPI ic = this.api as ICoreClientAPI;

                bool isMagicUnlocked = ic.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm");

                if (!isMagicUnlocked)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + blockCodeName + "-1"));
            dsc.AppendLine(Lang.Get(""));

            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Hands interaction to the furnace entity, whose return value decides whether the
        /// interaction continues. The base block handles it only when no furnace entity exists at
        /// the position.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockEntityStationArclightFurnaceRM behdo = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationArclightFurnaceRM;
            if (behdo != null)
            {
                return behdo.OnInteract(byPlayer, blockSel);
            }
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        /// <summary>
        /// Places the block. Only when placement succeeds and a furnace entity exists does it snap
        /// the entity's facing toward the placing player and pass it the placed stack.
        /// </summary>
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            bool resultbool = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);

            if (resultbool == true)
            {
                BlockEntityStationArclightFurnaceRM behdo = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationArclightFurnaceRM;

                if (behdo != null)
                {
                    // When the selection was offset, the block really sits one step back across
                    // the hit face, so the angle is measured from that position.
                    var pos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;

                    // Synchronize the rotational difference between mesh and blockFacing in BE
                    double dx = byPlayer.Entity.Pos.X - (pos.X + blockSel.HitPosition.X);
                    double dz = (float)byPlayer.Entity.Pos.Z - (pos.Z + blockSel.HitPosition.Z);
                    // Horizontal angle from the hit point to the player, from atan2(dx, dz).
                    double angleHor = (float)Math.Atan2(dx, dz);

                    float deg90 = GameMath.PIHALF;
                    // Rounds the angle to the nearest quarter turn. Example: dx = 2 and dz = -1
                    // give an atan2 of about 2.034 rad; 2.034 / 1.571 = 1.295, which rounds to 1,
                    // so MeshAngleRad becomes about 1.571 rad (90 degrees). GetSelectionBoxes
                    // later rotates its boxes by this same value.
                    float rotateYrad = (int)Math.Round(angleHor / deg90) * deg90;
                    behdo.MeshAngleRad = rotateYrad;

                    // Called after MeshAngleRad is assigned, so the facing is already stored when
                    // the entity handles the placed stack.
                    behdo.OnBlockPlaced(byItemStack);
                }
            }

            return resultbool;
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {            
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }

        /// <summary>
        /// Runs for entities inside the block space. Players may take burn damage while a provider
        /// is linked, and single dropped items are absorbed into the input slot. When behdo is
        /// null, no damage is dealt and items are left alone.
        /// </summary>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity == null) { return; }

            BlockEntityStationArclightFurnaceRM behdo = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;

            if (behdo != null)
            {
            
                if (behdo.ConnectedEssenceProviderPos != null)
                {
                    // Occasionally burns players standing inside a connected furnace
                    if (world.Rand.NextDouble() < (0.05))                    
                    {
                        if (entity is EntityPlayer)
                        {                        
                            entity.ReceiveDamage(new DamageSource()
                            {
                                Source = EnumDamageSource.Block,
                                SourceBlock = this,
                                Type = EnumDamageType.Fire,
                                SourcePos = pos.ToVec3d(),
                            }, 0.5F);
                        }
                    }
                }
            }

            // isitem
            if (entity is EntityItem)
            {
                EntityItem entityi = (EntityItem)entity;
            
                // isitem not nullitem and alive
                if (entityi.Itemstack != null && entity.Alive)
                {
                    // isitem inventory slot useableAlpha
                    if (!(entityi.Itemstack.StackSize == 1)) { return; }

                    // isitem not null & not empty
                    if (behdo != null)
                    {
                        ItemSlot iswhddis = behdo.Inventory[behdo.SlotInput];

                        // hadslot 0 is empty, create the new item and process.
                        if (iswhddis.Empty)
                        {
                            this.RunStartCreationProcess(world, entityi, behdo, pos, EArclightFurnacePowerStatus.essenceinfusion.ToString());
                            return;
                        }

                        // ########################################################## slot 0 not empty & same item.
                        if (entityi.Itemstack.Collectible.Code == iswhddis.Itemstack.Collectible.Code)
                        {
                            // make sure we do not change its current state
                            if (!behdo.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()))
                            {
                                behdo.PowerStatus = EArclightFurnacePowerStatus.essenceinfusion.ToString();
                            }

                            // #########################################################  for item
                            if (entityi.Itemstack.Class == EnumItemClass.Item)
                            {
                                // The slot grows by one only while it is below the stored item's
                                // MaxStackSize. Example: 3 in the slot with a limit of 64 becomes
                                // 4. A full slot leaves the dropped item where it is.
                                if (iswhddis.Itemstack.StackSize < behdo.Inventory[behdo.SlotInput].Itemstack.Item.MaxStackSize)
                                {
                                    iswhddis.Itemstack.StackSize = behdo.Inventory[behdo.SlotInput].Itemstack.StackSize + 1;
                                    behdo.Inventory.MarkSlotDirty(behdo.SlotInput);

                                    if (world.Side.IsServer())
                                    {
                                        // Only the server despawns the dropped entity. The slot
                                        // change, sound and dirty marking run on whichever side
                                        // called.
                                        entityi.Die(reason: EnumDespawnReason.PickedUp);
                                    }

                                    // play the sound
                                    world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false, 10F, 0.15F);

                                    // Updates the block entity
                                    behdo.MarkDirty(redrawOnClient: true);

                                    // update the mesh
                                    behdo.updateMeshes();
                                    return;
                                }
                            }

                            // #########################################################  for block
                            if (entityi.Itemstack.Class == EnumItemClass.Block)
                            {
                                if (iswhddis.Itemstack.StackSize < behdo.Inventory[behdo.SlotInput].Itemstack.Block.MaxStackSize)
                                {
                                    iswhddis.Itemstack.StackSize = behdo.Inventory[behdo.SlotInput].Itemstack.StackSize + 1;
                                    behdo.Inventory.MarkSlotDirty(behdo.SlotInput);

                                    if (world.Side.IsServer())
                                    {
                                        entityi.Die(reason: EnumDespawnReason.PickedUp);
                                    }

                                    // play the sound
                                    world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false, 10F, 0.15F);

                                    // Updates the block entity
                                    behdo.MarkDirty(redrawOnClient: true);
                                }
                            }
                        }
                    }
                }
            }         
        }

        /// <summary>
        /// Crafting this block sends a magical achievement unlock packet with the trigger given
        /// here.
        /// </summary>
        public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementcraftarclightfurnace.ToString(), true);
        }

        /// <summary>
        /// Drives meditation research while a player looks at the block. Without the meditation
        /// watched attribute, the timer is cleared and nothing else happens. Otherwise the timer
        /// starts at the current TotalHours on the first look tick or whenever it is zero. Research
        /// particles spawn on every call, and once enough in-game hours have passed without the
        /// trait being known, the trait is granted.
        /// </summary>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            this.MeditationInsightResearchTimer = this.meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            this.MeditationInsightResearchTimerSpawnParticles = this.meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            bool isEntityMeditatingActive = byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm");

            if (!isEntityMeditatingActive)
            {
                this.MeditationInsightResearchTimer = 0;
                this.MeditationInsightResearchTimerSpawnParticles = false;
                this.meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                this.meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                return;
            }

            if (firstTick)
            {
                this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                this.MeditationInsightResearchTimerSpawnParticles = true;
            }

            if (this.MeditationInsightResearchTimer == 0)
            {
                this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                this.MeditationInsightResearchTimerSpawnParticles = true;
            }

            ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40F, blockSel.Position.ToVec3d().AddCopy(0.5F, 0.5F, 0.5F), 0, 180, 180, 120, 0, 50, 50, 135, 1.5F);

            if (!this.MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, this.MeditationInsightDiscovery.Trait))
            {
                // The research time config is scaled by 0.01 into in-game hours. For example, a
                // config value of 50 means 0.5 hours must pass after the timer started. A look by
                // this player without meditating resets their timer to zero and restarts the
                // count.
                if (this.MeditationInsightResearchTimer + ((DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01)) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    this.MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }
            }
            this.meditationTimersByPlayer[byPlayer.PlayerUID] = this.MeditationInsightResearchTimer;
            this.meditationParticlesByPlayer[byPlayer.PlayerUID] = this.MeditationInsightResearchTimerSpawnParticles;
        }

        /// <summary>
        /// When the block is picked up, the server sends the furnace achievement unlock to the
        /// collecting entity.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementcraftarclightfurnace.ToString(), true);
        }

        /// <summary>
        /// The selection outline is tinted only when the block code contains -normal and the
        /// furnace's PowerStatus is essenceinfusion. Every other case returns black with alpha 1.
        /// </summary>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Aplies the tint color if it meets with following statement
            if (this.Code.Path.Contains("-normal"))
            {
                BlockEntityStationArclightFurnaceRM behda = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;
            
                if (behda != null)
                {
                    if (behda.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()))
                    {                
                        return new Vec4f(0.0F, 255F, 255F, 1F);
                    }
                }
            }
            return new Vec4f(0.0F, 0.0F, 0.0F, 1F);            
        }

        /// <summary>
        /// Returns the detailed hit boxes once the entity has UsableSlots set, and a single
        /// half-depth box otherwise. Both are rotated about the block centre by MeshAngleRad
        /// converted to degrees, so a MeshAngleRad of about 1.571 turns them 90 degrees to line up
        /// with the placed mesh.
        /// </summary>
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityStationArclightFurnaceRM behda = blockAccessor.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;

            // for this special case, we have overridden the method with a different hit box.
            if (behda?.UsableSlots != null)
            {
                List<Cuboidf> boxes = new List<Cuboidf>();

                // bottom part
                boxes.Add(new Cuboidf(0.1875F, 0.0F, 0.1875F, 0.8125F, 0.6F, 0.8125F));
                boxes.Add(new Cuboidf(0.1875F, 0.6F, 0.1875F, 0.8125F, 0.7F, 0.8125F));
                // floor part
                boxes.Add(new Cuboidf(0.0F, 0.0F, 0.0F, 1.0F, 0.0625F, 1.0F));
                // top part
                boxes.Add(new Cuboidf(0.3125F, 0.7F, 0.3125F, 0.6875F, 0.85F, 0.6875F));

                // Each box is replaced in place by its rotated copy, so the list keeps its order.
                for (int i = 0; i < boxes.Count; i++)
                {
                    boxes[i] = boxes[i].RotatedCopy(0, (behda?.MeshAngleRad ?? 0)*GameMath.RAD2DEG, 0, new Vec3d(0.5, 0.5, 0.5));
                }

                return boxes.ToArray();
            }
            else
            {
                // The fallback box spans the full width and height but only Z 0 to 0.5 before
                // rotation. With no entity, the angle defaults to 0.
                return new Cuboidf[] { new Cuboidf(0.0F, 0.0F, 0.0F, 1F, 1.0F, 0.5F).RotatedCopy(0, (behda?.MeshAngleRad ?? 0)*GameMath.RAD2DEG, 0, new Vec3d(0.5, 0.5, 0.5)) };
            }            
        }

        // Mesh handler

        public MeshData GenMesh(ICoreClientAPI capi, string material1In, string material2In, string material3In, string material4In, string material5In, Shape? shape = null, ITesselatorAPI? tesselator = null)
        {
            // Builds the furnace mesh. When no tesselator is passed it uses the client's own, it
            // takes a texture source backed by this block, and when no shape is passed it loads
            // one from the dravolor shapes folder.
            if (tesselator == null)
            {
                tesselator = capi.Tesselator;
            }

            this.tmpTextureSource = tesselator.GetTextureSource(this);

            if (shape == null)
            {
                shape = Shape.TryGet(capi, "dravolor:shapes/" + this.Shape.Base.Path + ".json");
            }
            // A shape that cannot be loaded gives null instead of a mesh, so callers receive a
            // null MeshData.
            if (shape == null)
            {
                return null;
            }
            // The atlas size and the five material codes must be stored before TesselateShape
            // runs, because the tesselator reads them back through this object's indexer while
            // building the mesh.
            this.AtlasSize = capi.BlockTextureAtlas.Size;
            this.curmatmaterial1 = material1In;
            this.curmatmaterial2 = material2In;
            this.curmatmaterial3 = material3In;
            this.curmatmaterial4 = material4In;
            this.curmatmaterial5 = material5In;

            // Tesselates under the name blockstationarclightfurnace with this block as the texture
            // source, applying the shape's rotation values.
            tesselator.TesselateShape("blockstationarclightfurnace", shape, out var modeldata, this, new Vec3f(Shape.rotateX, Shape.rotateY, Shape.rotateZ));
            return modeldata;
        }







        public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
        {
            base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
        }

        // ParticleManager

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // returns true if this block should start receiving AsyncClientParticleTick()
            isWindAffected = false;
            // Every furnace position always asks for async particle ticks. Whether anything
            // actually spawns is decided on each tick in OnAsyncClientParticleTick.
            return true;
        }

        // This part of function is what makes the ParticleSystem
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Runs on the async particle tick. Nothing spawns without a furnace entity and a
            // linked provider position. The provider's block type at that position, in the
            // furnace's dimension, selects the colour range.
            BlockEntityStationArclightFurnaceRM behda = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;

            if (behda != null)
            {
                if (behda.ConnectedEssenceProviderPos != null)
                {
                    BlockPos bep = behda.ConnectedEssenceProviderPos.AsBlockPos;
                
                    BEMSEssenceProviderRM behdb = manager.BlockAccess.GetBlockEntity(bep) as BEMSEssenceProviderRM;
                
                    // True only when the provider entity is a BEMSEssenceProviderRM holding at
                    // least the furnace's required infusion essence. Example: 80 stored against
                    // 100 required gives false, so only idle particles appear.
                    bool IsEssenceEnough = behdb == null ? false : behdb.StoredEssenceCurrent >= (behda.EssenceInfusionRequiredEssenceAmount) ? true : false;

                    // when Arclight furnace has the specific EssenceProvider 
                    if (this.api.World.BlockAccessor.GetBlock(new BlockPos(behda.ConnectedEssenceProviderPos.X, behda.ConnectedEssenceProviderPos.Y, behda.ConnectedEssenceProviderPos.Z, pos.dimension)) is BlockStationObeliskRM)
                    {
                        // always idle
                        int r = 30 + this.api.World.Api.World.Rand.Next(25);
                        // Rand.Next(25) returns 0 to 24, so obelisk colours fall in red 30 to 54,
                        // green 120 to 144, blue 230 to 254 and alpha 220 to 254, and vary on
                        // every tick.
                        int g = 120 + this.api.World.Api.World.Rand.Next(25);
                        int b = 230 + this.api.World.Api.World.Rand.Next(25);
                        int alpha = 220 + this.api.World.Api.World.Rand.Next(35);
                        ParticleSystem.SpawnParticleArclightFurnaceIdle(manager, this.api.World, pos, r, g, b, alpha);

                        // while it is meeting with a couple of conditions to process.
                        if ((behda.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && behda.EssenceProcessingTimeCurrent > 0) & IsEssenceEnough)
                        {
                            // Processing particles need all three conditions: essence infusion
                            // status, remaining processing time above zero, and enough stored
                            // essence. They reuse the idle colour picked on this tick.
                            ParticleSystem.SpawnParticleArclightFurnaceProcessing(manager, this.api.World, pos, r, g, b, alpha);
                        }
                    }

                    // These provider checks are separate ifs rather than else-ifs, but a position
                    // holds only one block, so at most one provider branch runs per tick.
                    if (this.api.World.BlockAccessor.GetBlock(new BlockPos(behda.ConnectedEssenceProviderPos.X, behda.ConnectedEssenceProviderPos.Y, behda.ConnectedEssenceProviderPos.Z, pos.dimension)) is BlockStationCelestialPrismRM)
                    {
                        // always idle
                        int r = 150 + this.api.World.Api.World.Rand.Next(25);
                        // The celestial prism uses the same range, 150 to 174, for red, green and
                        // blue.
                        int g = 150 + this.api.World.Api.World.Rand.Next(25);
                        int b = 150 + this.api.World.Api.World.Rand.Next(25);
                        int alpha = 220 + this.api.World.Api.World.Rand.Next(35);
                        ParticleSystem.SpawnParticleArclightFurnaceIdle(manager, this.api.World, pos, r, g, b, alpha);

                        // while it is meeting with a couple of conditions to process.
                        if ((behda.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && behda.EssenceProcessingTimeCurrent > 0) & IsEssenceEnough)
                        {
                            ParticleSystem.SpawnParticleArclightFurnaceProcessing(manager, this.api.World, pos, r, g, b, alpha);
                        }
                    }
                
                    if (this.api.World.BlockAccessor.GetBlock(new BlockPos(behda.ConnectedEssenceProviderPos.X, behda.ConnectedEssenceProviderPos.Y, behda.ConnectedEssenceProviderPos.Z, pos.dimension)) is BlockStationDevouringVoidRM)
                    {
                        // always idle
                        int r = 150 + this.api.World.Api.World.Rand.Next(25);
                        // Devouring void colours: red 150 to 174, green 0 to 24, blue 120 to 144.
                        int g = 0 + this.api.World.Api.World.Rand.Next(25);
                        int b = 120 + this.api.World.Api.World.Rand.Next(25);
                        int alpha = 220 + this.api.World.Api.World.Rand.Next(35);
                        ParticleSystem.SpawnParticleArclightFurnaceIdle(manager, this.api.World, pos, r, g, b, alpha);

                        // while it is meeting with a couple of conditions to process.
                        if ((behda.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && behda.EssenceProcessingTimeCurrent > 0) & IsEssenceEnough)
                        {
                            ParticleSystem.SpawnParticleArclightFurnaceProcessing(manager, this.api.World, pos, r, g, b, alpha);
                        }
                    }
                
                    // An essence nexus has no fixed colour. Its entity's
                    // CurrentLinkedEssenceProvider chooses neutral, light or dark, which reuse the
                    // obelisk, prism and void ranges respectively.
                    if (this.api.World.BlockAccessor.GetBlock(new BlockPos(behda.ConnectedEssenceProviderPos.X, behda.ConnectedEssenceProviderPos.Y, behda.ConnectedEssenceProviderPos.Z, pos.dimension)) is BlockStationEssenceNexusRM)
                    {
                        // otherwise depends on currently specific color for nexus
                        BlockEntityStationEssenceNexusRM behdc = manager.BlockAccess.GetBlockEntity(new BlockPos(behda.ConnectedEssenceProviderPos.X, behda.ConnectedEssenceProviderPos.Y, behda.ConnectedEssenceProviderPos.Z, pos.dimension)) as BlockEntityStationEssenceNexusRM;

                        // If the nexus position has no nexus entity, no furnace particles spawn on
                        // this tick.
                        if(behdc != null)
                        {
                            if (behdc.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
                            {
                                int r = 30 + this.api.World.Api.World.Rand.Next(25);
                                int g = 120 + this.api.World.Api.World.Rand.Next(25);
                                int b = 230 + this.api.World.Api.World.Rand.Next(25);
                                int alpha = 220 + this.api.World.Api.World.Rand.Next(35);
                                ParticleSystem.SpawnParticleArclightFurnaceIdle(manager, this.api.World, pos, r, g, b, alpha);

                                // while it is meeting with a couple of conditions to process.
                                if ((behda.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && behda.EssenceProcessingTimeCurrent > 0) & IsEssenceEnough)
                                {
                                    ParticleSystem.SpawnParticleArclightFurnaceProcessing(manager, this.api.World, pos, r, g, b, alpha);
                                }
                            }

                            if (behdc.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                            {
                                int r = 150 + this.api.World.Api.World.Rand.Next(25);
                                int g = 150 + this.api.World.Api.World.Rand.Next(25);
                                int b = 150 + this.api.World.Api.World.Rand.Next(25);
                                int alpha = 220 + this.api.World.Api.World.Rand.Next(35);
                                ParticleSystem.SpawnParticleArclightFurnaceIdle(manager, this.api.World, pos, r, g, b, alpha);

                                // while it is meeting with a couple of conditions to process.
                                if ((behda.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && behda.EssenceProcessingTimeCurrent > 0) & IsEssenceEnough)
                                {
                                    ParticleSystem.SpawnParticleArclightFurnaceProcessing(manager, this.api.World, pos, r, g, b, alpha);
                                }
                            }

                            if (behdc.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
                            {
                                int r = 150 + this.api.World.Api.World.Rand.Next(25);
                                int g = 0 + this.api.World.Api.World.Rand.Next(25);
                                int b = 120 + this.api.World.Api.World.Rand.Next(25);
                                int alpha = 220 + this.api.World.Api.World.Rand.Next(35);
                                ParticleSystem.SpawnParticleArclightFurnaceIdle(manager, this.api.World, pos, r, g, b, alpha);

                                // while it is meeting with a couple of conditions to process.
                                if ((behda.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && behda.EssenceProcessingTimeCurrent > 0) & IsEssenceEnough)
                                {
                                    ParticleSystem.SpawnParticleArclightFurnaceProcessing(manager, this.api.World, pos, r, g, b, alpha);
                                }
                            }
                        }                       
                    }
                }                
            }

            // The base particle handling always runs afterwards, whether or not furnace particles
            // were spawned.
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

        // Put inventory items and others into parameter, then use OnFillBlockModelData to tinker with item mesh and animation
        public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
        {
            // Caches the held and GUI mesh per client under blockArclightFurnaceGuiMeshRefs, so
            // the mesh is generated and uploaded once rather than on every render call.
            Dictionary<string, MultiTextureMeshRef> orCreate = ObjectCacheUtil.GetOrCreate(capi, "blockArclightFurnaceGuiMeshRefs", () => new Dictionary<string, MultiTextureMeshRef>());

            string vpOldColoredOutwardBlock = "material1";

            string ahawbwabOldColoredInwardBlock = "material2";

            string vpNewColoredBlock = "material3";

            string vpEuressiumCladdings = "material4";

            string vpOreoidBricks = "material5";

            // The key joins the five material names. Because they are fixed literals, the key is
            // always material1-material2-material3-material4-material5, so one cached mesh serves
            // every stack.
            string text = vpOldColoredOutwardBlock + "-" + ahawbwabOldColoredInwardBlock + "-" + vpNewColoredBlock + "-" + vpEuressiumCladdings + "-" + vpOreoidBricks;
            MultiTextureMeshRef muti;

            if (!orCreate.TryGetValue(text, out muti))
            {
                // Builds the path from the block's shape location by adding the shapes/ prefix and
                // the .json suffix. If this load gives null, GenMesh falls back to the
                // dravolor shapes path.
                AssetLocation loc = base.Shape.Base.CopyWithPathPrefixAndAppendixOnce("shapes/", ".json");

                Shape shape = Shape.TryGet(capi, loc);

                // Passing the slot names themselves as material codes makes the indexer map each
                // slot to itself, so the held mesh uses the block's default textures.
                MeshData md = GenMesh(capi, vpOldColoredOutwardBlock, ahawbwabOldColoredInwardBlock, vpNewColoredBlock, vpEuressiumCladdings, vpOreoidBricks, shape);
                muti = orCreate[text] = capi.Render.UploadMultiTextureMesh(md);
            }

            renderinfo.ModelRef = muti;
            renderinfo.CullFaces = false;
        }

        // Specific Action for operating BlockEntity
        private void RunStartCreationProcess(IWorldAccessor world, EntityItem ingredient, BlockEntityStationArclightFurnaceRM beoa, BlockPos pos, string powerstatusIn)
        {
            // Puts the dropped stack itself into the input slot. This method is reached only when
            // the slot is empty and the dropped stack has size one.
            beoa.Inventory[beoa.SlotInput].Itemstack = ingredient.Itemstack;
            beoa.Inventory.MarkSlotDirty(beoa.SlotInput);

            // Only the server despawns the ingredient entity. The sound, status change and mesh
            // update run on whichever side called.
            if (world.Side.IsServer())
            {
                ingredient.Die(reason: EnumDespawnReason.PickedUp);
            }

            // play the sound
            world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false, 10F, 0.15F);

            // The status is set after the slot is filled, so a single MarkDirty carries both
            // changes before the entity rebuilds its meshes.
            beoa.PowerStatus = powerstatusIn;

            // Updates the block entity
            beoa.MarkDirty(redrawOnClient: true);

            // update the mesh
            beoa.updateMeshes();
        }
    }
}
