/*
 * Holds Harmony helpers for transpilers: tests for local-load and local-store opcodes, plus
 * factories for instructions that are often matched or inserted.
 */
using System;
using System.Collections.Immutable;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace Vanity.Util {

    internal static class CodeInstructionExtensions {

        /// <summary>
        /// Covers the short forms for locals 0 to 3 as well as the indexed forms, both long and
        /// short.
        /// </summary>
        private static readonly ImmutableHashSet<OpCode> LdlocOps = ImmutableHashSet.Create<OpCode>(
            OpCodes.Ldloc_0, OpCodes.Ldloc_1, OpCodes.Ldloc_2, OpCodes.Ldloc_3, OpCodes.Ldloc, OpCodes.Ldloc_S
        );
        private static readonly ImmutableHashSet<OpCode> StlocOps = ImmutableHashSet.Create<OpCode>(
            OpCodes.Stloc_0, OpCodes.Stloc_1, OpCodes.Stloc_2, OpCodes.Stloc_3, OpCodes.Stloc, OpCodes.Stloc_S
        );

        /// <summary>
        /// Checks if the <see cref="CodeInstruction"/> is an Ldloc instruction of the type T
        /// </summary>
        public static bool IsLdloc<T> (this CodeInstruction ci) {
            // Only an operand that is a LocalBuilder passes, so the forms for locals 0 to 3, which
            // carry no operand, fail here. The local's type must be exactly T, not a subtype.
            return ci.IsLdloc() && ci.operand is LocalBuilder builder && builder.LocalType == typeof(T);
        }

        /// <summary>
        /// Checks if the <see cref="CodeInstruction"/> is a Ldloc instruction
        /// </summary>
        public static bool IsLdloc (this CodeInstruction ci) {
            return LdlocOps.Contains(ci.opcode);
        }

        /// <summary>
        /// Checks if the <see cref="CodeInstruction"/> is a Stloc instruction
        /// </summary>
        public static bool IsStloc (this CodeInstruction ci) {
            return StlocOps.Contains(ci.opcode);
        }

        public static CodeInstruction LoadThis () {
            // Argument 0 is this in an instance method.
            return CodeInstruction.LoadArgument(0);
        }

        public static CodeInstruction LoadField<T> (string name, bool useAddress = false) {
            return CodeInstruction.LoadField(typeof(T), name, useAddress);
        }

        public static CodeInstruction CallPropertyGetter<T> (string name) {
            // A missing getter throws while the patch is being built rather than emitting a call
            // with a null method.
            MethodInfo getter = AccessTools.PropertyGetter(typeof(T), name) ?? throw new ArgumentException($"No property found for {typeof(T)} and {name}");
            // Emitted as callvirt, so when used inside a CodeMatch it matches only callvirt calls
            // of that getter.
            return new CodeInstruction(OpCodes.Callvirt, getter);
        }
    }
}
