/*
 * Serializes an entity's full state to bytes together with its code and capture time, and later
 * builds and spawns a new entity from those bytes. The mod system calls Capture on a timer and on
 * world save. The conjure command calls Restore, which returns null after logging whichever step
 * failed.
 */
using System;
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace ElkMaterializer
{
    public class EntitySnapshot
    {
        public byte[]  Data            { get; set; }
        public string  EntityCode      { get; set; }
        public long    TakenAtMs       { get; set; }

        /// <summary>
        /// The three fields are assigned only after ToBytes returns, so if it throws, the previous
        /// snapshot stays intact.
        /// </summary>
        public void Capture(Entity entity)
        {
           using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                entity.ToBytes(writer, false);
                Data        = ms.ToArray();
                EntityCode  = entity.Code.ToString();
                TakenAtMs   = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
        }
        
        /// <summary>
        /// False for a fresh snapshot until the first Capture, or until a save entry supplies both
        /// bytes and code.
        /// </summary>
        public bool IsValid => Data != null && EntityCode != null;
        
        /// <summary>
        /// Runs four steps in order: resolve the type from the stored code, create an instance of
        /// its class, read the bytes into it, then spawn it. Each step has its own catch, so the
        /// log names the step that failed.
        /// </summary>
        public Entity Restore(ICoreServerAPI sapi)
        {
            if (!IsValid) return null;

            EntityProperties type;
            try
            {
                type = sapi.World.GetEntityType(new AssetLocation(EntityCode));
            }
            catch (Exception e)
            {
                sapi.Logger.Error("[ElkMaterializer] Restore failed: could not resolve entity type '" + EntityCode + "': " + e.Message);
                return null;
            }

            if (type == null)
            {
                sapi.Logger.Error("[ElkMaterializer] Restore failed: entity type '" + EntityCode + "' not found in registry.");
                return null;
            }

            Entity entity;
            try
            {
                entity = sapi.World.ClassRegistry.CreateEntity(type);
            }
            catch (Exception e)
            {
                sapi.Logger.Error("[ElkMaterializer] Restore failed: could not instantiate entity class for '" + EntityCode + "': " + e.Message);
                return null;
            }

            try
            {
                using var ms = new MemoryStream(Data);
                using var reader = new BinaryReader(ms);
                entity.FromBytes(reader, false);
            }
            catch (Exception e)
            {
                sapi.Logger.Error("[ElkMaterializer] Restore failed: FromBytes threw for '" + EntityCode + "': " + e.Message);
                return null;
            }

            try
            {
                sapi.World.SpawnEntity(entity);
            }
            catch (Exception e)
            {
                sapi.Logger.Error("[ElkMaterializer] Restore failed: SpawnEntity threw for '" + EntityCode + "': " + e.Message);
                return null;
            }

            // Integer division reports the age in whole seconds.
            var ageMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - TakenAtMs;
            sapi.Logger.Notification($"[ElkMaterializer] Restored '{EntityCode}' as new id={entity.EntityId} (snapshot age: {ageMs / 1000}s).");
            return entity;
        }
    }
}
