/*
 * Draws what sits on a stove's cooking stations: for each exposed station, a pot with a wobbling
 * lid or a cooked meal in its container, scaled and placed at that station's centre. In reaction
 * mode it instead draws the reaction pan, fill, fluid and vessel, and skips the pot path.
 * Per-station meshes are rebuilt only when the seated stack changes, and reaction meshes are built
 * once on first use. A looping cooking sound follows the furnace heat while any pot cooks. Dispose
 * releases the meshes it built and the sound.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory {
    // Renders the pot (or a cooked-food plate) for each occupied station,
    // or the reaction vessel setup when in reaction mode.
    public class StoveContentsRenderer : IRenderer, IDisposable {
        private readonly ICoreClientAPI capi;
        private readonly BlockPos pos;
        private readonly BlockEntityStove be;

        /// <summary>
        /// Indexed by station and sized for four stations; ExposedStations is used as the loop
        /// count, so it must not exceed four.
        /// </summary>
        private readonly MultiTextureMeshRef[] potRef = new MultiTextureMeshRef[4];
        private readonly MultiTextureMeshRef[] lidRef = new MultiTextureMeshRef[4];
        private readonly MultiTextureMeshRef[] mealRef = new MultiTextureMeshRef[4];
        /// <summary>
        /// Clone of the stack each station's meshes were built from, compared on every call to
        /// detect a change.
        /// </summary>
        private readonly ItemStack[] lastStacks = new ItemStack[4];

        private MultiTextureMeshRef panMeshRef;
        private MultiTextureMeshRef vesselMeshRef;
        private MeshRef fluidBoxRef;
        private MeshRef fillBoxRef;
        private MeshRef fillRingRef;
        private MeshRef fillUnderRef;
        /// <summary>
        /// Set before the reaction meshes are built, so EnsureReactionMeshes builds them only once.
        /// </summary>
        private bool reactionMeshesBuilt;

        private const float TopY = 1f; // pot base = vessel base = cookingSurfaceY
        private const float PotScale = 0.85f; // pot shape's base-top is wider than 1.0; shrink to fit

        private Matrixf modelMat = new Matrixf();
        private ILoadedSound cookingSound;

        public StoveContentsRenderer(BlockEntityStove be, ICoreClientAPI capi) {
            this.be = be;
            this.capi = capi;
            pos = be.Pos;
        }

        /// <summary>
        /// Maps the vessel facing to a Y rotation; "north" and any unknown code give 0.
        /// </summary>
        private float GetVesselRotation(string facingCode) {
            // Returns radians
            return facingCode switch {
                "east"  => -(float)Math.PI / 2,
                "south" => (float)Math.PI,
                "west"  => (float)Math.PI / 2,
                _       => 0f
            };
        }

        public double RenderOrder => 0.5;
        public int RenderRange => 48;

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage) {
            IRenderAPI rapi = capi.Render;
            Vec3d camPos = capi.World.Player.Entity.CameraPos;
            // Meshes are synced for every exposed station on every call, in any stage and in
            // either mode, so they are current when the mode switches.
            int count = be.ExposedStations;
            bool anyModel = false;
            for (int s = 0; s < count; s++) {
                SyncStationMesh(s);
                if (potRef[s] != null || mealRef[s] != null) anyModel = true;
            }
            // In reaction mode the pots are not drawn and the cooking sound is silenced.
            if (be.InReactionMode) {
                if (stage == EnumRenderStage.Opaque) {
                    UpdateCookingSound(0f);
                    EnsureReactionMeshes();
                    float rotation = GetVesselRotation(be.vesselFacing);
                    ReactionVesselVisual.RenderVessel(capi, panMeshRef, pos, camPos, TopY, modelMat, rotation);
                    // The fill shows as a ring around the vessel when one is hosted, and otherwise
                    // as a plain box.
                    ReactionVesselVisual.RenderFill(capi,
                        be.HasVessel ? fillRingRef : fillBoxRef,
                        pos, camPos, TopY, be.inventory.FillSlot.Itemstack, modelMat);
                    if (be.HasVessel) {
                        ReactionVesselVisual.RenderFill(capi, fillUnderRef, pos, camPos, TopY,
                            be.inventory.FillSlot.Itemstack, modelMat);
                        ReactionVesselVisual.RenderFluid(capi, fluidBoxRef, pos, camPos, TopY,
                            be.VesselFluidStack, modelMat, GetLitres(be.hostedVessel?.inventory[0]) / 20f);
                        // The vessel is drawn after the fill and fluid it encloses.
                        ReactionVesselVisual.RenderVessel(capi, vesselMeshRef, pos, camPos, TopY, modelMat, rotation);
                    }
                }
                return;
            }

            if (stage == EnumRenderStage.Opaque) {
                // Heat ramp: 0 at 50 degrees or below, 0.5 at 75, and 1 from 100 up. It sets both
                // the sound volume and the lid wobble.
                float heatFade = GameMath.Clamp((be.furnaceTemperature - 50) / 50f, 0, 1);

                bool anyCooking = false;
                for (int s = 0; s < count; s++)
                    if (potRef[s] != null && be.StationCookTime(s) > 0) { anyCooking = true; break; }
                UpdateCookingSound(anyCooking ? heatFade : 0f);

                // Returns after the sound update, so the sound still stops when nothing is seated.
                if (!anyModel) return;

                // Back faces are drawn and blending is enabled for the pot, lid and meal meshes;
                // face culling is restored afterwards.
                rapi.GlDisableCullFace();
                rapi.GlToggleBlend(true);

                IStandardShaderProgram prog = rapi.PreparedStandardShader(pos.X, pos.Y, pos.Z);
                prog.DontWarpVertices = 0;
                prog.AddRenderFlags = 0;
                prog.RgbaAmbientIn = rapi.AmbientColor;
                prog.RgbaFogIn = rapi.FogColor;
                prog.FogMinIn = rapi.FogMin;
                prog.FogDensityIn = rapi.FogDensity;
                prog.RgbaTint = ColorUtil.WhiteArgbVec;
                prog.NormalShaded = 1;
                prog.ExtraGodray = 0;
                prog.SsaoAttn = 0;
                prog.AlphaTest = 0.05f;
                prog.OverlayOpacity = 0f;

                prog.ViewMatrix = rapi.CameraMatrixOriginf;
                prog.ProjectionMatrix = rapi.CurrentProjectionMatrix;

                double time = capi.World.ElapsedMilliseconds;

                // StationCenters gives each station's x and z offset within the block, and the
                // translation is camera-relative to match CameraMatrixOriginf.
                for (int s = 0; s < count; s++) {
                    (float ox, float oz) = be.StationCenters[s];
                    double tx = pos.X - camPos.X + ox;
                    double ty = pos.Y - camPos.Y + TopY;
                    double tz = pos.Z - camPos.Z + oz;

                    if (mealRef[s] != null) {
                        // Scales about the station centre, then shifts by half a block so the
                        // one-block shape is centred on it.
                        prog.ModelMatrix = modelMat.Identity().Translate(tx, ty, tz).Scale(PotScale, PotScale, PotScale)
                            .Translate(-0.5, 0, -0.5)
                            .Values;
                        rapi.RenderMultiTextureMesh(mealRef[s], "tex");
                    } else if (potRef[s] != null) {
                        prog.ModelMatrix = modelMat.Identity().Translate(tx, ty, tz).Scale(PotScale, PotScale, PotScale)
                            .Translate(-0.5, 0, -0.5)
                            .Values;
                        rapi.RenderMultiTextureMesh(potRef[s], "tex");

                        if (lidRef[s] != null) {
                            // Only a station that is cooking has a wobbling lid; the others get
                            // lidHeatFade 0 and stay still.
                            float lidHeatFade = be.StationCookTime(s) > 0 ? heatFade : 0f;
                            // shiverX and shiverZ move the tilt pivot around a circle of radius
                            // 5/16 and back again, so the lid rocks about a drifting point. The
                            // tilt peaks at 1/60 radian times lidHeatFade.
                            float shiverX = GameMath.Sin((float)time / 300) * 5f / 16;
                            float shiverZ = GameMath.Cos((float)time / 300) * 5f / 16;
                            // 0.34375 is 5.5/16, the lid's lift in scaled pot space.
                            prog.ModelMatrix = modelMat.Identity().Translate(tx, ty, tz).Scale(PotScale, PotScale, PotScale)
                                .Translate(-0.5, 0.34375, -0.5)
                                .Translate(-shiverX, 0, -shiverZ)
                                .RotateX(lidHeatFade * GameMath.Sin((float)time / 50) / 60)
                                .RotateZ(lidHeatFade * GameMath.Sin((float)time / 50) / 60)
                                .Translate(shiverX, 0, shiverZ)
                                .Values;
                            rapi.RenderMultiTextureMesh(lidRef[s], "tex");
                        }
                    }
                }

                prog.Stop();

                rapi.GlEnableCullFace();
            }
        }

        private float GetLitres(ItemSlot slot) {
            // Items per litre falls back to 1 when the stack has no liquid props. For example,
            // 1000 items at 100 per litre give 10 litres, and the result is capped at 10.
            if (slot.Empty) return 0;
            float itemsPerLitre = BlockLiquidContainerBase.GetContainableProps(slot.Itemstack)?.ItemsPerLitre ?? 1f;
            return GameMath.Min(10, slot.Itemstack.StackSize / itemsPerLitre);
        }

        private void SyncStationMesh(int station) {
            ItemStack stack = be.SeatedPot(station);
            // Nothing changes when both the old and new stacks are empty, or when they match apart
            // from attributes listed in GlobalConstants.IgnoredStackAttributes.
            if (stack == null && lastStacks[station] == null) return;
            if (stack != null && lastStacks[station] != null && stack.Equals(capi.World, lastStacks[station], GlobalConstants.IgnoredStackAttributes)) return;

            // Old pot and lid meshes are released before the rebuild; mealRef, whose mesh came
            // from MealMeshCache, is only dropped.
            potRef[station]?.Dispose();
            potRef[station] = null;
            lidRef[station]?.Dispose();
            lidRef[station] = null;
            mealRef[station] = null;
            // The stack is cloned so later changes to the live stack do not affect the next
            // comparison.
            lastStacks[station] = stack?.Clone();
            if (stack == null) return;

            // Cooked food / meal in a container
            if (stack.Collectible is BlockCookedContainer cookedCon) {
                MealMeshCache ms = capi.ModLoader.GetModSystem<MealMeshCache>();
                // The meal mesh is raised 2.5/16 of a block; mealRef stays null if MealMeshCache
                // is unavailable.
                mealRef[station] = ms?.GetOrCreateMealInContainerMeshRef(cookedCon,
                    cookedCon.GetCookingRecipe(capi.World, stack),
                    cookedCon.GetNonEmptyContents(capi.World, stack),
                    new Vec3f(0, 2.5f / 16f, 0));
                return;
            }

            // Raw pot -- tesselate pot base + lid from shape
            if (stack.Collectible is BlockCookingContainer) {
                // Textures come from the "cooked" variant when that block exists, and otherwise
                // from the stack's own block.
                Block cooked = capi.World.GetBlock(stack.Collectible.CodeWithVariant("type", "cooked")) ?? stack.Block;
                capi.Tesselator.TesselateShape(cooked,
                    Shape.TryGet(capi, "shapes/block/clay/pot-opened-empty.json"), out MeshData potMeshData);
                potRef[station] = capi.Render.UploadMultiTextureMesh(potMeshData);
                // The lid is tesselated separately so it can be moved apart from the pot base.
                capi.Tesselator.TesselateShape(cooked,
                    Shape.TryGet(capi, "shapes/block/clay/pot-part-lid.json"), out MeshData lidMeshData,
                    null, null, null);
                lidRef[station] = capi.Render.UploadMultiTextureMesh(lidMeshData);
            }
        }

        /// <summary>
        /// Creates a looping positional sound on the first positive volume and only adjusts its
        /// volume afterwards. At zero it stops and disposes the sound, so a new one is created when
        /// cooking resumes.
        /// </summary>
        private void UpdateCookingSound(float volume) {
            if (volume > 0) {
                if (cookingSound == null) {
                    cookingSound = capi.World.LoadSound(new SoundParams {
                        Location = new AssetLocation("sounds/effect/cooking.ogg"),
                        ShouldLoop = true,
                        Position = pos.ToVec3f().Add(0.5f, TopY, 0.5f),
                        DisposeOnFinish = false,
                        Range = 10f,
                        ReferenceDistance = 3f,
                        Volume = volume,
                    });
                    cookingSound.Start();
                } else {
                    cookingSound.SetVolume(volume);
                }
            } else if (cookingSound != null) {
                cookingSound.Stop();
                cookingSound.Dispose();
                cookingSound = null;
            }
        }

        private void EnsureReactionMeshes() {
            if (reactionMeshesBuilt) return;
            reactionMeshesBuilt = true;
            panMeshRef = ReactionVesselVisual.BuildPanMesh(capi);
            vesselMeshRef = ReactionVesselVisual.BuildVesselMesh(capi);
            fluidBoxRef = ReactionVesselVisual.BuildFluidBox(capi);
            fillBoxRef = ReactionVesselVisual.BuildFillBox(capi);
            fillRingRef = ReactionVesselVisual.BuildFillRing(capi);
            fillUnderRef = ReactionVesselVisual.BuildFillUnderVessel(capi);
        }

        public void Dispose() {
            // Only the Opaque-stage registration is removed; mealRef meshes are left to
            // MealMeshCache.
            capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            for (int s = 0; s < 4; s++) {
                potRef[s]?.Dispose();
                lidRef[s]?.Dispose();
            }
            panMeshRef?.Dispose();
            vesselMeshRef?.Dispose();
            fluidBoxRef?.Dispose();
            fillBoxRef?.Dispose();
            fillRingRef?.Dispose();
            fillUnderRef?.Dispose();
            cookingSound?.Stop();
            cookingSound?.Dispose();
        }
    }
}
