/*
 * Builds an entity's mesh on a worker thread and hands it back through a task queued on the main
 * thread. OnEntityLoaded sets the loaded flag, and TesselateShape does nothing until that flag is
 * set. The worker either voxelizes a texture into a mesh or tesselates the loaded shape with this
 * renderer as the texture source. It then passes the mesh to the caller's callback on the main
 * thread and releases the tesselator's per-thread state.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer;

public class ShapeEntityRendererElementalCreatureRM : EntityShapeRenderer
{
	private MeshRef meshref;

	private Matrixf matrixf;

	public static string NAME { get; } = "ShapeEntityRendererElementalCreatureRM";


	private float counter;

	private float counter2;

	private float Size { get; set; }

	private int cnt;

	private double PosOffsetY { get; set; }

	private float SizeIncrease { get; set; }

	private float MaxSizeIncrease { get; set; }

	private float SizeIncreaseModifier { get; set; }


	public double RenderOrder => 0.4;
	public int RenderRange => 999;

	public event OnEntityShapeTesselationDelegate OnTesselation;

	public ShapeEntityRendererElementalCreatureRM(Entity entity, ICoreClientAPI api)
		: base(entity, api)
	{
	}

	public override void OnEntityLoaded()
	{
		base.OnEntityLoaded();
		loaded = true;
	}

	public override void TesselateShape()
	{
		base.TesselateShape();
	}

	public override void TesselateShape(Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null)
	{
		if (!loaded)
		{
			return;
		}
		// Overrides set on the renderer take precedence over the shape configured in the entity's
		// client properties.
		CompositeShape compositeShape = ((OverrideCompositeShape != null) ? OverrideCompositeShape : base.entity.Properties.Client.Shape);
		Shape shape = ((OverrideEntityShape != null) ? OverrideEntityShape : base.entity.Properties.Client.LoadedShapeForEntity);
		// With no loaded shape the method returns early and onMeshDataReady is never called.
		if (shape == null)
		{
			return;
		}
		// The entity may replace the shape through the ref parameter. The texture source is
		// fetched here, on the calling thread, before the worker task is queued.
		base.entity.OnTesselation(ref shape, compositeShape.Base.ToString());
		defaultTexSource = GetTextureSource();
		TyronThreadPool.QueueTask(delegate
		{
			MeshData meshdata;
			if (base.entity.Properties.Client.Shape.VoxelizeTexture)
			{
				// textureIndex 0 selects FirstTexture. Any other value indexes Alternates modulo
				// its length, so with 3 alternates an index of 4 picks alternates[1].
				int textureIndex = entity.WatchedAttributes.GetInt("textureIndex", 0);
				TextureAtlasPosition textureAtlasPosition = defaultTexSource["all"];
				CompositeTexture[] alternates = entity.Properties.Client.FirstTexture.Alternates;
				CompositeTexture firstTexture = ((textureIndex == 0) ? entity.Properties.Client.FirstTexture : alternates[textureIndex % alternates.Length]);
				meshdata = capi.Tesselator.VoxelizeTexture(firstTexture, capi.EntityTextureAtlas.Size, textureAtlasPosition);
				// xyz holds packed x,y,z triples, so stepping by 3 shifts every vertex by (-0.125,
				// -0.5, +0.0625).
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
					TesselationMetaData tesselationMetaData = new TesselationMetaData();
					tesselationMetaData.QuantityElements = compositeShape.QuantityElements;
					// Selective elements passed by the caller replace the composite shape's own
					// list.
					tesselationMetaData.SelectiveElements = ((overrideSelectiveElements != null) ? overrideSelectiveElements : compositeShape.SelectiveElements);
					tesselationMetaData.TexSource = this;
					tesselationMetaData.WithJointIds = true;
					tesselationMetaData.WithDamageEffect = true;
					tesselationMetaData.TypeForLogging = "entity";
					tesselationMetaData.Rotation = new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ);
					TesselationMetaData tesselationMetaData2 = tesselationMetaData;
					capi.Tesselator.TesselateShape(tesselationMetaData2, shape, out meshdata);
					meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
				}
				catch (Exception ex)
				{
					// On failure the task logs and returns without invoking onMeshDataReady, so no
					// new mesh is delivered.
					capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, entity.EntityId);
					capi.World.Logger.Fatal(ex);
					return;
				}
			}
			// The callback is queued to the main thread instead of being called from the worker.
			capi.Event.EnqueueMainThreadTask(delegate
			{
				onMeshDataReady(meshdata);
			}, "uploadentitymesh");
			capi.TesselatorManager.ThreadDispose();
		});
	}
}
