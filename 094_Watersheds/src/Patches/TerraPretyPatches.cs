/*
 * Harmony patches, applied only when WatershedsMod.IsTerraPretyLoaded is true, that move the
 * shared state of the LandformHeightNoise and MapLayerLandformsSmooth types into per-thread
 * storage so map generation can run on several threads at once. TerraPretyThreadSafeState holds
 * that storage: thread-static weight and heightmap buffers, cursor positions, the noise instance
 * each thread registered, a shared fallback instance and cached per-landform height bounds. Each
 * patch class resolves its target by reflection in Prepare, and Harmony skips the class when
 * Prepare returns false. The constructor guard registers instances. The heightmap prefixes
 * allocate, fill and copy the thread's buffer. The landform selection prefixes replace the
 * originals with position-seeded random rolls. Reset on the state class and on the guards clears
 * everything for a new world.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.ServerMods;
using Vintagestory.ServerMods.NoObf;
using HarmonyLib;

namespace Watersheds.Patches
{
    /// <summary>
    /// Central coordinator for managing thread-safe access to TerraPrety's statically shared noise state.
    /// </summary>
    public static class TerraPretyThreadSafeState
    {
        // Thread-local noise landforms instance registered by the constructor guard
        [ThreadStatic]
        public static object? ThreadLocalNoiseLandforms;

        // Generation in which this thread registered its noise landforms instance
        [ThreadStatic]
        public static int ThreadLocalGeneration;

        // Advanced on every reset so instances registered for an earlier world are ignored
        public static int Generation;

        // Thread-local reusable arrays to prevent allocation during map gen and chunk creation
        [ThreadStatic]
        public static double[]? WeightTemp;

        // Thread-local reusable array for heightmap values to prevent allocation during map gen
        [ThreadStatic]
        public static int[]? HeightMapValues;

        // Thread-local heightmap state tracking for parallel bake safety
        [ThreadStatic]
        public static int XPos;

        /// <summary>
        /// ZPos is the fast counter: each write advances it first, and when it reaches ZSize it
        /// wraps to zero and XPos steps by one.
        /// </summary>
        [ThreadStatic]
        public static int ZPos;

        /// <summary>
        /// Stride of the write index ZPos * XSize + XPos. It is set with ZSize by the
        /// PrepareForNewHeightmap prefix.
        /// </summary>
        [ThreadStatic]
        public static int XSize;

        /// <summary>
        /// Wrap limit for ZPos. A value of zero makes every write wrap at once, so only XPos
        /// advances.
        /// </summary>
        [ThreadStatic]
        public static int ZSize;

        // First noise landforms instance registered by any thread
        public static volatile object? SharedNoiseLandforms;

        // Compiled delegate for TerraPrety's GetCompValueForOceanicity, if available.
        public static volatile bool IsComparisonThresholdAvailable;
        /// <summary>
        /// Built in TerraPretyLoadLandformsGuard.Prepare. It takes the instance as object and casts
        /// it inside the compiled body. It is assigned before IsComparisonThresholdAvailable is
        /// set, so callers read it only after checking that flag.
        /// </summary>
        public static Func<object, int, int, float, float>? GetComparisonThresholdDelegate;

        // One-time cached arrays of min/max heights per landform index
        public static volatile double[]? MinHeights;
        /// <summary>
        /// Indexed by landform position and filled once by the LoadLandforms postfix together with
        /// MinHeights. Both are null until then and again after Reset.
        /// </summary>
        public static volatile double[]? MaxHeights;

        /// <summary>
        /// Evaluates TerraPrety's oceanicity comparison value through the compiled delegate.
        /// </summary>
        /// <param name="worldX">Absolute world X coordinate.</param>
        /// <param name="worldZ">Absolute world Z coordinate.</param>
        /// <param name="oceanicity">The local oceanicity value.</param>
        /// <returns>The calculated comparison threshold.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static float GetOceanicityComparisonThreshold(int worldX, int worldZ, float oceanicity)
        {
            // Without a compiled delegate there is no comparison to evaluate, so a fixed 1 is
            // returned.
            if (!IsComparisonThresholdAvailable)
            {
                return 1f;
            }
            // The thread's own instance is used only if it was registered in the current
            // generation. For example, after a Reset moves Generation from 2 to 3, a thread
            // stamped with 2 falls back to SharedNoiseLandforms.
            object? landforms = (ThreadLocalGeneration == System.Threading.Volatile.Read(ref Generation) ? ThreadLocalNoiseLandforms : null) ?? SharedNoiseLandforms;
            if (landforms == null)
            {
                // No instance is registered on this thread or shared, which happens before the
                // first guarded constructor run or after Reset. The same neutral 1 is returned.
                return 1f;
            }
            // Non-null here because IsComparisonThresholdAvailable is set only after the delegate
            // is assigned.
            return GetComparisonThresholdDelegate!(landforms, worldX, worldZ, oceanicity);
        }

        /// <summary>
        /// Nulls out all shared state variables.
        /// </summary>
        public static void Reset()
        {
            // The generation is bumped first. The thread-static fields cleared below change only
            // the calling thread's copies, so other threads' registered instances are dropped by
            // the generation check in readers instead.
            System.Threading.Interlocked.Increment(ref Generation);
            WeightTemp = null;
            HeightMapValues = null;
            XPos = 0;
            ZPos = 0;
            XSize = 0;
            ZSize = 0;
            ThreadLocalNoiseLandforms = null;
            // Shared fields are cleared for every thread. The next guarded constructor run sets a
            // new shared fallback, and the null MinHeights lets the LoadLandforms postfix rebuild
            // the height bounds.
            SharedNoiseLandforms = null;
            MinHeights = null;
            MaxHeights = null;
        }
    }

    /// <summary>
    /// Lets TerraPrety's LoadLandforms run only once and caches the per-landform
    /// min/max heights afterwards.
    /// </summary>
    [HarmonyPatch]
    public class TerraPretyLoadLandformsGuard
    {
        /// <summary>
        /// 0 means LoadLandforms has not run since the last Reset; the prefix swaps in 1 on the
        /// first call.
        /// </summary>
        private static int _loaded = 0;
        /// <summary>
        /// Reflection handles resolved by Prepare and reused by TargetMethod and Postfix.
        /// </summary>
        private static Type? _landformHeightNoiseType;
        private static FieldInfo? _landformsHeightsField;
        private static FieldInfo? _landformHeightsByIndexField;
        private static FieldInfo? _minHeightField;
        private static FieldInfo? _maxHeightField;

        /// <summary>
        /// Resets the invocation tracker completely.
        /// </summary>
        public static void Reset()
        {
            // Lets the next LoadLandforms call run the original again. This pairs with
            // TerraPretyThreadSafeState.Reset, which nulls MinHeights so the postfix recaches.
            System.Threading.Interlocked.Exchange(ref _loaded, 0);
        }

        /// <summary>
        /// Walks a chain of lookups: the noise type, its static landformsHeights field, the
        /// LandformHeightsByIndex array on that field's type, and minHeight and maxHeight on the
        /// array's element type. Any missing link disables the whole patch.
        /// </summary>
        private static bool Prepare()
        {
            if (!WatershedsMod.IsTerraPretyLoaded)
            {
                return false;
            }
            
            _landformHeightNoiseType = AccessTools.TypeByName("TerraPrety.LandformHeights.LandformHeightNoise");
            if (_landformHeightNoiseType == null)
            {
                return false;
            }
            
            _landformsHeightsField = AccessTools.Field(_landformHeightNoiseType, "landformsHeights");
            if (_landformsHeightsField == null)
            {
                return false;
            }
            
            // The array field is looked up on the declared type of landformsHeights, not on a
            // runtime value.
            Type? heightsType = _landformsHeightsField.FieldType;
            _landformHeightsByIndexField = AccessTools.Field(heightsType, "LandformHeightsByIndex");
            if (_landformHeightsByIndexField == null)
            {
                return false;
            }
            
            // GetElementType returns null when LandformHeightsByIndex is not an array type, and
            // the patch is then skipped.
            Type? entryType = _landformHeightsByIndexField.FieldType.GetElementType();
            if (entryType == null)
            {
                return false;
            }
            
            _minHeightField = AccessTools.Field(entryType, "minHeight");
            _maxHeightField = AccessTools.Field(entryType, "maxHeight");
            
            if (_minHeightField == null || _maxHeightField == null)
            {
                return false;
            }

            // Find and compile GetCompValueForOceanicity reflection delegate
            MethodInfo? getCompMethod = AccessTools.Method(_landformHeightNoiseType, "GetCompValueForOceanicity");
            // This delegate is optional. If the method is absent, the patch still applies and
            // GetOceanicityComparisonThreshold keeps returning 1.
            if (getCompMethod != null)
            {
                ParameterExpression inst = Expression.Parameter(typeof(object), "inst");
                ParameterExpression worldX = Expression.Parameter(typeof(int), "worldX");
                ParameterExpression worldZ = Expression.Parameter(typeof(int), "worldZ");
                ParameterExpression oceanicity = Expression.Parameter(typeof(float), "oceanicity");

                // The object parameter is cast to the noise type and the instance method is called
                // with the int, int and float arguments unchanged, so the target's parameters must
                // take exactly those types.
                UnaryExpression castInst = Expression.Convert(inst, _landformHeightNoiseType!);
                MethodCallExpression call = Expression.Call(castInst, getCompMethod, worldX, worldZ, oceanicity);

                Expression body;
                // A non-float return, for example double, is converted so the lambda always
                // matches Func<object, int, int, float, float>.
                if (getCompMethod.ReturnType == typeof(float))
                {
                    body = call;
                }
                else
                {
                    body = Expression.Convert(call, typeof(float));
                }

                TerraPretyThreadSafeState.GetComparisonThresholdDelegate = Expression.Lambda<Func<object, int, int, float, float>>(
                    body, inst, worldX, worldZ, oceanicity
                ).Compile();
                // Set only after the delegate is stored, so a reader that sees true also finds the
                // delegate.
                TerraPretyThreadSafeState.IsComparisonThresholdAvailable = true;
            }
            
            return true;
        }
        
        private static MethodBase? TargetMethod()
        {
            // TargetMethod runs after Prepare, so _landformHeightNoiseType is already non-null
            // here.
            return AccessTools.Method(_landformHeightNoiseType!, "LoadLandforms");
        }
        
        /// <summary>
        /// Interlocked.Exchange returns the previous value. Only the one caller that finds 0 runs
        /// the original LoadLandforms, even under concurrent calls. Every later call sees 1 and is
        /// skipped until Reset.
        /// </summary>
        private static bool Prefix()
        {
            // Allow exactly one invocation until reset
            return System.Threading.Interlocked.Exchange(ref _loaded, 1) == 0;
        }
        
        /// <summary>
        /// Harmony runs this postfix even when the prefix skipped the original, so the MinHeights
        /// check makes later calls return at once.
        /// </summary>
        private static void Postfix()
        {
            // Cache the per-landform height bounds once
            if (TerraPretyThreadSafeState.MinHeights != null)
            {
                return;
            }

            // landformsHeights is static, hence the null target.
            object? heights = _landformsHeightsField!.GetValue(null);
            if (heights == null)
            {
                return;
            }

            // A value that is not an Array leaves the cache unset, and the next call retries.
            Array? array = _landformHeightsByIndexField!.GetValue(heights) as Array;
            if (array == null)
            {
                return;
            }

            int count = array.Length;
            double[] minHeights = new double[count];
            double[] maxHeights = new double[count];

            for (int i = 0; i < count; i++)
            {
                object? entry = array.GetValue(i);
                if (entry == null)
                {
                    // A missing entry gets the widest possible range, so no height can exclude
                    // that landform.
                    minHeights[i] = double.MinValue;
                    maxHeights[i] = double.MaxValue;
                }
                else
                {
                    minHeights[i] = Convert.ToDouble(_minHeightField!.GetValue(entry));
                    maxHeights[i] = Convert.ToDouble(_maxHeightField!.GetValue(entry));
                }
            }

            // Both arrays are published only after they are fully filled, so readers never see a
            // partial cache.
            TerraPretyThreadSafeState.MinHeights = minHeights;
            TerraPretyThreadSafeState.MaxHeights = maxHeights;
        }
    }

    /// <summary>
    /// Closes race window by locking around the five-parameter constructor.
    /// Uses Harmony prefix/postfix to save original static state and restore it after instance registration.
    /// </summary>
    [HarmonyPatch]
    public class TerraPretyConstructorGuard
    {
        // Lock that serializes constructor execution across threads
        private static readonly object _constructorLock = new object();

        /// <summary>
        /// MapLayerLandformsSmooth type and its static noiseLandforms field, which the guarded
        /// constructor writes to.
        /// </summary>
        private static Type? _mapLayerType;
        private static FieldInfo? _noiseLandformsField;

        // Thread-static save register to track saved state through constructor execution
        [ThreadStatic]
        private static Stack<object?>? _savedConstructorStack;

        public static void Reset()
        {
            // Clears the static field so the first construction in a new world starts from null.
            _noiseLandformsField?.SetValue(null, null);
        }

        /// <summary>
        /// Disables the guard when the map layer type or its static field cannot be found.
        /// </summary>
        private static bool Prepare()
        {
            if (!WatershedsMod.IsTerraPretyLoaded)
                return false;
            _mapLayerType = AccessTools.TypeByName("TerraPrety.LandformHeights.MapLayerLandformsSmooth");
            if (_mapLayerType == null)
                return false;
            _noiseLandformsField = AccessTools.Field(_mapLayerType, "noiseLandforms");
            return _noiseLandformsField != null;
        }

        /// <summary>
        /// Picks the first declared constructor with five parameters whose first two are long and
        /// NoiseClimate. Other overloads are left unpatched.
        /// </summary>
        private static MethodBase? TargetMethod()
        {
            // Find the five-parameter constructor starting with (long, NoiseClimate, ...)
            var constructors = AccessTools.GetDeclaredConstructors(_mapLayerType!);
            foreach (var ctor in constructors)
            {
                var parameters = ctor.GetParameters();
                if (parameters.Length == 5 &&
                    parameters[0].ParameterType == typeof(long) &&
                    parameters[1].ParameterType == typeof(NoiseClimate))
                {
                    return ctor;
                }
            }
            return null;
        }

        /// <summary>
        /// The lock is taken here and released in the postfix, or in the finalizer when the
        /// constructor throws.
        /// </summary>
        private static void Prefix()
        {
            // Serialize constructor execution across all threads
            System.Threading.Monitor.Enter(_constructorLock);

            // The stack is per thread. Monitor is reentrant, so a construction nested on the same
            // thread pushes its own entry and pops it in its own postfix.
            if (_savedConstructorStack == null)
                _savedConstructorStack = new Stack<object?>();

            // Save existing static state into our thread-static stack
            object? savedStatic = _noiseLandformsField!.GetValue(null);
            // The value saved here is compared in Postfix to tell whether the constructor stored a
            // new instance.
            _savedConstructorStack.Push(savedStatic);
        }

        /// <summary>
        /// Harmony runs finalizers whether or not the original threw, and __exception is null on
        /// success. Postfixes are skipped after an exception, so this path drops the saved entry
        /// without restoring it and releases the lock taken in Prefix. On success Postfix has
        /// already released the lock, and nothing happens here.
        /// </summary>
        private static void Finalizer(Exception __exception)
        {
            if (__exception != null && System.Threading.Monitor.IsEntered(_constructorLock))
            {
                if (_savedConstructorStack != null && _savedConstructorStack.Count > 0)
                    _savedConstructorStack.Pop();
                System.Threading.Monitor.Exit(_constructorLock);
            }
        }

        /// <summary>
        /// Runs while still holding the lock from Prefix, so the read, pop and registration below
        /// cannot interleave with another constructor.
        /// </summary>
        private static void Postfix()
        {
            try
            {
                // Check mutated static (which instance registered itself inside constructor)
                object? mutatedStatic = _noiseLandformsField!.GetValue(null);
                
                // Pop saved baseline from our thread-static stack
                object? savedStatic = _savedConstructorStack!.Pop();

                // Register the new instance for this thread and as shared fallback
                if (mutatedStatic != null && mutatedStatic != savedStatic)
                {
                    // Registration happens only when the constructor left a different non-null
                    // object in the static field.
                    TerraPretyThreadSafeState.ThreadLocalNoiseLandforms = mutatedStatic;
                    // Stamped with the current generation so a later Reset makes readers ignore
                    // this instance.
                    TerraPretyThreadSafeState.ThreadLocalGeneration = System.Threading.Volatile.Read(ref TerraPretyThreadSafeState.Generation);
                    // The first registered instance becomes the shared fallback for threads that
                    // never constructed one. The check-then-set is serialized by the constructor
                    // lock.
                    if (TerraPretyThreadSafeState.SharedNoiseLandforms == null)
                    {
                        TerraPretyThreadSafeState.SharedNoiseLandforms = mutatedStatic;
                    }
                }

                // Restore original static state so constructor has zero visible side effects post-execution
                if (savedStatic != null)
                {
                    // Restoring happens only when a prior instance existed. If the field was null
                    // before, the new instance stays in it.
                    _noiseLandformsField.SetValue(null, savedStatic);
                }
            }
            finally
            {
                // Release ourselves to allow next thread into constructor
                System.Threading.Monitor.Exit(_constructorLock);
            }
        }
    }

    /// <summary>
    /// Overrides GetParentLandformIndexAt to prevent cross-thread static state contamination.
    /// Avoids TerraPrety's locks and accesses private fields via Reflection.
    /// </summary>
    [HarmonyPatch]
    public class TerraPretyGetParentLandformThreadSafety
    {
        /// <summary>
        /// Reflection handles and compiled delegates resolved once in Prepare and shared by every
        /// call of the prefix.
        /// </summary>
        private static Type? _landformHeightNoiseType;
        private static FieldInfo? _landformsField;
        private static FieldInfo? _heightNoiseField;
        private static FieldInfo? _fallbackParentLandformIdField;
        private static FieldInfo? _mapGenSeedField;
        /// <summary>
        /// Calls the height noise object's Height method with int coordinates and returns a double,
        /// with both sides converted as needed.
        /// </summary>
        private static Func<object, int, int, double>? _heightFunc;
        private static FieldInfo? _landformsHeightsField;
        private static FieldInfo? _landformHeightsByIndexField;
        /// <summary>
        /// Readers for minHeight and maxHeight on an array entry passed as object. They are null
        /// when any lookup in that chain fails, and then the height filter is skipped.
        /// </summary>
        private static Func<object, double>? _readMinHeight;
        private static Func<object, double>? _readMaxHeight;

        /// <summary>
        /// The four instance and static fields and the Height method are required. The height-range
        /// readers are optional.
        /// </summary>
        private static bool Prepare()
        {
            if (!WatershedsMod.IsTerraPretyLoaded)
                return false;
            _landformHeightNoiseType = AccessTools.TypeByName("TerraPrety.LandformHeights.LandformHeightNoise");
            if (_landformHeightNoiseType == null)
                return false;

            // Fields
            _landformsField = AccessTools.Field(_landformHeightNoiseType, "landforms");
            _heightNoiseField = AccessTools.Field(_landformHeightNoiseType, "heightNoise");
            _fallbackParentLandformIdField = AccessTools.Field(_landformHeightNoiseType, "fallbackParentLandformID");
            _mapGenSeedField = AccessTools.Field(_landformHeightNoiseType, "mapGenSeed");

            if (_landformsField == null || _heightNoiseField == null || _fallbackParentLandformIdField == null || _mapGenSeedField == null)
                return false;

            // Precompile min/max height readers for the landform height ranges
            _landformsHeightsField = AccessTools.Field(_landformHeightNoiseType, "landformsHeights");
            if (_landformsHeightsField != null)
            {
                FieldInfo? byIndexField = AccessTools.Field(_landformsHeightsField.FieldType, "LandformHeightsByIndex");
                if (byIndexField != null)
                {
                    _landformHeightsByIndexField = byIndexField;
                    Type? entryType = byIndexField.FieldType.GetElementType();
                    if (entryType != null)
                    {
                        FieldInfo? minField = AccessTools.Field(entryType, "minHeight");
                        FieldInfo? maxField = AccessTools.Field(entryType, "maxHeight");
                        if (minField != null && maxField != null)
                        {
                            // Each reader casts the boxed entry to its element type and reads the
                            // field directly, avoiding FieldInfo.GetValue on every variant.
                            ParameterExpression objParam = Expression.Parameter(typeof(object), "entry");
                            UnaryExpression castObj = Expression.Convert(objParam, entryType);
                            _readMinHeight = Expression.Lambda<Func<object, double>>(
                                Expression.Field(castObj, minField), objParam).Compile();
                            _readMaxHeight = Expression.Lambda<Func<object, double>>(
                                Expression.Field(castObj, maxField), objParam).Compile();
                        }
                    }
                }
            }

            // Height is looked up on the declared type of heightNoise, and its first two
            // parameters are used as the x and z arguments.
            Type? heightNoiseType = _heightNoiseField.FieldType;
            MethodInfo? heightMethod = AccessTools.Method(heightNoiseType, "Height");
            if (heightMethod == null)
                return false;

            ParameterExpression inst = Expression.Parameter(typeof(object), "inst");
            ParameterExpression x = Expression.Parameter(typeof(int), "x");
            ParameterExpression z = Expression.Parameter(typeof(int), "z");

            UnaryExpression castInst = Expression.Convert(inst, heightNoiseType);
            ParameterInfo[] hParams = heightMethod.GetParameters();
            // The int coordinate is passed unchanged when the parameter is int, and is otherwise
            // converted, for example to double.
            Expression argX = hParams[0].ParameterType == typeof(int)
                ? x
                : Expression.Convert(x, hParams[0].ParameterType);
            Expression argZ = hParams[1].ParameterType == typeof(int)
                ? z
                : Expression.Convert(z, hParams[1].ParameterType);
            MethodCallExpression call = Expression.Call(castInst, heightMethod, argX, argZ);

            Expression body = heightMethod.ReturnType == typeof(double)
                ? call
                : Expression.Convert(call, typeof(double));

            // Compiled once here so the hot prefix never pays for reflection invocation of Height.
            _heightFunc = Expression.Lambda<Func<object, int, int, double>>(body, inst, x, z).Compile();

            return true;
        }

        private static MethodBase? TargetMethod()
        {
            // TargetMethod runs after Prepare, so _landformHeightNoiseType is already set here.
            return AccessTools.Method(_landformHeightNoiseType!, "GetParentLandformIndexAt");
        }

        /// <summary>
        /// Always returns false, so the original never runs and its shared random source and
        /// buffers are never touched. The result comes only from the code below.
        /// </summary>
        private static bool Prefix(
            NoiseBase __instance,
            int xpos, int zpos,
            int unscaledXpos, int unscaledZpos,
            int temp, int rain,
            ref int __result)
        {
            // 1) Resolve thread-local noise instance, falling back to the patched instance
            object landforms = (TerraPretyThreadSafeState.ThreadLocalGeneration == System.Threading.Volatile.Read(ref TerraPretyThreadSafeState.Generation) ? TerraPretyThreadSafeState.ThreadLocalNoiseLandforms : null) ?? __instance;

            // 2) Seed thread-local RNG to prevent cross-thread RandomSource locking/corruption
            long mapGenSeed = (long)_mapGenSeedField!.GetValue(landforms)!;
            // The seed depends only on the map seed and the scaled position, so a given position
            // rolls the same value on any thread and in any call order.
            long seed = Watersheds.WorldGen.GenMapsReplacement.PositionalLcgRng.ThreadLocalPositionSeed(mapGenSeed, xpos, zpos);

            // 3) Resolve heightfield baseline directly via precompiled delegate
            object heightNoise = _heightNoiseField!.GetValue(landforms)!;
            // Height uses the unscaled coordinates, while the RNG seed above uses the scaled ones.
            double heightVal = _heightFunc!(heightNoise, unscaledXpos, unscaledZpos);

            // 3.5) Record height for heightmap bake via thread-local array
            int[]? localBuf = TerraPretyThreadSafeState.HeightMapValues;
            // Records the height with the same cursor logic as the SaveValueToHeightmap prefix.
            // With XSize 3 and ZSize 2, successive calls write indices 0, 3, 1, 4, 2, 5.
            if (localBuf != null)
            {
                int localZPos = TerraPretyThreadSafeState.ZPos;
                int localXPos = TerraPretyThreadSafeState.XPos;
                int localXSize = TerraPretyThreadSafeState.XSize;
                int localZSize = TerraPretyThreadSafeState.ZSize;

                int bufPos = localZPos * localXSize + localXPos;
                // Writes past the buffer are dropped, but the cursor still advances.
                if (bufPos >= 0 && bufPos < localBuf.Length)
                {
                    // The height is stored in fixed point, scaled by 10000 and truncated; 0.12345
                    // becomes 1234.
                    localBuf[bufPos] = (int)(heightVal * 10000);
                }

                localZPos++;
                if (localZPos >= localZSize)
                {
                    localZPos = 0;
                    localXPos++;
                }
                TerraPretyThreadSafeState.ZPos = localZPos;
                TerraPretyThreadSafeState.XPos = localXPos;
            }

            // 4) Weighted selection using a thread-local weight buffer
            LandformsWorldProperty worldProp = (LandformsWorldProperty)_landformsField!.GetValue(null)!;
            // Landforms are read from a static field, so every instance sees the same variant
            // list.
            int variantCount = worldProp.Variants.Length;
            double[]? weightTemp = TerraPretyThreadSafeState.WeightTemp;
            // The buffer only grows and is reused across calls, so it can be longer than
            // variantCount. Only the first variantCount slots are read.
            if (weightTemp == null || weightTemp.Length < variantCount)
            {
                weightTemp = new double[variantCount];
                TerraPretyThreadSafeState.WeightTemp = weightTemp;
            }

            // Per-landform height ranges from TerraPrety's static landformsHeights
            Array? cachedArray = null;
            // The per-call bounds come from the live static landformsHeights field, not from
            // TerraPretyThreadSafeState.MinHeights.
            if (_landformsHeightsField != null && _readMinHeight != null && _readMaxHeight != null)
            {
                object? heightsObj = _landformsHeightsField.GetValue(null);
                if (heightsObj != null)
                {
                    cachedArray = _landformHeightsByIndexField!.GetValue(heightsObj) as Array;
                }
            }

            double weightSum = 0.0;
            for (int vIdx = 0; vIdx < variantCount; vIdx++)
            {
                // The starting weight is the variant's own Weight, which the filters below may set
                // to zero.
                double weight = worldProp.Variants[vIdx].Weight;

                // Height-range filter: exclude variants outside their valid height range.
                if (cachedArray != null && vIdx < cachedArray.Length)
                {
                    // A null entry applies no height filter to that variant.
                    object? entry = cachedArray.GetValue(vIdx);
                    if (entry != null)
                    {
                        double minH = _readMinHeight!(entry);
                        double maxH = _readMaxHeight!(entry);
                        // Both bounds are inclusive, so a height exactly at minH or maxH keeps the
                        // variant.
                        if (heightVal < minH || heightVal > maxH)
                            weight = 0.0;
                    }
                }

                // Climate filter (only when a climate map is present)
                if (weight != 0.0 && worldProp.Variants[vIdx].UseClimateMap)
                {
                    // Rain is out of range when clamping changes it. With MinRain 50, MaxRain 200
                    // and rain 230, the clamp gives 200, the difference is 30, and the variant is
                    // excluded.
                    bool rainOut = rain - GameMath.Clamp(rain, (int)worldProp.Variants[vIdx].MinRain, (int)worldProp.Variants[vIdx].MaxRain) != 0;
                    // Temperature gets the same test in float. Any nonzero difference after
                    // clamping excludes the variant.
                    double tempOut = temp - GameMath.Clamp((float)temp, worldProp.Variants[vIdx].MinTemp, worldProp.Variants[vIdx].MaxTemp);
                    if (rainOut || tempOut != 0.0) weight = 0.0;
                }
                // The weights are stored for the roll below, and their sum sets the roll's range.
                weightTemp[vIdx] = weight;
                weightSum += weight;
            }

            // Every variant was filtered out. The instance's fallback ID is used as a position in
            // Variants when it is in range, and Variants[0] otherwise.
            if (weightSum <= 0.0)
            {
                int fallback = (int)_fallbackParentLandformIdField!.GetValue(landforms)!;
                if (fallback >= 0 && fallback < variantCount)
                {
                    __result = worldProp.Variants[fallback].index;
                }
                else
                {
                    __result = worldProp.Variants[0].index;
                }
                return false;
            }

            // Thread-local positional RNG to prevent cross-thread races
            double rand = weightSum * Watersheds.WorldGen.GenMapsReplacement.PositionalLcgRng.ThreadLocalNextInt(ref seed, mapGenSeed, 10000) / 10000.0;
            // This is a cumulative walk. With weights 2, 0 and 3 (sum 5) and a draw of 5000, rand
            // starts at 2.5, drops to 0.5, stays 0.5, then reaches -2.5, so the third variant is
            // chosen.
            for (int idx = 0; idx < variantCount; idx++)
            {
                rand -= weightTemp[idx];
                if (rand <= 0.0)
                {
                    __result = worldProp.Variants[idx].index;
                    return false;
                }
            }

            // If rounding leaves rand just above zero after the walk, the last variant is
            // returned.
            __result = worldProp.Variants[worldProp.Variants.Length - 1].index;
            return false;
        }
    }

    /// <summary>
    /// Overrides GetLandformIndexAt to prevent cross-thread random race.
    /// Skips the mutation roll when the parent landform has no mutations.
    /// </summary>
    [HarmonyPatch]
    public class TerraPretyGetLandformIndexAtThreadSafety
    {
        /// <summary>
        /// Handles resolved in Prepare. _getParentMethod is the patched GetParentLandformIndexAt.
        /// </summary>
        private static Type? _landformHeightNoiseType;
        private static FieldInfo? _scaleField;
        private static FieldInfo? _landformsField;
        private static FieldInfo? _mapGenSeedField;
        private static MethodInfo? _getParentMethod;

        /// <summary>
        /// All four members are required, otherwise this override is not applied.
        /// </summary>
        private static bool Prepare()
        {
            if (!WatershedsMod.IsTerraPretyLoaded)
                return false;
            _landformHeightNoiseType = AccessTools.TypeByName("TerraPrety.LandformHeights.LandformHeightNoise");
            if (_landformHeightNoiseType == null)
                return false;

            _scaleField = AccessTools.Field(_landformHeightNoiseType, "scale");
            _landformsField = AccessTools.Field(_landformHeightNoiseType, "landforms");
            _mapGenSeedField = AccessTools.Field(_landformHeightNoiseType, "mapGenSeed");
            _getParentMethod = AccessTools.Method(_landformHeightNoiseType, "GetParentLandformIndexAt");

            return _scaleField != null && _landformsField != null && 
                   _mapGenSeedField != null && _getParentMethod != null;
        }

        private static MethodBase? TargetMethod()
        {
            // TargetMethod runs after Prepare, so _landformHeightNoiseType is already set here.
            return AccessTools.Method(_landformHeightNoiseType!, "GetLandformIndexAt");
        }

        /// <summary>
        /// Always returns false, so the original's shared random source is never used.
        /// </summary>
        private static bool Prefix(
            NoiseBase __instance,
            int unscaledXpos, int unscaledZpos,
            int temp, int rain,
            ref int __result)
        {
            // Scaled coordinates are truncated toward zero. With scale 4.5, an unscaled 1000 gives
            // 222.
            float scale = (float)_scaleField!.GetValue(__instance)!;
            int xp = (int)(unscaledXpos / scale);
            int zp = (int)(unscaledZpos / scale);

            // Invoking through reflection reaches the patched method, so the thread-safe prefix
            // above computes the parent.
            int parentIdx = (int)_getParentMethod!.Invoke(__instance, new object[] { xp, zp, unscaledXpos, unscaledZpos, temp, rain })!;

            // Mutation selection with thread-local positional RNG
            LandformsWorldProperty worldProp = (LandformsWorldProperty)_landformsField!.GetValue(null)!;
            // The parent method returns a variant's index field, and here that value is used as a
            // position in Variants.
            LandformVariant[] mutations = worldProp.Variants[parentIdx].Mutations;

            // When there are no mutations, no RNG work is done and the parent is returned
            // directly.
            if (mutations != null && mutations.Length > 0)
            {
                object landforms = (TerraPretyThreadSafeState.ThreadLocalGeneration == System.Threading.Volatile.Read(ref TerraPretyThreadSafeState.Generation) ? TerraPretyThreadSafeState.ThreadLocalNoiseLandforms : null) ?? __instance;

                long mapGenSeed = (long)_mapGenSeedField!.GetValue(landforms)!;
                // Coordinates are halved before seeding, so neighbouring unscaled positions such
                // as 10 and 11, which both give 5, share one mutation roll.
                long seed = Watersheds.WorldGen.GenMapsReplacement.PositionalLcgRng.ThreadLocalPositionSeed(mapGenSeed, unscaledXpos / 2, unscaledZpos / 2);
                // The integer draw with bound 101 is divided by 100, putting rand on a hundredths
                // scale to compare with Chance.
                float rand = Watersheds.WorldGen.GenMapsReplacement.PositionalLcgRng.ThreadLocalNextInt(ref seed, mapGenSeed, 101) / 100f;

                for (int m = 0; m < mutations.Length; m++)
                {
                    LandformVariant variant = mutations[m];
                    // A mutation outside its climate range is skipped and does not use up any of
                    // the roll.
                    if (variant.UseClimateMap)
                    {
                        bool rainOut = rain - GameMath.Clamp(rain, variant.MinRain, variant.MaxRain) != 0;
                        double tempOut = temp - GameMath.Clamp((float)temp, variant.MinTemp, variant.MaxTemp);
                        if (rainOut || tempOut != 0.0)
                            continue;
                    }

                    // The first mutation whose cumulative Chance reaches rand wins. With rand 0.3
                    // and chances 0.2 and 0.15, rand goes to 0.1, then to -0.05, and the second
                    // mutation is chosen.
                    rand -= mutations[m].Chance;
                    if (rand <= 0f)
                    {
                        __result = mutations[m].index;
                        return false;
                    }
                }
            }

            // No mutation was picked, so the parent landform stands.
            __result = parentIdx;
            return false;
        }
    }

    /// <summary>
    /// Overrides PrepareForNewHeightmap to use thread-static height maps and positions per worker context thread.
    /// </summary>
    [HarmonyPatch]
    public class TerraPretyPrepareHeightmapThreadSafety
    {
        /// <summary>
        /// Resolved in Prepare for TargetMethod. This patch needs no fields of its own.
        /// </summary>
        private static Type? _landformHeightNoiseType;

        /// <summary>
        /// Skipped unless the mod flag is set and the noise type is found.
        /// </summary>
        private static bool Prepare()
        {
            if (!WatershedsMod.IsTerraPretyLoaded)
                return false;
            _landformHeightNoiseType = AccessTools.TypeByName("TerraPrety.LandformHeights.LandformHeightNoise");
            return _landformHeightNoiseType != null;
        }

        private static MethodBase? TargetMethod()
        {
            // TargetMethod runs after Prepare, so the type is non-null here.
            return AccessTools.Method(_landformHeightNoiseType!, "PrepareForNewHeightmap");
        }

        /// <summary>
        /// Replaces the original entirely. It gives the calling thread a fresh sizeX * sizeZ buffer
        /// and resets the cursor, so the later height writes and GetHeightData on this thread work
        /// against that buffer.
        /// </summary>
        private static bool Prefix(int xCoord, int zCoord, int sizeX, int sizeZ)
        {
            // A new array is allocated on every call, so a buffer from an earlier map is never
            // written to again.
            TerraPretyThreadSafeState.HeightMapValues = new int[sizeX * sizeZ];
            TerraPretyThreadSafeState.XPos = 0;
            TerraPretyThreadSafeState.ZPos = 0;
            TerraPretyThreadSafeState.XSize = sizeX;
            TerraPretyThreadSafeState.ZSize = sizeZ;
            return false;
        }
    }

    /// <summary>
    /// Overrides SaveValueToHeightmap to write to thread-static height maps and positions per worker context thread.
    /// </summary>
    [HarmonyPatch]
    public class TerraPretySaveHeightValueThreadSafety
    {
        /// <summary>
        /// Resolved in Prepare for TargetMethod only.
        /// </summary>
        private static Type? _landformHeightNoiseType;

        /// <summary>
        /// Skipped unless the mod flag is set and the noise type is found.
        /// </summary>
        private static bool Prepare()
        {
            if (!WatershedsMod.IsTerraPretyLoaded)
                return false;
            _landformHeightNoiseType = AccessTools.TypeByName("TerraPrety.LandformHeights.LandformHeightNoise");
            return _landformHeightNoiseType != null;
        }

        private static MethodBase? TargetMethod()
        {
            // TargetMethod runs after Prepare, so the type is non-null here.
            return AccessTools.Method(_landformHeightNoiseType!, "SaveValueToHeightmap");
        }

        /// <summary>
        /// Writes into the calling thread's buffer using the same index and cursor rules as the
        /// height recording in the GetParentLandformIndexAt prefix. Without a prior
        /// PrepareForNewHeightmap on this thread, nothing is stored.
        /// </summary>
        private static bool Prefix(double height)
        {
            int[]? localBuf = TerraPretyThreadSafeState.HeightMapValues;
            if (localBuf == null)
                return false;

            int localZPos = TerraPretyThreadSafeState.ZPos;
            int localXPos = TerraPretyThreadSafeState.XPos;
            int localXSize = TerraPretyThreadSafeState.XSize;
            int localZSize = TerraPretyThreadSafeState.ZSize;

            // The index is ZPos * XSize + XPos, with ZPos as the fast counter.
            int bufPos = localZPos * localXSize + localXPos;
            if (bufPos >= 0 && bufPos < localBuf.Length)
            {
                // The height is scaled by 10000 and truncated, matching the other writer.
                localBuf[bufPos] = (int)(height * 10000);
            }

            // After ZSize writes, ZPos wraps and XPos moves to the next column.
            localZPos++;
            if (localZPos >= localZSize)
            {
                localZPos = 0;
                localXPos++;
            }

            TerraPretyThreadSafeState.ZPos = localZPos;
            TerraPretyThreadSafeState.XPos = localXPos;

            return false;
        }
    }

    /// <summary>
    /// Overrides GetHeightData to return a copy of the thread-static height map to prevent cross-thread contamination.
    /// </summary>
    [HarmonyPatch]
    public class TerraPretyGetHeightDataThreadSafety
    {
        /// <summary>
        /// _sapiField reads the instance's server API, which supplies the region size.
        /// </summary>
        private static Type? _landformHeightNoiseType;
        private static FieldInfo? _sapiField;

        /// <summary>
        /// Skipped unless the noise type and its sapi field are both found.
        /// </summary>
        private static bool Prepare()
        {
            if (!WatershedsMod.IsTerraPretyLoaded)
                return false;
            _landformHeightNoiseType = AccessTools.TypeByName("TerraPrety.LandformHeights.LandformHeightNoise");
            if (_landformHeightNoiseType == null)
                return false;
            _sapiField = AccessTools.Field(_landformHeightNoiseType, "sapi");
            return _sapiField != null;
        }

        private static MethodBase? TargetMethod()
        {
            // TargetMethod runs after Prepare, so the type is non-null here.
            return AccessTools.Method(_landformHeightNoiseType!, "GetHeightData");
        }

        /// <summary>
        /// Builds the height map from the calling thread's buffer, not from any shared field.
        /// </summary>
        private static bool Prefix(NoiseBase __instance, ref IntDataMap2D __result)
        {
            int[]? localBuf = TerraPretyThreadSafeState.HeightMapValues;
            // A thread that never prepared a heightmap gets a null map.
            if (localBuf == null)
            {
                __result = null!;
                return false;
            }

            ICoreServerAPI sapi = (ICoreServerAPI)_sapiField!.GetValue(__instance)!;

            // The map side length is the scaled region size plus padding on both sides. With a
            // region size of 256, a scale of 4 and padding 2, Size is 68.
            int pad = TerraGenConfig.landformMapPadding;
            int regionSize = sapi.WorldManager.RegionSize / TerraGenConfig.landformMapScale;
            // The data is copied so later writes to this thread's buffer do not change a map
            // already returned.
            int[] copiedData = new int[localBuf.Length];
            localBuf.CopyTo(copiedData, 0);

            __result = new IntDataMap2D
            {
                Data = copiedData,
                Size = regionSize + 2 * pad,
                TopLeftPadding = pad,
                BottomRightPadding = pad
            };

            return false;
        }
    }
}
