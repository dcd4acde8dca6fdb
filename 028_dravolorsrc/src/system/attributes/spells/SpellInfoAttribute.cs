/*
 * Describes a spell class at its declaration: name, tier, school, element and essence type, and
 * optionally its base cost, cast time, damage and range. The constructor of the spell still sets
 * the values it casts with from the spell config.
 */
using System;

namespace dravolor.src.system.attributes.spells
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SpellInfoAttribute : Attribute
    {
        public string Name { get; }
        public int Tier { get; }
        public string School { get; }
        public string Element { get; }
        public string EssenceType { get; }
        public int ManaCost { get; }
        public float CastTime { get; }
        public float Damage { get; }
        public float Range { get; }

        public SpellInfoAttribute(string name, int tier, string school, string element, string essencetype, int manacost = 0, float castTime = 0, float damage = 0, float range = 0)
        {
            Name = name;
            Tier = tier;
            School = school;
            Element = element;
            EssenceType = essencetype;
            ManaCost = manacost;
            CastTime = castTime;
            Damage = damage;
            Range = range;
        }
    }
}
