/*
 * Treats each entry of an EntityPushCart's SeatOffsets as a unit-cube selection box in cart-local
 * space. Picking casts the player's 10-block view ray, taken relative to the cart, into each box's
 * local space by inverting that box's transform, then tests it against a unit cube and keeps the
 * nearest hit. Each frame a wireframe is drawn around the hit box, or around every box when the
 * debugEntitySelectionBoxes client setting is on. The renderer and wireframe are created on the
 * first tick that passes the one-second timer and are released on despawn. applyBoxTransform is
 * shared by drawing and picking, so both agree on where each box is.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace rustandrailroads2
{
	public class EntityBehaviorCustomSelectionBoxes : EntityBehavior, IRenderer
	{
		/// <summary>
		/// Every seat box is tested against this one cube after the ray has been moved into that
		/// box's local space.
		/// </summary>
		static Cuboidd standardbox = new Cuboidd(0, 0, 0, 1, 1, 1);

		ICoreClientAPI capi;
		public WireframeCube BoxWireFrame;

		/// <summary>
		/// Shared by rendering and picking. Each use resets it with Identity first.
		/// </summary>
		private Matrixf mvmat = new Matrixf();
		public EntityBehaviorCustomSelectionBoxes(Entity entity) : base(entity)
		{
		}

		public override void Initialize(EntityProperties properties, JsonObject attributes)
		{
			base.Initialize(properties, attributes);

			capi = entity.Api as ICoreClientAPI;
			pushCart = entity as EntityPushCart;
			entity.trickleDownRayIntersects = true;
			entity.requirePosesOnServer = true;

		}

		public override void OnTesselated()
		{
			loadSelectionBoxes();
		}

		protected virtual void loadSelectionBoxes()
		{

		}

		private bool rendererRegistered = false;


		bool debug = false;
		float accum;
		public override void OnGameTick(float deltaTime)
		{
			// For example, with 0.3-second ticks the fourth tick reaches 1.2 and resets the timer
			// to zero. The debug setting is then read again, and setupWireframe registers only the
			// first time.
			if (capi != null && (accum += deltaTime) >= 1f)
			{
				accum = 0;
				debug = capi.Settings.Bool["debugEntitySelectionBoxes"];
				setupWireframe();
			}

			base.OnGameTick(deltaTime);
		}

		protected virtual void setupWireframe()
		{
			if (!rendererRegistered)
			{
				if (capi != null)
				{
					capi.Event.RegisterRenderer(this, EnumRenderStage.AfterFinalComposition, "customselectionboxesdebug");
					BoxWireFrame = WireframeCube.CreateUnitCube(capi, -1);
				}
				rendererRegistered = true;
			}

		}


		Vec3d hitPositionOBBSpace;
		Vec3d hitPositionAABBSpace;
		EntityPushCart pushCart;
		double IRenderer.RenderOrder => 1;
		int IRenderer.RenderRange => 24;

		public override string PropertyName()
		{
			return "CustomBoxes";
		}

		void IDisposable.Dispose()
		{
		}

		void IRenderer.OnRenderFrame(float deltaTime, EnumRenderStage stage)
		{
            if (capi.HideGuis) return;
            if (pushCart?.SeatOffsets == null || pushCart.SeatOffsets.Count == 0) return;
			var eplr = capi.World.Player.Entity;
			// A result of -1 means nothing was hit, so only debug mode draws any box.
			int hitindex = getHitIndex(capi?.World?.Player?.Entity);
			for (int i = 0; i < pushCart.SeatOffsets.Count; i++)
			{
				if (i == hitindex || debug) {
					Render(eplr, i, pushCart.SeatOffsets[i], new Vec4f(1, 0, 0, 0.5f));
				} 
			}
		}

		protected virtual void Render(EntityPlayer eplr, int i, Vec3f offset, Vec4f color)
		{
			EntityPos pos = entity.Pos;

			// No box is drawn while the viewing player is mounted on this cart.
			if (eplr.MountedOn?.Entity == entity) return;

			mvmat.Identity();
			mvmat.Set(capi.Render.CameraMatrixOrigin);

			// Translating relative to the camera makes the cart position the origin of the box
			// transform.
			mvmat.Translate(pos.X - eplr.CameraPos.X, pos.InternalY - eplr.CameraPos.Y, pos.Z - eplr.CameraPos.Z);
			applyBoxTransform(mvmat, offset);

			// Each box is drawn with a line width of 1.6 in the given colour, half-transparent red
			// here.
			BoxWireFrame.Render(capi, mvmat, 1.6f, color);
		}
		protected virtual void applyBoxTransform(Matrixf mvmat, Vec3f offset)
		{
			// Adding PI to the yaw turns the boxes with the cart.
			mvmat.RotateY(GameMath.PI + entity.SidedPos.Yaw );
			// The X and Z terms place a seat offset relative to the cart's block size. The Z term
			// adds a half block only when blocksize.Z is odd.
			mvmat.Translate(-.5 + pushCart.blocksize.X/2 - offset.X, offset.Y + 1, pushCart.blocksize.Z / 2 - offset.Z - 1 + (pushCart.blocksize.Z % 2 == 0 ? 0 : 0.5 ));

		}
		public virtual int GetHitIndex(Entity forentity)
		{
			return getHitIndex(forentity);
		}
		protected virtual int getHitIndex(Entity eplr)
		{
			if (entity == null) return -1; //bail on it.

			if (!(pushCart?.SeatOffsets?.Count > 0))
						{
							return -1;
						}

						// The ray starts at the player's eye relative to the cart's position. This
						// matches picking, whose box transform has no world translation.
						Ray pickingray = Ray.FromAngles(eplr.SidedPos.XYZ + eplr.LocalEyePos - entity.SidedPos.XYZ, eplr.SidedPos.Pitch, eplr.SidedPos.Yaw, 10);
			return getHitIndex(pickingray);
		}

		private int getHitIndex(Ray pickingray)
		{
			int hitindex = -1;
			double point = double.MaxValue;
			for (int i = 0; i < pushCart.SeatOffsets.Count; i++)
			{
				mvmat.Identity();
				applyBoxTransform(mvmat, pushCart.SeatOffsets[i]);

				// The inverse moves the ray into unit-cube space. The direction uses w = 0 so the
				// translation does not shift it.
				Matrixf invertedMat = mvmat.Clone().Invert();
				Vec4d origin = invertedMat.TransformVector(new Vec4d(pickingray.origin.X, pickingray.origin.Y, pickingray.origin.Z, 1));
				Vec4d dir = invertedMat.TransformVector(new Vec4d(pickingray.dir.X, pickingray.dir.Y, pickingray.dir.Z, 0));
				Ray rayTransformed = new Ray(origin.XYZ, dir.XYZ );

				if (Testintersection(standardbox, rayTransformed))
				{
					// Testintersection leaves the hit point in box space, and it is mapped back to
					// cart space to measure squared distance from the ray origin.
					Vec4d tmp = mvmat.TransformVector(new Vec4d(hitPositionOBBSpace.X, hitPositionOBBSpace.Y, hitPositionOBBSpace.Z, 1));
					double newPoint = (tmp.XYZ - pickingray.origin).LengthSq();

					// A later box replaces the current hit only when it is not farther away, so
					// the nearest box wins.
					if (hitindex >= 0 && point < newPoint) continue;

					hitPositionAABBSpace = tmp.XYZ;
					point = newPoint;
					hitindex = i;
				}

			}

			return hitindex;
		}

		/// <summary>
		/// Each of the six faces is tested as a plane. Faces pointing along the ray are skipped, as
		/// are planes behind the origin. A hit counts only if it lies within half the box width of
		/// the face centre on every axis. The first hit returns true and leaves its point in
		/// hitPositionOBBSpace.
		/// </summary>
		public bool Testintersection(Cuboidd b, Ray r)
		{
			double widthX = b.X2 - b.X1;
			double widthY = b.Y2 - b.Y1;
			double widthZ = b.Z2 - b.Z1;

			for (int i = 0; i < 6; i++)
			{
				BlockFacing face = BlockFacing.ALLFACES[i];
				Vec3i dir = face.Normali;
				double dotp = dir.X * r.dir.X + dir.Y * r.dir.Y + dir.Z * r.dir.Z;
				if (dotp >= -0.00001) continue; // Don't test back faces

				// PlaneCenter is in unit-block coordinates, so it is scaled by the box size and
				// shifted by the box's minimum corner.
				Vec3d planecenter = face.PlaneCenter.ToVec3d().Mul(widthX, widthY, widthZ).Add(b.X1, b.Y1, b.Z1);
				Vec3d d = planecenter - r.origin;
				// This is the ray parameter at which the ray meets the face plane. It is negative
				// when the plane lies behind the origin.
				double dist = (d.X * dir.X + d.Y * dir.Y + d.Z * dir.Z) / dotp;
				if (dist < 0) continue; // We are behind the plane

				hitPositionOBBSpace = new Vec3d(r.origin.X + r.dir.X * dist, r.origin.Y + r.dir.Y * dist, r.origin.Z + r.dir.Z * dist);
				Vec3d fromCenterToHit = hitPositionOBBSpace - planecenter;
				if (Math.Abs(fromCenterToHit.X) > widthX / 2 || Math.Abs(fromCenterToHit.Y) > widthY / 2 || Math.Abs(fromCenterToHit.Z) > widthZ / 2) continue;

				return true;
			}

			return false;
		}


		public override void OnEntityDespawn(EntityDespawnData despawn)
		{
			base.OnEntityDespawn(despawn);

			// The renderer registered in setupWireframe and its wireframe mesh are released here.
			capi?.Event.UnregisterRenderer(this, EnumRenderStage.AfterFinalComposition);
			BoxWireFrame?.Dispose();
		}
	}
}
