/*
 * A Vintage Story block for a spellforge station. On load it reads a shape and textures from the
 * block's attributes, and it shows a tooltip that depends on whether the viewing player has magic
 * unlocked. Clicks go to the station's block entity, and placement snaps the model's facing to a
 * quarter turn toward the player. While a meditating player keeps looking at a loaded, ready
 * station, a per-player timer runs; after 0.05 in-game hours the server consumes one upgrade item
 * and attempts a spell discovery. Selection boxes and cached meshes both follow the block entity's
 * stored rotation angle.
 */
using System;
using System.Collections.Generic;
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
using Vintagestory.ServerMods;
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.common.block.station
{
    public class BlockStationSpellforgeRM : BlockStationGenericRM
    {
        public static string NAME { get; } = "BlockStationSpellforgeRM";

        /// <summary>
        /// Filled by LoadTypes from the block's "textures" attribute; GetOrCreateMesh reads its
        /// "manastoneoff" entry.
        /// </summary>
        Dictionary<string, CompositeTexture> textures;
        /// <summary>
        /// Filled by LoadTypes; GetOrCreateMesh clones it, so the block needs a "shape" attribute
        /// before any mesh is built.
        /// </summary>
        CompositeShape cshape;

        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetZ = 0.02f;
        public float GetModelOffsetY = 0.46f;


        public BlockStationSpellforgeRM()
        {


        }

        
        /// <summary>
        /// Calls base first so Attributes is populated before LoadTypes reads it; PartialSelection
        /// lets the game target each box returned by GetSelectionBoxes separately.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            LoadTypes();
            PartialSelection = true;
        }
        

        public void LoadTypes()
        {
            // A missing attribute yields null here rather than an exception.
            cshape = Attributes["shape"].AsObject<CompositeShape>(null);

            textures = Attributes["textures"].AsObject<Dictionary<string, CompositeTexture>>(null);
        }


        /// <summary>
        /// Runs on the client, since it reads the local player through capi; the first code part
        /// picks the language key, e.g. code "spellforge-normal" gives MODID +
        /// ":tooltip-block-spellforge-1".
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            var type = inSlot.Itemstack.Collectible.FirstCodePart(0);
            
            
            
            IPlayer player = capi.World.Player;
            
            // Both checks must pass: the attribute must exist and be true, otherwise the player
            // sees the incomprehension line instead of the description.
            if (player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {

                dsc.AppendLine(Lang.Get(DravoLor.MODID + ":" + "tooltip-block-" + type + "-1"));
                
            }
            else
            {
                
                dsc.AppendLine(Lang.Get(DravoLor.MODID + ":" + "msg-world-thisisbeyondyourcomprehension")); 
            }
            
            dsc.AppendLine(Lang.Get("")); 
            
            dsc.AppendLine(Lang.Get(DravoLor.MODID + ":" + "tooltip-block-ismagicstation"));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        
        /// <summary>
        /// Interaction is handled entirely by the block entity's OnInteract; the base behaviour
        /// runs only when no spellforge block entity sits at the clicked position.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockEntityStationSpellforgeRM blockEntityMagicEssenceConverter =
                world.BlockAccessor.GetBlockEntity(blockSel.Position) as
                    BlockEntityStationSpellforgeRM;

            if (blockEntityMagicEssenceConverter != null)
            {
                
                
                return blockEntityMagicEssenceConverter.OnInteract(byPlayer, blockSel);

                
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        
        /// <summary>
        /// After a successful base placement, stores a facing angle on the new block entity before
        /// notifying it of placement.
        /// </summary>
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            
            bool ok = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
            if (ok)
            {
                if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationSpellforgeRM be)
                {
                    // When the selection was offset, Position is the neighbour cell; stepping back
                    // through the opposite face recovers the clicked block, so HitPosition is
                    // added to the right origin.
                    BlockPos pos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;
                    double dx = byPlayer.Entity.Pos.X - (pos.X + blockSel.HitPosition.X);
                    double dz = (float)byPlayer.Entity.Pos.Z - (pos.Z + blockSel.HitPosition.Z);
                    // Atan2(dx, dz) gives the horizontal direction from the hit point to the
                    // player, in radians, around the Y axis.
                    double angleHor = (float)Math.Atan2(dx, dz);

                    float roundRad = GameMath.PI / 2;
                    // Snaps to the nearest multiple of π/2, e.g. 2.0 rad / 1.5708 ≈ 1.27, which
                    // rounds to 1 and gives π/2; -3.0 rad gives -1.91, which rounds to -2 and
                    // gives -π.
                    float angle = ((int)Math.Round(angleHor / roundRad)) * roundRad;

                    be.MeshAngleRad = angle;

                    // Called after MeshAngleRad is assigned, so the block entity already holds the
                    // final facing.
                    be.OnBlockPlaced(byItemStack);


                }
            }

            return ok;
        }



        /// <summary>
        /// Called every tick while a player looks at the block. The timer fields are shared by all
        /// players, so each call reloads them from the per-player dictionaries keyed by player UID
        /// and writes them back.
        /// </summary>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;

            // Leaving meditation wipes the player's saved timer and particle flag, so the next
            // session starts from zero.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
            {

                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);

                return;
            }

            // A fresh look restarts the timer at the current in-game hour and re-arms the one-shot
            // particle effect.
            if (firstTick)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Zero means the player had no saved entry yet, so the timer starts now.
            if (MeditationInsightResearchTimer == 0)
            {

                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;

            }
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;


            // The timer is saved before these checks, so time spent looking at an empty or unready
            // station still counts once it becomes ready.
            if (byPlayer.Entity.Api.World.BlockAccessor.GetBlockEntity(blockSel?.Position) is BlockEntityStationSpellforgeRM blockEntityStationSpellforgeRm)
            {

                if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Empty) return;

                if (blockEntityStationSpellforgeRm.IsReadyToCreateSpellCipher)
                {


                    // Client-only and one-shot: the flag is cleared in both the field and the
                    // player's dictionary entry, so the particle packet is sent once per timer
                    // start.
                    if (byPlayer.Entity.World.Side.IsClient() && blockSel is not null && this.MeditationInsightResearchTimerSpawnParticles)
                    {

                        this.MeditationInsightResearchTimerSpawnParticles = false;
                        meditationParticlesByPlayer[byPlayer.PlayerUID] = false;

                        
                        
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5,
                            EParticleSpellEffects.meditationinsight.ToString());


                    }


                    // Fires once 0.05 in-game hours have passed, e.g. a start of 100.00 fires at
                    // TotalHours ≥ 100.05. The timer is not reset afterwards, so the
                    // CurrentUpgradeRunes check below is what stops repeats.
                    if (this.MeditationInsightResearchTimer + 0.05 <= byPlayer.Entity.World.Calendar.TotalHours)
                    {

                        // Later matches override earlier ones; a path containing both "-tier1" and
                        // "-tier3" gives tier 3, and a path with no tier marker keeps 1.
                        int magicalTier = 1;


                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-tier1")) magicalTier = 1;
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-tier2")) magicalTier = 2;
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-tier3")) magicalTier = 3;


                        // Same last-match-wins order; a path with no essence marker stays neutral,
                        // e.g. "...-tier2-dark-evocation" gives dark.
                        string essenceType = ESpellEssenceType.neutral.ToString();
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-light")) essenceType = ESpellEssenceType.light.ToString();
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-neutral")) essenceType = ESpellEssenceType.neutral.ToString();
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-dark")) essenceType = ESpellEssenceType.dark.ToString();


                        // Defaults to none when the input's code names no school; with several
                        // school markers, conjuration has the final say.
                        string spellSchoolType = ESpellSchool.none.ToString();
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-evocation")) spellSchoolType = ESpellSchool.evocation.ToString();
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-alteration")) spellSchoolType = ESpellSchool.alteration.ToString();
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-incantation")) spellSchoolType = ESpellSchool.incantation.ToString();
                        if (blockEntityStationSpellforgeRm.inventory[blockEntityStationSpellforgeRm.SlotInput].Itemstack.Collectible.Code.Path.Contains("-conjuration")) spellSchoolType = ESpellSchool.conjuration.ToString();



                        
                        

                        // Inventory changes and discovery happen only on the server; the client
                        // side of this method only sends particles.
                        if (byPlayer.Entity.World.Side.IsServer())
                        {
                            
                        
                            
                            // Acts as a one-time gate: it is cleared below, so each arming of the
                            // runes allows exactly one discovery attempt.
                            if (blockEntityStationSpellforgeRm.CurrentUpgradeRunes)
                            {
                                
                                
                                // One item is taken from the upgrade slot when present; discovery
                                // still runs if the slot is empty.
                                if (!blockEntityStationSpellforgeRm.Inventory[blockEntityStationSpellforgeRm.SlotUpgradeMaxEnergy1].Empty)
                                {
                                    blockEntityStationSpellforgeRm.Inventory[blockEntityStationSpellforgeRm.SlotUpgradeMaxEnergy1].TakeOut(1);
                                    blockEntityStationSpellforgeRm.Inventory[blockEntityStationSpellforgeRm.SlotUpgradeMaxEnergy1].MarkDirty();
                                }
                                
                                
                                
                                blockEntityStationSpellforgeRm.RunAttemptToDiscoverSpell(byPlayer.Entity, essenceType, magicalTier,
                                    spellSchoolType);


                                blockEntityStationSpellforgeRm.CurrentUpgradeRunes = false;
                                
                                // Meshes are rebuilt first, then MarkDirty(true) sends the changed
                                // state to clients and triggers a redraw.
                                blockEntityStationSpellforgeRm.updateMeshes();
                                blockEntityStationSpellforgeRm.MarkDirty(true);
                            }
                        }



                    }

                }
                
                

            }

        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {

            // Picking the block up sends the spellforge achievement unlock for the collecting
            // entity.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementspellforge.ToString(), true);

        }

        /// <summary>
        /// Variants whose code contains "-normal" get one highlight colour; every other variant
        /// gets black.
        /// </summary>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            if (Code.Path.Contains("-normal"))
                return new Vec4f(0, 255, 255, 1f);

            return new Vec4f(0, 0, 0, 1f);
        }



        /// <summary>
        /// With usable slots present, returns 21 boxes at fixed indices; otherwise returns one
        /// half-depth box. All sizes are in block units, where 0.0625 is one sixteenth.
        /// </summary>
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityStationSpellforgeRM be = blockAccessor.GetBlockEntity(pos) as BlockEntityStationSpellforgeRM;
            if (be?.UsableSlots != null)
            {
                List<Cuboidf> boxs = new List<Cuboidf>();
                

                // Index 0, ten sixteenths tall.
                Cuboidf stoneBlock = new Cuboidf(0f, 0f, 0.15f, 1f, 0.0625f * 10, 0f);
                boxs.Add(stoneBlock);
                
                // Zero-size entries occupy index positions without any selectable volume, keeping
                // the later boxes at fixed indices.
                Cuboidf minorbox = new Cuboidf(0.0f, 0.0f, 0.0f, 0f, 0f, 0f);
                boxs.Add(minorbox);
                
                Cuboidf backbaseBox = new Cuboidf(0f, 0f, 0f, 1f, 0.0625f * 1, 1f);
                boxs.Add(backbaseBox);
                
                Cuboidf rightscrollbox = new Cuboidf(0.0625f * 4, 0.0625f * 1, 0.2f, 0.0625f * 12, 0.0625f * 3, 0.9f);
                boxs.Add(rightscrollbox);
                
                
                // Fills indices 4 to 17, which places the obelisk at 18 and the left scroll frame
                // at 20.
                for (int i = 0; i < 14; i++)
                {
                    Cuboidf minorbox2 = new Cuboidf(0.0f, 0.0f, 0.0f, 0f, 0f, 0f);
                    boxs.Add(minorbox2); 
                }
                
                Cuboidf glassradianceobelisk = new Cuboidf(0.3f, 0.4f, 0.3f, 0.7f, 0.6f, 0.7f);
                boxs.Add(glassradianceobelisk);
                
                
                
                Cuboidf minorbox3 = new Cuboidf(0.0f, 0.0f, 0.0f, 0f, 0f, 0f);
                boxs.Add(minorbox3); 
                
                Cuboidf leftscrollframebox = new Cuboidf(0.0625f / 2 * 5, 0.0625f * 10, 0.1f + 0.03f, 0.0625f * 11, 0.0625f * 16, 0.1f - 0.04f );
                boxs.Add(leftscrollframebox);
                
                
                for (int i = 0; i < boxs.Count; i++)
                {
                    // Every box is turned about the block centre by the block entity's angle,
                    // converted to degrees, so the boxes line up with the mesh rotation set at
                    // placement.
                    boxs[i] = boxs[i].RotatedCopy(0, be?.MeshAngleRad * GameMath.RAD2DEG ?? 0, 0, new Vec3d(0.5, 0.5, 0.5));
                }
                
                
                return boxs.ToArray();
            }
            
            // Used when the block entity is missing or has no usable slots; with no block entity
            // the angle falls back to 0.
            return new Cuboidf[] { 
                new Cuboidf(0f, 0f, 0f, 1f, 1f, 0.5f)
                    .RotatedCopy(0, be?.MeshAngleRad * GameMath.RAD2DEG ?? 0, 0, new Vec3d(0.5, 0.5, 0.5))
            };
        }
        
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            
            
            // Returns false, so this method does not report having consumed the ingredients
            // itself; it only sends the achievement packet.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementspellforge.ToString(), true);

            return false;
        }

        /// <summary>
        /// Client-only, since capi must be non-null. Meshes are cached in ObjectCacheUtil under
        /// type + "-" + material, e.g. "a-b"; an override texture source skips both the cache
        /// lookup and the cache write.
        /// </summary>
        public virtual MeshData GetOrCreateMesh(string type, string material, ITexPositionSource overrideTexturesource = null)
        {
            Dictionary<string, MeshData> meshbase = ObjectCacheUtil.GetOrCreate(api, "BookshelfMeshes", () => new Dictionary<string, MeshData>());
            ICoreClientAPI capi = api as ICoreClientAPI;

            string key = type + "-" + material;

            if (overrideTexturesource != null || !meshbase.TryGetValue(key, out var cachedMesh))
            {
                cachedMesh = new MeshData(4, 3);

                // The clone keeps the path suffix and prefix edits off the shared cshape, and
                // WithPathAppendixOnce / WithPathPrefixOnce avoid adding them twice.
                CompositeShape cshapeclone = cshape.Clone();
                cshapeclone.Base.WithPathAppendixOnce(".json").WithPathPrefixOnce("shapes/");
                Shape shape = capi.Assets.TryGet(cshapeclone.Base)?.ToObject<Shape>();

                ITexPositionSource texSource = overrideTexturesource ?? new ShapeTextureSource(capi, shape, cshapeclone.Base.ToString());
                if (overrideTexturesource == null)
                {
                    // With default textures, the "manastone" texture slot is mapped to the
                    // "manastoneoff" entry with its base set to the lead plate texture.
                    CompositeTexture ctmatTex = textures["manastoneoff"];
                    ctmatTex.Base = new AssetLocation("game:block/metal/plate/lead");
                    (texSource as ShapeTextureSource).textures["manastone"] = ctmatTex;
                }

                // A missing shape asset returns an empty mesh without caching it, so the next call
                // tries again.
                if (shape == null) return cachedMesh;
                
                
                
                
                capi.Tesselator.TesselateShape("Bookshelf block", shape, out cachedMesh, texSource);

                if (overrideTexturesource == null)
                {
                    // Only meshes built with default textures are stored, so overridden textures
                    // never replace the cached version.
                    meshbase[key] = cachedMesh;
                }

            }

            return cachedMesh;
        }


        public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
        {

            // Delegates to the base decal behaviour unchanged.
            base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);

            

        }


        /// <summary>
        /// Always asks for client particle ticks with wind disabled; the base call's result and its
        /// wind flag are discarded.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            var lol = base.ShouldReceiveClientParticleTicks(world, player, pos, out var lol1);
            
            isWindAffected = false;
            return true;
        }
        
        

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            
            // Particle ticks are forwarded to the base unchanged.
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
        
        
    }
}
