// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class DamageSource
    {
        /// <summary>For damage over time: how often it ticks over its duration.</summary>
        public int TicksPerDuration = 1;
        /// <summary>The yaw and pitch from the attacked position towards where the damage came from; false when it has no position.</summary>
        public bool GetAttackAngle(Vec3d attackedPos, out double attackYaw, out double attackPitch)
        {
            Vec3d from = HitPosition ?? SourcePos ?? (SourceEntity ?? CauseEntity)?.Pos.XYZ;
            attackYaw = 0; attackPitch = 0;
            if (from == null) return false;
            double dx = from.X - attackedPos.X, dy = from.Y - attackedPos.Y, dz = from.Z - attackedPos.Z;
            attackYaw = System.Math.Atan2(dx, dz);
            attackPitch = System.Math.Atan2(dy, System.Math.Sqrt(dx * dx + dz * dz));
            return true;
        }
        public EnumDamageSource Source;
        public EnumDamageType Type;
        public Entity SourceEntity;
        public Entity CauseEntity;
        public Block SourceBlock;
        public Vec3d SourcePos;
        public Vec3d HitPosition;
        public int DamageTier;
        public float KnockbackStrength = 1;
        public bool IgnoreInvFrames;

        public Entity GetCauseEntity() => CauseEntity ?? SourceEntity;
        public Vec3d GetSourcePosition() => SourceEntity?.SidedPos.XYZ ?? SourcePos;
    }

    public enum EnumDamageSource { Block, Player, Fall, Drown, Revive, Void, Explosion, Suicide, Internal, Entity, Machine, Unknown, Weather, Bleed }
    public enum EnumDamageType { Gravity, Fire, BluntAttack, SlashingAttack, PiercingAttack, Suffocation, Heal, Poison, Hunger, Crushing, Frost, Electricity, Heat, Injury, Acid }
}
