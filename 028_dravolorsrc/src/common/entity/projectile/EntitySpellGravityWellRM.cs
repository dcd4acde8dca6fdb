/*
 * Runs a summoned gravity well that exists only while its caster is alive. On the server, each
 * tick gathers entities in range and keeps only living non-player agents that are not companions,
 * the caster, or rejected by CanDamageTarget. It then bends their walk input and motion toward its
 * center. Once its summed tick time reaches the duration, it gives one last pull and removes
 * itself. On the client, each tick only spawns a small burst of colored particles around it.
 * FiredBy has to be assigned before the first server tick, since a null or dead caster makes the
 * well remove itself at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using dravolor.src.common.entity.companion;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;


namespace dravolor.src.common.entity.projectile {
	public class EntitySpellGravityWellRM: EntityAgent {
		protected ICoreClientAPI capi;

		public static string NAME { get; } = "EntitySpellGravityWellRM";
		public float ModifiedTimeToLive { get; set; }
		public int TimeLived { get; set; }
		public override byte[] LightHsv { get { return base.LightHsv; } }
		public override float MaterialDensity { get { return 1000; } }
		/// <summary>
		/// Off, so the well stays at the height it was placed instead of falling.
		/// </summary>
		public override bool ApplyGravity { get { return false; } }
		private long TotalTimeToLiveCollided { get; set; }
		/// <summary>
		/// Caster; the well dies when this is null or dead, and it is the attacker passed to
		/// CanDamageTarget.
		/// </summary>
		public Entity FiredBy;

		private float oneSecAccum = 0;
		private long lastCollidedTotalMs = 0;
		private float gravityWellTimeLived = 0;
		/// <summary>
		/// Seconds of summed server tick time before the final pull; compared against
		/// gravityWellTimeLived, not TimeLived.
		/// </summary>
		public float GravityWellDurationSeconds = 5f;

		// Gravity well parameters (server-side only)
		private const float GravityWellRadius = 7f;
		/// <summary>
		/// Within this horizontal distance PullEntityTowardGravityWell also damps motion and walk
		/// input so targets settle at the center.
		/// </summary>
		private const float GravityWellCoreRadius = 1f;

		public EntitySpellGravityWellRM() {
		}

		public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d) {
			base.Initialize(properties, api, InChunkIndex3d);
			capi = api as ICoreClientAPI;
			
			// Lifetime in seconds for TimeLapseLivedCollided, counted from the elapsed-time stamp
			// taken on the next line.
			TotalTimeToLiveCollided = 300L;
			lastCollidedTotalMs = World.ElapsedMilliseconds;
		}

		public override string GetInfoText()
		{
			StringBuilder infotext = new StringBuilder();
			return infotext.ToString();
		}

		/// <summary>
		/// The two extra fields follow the base data; FromBytes must read them in the same order
		/// and types, float then int.
		/// </summary>
		public override void ToBytes(BinaryWriter writer, bool forClient) {
			base.ToBytes(writer, forClient);
			writer.Write(ModifiedTimeToLive);
			writer.Write(TimeLived);
		}

		public override void FromBytes(BinaryReader reader, bool fromServer) {
			base.FromBytes(reader, fromServer);
			ModifiedTimeToLive = reader.ReadSingle();
			TimeLived = reader.ReadInt32();
		}

		public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode) {
			base.OnInteract(byEntity, itemslot, hitPosition, mode);
		}

		public override void OnGameTick(float dt) {
			base.OnGameTick(dt);
			
			if(Api.World.Side == EnumAppSide.Server) {
				// Checked before anything else, so a well whose caster is gone never pulls.
				if (FiredBy == null || !FiredBy.Alive) {
					Die(EnumDespawnReason.Removed);
					return;
				}

				// Track how long the gravity well has been active
				gravityWellTimeLived += dt;

				// Pull all nearby entities toward the center
				Entity[] nearbyEntities = AOEGetAllEntities(Api.World, Pos.XYZ, GravityWellRadius);
				// Only agents pass the filters, since the pull works through ServerControls as
				// well as motion.
				foreach(Entity entity in nearbyEntities) {
					if (!IsPullTarget(entity)) continue;

					// Reduce walk input and add a tuned pull vector toward gravity well
					PullEntityTowardGravityWell(entity, dt);
				}

				// Die after duration expires with a final pull
				if(gravityWellTimeLived >= GravityWellDurationSeconds) {
					// Reached when the summed dt hits the duration; at a steady 0.05 s per tick
					// that is about the 100th server tick.
					PerformGravityWellFinalPull();
					Die(EnumDespawnReason.Removed);
				}
			}
			
			if (Api.World.Side == EnumAppSide.Client) {
				var posIn = Pos.XYZ;
				// Base color and alpha plus the random extra added per particle in
				// TrySpawnParticlesEntityCompletionSphere.
				int r = 30;
				int g = 5;
				int b = 45;
				int a = 180;
				int randomr = 35;
				int randomg = 15;
				int randomb = 55;
				int randoma = 60;
				TrySpawnParticlesEntityCompletionSphere(Api.World, 2, true, posIn, r, g, b, a, randomr, randomg, randomb, randoma, 0.45f);
			}
		}

		/// <summary>
		/// Client only: spawns maxloopIn quad particles, each with its own randomized color, on a
		/// sphere of radiusIn centered 0.5 above blockposIn; with finishedIn set they burst
		/// outward.
		/// </summary>
		protected void TrySpawnParticlesEntityCompletionSphere(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
		{
			if (worldIn.Side.IsServer())
			{
			}
			else //clientside
			{
				Vec3d blockposition = blockposIn;
				var particle = new AdvancedParticleProperties();
				particle.Quantity = NatFloat.createUniform(0.8f, 0.1f);
				particle.Velocity = new NatFloat[] { NatFloat.createUniform(+ -0.2f, + 0.4f), NatFloat.createUniform(+ -0.2f, + 0.4f), NatFloat.createUniform(+ -0.2f, + 0.4f) };
				particle.VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, +0 -0.2f), EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, +0 -0.2f), EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, +0 -0.2f) };
				particle.Size = NatFloat.createUniform(0.35f, 0.12f);
				particle.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f);
				particle.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f);
				particle.VertexFlags = 250; //max 255 - 0-31 BRIGHTNESS
				particle.GravityEffect = NatFloat.createUniform(+ +0 + 0f, + +0 + 0f); //GRAVITY
				particle.LifeLength = NatFloat.createUniform(0.35f, 0.05f);
				particle.ParticleModel = EnumParticleModel.Quad;
				particle.SelfPropelled = true;
				particle.DieInLiquid = false;
				particle.DieInAir = false;

				particle.Quantity.avg = 1.2f;
				particle.Velocity[0].avg = (((float)worldIn.Rand.NextDouble() - 0.5f) / 4);
				particle.Velocity[1].avg = ((float)(0.3d + 0.3 * worldIn.Rand.NextDouble()) * 2f);
				particle.Velocity[2].avg = (((float)worldIn.Rand.NextDouble() - 0.5f) / 4);
				// Replaces the velocity ranges; when finishedIn is true the averages are set per
				// particle in the loop.
				particle.Velocity = new NatFloat[] { NatFloat.createUniform(+ -0.4f, + 0.8f), NatFloat.createUniform(+ -0.4f, + 0.8f), NatFloat.createUniform(+ -0.4f, + 0.8f) };
				particle.PosOffset[0].var = 0f;
				particle.PosOffset[1].var = 0f;
				particle.PosOffset[2].var = 0f;
				
				for (int i = 0; i < maxloopIn; i++)
				{
					// Rand.Next(n) adds 0 to n-1, so with the tick's values red is 30-64, green
					// 5-19, blue 45-99 and alpha 180-239; RGB is converted to HSV while alpha
					// passes through.
					int r = rIn + worldIn.Rand.Next(randomrIn);
					int g = gIn + worldIn.Rand.Next(randomgIn);
					int b = bIn + worldIn.Rand.Next(randombIn);
					int a = aIn + worldIn.Rand.Next(randomaIn);
					int[] convertedhsv = ColorUtil.RgbToHsvInts(r, g, b);
					particle.HsvaColor = new NatFloat[] {
						NatFloat.createUniform(convertedhsv[0], 0),
						NatFloat.createUniform(convertedhsv[1], 0),
						NatFloat.createUniform(convertedhsv[2], 0),
						NatFloat.createUniform(a, 0)
					};
					
					Vec3d ObjectCenteredV = blockposition.AddCopy(0, 0.5f, 0);
					// A normalized random direction places the particle exactly radiusIn away from
					// the center point.
					Vec3f rdvec = new Vec3f((float)worldIn.Rand.NextDouble() - 0.5f, (float)worldIn.Rand.NextDouble() - 0.5f, (float)worldIn.Rand.NextDouble() - 0.5f).Normalize();
					float radius = radiusIn;
					Vec3d rdvecRot = ObjectCenteredV.AddCopy(rdvec.X * radius, rdvec.Y * radius, rdvec.Z * radius);
						
					particle.basePos.Set(rdvecRot.X, rdvecRot.Y, rdvecRot.Z);
					// Unit vector from the particle's start back to the center.
					Vec3f midvec = new Vec3f((float)(ObjectCenteredV.X - rdvecRot.X), (float)(ObjectCenteredV.Y - rdvecRot.Y), (float)(ObjectCenteredV.Z - rdvecRot.Z)).Normalize();

					if (finishedIn) {
						float speed = 250f * (float)worldIn.Rand.NextDouble();
						Vec3f speedvec = midvec * speed;
						// Negated, so particles move outward from the center with an average speed
						// of up to 250.
						particle.Velocity[0].avg = -speedvec.X;
						particle.Velocity[1].avg = -speedvec.Y;
						particle.Velocity[2].avg = -speedvec.Z;
						particle.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
						particle.TerrainCollision = false;
					}
					
					// The same properties object is reused, so each call spawns with the color and
					// position set on this pass.
					worldIn.SpawnParticles(particle);
				}
			}
		}

		protected Entity[] AOEGetAllEntities(IWorldAccessor worldIn, Vec3d posIn, float distance)
		{
			float widthAndHeightRange = distance;
			// The search centers on a point offset by 0.5 on every axis and uses distance as both
			// horizontal and vertical range. It drops this well, every other gravity well, and
			// entities whose code path contains either spell-object prefix.
			Entity[] entitySearchlist = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), widthAndHeightRange, widthAndHeightRange, e => (e is not EntityItem || e != null) && e != this && e is not EntitySpellGravityWellRM && !e.Code.Path.Contains("spellattackingobject-") && !e.Code.Path.Contains("spellmanaregenobject-"));
			return entitySearchlist;
		}

		public bool TimeLapseLivedCollided()
		{
			// True until TotalTimeToLiveCollided seconds pass after lastCollidedTotalMs; with 300
			// and a stamp at 10,000 ms it turns false once elapsed time reaches 310,000 ms.
			if (lastCollidedTotalMs + (TotalTimeToLiveCollided * 1000L) > World.ElapsedMilliseconds)
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Treats maxduration as seconds, converts it to milliseconds and formats the TimeSpan's
		/// hour, minute and second components, leaving out leading zero units; player is not read.
		/// </summary>
		public static string GetRemainingTime(EntityPlayer player, float maxduration)
		{
			float durationCnt = maxduration;
			float playerDuration = durationCnt * 1000f;
			if (playerDuration <= 0f)
			{
				return "0s";
			}

			// Convert milliseconds to TimeSpan and str format as h:m:s;
			TimeSpan time = TimeSpan.FromMilliseconds(playerDuration);
			// Examples: 3725 s gives "1h 02m 05s", 600 s gives "10m", 125 s gives "2m 05s" and 7 s
			// gives "7s"; zero or negative input gave "0s" above.
			if (time.Hours > 9)
			{
			return $"{time.Hours:D2}h {time.Minutes:D2}m {time.Seconds:D2}s";
			}
			else if (time.Hours > 0)
			{
			return $"{time.Hours:D1}h {time.Minutes:D2}m {time.Seconds:D2}s";
			}
			else if (time.Minutes > 9)
			{
				if (time.Seconds > 0)
				{
				return $"{time.Minutes:D1}m {time.Seconds:D2}s";
				}
				else
					{
					return $"{time.Minutes:D1}m";
					}
			}
			else if (time.Minutes > 0)
			{
				if (time.Seconds > 0)
				{
				return $"{time.Minutes:D1}m {time.Seconds:D2}s";
				}
				else
					{
					return $"{time.Minutes:D1}m";
					}
			}
			else if (time.Seconds > 9)
			{
			return $"{time.Seconds:D2}s";
			}
			else
			{
			return $"{time.Seconds:D1}s";
			}
		}

		/// <summary>
		/// Determines if a target entity can be damaged by this projectile.
		/// PVP is only allowed if the PVP setting is enabled in config.
		/// </summary>
		/// <param name="attacker">The entity that fired this projectile</param>
		/// <param name="target">The potential target entity</param>
		/// <returns>True if the target can be damaged, false otherwise</returns>
		protected bool CanDamageTarget(EntityAgent attacker, Entity target)
		{
			// Basic null checks
			if (target == null || !target.Alive) return false;

			// Check if target is a player
			if (target is EntityPlayer)
			{
				// If attacker is also a player, check PVP setting
				if (attacker is EntityPlayer)
				{
					// Only player-on-player depends on the config flag; a non-player or null
					// attacker falls through to true.
					return DravoLor.config.MAGICSYSTEM_PVP_ENABLED;
				}
			}

			// All other entities (mobs, NPCs) can be damaged
			return true;
		}

		private void PullEntityTowardGravityWell(Entity entityIn, float dt)
		{
			var agent = entityIn as EntityAgent;
			if (agent == null) return;

			Vec3d gravityCenter = Pos.XYZ.AddCopy(0, 0.5f, 0);
			// The entity's point is 35% up its selection box and the well's point is 0.5 above its
			// position; zeroing Y makes distance and direction horizontal only.
			Vec3d entityCenter = entityIn.Pos.XYZ.AddCopy(0, entityIn.SelectionBox.YSize * 0.35, 0);
			Vec3d toCenter = gravityCenter.SubCopy(entityCenter);
			toCenter.Y = 0;

			double distance = toCenter.Length();
			// Skips an entity already at the center, where direction cannot be normalized, and one
			// beyond the radius that the box-shaped search still returned.
			if (distance <= 0.001 || distance > GravityWellRadius) return;

			toCenter.Normalize();

			// Closer entities are reigned in harder.
			double proximity = 1.0 - Math.Clamp(distance / GravityWellRadius, 0.0, 1.0);
			// At 3.5 of 7 blocks proximity is 0.5, so walk input keeps 0.75 - 0.325 = 0.425 of
			// itself; at the edge it keeps 0.75 and at the center 0.1.
			double walkScale = 0.75 - proximity * 0.65;
			walkScale = Math.Clamp(walkScale, 0.1, 0.75);
			agent.ServerControls.WalkVector.X *= walkScale;
			agent.ServerControls.WalkVector.Z *= walkScale;

			// Pull grows slightly with proximity.
			double controlPull = 0.25 + proximity * 0.1;
			agent.ServerControls.WalkVector.X += toCenter.X * controlPull;
			agent.ServerControls.WalkVector.Z += toCenter.Z * controlPull;

			double motionPull = 0.006 + proximity * 0.026;
			// The motion push is scaled for a 0.05 s tick; at 3.5 blocks it is 0.019 per such
			// tick, and a 0.2 s tick is capped at 3 times instead of 4.
			double dtScale = Math.Clamp(dt / 0.05, 0.0, 3.0);
			motionPull *= dtScale;
			entityIn.Pos.Motion.X += toCenter.X * motionPull;
			entityIn.Pos.Motion.Z += toCenter.Z * motionPull;

			// Anchor core zone so nearby enemies linger instead of orbiting.
			if (distance <= GravityWellCoreRadius)
			{
				// Inside 1 block, motion keeps 40% and walk input 15% after the pull was added.
				entityIn.Pos.Motion.X *= 0.4;
				entityIn.Pos.Motion.Z *= 0.4;
				agent.ServerControls.WalkVector.X *= 0.15;
				agent.ServerControls.WalkVector.Z *= 0.15;
			}
		}

		/// <summary>
		/// The filters shared by the per-tick pull and the final pull: living agents other than the
		/// well itself, players, companions and the caster, that the caster may damage.
		/// </summary>
		private bool IsPullTarget(Entity entity)
		{
			if (entity == null || !entity.Alive || entity.EntityId == EntityId) return false;
			if(entity is EntityPlayer) return false;
			if (!(entity is EntityAgent)) return false;
			if(entity is EntityCompanionRM) return false;
			if (FiredBy != null && entity.EntityId == FiredBy.EntityId) return false;
			return CanDamageTarget(FiredBy as EntityAgent, entity);
		}

		/// <summary>
		/// One-off nudge on the last tick. It uses the well's raw position and the entity's feet
		/// position, keeps some vertical pull, and adds a fixed force instead of steering walk
		/// input.
		/// </summary>
		private void PerformGravityWellFinalPull()
		{
			Entity[] nearbyEntities = AOEGetAllEntities(Api.World, Pos.XYZ, GravityWellRadius);
			foreach(Entity entity in nearbyEntities) {
				if (!IsPullTarget(entity)) continue;

				// Final pull toward center before death
				Vec3d gravityCenter = Pos.XYZ;
				Vec3d entityCenter = entity.Pos.XYZ;
				Vec3d toCenter = gravityCenter.SubCopy(entityCenter);
				// Example: an entity 4 blocks away and 1 below gives (4, 1, 0) scaled to (4, 0.2,
				// 0), which normalized adds about 0.12 motion horizontally and 0.006 upward.
				toCenter.Y *= 0.2; // Keep gravity mostly horizontal

				double distance = toCenter.Length();
				if (distance <= 0.001 || distance > GravityWellRadius) continue;

				toCenter.Normalize();

				// Apply one final strong pull before removal
				double finalPullForce = 0.12;
				entity.Pos.Motion.X += toCenter.X * finalPullForce;
				entity.Pos.Motion.Y += toCenter.Y * finalPullForce;
				entity.Pos.Motion.Z += toCenter.Z * finalPullForce;
			}
		}
	}
}
