// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common.Entities
{
    public class EntityProperties
    {
        /// <summary>Whether the entity may climb any wall, takes fall damage, and how much it resists knockback.</summary>
        public bool CanClimbAnywhere;
        public bool FallDamage = true;
        public float KnockbackResistance;
        public AssetLocation Code;
        public string Class;
        public string[] Tags = new string[0];
        public JsonObject Attributes;
        public float Weight = 25;
        public Vintagestory.API.Common.EnumHabitat Habitat = Vintagestory.API.Common.EnumHabitat.Land;
        public List<JsonObject> BehaviorsAsJsonObj = new List<JsonObject>();
        public Dictionary<string, string> Variant = new Dictionary<string, string>();
        public EntityServerProperties Server = new EntityServerProperties();
        public EntityClientProperties Client = new EntityClientProperties();
        public Vintagestory.API.MathTools.Vec2f CollisionBoxSize = new Vintagestory.API.MathTools.Vec2f(0.5f, 0.5f);
        public double EyeHeight = 0.1;
        public Vintagestory.API.MathTools.Vec2f SelectionBoxSize;
        /// <summary>The box a new entity of this type needs: CollisionBoxSize wide and high, centred on X and Z.</summary>
        /// <summary>The entity's own copy of its type (its sizes may change without changing the type's).</summary>
        public EntityProperties Clone()
        {
            var c = (EntityProperties)MemberwiseClone();
            c.Client = Client?.Copy();
            c.CollisionBoxSize = new Vintagestory.API.MathTools.Vec2f(CollisionBoxSize.X, CollisionBoxSize.Y);
            if (SelectionBoxSize != null) c.SelectionBoxSize = new Vintagestory.API.MathTools.Vec2f(SelectionBoxSize.X, SelectionBoxSize.Y);
            return c;
        }
        public Vintagestory.API.MathTools.Cuboidf SpawnCollisionBox => new Vintagestory.API.MathTools.Cuboidf(-CollisionBoxSize.X / 2, 0, -CollisionBoxSize.X / 2, CollisionBoxSize.X / 2, CollisionBoxSize.Y, CollisionBoxSize.X / 2);
    }

    /// <summary>The server side's part of an entity type.</summary>
    public class EntityServerProperties : EntitySidedProperties
    {
        /// <summary>The server-side attributes of the entity type.</summary>
        public Vintagestory.API.Datastructures.ITreeAttribute Attributes;
        public SpawnConditions SpawnConditions;
    }
}
