// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;

namespace Vintagestory.GameContent
{
    /// <summary>The entity's body temperature: below the world's body temperature resistance the body cools by the difference (1 % of a degree per degree and hour), otherwise it returns to normal; worn clothing wears a little each hour. Wetness and the update times are kept in the "bodyTemp" watched tree.</summary>
    public class EntityBehaviorBodyTemperature : EntityBehavior
    {
        public float NormalBodyTemperature = 37;
        public float CurBodyTemperature = 37;
        protected ITreeAttribute tempTree;
        protected ICachingBlockAccessor blockAccess;
        protected ICoreAPI api;
        protected float bodyTemperatureResistance;

        public EntityBehaviorBodyTemperature(Entity entity) : base(entity) { }

        public override string PropertyName() => "bodytemperature";

        public float Wetness { get => tempTree?.GetFloat("wetness") ?? 0; set => tempTree?.SetFloat("wetness", value); }
        public double BodyTempUpdateTotalHours { get => tempTree?.GetDouble("bodyTempUpdateTotalHours") ?? 0; set => tempTree?.SetDouble("bodyTempUpdateTotalHours", value); }
        public double LastWetnessUpdateTotalHours { get => tempTree?.GetDouble("lastWetnessUpdateTotalHours") ?? 0; set => tempTree?.SetDouble("lastWetnessUpdateTotalHours", value); }

        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            api = entity.World.Api;
            blockAccess = entity.World.GetCachingBlockAccessor(false, false);
            tempTree = entity.WatchedAttributes.GetTreeAttribute("bodyTemp");
            if (tempTree == null) entity.WatchedAttributes.SetAttribute("bodyTemp", tempTree = new TreeAttribute());
            NormalBodyTemperature = typeAttributes?["defaultBodyTemperature"].AsFloat(37f) ?? 37f;
            CurBodyTemperature = NormalBodyTemperature;
            bodyTemperatureResistance = entity.World.Config.GetString("bodyTemperatureResistance", null).ToFloat(0f);
            BodyTempUpdateTotalHours = LastWetnessUpdateTotalHours = entity.World.Calendar.TotalHours;
        }

        public override void OnGameTick(float deltaTime)
        {
            if (tempTree == null || blockAccess == null) return;
            double now = entity.World.Calendar.TotalHours;
            double hours = now - BodyTempUpdateTotalHours;
            if (hours <= 0) return;
            BodyTempUpdateTotalHours = now;
            var climate = blockAccess.GetClimateAt(entity.Pos.AsBlockPos);
            if (climate != null && climate.Temperature < bodyTemperatureResistance)
                CurBodyTemperature -= (float)((bodyTemperatureResistance - climate.Temperature) * 0.01 * hours);
            else
                CurBodyTemperature = Math.Min(NormalBodyTemperature, CurBodyTemperature + (float)hours);
            updateWearableConditions();
        }

        /// <summary>Worn clothing loses a little condition.</summary>
        void updateWearableConditions()
        {
            var inv = (entity as EntityPlayer)?.Player?.InventoryManager?.GetOwnInventory("character");
            if (inv == null) return;
            foreach (var slot in inv)
            {
                if (slot.Empty) continue;
                slot.Itemstack.Collectible.GetCollectibleBehavior<CollectibleBehaviorWearable>(false)?.ChangeCondition(slot, -0.001f);
            }
        }

        public override void OnEntityRevive()
        {
            CurBodyTemperature = NormalBodyTemperature;
            Wetness = 0;
        }

        public override void OnEntityDespawn(EntityDespawnData despawn) { }
    }
}
