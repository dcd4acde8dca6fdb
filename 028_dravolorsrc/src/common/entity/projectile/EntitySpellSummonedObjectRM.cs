/*
 * Runs a summoned object that either waits to be picked up or, in its rune forms, detonates, with
 * the entity code deciding which. OnInteract turns it into an item stack in an empty right hand
 * and removes it. Rune codes make OnGameTick check for nearby non-player entities every quarter
 * second; on the server they damage those entities and explode. Every variant is removed 300
 * seconds after Initialize. TimeLived counts whole seconds of ticks and only feeds the
 * remaining-time line in GetInfoText.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

using dravolor.src.common.entity.companion;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;


namespace dravolor.src.common.entity.projectile {
	public class EntitySpellSummonedObjectRM: EntityAgent {
		protected ICoreClientAPI capi;

		public static string NAME { get; } = "EntitySpellSummonedObjectRM";
		public float ModifiedTimeToLive { get; set; }
		public int TimeLived { get; set; }
		public override byte[] LightHsv { get { return base.LightHsv; } }
		public override float MaterialDensity { get { return 100; } }
		public override bool ApplyGravity { get { return true; } }
		private long TotalTimeToLiveCollided { get; set; }
		/// <summary>
		/// Damage each target takes from a rune detonation. Kept in Attributes, so it is saved and
		/// loaded with the entity.
		/// </summary>
		public float ModifiedDamage { get { return Attributes.GetFloat("modifiedDamage"); } set { Attributes.SetFloat("modifiedDamage", value); } }

		private float oneSecAccum = 0;
		/// <summary>
		/// Separate accumulator for the quarter-second rune check, independent of the one-second
		/// TimeLived counter.
		/// </summary>
		private float oneSecAccum2 = 0;
		private long lastCollidedTotalMs = 0;

		public EntitySpellSummonedObjectRM() {
		}

		public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d) {
			base.Initialize(properties, api, InChunkIndex3d);
			capi = api as ICoreClientAPI;
			
			if(Code.Path.Contains("ultimateweapon")) LightHsv = new byte[] { 0, 0, 22 };

			TotalTimeToLiveCollided = 300L;
			lastCollidedTotalMs = World.ElapsedMilliseconds;
		}

		public override string GetInfoText()
		{
			StringBuilder infotext = new StringBuilder();
			infotext.AppendLine("================================");
			// Shows the 300 s lifetime minus TimeLived, e.g. 300 - 65 = 235 gives "3m 55s"; reads
			// capi, so it relies on running on the client.
			infotext.AppendLine(Lang.Get("Time remaining: {0}", GetRemainingTime(capi.World.Player.Entity, (float)(TotalTimeToLiveCollided - TimeLived))));
			// Rune codes get neither the blank line nor the pickup hint.
			if(!Code.Path.Contains("-runeofexplosion")) infotext.AppendLine("");
			if(!Code.Path.Contains("-runeofexplosion")) infotext.AppendLine(Lang.Get("Main hand must be free to pick this up."));
			infotext.AppendLine("================================");
			return infotext.ToString();
		}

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
			
			if (byEntity is EntityPlayer) {
				EntityPlayer byPlayer = byEntity as EntityPlayer;
				ItemSlot slot = byPlayer.RightHandItemSlot;
				// Only an empty right hand picks the object up; otherwise the interaction does
				// nothing beyond the base call.
				if (slot.Empty) {
					Item newitem = byPlayer.World.GetItem(new AssetLocation("dravolor:summonedobject-" + FirstCodePart(1) + "-unstable"));
					string haspath = FirstCodePart(1);
					// Arrow and tool parts drop their last character and use it as a prefix, in
					// this mod's domain for arrows and the game domain for tools. Later matches
					// replace earlier ones; e.g. part "arrow1" gives
					// "dravolor:arrow-summonedobject-arrow1-unstable".
					if (haspath.Contains("arrow")) newitem = byPlayer.World.GetItem(new AssetLocation("dravolor:" + haspath.Substring(0, haspath.Length - 1) + "-summonedobject-" + FirstCodePart(1) + "-unstable"));
					if (haspath.Contains("axe") || haspath.Contains("hoe") || haspath.Contains("knife") || haspath.Contains("pickaxe") || haspath.Contains("saw") || haspath.Contains("shovel")) newitem = byPlayer.World.GetItem(new AssetLocation("game:" + haspath.Substring(0, haspath.Length - 1) + "-summonedobject-" + FirstCodePart(1) + "-unstable"));
					// An unknown item code leaves the object in the world and the hand empty.
					if(newitem == null) return;

					// Later matches override earlier ones; codes that match none give a single
					// item.
					int newitemquant = 1;
					if (Code.Path.Contains("-food1")) newitemquant = 16;
					if (Code.Path.Contains("-food2")) newitemquant = 16;
					if (Code.Path.Contains("-food3")) newitemquant = 8;
					if (Code.Path.Contains("-summonerssoul")) newitemquant = 3;
					if (Code.Path.Contains("-arrow1")) newitemquant = 32;
					slot.Itemstack = new ItemStack(newitem, newitemquant);
					slot.MarkDirty();
					// Removed as picked up only after the stack is placed and the slot marked
					// dirty for syncing.
					Die(EnumDespawnReason.PickedUp);
				}
			}
		}

		public override void OnGameTick(float dt) {
			base.OnGameTick(dt);

			// Restarted whenever it is not running, with ease speeds of 1000 so it switches in and
			// out at once.
			if (!AnimManager.ActiveAnimationsByAnimCode.ContainsKey("fall"))
			{
				var meta = new AnimationMetaData() { Code = "fall", Animation = "fall", AnimationSpeed = 3f }.Init();
				meta.EaseInSpeed = 1000;
				meta.EaseOutSpeed = 1000;
				AnimManager.StartAnimation(meta);
			}

			oneSecAccum += dt;
			if (oneSecAccum > 1.0f)
			{
				// Reset to 0 rather than reduced by one second, so leftover time is dropped and
				// each TimeLived step takes slightly over a second.
				oneSecAccum = 0;
				TimeLived++;
			}
			
			if(Code.Path.Contains("-runeofexplosion1")) {
				oneSecAccum2 += dt;
				if (oneSecAccum2 > 0.25f) {
					// Players are already excluded by AOEGetAllEntities; below, only living
					// entities with health on the server take damage.
					Entity[] nearbyEntities = AOEGetAllEntities(Api.World, Pos.XYZ, 2);
					foreach(Entity entity in nearbyEntities) {
						if(entity.Alive) {
							if(Api.World.Side.IsServer()) {
								if(entity.HasBehavior<EntityBehaviorHealth>()) {
									entity.ReceiveDamage(new ElementalDamageSource() {
										Source = EnumDamageSource.Entity,
										Type = EnumDamageType.Injury,
										ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
									}, ModifiedDamage);

									SimpleParticleProperties explosionFire = ExplosionParticles.ExplosionFireParticles;

									// 15/3 is integer division giving 5, so MinQuantity is 500 and
									// AddQuantity is (int)(20 * 15^0.75) = 152. Trail velocity
									// averages 0, 5.2, 0 with spreads 7.25, 6.45, 7.25; life is
									// 7.5 ± 0.5 and quantity 125 ± 25.
									int intensity = 5 * 3;
									float intensityF = intensity/3;
									explosionFire.MinPos.Set(Pos.X, Pos.Y, Pos.Z);
									explosionFire.MinQuantity = 100 * intensityF;
									explosionFire.AddQuantity = (int)(20 * Math.Pow(intensity, 0.75));
									AdvancedParticleProperties explosionFireTrail = ExplosionParticles.ExplosionFireTrailCubicles;
									explosionFireTrail.Velocity = new NatFloat[]
									{
										NatFloat.createUniform(0,1+intensityF*1.25f),
										NatFloat.createUniform(0.2f+intensityF,0.2f+intensityF*1.25f),
										NatFloat.createUniform(0,1+intensityF*1.25f)
									};

									explosionFireTrail.basePos.Set(Pos.X, Pos.Y, Pos.Z);
									explosionFireTrail.GravityEffect = NatFloat.createUniform(1.5f, 0.25f);
									explosionFireTrail.LifeLength = NatFloat.createUniform(1.5f * intensityF, 0.5f);
									explosionFireTrail.Quantity = NatFloat.createUniform(25*intensityF, 25);

									// 5^0.75 is about 3.34, giving trail size 1.17 ± 0.40.
									float size = (float)Math.Pow(intensityF, 0.75f);

									explosionFireTrail.Size = NatFloat.createUniform(0.35f * size, 0.12f * size);
									explosionFireTrail.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f*(float)Math.Pow(intensityF, 0.15), 0.015f * size);
									Api.World.SpawnParticles(explosionFire);

									Api.World.SpawnParticles(explosionFireTrail);
									// The loop continues after Die, so every living entity with
									// health in range on this pass is damaged and triggers
									// particles.
									Die(EnumDespawnReason.Death);
								}
							}
						}
					}
					// Reset whether or not anything was hit, so the area is rescanned every
					// quarter second.
					oneSecAccum2 = 0;
				}
			}
			// Same detonation as the first rune, but searching with range 4 instead of 2.
			if(Code.Path.Contains("-runeofexplosion2")) {
				oneSecAccum2 += dt;
				if (oneSecAccum2 > 0.25f) {
					Entity[] nearbyEntities = AOEGetAllEntities(Api.World, Pos.XYZ, 4);
					foreach(Entity entity in nearbyEntities) {
						if(entity.Alive) {
							if(Api.World.Side.IsServer()) {
								if(entity.HasBehavior<EntityBehaviorHealth>()) {
									entity.ReceiveDamage(new ElementalDamageSource() {
										Source = EnumDamageSource.Entity,
										Type = EnumDamageType.Injury,
										ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
									}, ModifiedDamage);

									SimpleParticleProperties explosionFire = ExplosionParticles.ExplosionFireParticles;

									int intensity = 5 * 3;
									float intensityF = intensity/3;
									explosionFire.MinPos.Set(Pos.X, Pos.Y, Pos.Z);
									explosionFire.MinQuantity = 100 * intensityF;
									explosionFire.AddQuantity = (int)(20 * Math.Pow(intensity, 0.75));
									AdvancedParticleProperties explosionFireTrail = ExplosionParticles.ExplosionFireTrailCubicles;
									explosionFireTrail.Velocity = new NatFloat[]
									{
										NatFloat.createUniform(0,1+intensityF*1.25f),
										NatFloat.createUniform(0.2f+intensityF,0.2f+intensityF*1.25f),
										NatFloat.createUniform(0,1+intensityF*1.25f)
									};

									explosionFireTrail.basePos.Set(Pos.X, Pos.Y, Pos.Z);
									explosionFireTrail.GravityEffect = NatFloat.createUniform(1.5f, 0.25f);
									explosionFireTrail.LifeLength = NatFloat.createUniform(1.5f * intensityF, 0.5f);
									explosionFireTrail.Quantity = NatFloat.createUniform(25*intensityF, 25);

									float size = (float)Math.Pow(intensityF, 0.75f);
									
									explosionFireTrail.Size = NatFloat.createUniform(0.35f * size, 0.12f * size);
									explosionFireTrail.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(intensityF, 0.15), 0.015f * size);
									Api.World.SpawnParticles(explosionFire);

									Api.World.SpawnParticles(explosionFireTrail);
									Die(EnumDespawnReason.Death);
								}
							}
						}
					}
					oneSecAccum2 = 0;
				}
			}
			
			// Removes the object once the 300 s lifetime from Initialize has passed, whether or
			// not it was picked up or triggered.
			if (TimeLapseLivedCollided())
			{

			}
			else
			{
				Die(EnumDespawnReason.Removed);
				lastCollidedTotalMs = World.ElapsedMilliseconds;
			}
		}

		protected Entity[] AOEGetAllEntities(IWorldAccessor worldIn, Vec3d posIn, float distance)
		{
			float widthAndHeightRange = distance;
			// Same offset box search as the gravity well, but only players are excluded.
			Entity[] entitySearchlist = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), widthAndHeightRange, widthAndHeightRange, e => !(e is EntityPlayer));
			return entitySearchlist;
		}

		public bool TimeLapseLivedCollided()
		{
			if (lastCollidedTotalMs + (TotalTimeToLiveCollided * 1000L) > World.ElapsedMilliseconds)
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Same formatting as the gravity well: seconds in, e.g. 235 gives "3m 55s", 45 gives
		/// "45s", and zero or less gives "0s".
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
	}
}
