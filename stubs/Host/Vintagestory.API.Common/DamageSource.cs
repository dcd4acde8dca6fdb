// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class DamageSource
    {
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
