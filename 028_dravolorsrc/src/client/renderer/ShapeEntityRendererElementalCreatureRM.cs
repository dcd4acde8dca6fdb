/*
 * Builds this creature's mesh on a worker thread, either by tesselating its shape or by voxelizing
 * one of its textures. It then hands the result back on the main thread for upload. The
 * constructor hooks shape reloads to the entity's shape-modified flag, and Dispose unhooks it, so
 * the two must stay paired. It also installs a frost-alpha callback that weighs sub-zero
 * temperature, nearness of rainfall and current or recent rain.
 */
using dravolor.src.system.modsystems;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;
using dravolor.src.common.particle;
using static System.Net.Mime.MediaTypeNames;
using Vintagestory.API;

namespace dravolor.src.client.renderer
{
    public class ShapeEntityRendererElementalCreatureRM : EntityShapeRenderer, IRenderer
    {
        public ParticleSystemRM ParticlesRM;
        public static string NAME { get; } = "ShapeEntityRendererElementalCreatureRM";
        private float Size { get; set; }
        private double PosOffsetY { get; set; }
        
        private float SizeIncrease { get; set; }
        private float MaxSizeIncrease { get; set; } 
        private float SizeIncreaseModifier { get; set; }
 
        private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        private IShaderProgram ShaderTestVisual1 => ModSystemShaderRegistryRM.ShaderTestVisual1;
        
        public double RenderOrder => 0.4;
        public int RenderRange => 100;

        private Matrixf matrixf;

        private float counter;
        private float counter2;

        bool rendererRegistered;

        private int cnt;

        /// <summary>
        /// Sets a unit size and vertical offset, then subscribes to shape reloads and replaces the
        /// inherited frost callback.
        /// </summary>
        public ShapeEntityRendererElementalCreatureRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            Size = 1f;
            PosOffsetY = 0.25d;
    
            api.Event.ReloadShapes += entity.MarkShapeModified;
            capi = api;
            frostable = false;

            // Worked example: at distance 2 to rainfall, chance is 1; at 5 or more it is 0. At
            // -4.5 °C, (4.5-2)/5 is 0.5, which is clamped to 0.25. So full chance gives 0.25
            // before the rain factor.
            getFrostAlpha = delegate ()
            {
                BlockPos pos = entity.Pos.AsBlockPos;

                ClimateCondition? climate = api.World.BlockAccessor.GetClimateAt(pos, EnumGetClimateMode.NowValues);
                // Without climate data the current target alpha is kept, so the frost neither
                // grows nor fades.
                if (climate == null) return targetFrostAlpha;

                float chance = 1 - GameMath.Clamp((api.World.BlockAccessor.GetDistanceToRainFall(pos, 5, 1) - 2) / 3f, 0, 1);
                float frostEffect = GameMath.Clamp((Math.Max(0, -climate.Temperature) - 2f) / 5f, 0, 0.25f) * chance;

                if (frostEffect > 0)
                {
                    // Samples climate from 4 in-game hours earlier, so rain that has just stopped
                    // still counts toward frosting.
                    var recentRainBlockForm = api.World.BlockAccessor.GetClimateAt(pos, EnumGetClimateMode.ForSuppliedDateValues, api.World.Calendar.TotalDays - 4f / api.World.Calendar.HoursPerDay);
                    float rainyness = Math.Max(recentRainBlockForm.Rainfall, climate.Rainfall);

                    frostEffect *= rainyness;
                }

                return Math.Max(0, frostEffect);
            };
        }


        /// <summary>
        /// Sets the loaded flag that TesselateShape checks, so no mesh is built before this call.
        /// </summary>
        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();

            loaded = true;
            
        }

        public override void TesselateShape()
        {
            base.TesselateShape();
        }

        /// <summary>
        /// Resolves the shape and texture source on the calling thread. The heavy work is queued to
        /// the thread pool, and the callback is only ever invoked on the main thread.
        /// </summary>
        public override void TesselateShape(Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null)
        {
            // Skips the build entirely until OnEntityLoaded has run.
            if (!loaded) return;

            this.compositeShape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;

            this.entityShape = OverrideEntityShape != null ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;
            // With no loaded shape there is nothing to build, and the callback is never called.
            if (entityShape == null) return;

            entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());

            defaultTexSource = GetTextureSource();

            // An argument passed to this call takes precedence over the renderer-level override.
            string[] ovse = overrideSelectiveElements ?? OverrideSelectiveElements;

            TyronThreadPool.QueueTask(() =>
            {
                MeshData meshdata;

                if (entity.Properties.Client.Shape.VoxelizeTexture)
                {
                    // Index 0 selects the first texture. Any other index wraps over the
                    // alternates: with 2 alternates, index 3 selects Alternates[1] and index 2
                    // selects Alternates[0].
                    int textureIndex = entity.WatchedAttributes.GetInt("textureIndex", 0);
                    TextureAtlasPosition texpos = defaultTexSource["all"];

                    CompositeTexture firstTexture = entity.Properties.Client.FirstTexture;
                    CompositeTexture compositeTexture = textureIndex == 0 ? firstTexture : firstTexture.Alternates[textureIndex % firstTexture.Alternates.Length];
                    meshdata = capi.Tesselator.VoxelizeTexture(compositeTexture, capi.EntityTextureAtlas.Size, texpos);

                    // Positions are stored as x,y,z triples, so each step shifts one vertex by
                    // fixed per-axis amounts.
                    for (int i = 0; i < meshdata.xyz.Length; i += 3)
                    {
                        meshdata.xyz[i] -= 0.125f;
                        meshdata.xyz[i + 1] -= 0.5f;
                        meshdata.xyz[i + 2] += 0.0625f;
                    }
                }
                else
                {
                    try
                    {
                        // Passes this renderer as the texture source and requests joint ids and
                        // damage effect data. The composite's rotation is applied during
                        // tesselation, while its offset is applied afterward by Translate.
                        TesselationMetaData meta = new TesselationMetaData
                        {
                            QuantityElements = compositeShape.QuantityElements,
                            SelectiveElements = ovse ?? compositeShape.SelectiveElements,
                            IgnoreElements = compositeShape.IgnoreElements,
                            TexSource = this,
                            WithJointIds = true,
                            WithDamageEffect = true,
                            TypeForLogging = "entity",
                            Rotation = new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ)
                        };

                        capi.Tesselator.TesselateShape(meta, entityShape, out meshdata);

                        meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
                    }
                    catch (Exception e)
                    {
                        capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, entity.EntityId);
                        capi.World.Logger.Fatal(e);
                        // On failure the method returns without queueing the upload, so
                        // onMeshDataReady and OnTesselated are not called for this attempt.
                        capi.TesselatorManager.ThreadDispose();
                        return;
                    }
                }

                // Upload and the entity's tesselated notification are run together on the main
                // thread, in that order.
                capi.Event.EnqueueMainThreadTask(() =>
                {
                    onMeshDataReady(meshdata);
                    entity.OnTesselated();
                }, "uploadentitymesh");

                capi.TesselatorManager.ThreadDispose();

            }, "EntityShapeRenderer.TesselateShape");
        }


        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
        }


        public override void Dispose()
        {
            // Removes the handler added in the constructor before the base class tears down the
            // renderer.
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();
        }
    }
}
