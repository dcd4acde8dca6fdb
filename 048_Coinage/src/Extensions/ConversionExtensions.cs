/*
 * Converts strings, primitive numbers or other enum values to a given enum type by scanning that
 * type's values, and turns a BlockPos into a Vec3d.
 */
using System;
using System.Reflection;
using Vintagestory.API.MathTools;

namespace Coinage.Extensions;

internal static class ConversionExtensions
{
    /// <summary>
    /// Returns null for null input and throws InvalidOperationException when nothing matches. A
    /// string matches an enum name, ignoring case unless ignoreCase is false.
    /// </summary>
    public static object ToEnum(this object source, Type enumType, bool ignoreCase = true)
    {
        if (source == null)
        {
            return null;
        }

        foreach (var enumValue in enumType.GetTypeInfo().GetEnumValues())
        {
            if (source is string stringValue && ((ignoreCase && stringValue.Equals(enumValue.ToString(), StringComparison.OrdinalIgnoreCase)) || stringValue.Equals(enumValue.ToString())))
            {
                return enumValue;
            }

            // Primitive sources match on their numeric value; enums
            // match on their int value.
            if ((source.GetType().IsPrimitive && Convert.ToInt64(source) == Convert.ToInt64(enumValue)) || (source is Enum && (int)source == (int)enumValue))
            {
                return enumValue;
            }
        }

        throw new InvalidOperationException("conversion failed because the input did not match any enum values");
    }

    /// <summary>
    /// Casting the null that a null source yields to a value-type enum T throws, so callers get an
    /// exception rather than a default value.
    /// </summary>
    public static T ToEnum<T>(this object source, bool ignoreCase = true)
    {
        return (T)source.ToEnum(typeof(T), ignoreCase);
    }

    public static Vec3d ToVec3d(this BlockPos pos)
    {
        return new Vec3d(pos.X, pos.Y, pos.Z);
    }
}
