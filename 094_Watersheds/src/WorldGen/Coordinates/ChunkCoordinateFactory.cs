using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Watersheds.WorldGen.Coordinates;

/// <summary>
/// Builds a cached generic factory which constructs a chunk coordinate from <c>(int x, int z)</c>
/// using one compiled delegate.
/// </summary>
internal static class ChunkCoordinateFactory<TCoordinate> where TCoordinate : struct, IChunkCoordinate
{
    /// <summary>
    /// Resolves the <c>public</c> <c>(int, int)</c> constructor of <typeparamref name="TCoordinate"/> and compiles it to a typed delegate once.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when <typeparamref name="TCoordinate"/> has no public <c>(int, int)</c> constructor; indicates a type bug.</exception>
    private static Func<int, int, TCoordinate> BuildFactory()
    {
        // Reflection runs once per closed type; a missing constructor fails when the type is first
        // used, not on each call.
        ConstructorInfo constructor = typeof(TCoordinate).GetConstructor(new[] { typeof(int), typeof(int) })
            ?? throw new InvalidOperationException(typeof(TCoordinate).Name + " must declare a public (int, int) constructor for ChunkCoordinateFactory");

        ParameterExpression x = Expression.Parameter(typeof(int), "x");
        ParameterExpression z = Expression.Parameter(typeof(int), "z");
        NewExpression body = Expression.New(constructor, x, z);

        // The compiled delegate calls the constructor directly, with no reflection on each call.
        return Expression.Lambda<Func<int, int, TCoordinate>>(body, x, z).Compile();
    }

    /// <summary>
    /// Compiled <c>new TCoordinate(x, z)</c>. Resolved once per closed generic type; subsequent calls hit a cached delegate.
    /// </summary>
    public static readonly Func<int, int, TCoordinate> Create = BuildFactory();
}
