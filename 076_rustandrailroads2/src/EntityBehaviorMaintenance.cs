/*
 * Holds maintenance state for an entity: a block odometer, a quality value and a list of
 * maintenance item names. Its query methods return neutral values: CanRun is always true and each
 * modifier is 1. Callers that multiply by these modifiers therefore leave speed, fuel use and wear
 * unchanged.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace rustandrailroads2
{
    public class EntityBehaviorMaintenance : EntityBehavior
    {
        ICoreClientAPI capi;
        ICoreServerAPI sapi;
        /// <summary>
        /// Truncates the stored double to whole blocks, so 12.9 reads as 12.
        /// </summary>
        public int Odometer
        {
            get { return (int)odometer; }
        }

        List<string> maintenanceitems = new List<string>();
        double odometer = 0; //How many blocks we've moved
        int quality = 1000;

        public EntityBehaviorMaintenance(Entity entity) : base(entity)
        {
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);

            if (entity.Api is ICoreClientAPI)
            {
                capi = entity.Api as ICoreClientAPI;
            }
            else
            {
                sapi = entity.Api as ICoreServerAPI;
            }
        }

        public bool CanRun()
        {
            return true;
        }

        public float SpeedModifier()
        {
            return 1f;
        }

        public float FuelUseModifier()
        {
            return 1f;
        }

        public float WearModifier()
        {
            return 1f;
        }

        public override string PropertyName()
        {
            return "Maintenance";
        }
    }
}
