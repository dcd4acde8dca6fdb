/*
 * Defines the block type for the thaumic foundry core station, which mostly hands work to the
 * BlockEntityStationThaumicFoundryCoreRM at its position: interaction, placement rotation,
 * selection boxes and neighbour updates all read or write that block entity. OnLoaded prepares a
 * meditation research trait and reads the shape and textures from block attributes, which
 * GetOrCreateMesh later tesselates into a cached mesh. While a meditating player looks at the
 * block, OnBeingLookedAt times the look, keeps that timer and a particle flag per player UID, and
 * grants the research trait once enough in-game hours have passed. Tooltips and interaction help
 * depend on the player's magic-unlocked attributes and on the variant in the block code.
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
using Vintagestory.GameContent;

namespace dravolor.src.common.block.station
{
    public class BlockStationThaumicFoundryCoreRM : BlockStationGenericRM
    {
        public static string NAME { get; } = "BlockStationThaumicFoundryCoreRM";

        public MagicalTraitsRM MeditationInsightDiscovery;
        private Dictionary<string, CompositeTexture> textures;
        private CompositeShape cshape;

        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetZ = 0.02f;
        public float GetModelOffsetY = 0.46f;

        public BlockStationThaumicFoundryCoreRM() : base()
        {

        }

        /// <summary>
        /// Clears the shared meditation fields, builds the trait for the thaumic foundry research,
        /// and loads the shape and textures that GetOrCreateMesh needs.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
            MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchthaumicfoundry.ToString());


            LoadTypes();
            PartialSelection = true;
        }


        /// <summary>
        /// Reads the "shape" and "textures" block attributes into fields; GetOrCreateMesh depends
        /// on both, so this must run before any mesh is built.
        /// </summary>
        public void LoadTypes()
        {
            //get shape
            cshape = Attributes["shape"].AsObject<CompositeShape>();
            textures = Attributes["textures"].AsObject<Dictionary<string, CompositeTexture>>();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            var partone = inSlot.Itemstack.Collectible.FirstCodePart(0);
            var parttwo = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Only a player whose magic-unlocked text attribute exists and is true sees the
            // per-block description, and only for the "normal" variant; everyone else gets the
            // fallback message. The station line below is added in both cases.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                if (parttwo.Equals("normal")) //gets last codepart
                {
                    var insertion = "";

                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + partone + "-1" + insertion));
                }
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            dsc.AppendLine(Lang.Get("")); //spacing/padding

            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Returns whatever the block entity's OnInteract returns; the base handler is used only
        /// when no foundry block entity exists at the position.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationThaumicFoundryCoreRM be)
            {
                return (be.OnInteract(byPlayer, blockSel));
            }
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            bool success = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);

            if (success)
            {
                if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationThaumicFoundryCoreRM be)
                {
                    // When the selection was offset, the clicked face's opposite is added back so
                    // the angle is measured from the clicked block.
                    BlockPos pos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;

                    double dx = byPlayer.Entity.Pos.X - (pos.X + blockSel.HitPosition.X);
                    double dz = (float)byPlayer.Entity.Pos.Z - (pos.Z + blockSel.HitPosition.Z);
                    // Horizontal angle in radians from the hit point on the block to the player.
                    double angleHor = (float)Math.Atan2(dx, dz);

                    float deg90 = 90 * GameMath.DEG2RAD;
                    // Snaps to the nearest quarter turn. Example: dx = 1, dz = -0.2 gives about
                    // 1.768 rad, divided by 1.571 is about 1.13, rounded to 1, so rotate is 90
                    // degrees in radians.
                    float rotate = ((int)Math.Round(angleHor / deg90)) * deg90;

                    // The angle is stored before OnBlockPlaced is called, so that call already
                    // sees the rotation.
                    be.MeshAngleRad = rotate;
                    be.OnBlockPlaced(byItemStack);
                }
            }

            return success;
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // Loads this player's saved timer and particle flag into the fields shared by the
            // block type; a player with no entry starts at 0 and false.
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            //Used for Meditation to learn new recipe for thaumic foundry
            if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
            {
                //Check if player has unlocked the trait already, if yes pass its returning true, if not learn it
                if (firstTick)
                {
                    // Reset the timer if the player is looking at the block
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }

                // A zero timer means no run is in progress, for example after leaving meditation,
                // so a run starts now even when this is not the first look tick.
                if (MeditationInsightResearchTimer == 0)
                {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }

                // The timer and particle flag live on the block type per player, not on a
                // position, so every foundry shares each looker's.
                if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
                {
                    // Particles are sent only on the client and only once per run, because the
                    // flag is cleared as soon as they are sent.
                    if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles)
                    {
                        MeditationInsightResearchTimerSpawnParticles = false; // Only spawn particles once
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5, EParticleSpellEffects.meditationinsight.ToString());
                    }

                    // The config value is scaled by 0.01 into in-game hours. Example: a setting of
                    // 50 gives 0.5 hours, so a run that started at hour 100.0 grants the trait
                    // once TotalHours passes 100.5.
                    if ((MeditationInsightResearchTimer + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01 < byPlayer.Entity.World.Calendar.TotalHours))
                    {
                        // Runs on every look tick after the threshold until the trait check above
                        // reports it as known.
                        MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
                    }
                }
            }
            else
            {
                // Stopping meditation resets the run, so the next one starts from zero.
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
            }
            // Writes the possibly changed state back under this player's UID so that the next look
            // tick resumes from it.
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }


        public override void OnCollected(ItemStack stack, Entity entity)
        {

            // Picking the block up triggers the thaumic foundry crafting achievement for the
            // collecting entity.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementcraftthaumicfoundry.ToString(), true);
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Cyan is used only for a code path containing "-normal" with a foundry block entity
            // present; every other case gets black.
            if (Code.Path.Contains("-normal"))
            {
                var be = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationThaumicFoundryCoreRM;
                if (be != null)
                {
                    return new Vec4f(0, 255, 255, 1.0f); // RGBA: Cyan with full alpha
                }
            }
            return new Vec4f(0, 0, 0, 1.0f); // RGBA: Black with full alpha
        }

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            var beeb = blockAccessor.GetBlockEntity(pos) as BlockEntityStationThaumicFoundryCoreRM;
            // The detailed box set is used only when the block entity exists and its UsableSlots
            // is not null; otherwise a single half-depth box is returned.
            if (beeb?.UsableSlots != null)
            {
                List<Cuboidf> boxlist = new List<Cuboidf>();

                boxlist.Add(new Cuboidf(0.00f, 0.00f, 0.00f, 1.00f, 0.72f, 0.8125f));
                boxlist.Add(new Cuboidf(0.00f, 0.72f, 0.00f, 1.00f, 1.00f, 0.25f));
                boxlist.Add(new Cuboidf(0.00f, 0.00f, 0.8125f, 1.00f, 0.10f, 1.00f));
                boxlist.Add(new Cuboidf(0.29f, 0.15f, 0.75f, 0.71f, 0.72f, 0.95f));
                // This box and the ten that follow have no extent, and they keep their places in
                // the list before the last two boxes.
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0f));

                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));

                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));
                boxlist.Add(new Cuboidf(0.0f, 0.0f, 0.0f, 0.0f, 0f, 0f));


                // The last two boxes are the lower corner blocks at the back edge, on the left and
                // right.
                boxlist.Add(new Cuboidf(0.00f, 0.09f, 0.75f, 0.25f, 0.4f, 1.00f));
                boxlist.Add(new Cuboidf(0.75f, 0.09f, 0.75f, 1.00f, 0.4f, 1.00f));

                for (int i = 0; i < boxlist.Count; i++)
                {
                    // Each box is turned about the block centre by the block entity's angle
                    // converted to degrees. Example: MeshAngleRad of pi/2 gives a 90 degree turn;
                    // with no angle the turn is 0.
                    boxlist[i] = boxlist[i].RotatedCopy(0, (beeb?.MeshAngleRad * GameMath.RAD2DEG) ?? 0f, 0, new Vec3d(0.5, 0.5, 0.5));
                }
                return boxlist.ToArray();
            }

            // The fallback box covers half of the block's depth and is rotated by the same rule.
            return new Cuboidf[]
            {
                new Cuboidf(0.0f, 0.0f, 0.0f, 1.00f, 1.00f, 0.50f).RotatedCopy(0, (beeb?.MeshAngleRad * GameMath.RAD2DEG) ?? 0f, 0, new Vec3d(0.5, 0.5, 0.5))
            };
        }


        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);

            if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityStationThaumicFoundryCoreRM be)
            {
                // The tablet and fuel slot checks run only when the block above has id 0.
                if (world.BlockAccessor.GetBlockAbove(pos).Id == 0)
                {
                    be.RunChecksForTabletAndFuelSlots(world, pos);
                }
            }
        }

        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return RunWorldInteraction(world);
        }

        /// <summary>
        /// Help is shown only for a code path containing "-normal-" and a player whose
        /// magic-unlocked attribute is true. It names the add-charge action with no mouse button;
        /// every other case returns an empty array.
        /// </summary>
        protected WorldInteraction[] RunWorldInteraction(IWorldAccessor world)
        {
            if (Code.Path.Contains("-normal-"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    return new WorldInteraction[] { new WorldInteraction() {
                ActionLangCode = "dravolor:blockhelp-transmutation-addcharge",
                MouseButton = EnumMouseButton.None, }
            };
                }
                else
                {
                    return new WorldInteraction[] { };
                }


            }
            else
            {
                return new WorldInteraction[] { };
            }
        }

        public virtual MeshData GetOrCreateMesh(string type, string material, ITexPositionSource overrideTexturesource = null)
        {
            // The cache dictionary is shared through ObjectCacheUtil under a fixed key and is
            // keyed by "type-material".
            var meshesdict = ObjectCacheUtil.GetOrCreate(api, "BookshelfMeshes", () => new Dictionary<string, MeshData>());

            // The API is cast to the client API, and the tesselator call further down uses it.
            var capi = api as ICoreClientAPI;
            string key = type + "-" + material;
            MeshData mesh;
            // An override texture source always builds a fresh mesh and skips both the cache
            // lookup and the cache store.
            if (overrideTexturesource != null || !meshesdict.TryGetValue(key, out mesh))
            {
                mesh = new MeshData(4, 3, false, true, true, true);

                var shapeloc = cshape.Clone();
                shapeloc.Base.WithPathAppendixOnce(".json").WithPathPrefixOnce("shapes/");
                Shape shapebase = api.Assets.TryGet(shapeloc.Base, true)?.ToObject<Shape>();

                ITexPositionSource texSource = overrideTexturesource;
                if (texSource == null)
                {
                    var mattex = new ShapeTextureSource(capi, shapebase, shapeloc.Base.ToString());
                    // The shape's "manastone" texture is taken from the "manastoneoff" entry, with
                    // its base set to the lead plate texture.
                    var newTexture = textures["manastoneoff"];
                    newTexture.Base = new AssetLocation("game:block/metal/plate/lead");
                    mattex.textures["manastone"] = newTexture;
                    texSource = mattex;
                }

                // A missing shape asset returns the empty mesh built above without caching it.
                if (shapebase == null) return mesh;

                capi.Tesselator.TesselateShape("Bookshelf block", shapebase, out mesh, texSource);

                if (overrideTexturesource == null)
                {
                    meshesdict[key] = mesh;
                }
            }
            return mesh;
        }

        public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
        {
            base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Particles are not wind-affected, and the block asks for client particle ticks no
            // matter what the base returns.
            isWindAffected = false;
            var baseShouldReceiveClientParticleTicks = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }


    }
}
