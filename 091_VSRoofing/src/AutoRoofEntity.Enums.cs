/*
 * Enums for roof piece kind, slope placement, corner shape and eave side, where several members
 * are aliases sharing another member's value.
 */
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using VSRoofing;

namespace VSRoofing
{
    public enum AutoRoofType
    {
        Standard,
        Eave,
        Ridge,
        /// <summary>
        /// Main, Roof and Same all equal Standard (0), so a check against any of them matches the
        /// same pieces.
        /// </summary>
        Main = Standard,
        Roof = Standard,
        Same = Standard
    }
    public enum AutoSlopePlacement
    {
        Lower,
        Middle,
        Upper
    }
    public enum AutoSlopeCornerType
    {
        None,
        Outer,
        Inner,
        InnerRidge,
        /// <summary>
        /// Flat, Convex and Concave alias None, Outer and Inner.
        /// </summary>
        Flat = None,
        Convex = Outer,
        Concave = Inner
    }
    public enum EaveVariant
    {
        None,
        Left,
        Right,
        Count,
        Outer,
        /// <summary>
        /// Both shares value 3 with Count, so the two compare equal.
        /// </summary>
        Both = Count,
        Default = None
    }
}
