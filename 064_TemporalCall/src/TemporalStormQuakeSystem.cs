/*
 * Runs client-side temporal quakes while a temporal storm is active: camera shake, particle bursts
 * around the player and a sound, then a random pause before the next quake. A poll every second
 * watches the storm flag. When a storm starts, it schedules a quake after a random delay. Each
 * quake that ends normally schedules the next one while the storm lasts. Two counters, scheduleGen
 * and quakeGen, make stale callbacks do nothing: each callback captures a counter value when it is
 * registered and returns if that value has since changed. A running quake is driven by a per-frame
 * shake callback, a self-rescheduling particle callback and an end callback, and any of them
 * cancels the quake when ThunderlordPatch reports roaring.
 */
using System;
using TemporalCall.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace TemporalCall;

internal sealed class TemporalStormQuakeSystem
{
    private ICoreClientAPI capi;
    private bool levelReady;
    /// <summary>
    /// Bumped whenever the storm schedule restarts (level finalize, storm start or end, Stop).
    /// Poll, next-quake and retry callbacks compare their captured value against it.
    /// </summary>
    private int scheduleGen;
    /// <summary>
    /// Bumped on every quake start, reset or cancel, so the shake, particle and end callbacks of an
    /// older quake stop at their next run.
    /// </summary>
    private int quakeGen;
    private bool lastStormActive;
    private bool quakeActive;
    private float quakeTargetStrength;
    private int quakeDurationMs;
    private int quakeStartTick;
    /// <summary>
    /// Kept so that cancelling a quake because of roaring can still schedule the follow-up quake,
    /// using the same schedule generation.
    /// </summary>
    private bool quakeScheduleNextAfter;
    private int quakeScheduleToken;
    /// <summary>
    /// ResetQuakeState does not clear this, so the no-repeat rule for duration buckets holds across
    /// consecutive quakes.
    /// </summary>
    private int lastQuakeBucketMs;
    private ILoadedSound quakeSound;

    /// <summary>
    /// Lets the static trigger reach the started instance. It is null before Start and after Stop.
    /// </summary>
    private static TemporalStormQuakeSystem current;

    private const int StormPollMs = 1000;

    private const int QuakeIntervalMinMs = 30000;
    private const int QuakeIntervalMaxMs = 120000;
    private const int QuakeRetryWhileRoaringMs = 5000;
    private const int QuakeParticlesIntervalMs = 100;
    private const int QuakeParticlesIntervalMidMs = 250;
    private const int QuakeParticlesIntervalStartMs = 1000;
    /// <summary>
    /// These three bucket values (15000, 20000 and 25000 ms) are the base quake durations. Each one
    /// also selects a sound file.
    /// </summary>
    private const int QuakeDuration10sMs = 15000;
    private const int QuakeDuration15sMs = 20000;
    private const int QuakeDuration20sMs = 25000;
    private const int QuakeDurationVarianceMs = 1000;

    private const float QuakeShakeMin = 0.1f;
    private const float QuakeShakeMax = 0.3f;

    /// <summary>
    /// Shake ramps up over the first 5000 ms and down over the last 10000 ms. Both ramps are
    /// clipped to the quake duration.
    /// </summary>
    private const int QuakeFadeInMs = 5000;
    private const int QuakeFadeOutMs = 10000;

    private const string QuakeSoundDomain = "temporalsymphony";
    private const string QuakeSoundPathPrefix = "sounds/";

    public void Start(ICoreClientAPI api)
    {
        // A second Start is ignored while the instance is running.
        if (capi != null) return;

        capi = api;
        current = this;

        // If a player already exists, the level was finalized earlier and the event will not fire
        // again, so it runs now. The levelReady guard stops a double run.
        if (api.World?.Player != null) OnLevelFinalize();
        api.Event.LevelFinalize += OnLevelFinalize;
    }

    public void Stop()
    {
        // Bumping both counters turns every pending poll, schedule, shake, particle and end
        // callback into a no-op.
        scheduleGen++;
        quakeGen++;

        ResetQuakeState(true);
        TemporalQuakeCommandParticles.Dispose();

        lastStormActive = false;
        levelReady = false;

        // Clears the static reference only if it still points at this instance.
        if (ReferenceEquals(current, this)) current = null;

        capi = null;
    }

    public static bool TriggerPreStormQuakeIfReady()
    {
        return current?.TriggerPreStormQuake() == true;
    }

    public bool TriggerPreStormQuake()
    {
        if (capi?.World == null) return false;

        if (ThunderlordPatch.IsThunderlordRoaring())
        {
            CancelQuakeBecauseThunderlordRoaring();
            return false;
        }

        // Invalidates the running quake's callbacks before resetting. Shake is zeroed only if a
        // quake was active. This quake passes false for scheduleNextAfter, so it never schedules a
        // follow-up.
        quakeGen++;
        ResetQuakeState(quakeActive);

        int duration = NextQuakeDurationMs(out int bucket);
        StartQuakeInternal(duration, bucket, false, scheduleGen);

        return true;
    }

    public void TriggerDebugQuake(int bucketMs)
    {
        if (capi?.World == null) return;

        // The 17500 and 22500 thresholds fall between the bucket values; for example, 20000 maps
        // to the middle bucket. The exact bucket is used as the duration with no variance, and a
        // follow-up is scheduled only if a storm is active.
        int duration = bucketMs < 17500 ? QuakeDuration10sMs : bucketMs < 22500 ? QuakeDuration15sMs : QuakeDuration20sMs;

        if (ThunderlordPatch.IsThunderlordRoaring())
        {
            CancelQuakeBecauseThunderlordRoaring();
            return;
        }

        quakeGen++;
        ResetQuakeState(quakeActive);
        StartQuakeInternal(duration, duration, IsStormActive(), scheduleGen);
    }

    private void ResetQuakeState(bool setShakeZero)
    {
        StopQuakeSound();

        if (setShakeZero && capi?.World != null)
        {
            capi.World.SetCameraShake(0f);
        }

        quakeActive = false;
        quakeTargetStrength = 0f;
        quakeDurationMs = 0;
        quakeStartTick = 0;
        quakeScheduleNextAfter = false;
        quakeScheduleToken = 0;
    }

    private void CancelQuakeBecauseThunderlordRoaring()
    {
        if (!quakeActive) return;

        quakeGen++;

        // Both values are read before ResetQuakeState clears them.
        bool reschedule = quakeScheduleNextAfter && IsStormActive();
        int token = quakeScheduleToken;

        ResetQuakeState(true);

        if (reschedule)
        {
            ScheduleNextQuake(token);
        }
    }

    private bool IsStormActive()
    {
        if (capi == null) return false;
        var sys = capi.ModLoader.GetModSystem<SystemTemporalStability>(true);
        // A missing system or missing storm data counts as no storm.
        return sys?.StormData?.nowStormActive == true;
    }

    private int NextMs(int min, int max)
    {
        if (capi?.World == null) return min;
        if (max <= min) return min;
        // Random.Next excludes its upper bound, so the +1 makes max reachable. For example, -1000
        // and 1000 give a span of 2001 and results from -1000 to 1000.
        int span = (max - min) + 1;
        return min + capi.World.Rand.Next(span);
    }

    private float NextFloat(float min, float max)
    {
        if (capi?.World == null) return min;
        if (max <= min) return min;
        return (float)(min + (max - min) * capi.World.Rand.NextDouble());
    }

    private int NextQuakeDurationMs(out int bucketMs)
    {
        bucketMs = NextQuakeDurationBucketMs();
        // Adds up to ±1000 ms of variance; a 20000 bucket yields 19000 to 21000.
        return bucketMs + NextMs(-QuakeDurationVarianceMs, QuakeDurationVarianceMs);
    }

    private int NextQuakeDurationBucketMs()
    {
        if (capi?.World == null) return QuakeDuration10sMs;

        int roll = capi.World.Rand.Next(3);
        int b = roll == 0 ? QuakeDuration10sMs : roll == 1 ? QuakeDuration15sMs : QuakeDuration20sMs;

        // Adding 1 or 2 modulo 3 always lands on a different bucket. For example, roll 2 becomes 0
        // or 1.
        if (b == lastQuakeBucketMs)
        {
            roll = (roll + 1 + capi.World.Rand.Next(2)) % 3;
            b = roll == 0 ? QuakeDuration10sMs : roll == 1 ? QuakeDuration15sMs : QuakeDuration20sMs;
        }

        return b;
    }

    private void ScheduleStormPoll(int gen)
    {
        if (capi == null) return;

        // The poll re-registers itself every second, always with the newest scheduleGen, and
        // reacts only to changes in storm state.
        capi.Event.RegisterCallback(_ =>
        {
            if (capi == null) return;
            if (gen != scheduleGen) return;

            bool stormNow = IsStormActive();

            // At storm end, bumping both counters drops any pending next-quake callback and stops
            // a running quake. Polling then continues.
            if (lastStormActive && !stormNow)
            {
                lastStormActive = false;
                scheduleGen++;
                quakeGen++;

                int genNow = scheduleGen;
                ResetQuakeState(quakeActive);
                ScheduleStormPoll(genNow);
            }
            else if (!lastStormActive && stormNow)
            {
                lastStormActive = true;
                // At storm start, only scheduleGen changes, so a quake that is already running
                // keeps going.
                scheduleGen++;

                int genNow = scheduleGen;
                ScheduleNextQuake(genNow);
                ScheduleStormPoll(genNow);
            }
            else
            {
                ScheduleStormPoll(gen);
            }
        }, StormPollMs);
    }

    private void ScheduleNextQuake(int gen)
    {
        if (capi == null) return;

        // The delay between quakes is 30000 to 120000 ms, inclusive.
        int delay = NextMs(QuakeIntervalMinMs, QuakeIntervalMaxMs);

        capi.Event.RegisterCallback(_ =>
        {
            if (capi == null) return;
            if (gen != scheduleGen) return;
            // The storm may have ended during the delay.
            if (!IsStormActive()) return;

            StartQuake(gen);
        }, delay);
    }

    private float ComputeEnvelopeMul(int elapsedMs, int durationMs)
    {
        // The multiplier is the smaller of the fade-in and fade-out ramps. For a 20000 ms quake,
        // 2500 ms gives min(0.5, 1) = 0.5, and 15000 ms gives min(1, 5000/10000) = 0.5. For quakes
        // shorter than 10000 ms, the ramps overlap.
        if (durationMs <= 0) return 0f;

        int fi = QuakeFadeInMs;
        if (fi > durationMs) fi = durationMs;

        int fo = QuakeFadeOutMs;
        if (fo > durationMs) fo = durationMs;

        float inMul = 1f;
        if (fi > 0)
        {
            inMul = (float)elapsedMs / fi;
            if (inMul < 0f) inMul = 0f;
            if (inMul > 1f) inMul = 1f;
        }

        float outMul = 1f;
        if (fo > 0)
        {
            int remain = durationMs - elapsedMs;
            outMul = (float)remain / fo;
            if (outMul < 0f) outMul = 0f;
            if (outMul > 1f) outMul = 1f;
        }

        return inMul < outMul ? inMul : outMul;
    }

    private static int LerpInt(int a, int b, float t)
    {
        if (t <= 0f) return a;
        if (t >= 1f) return b;
        // The cast truncates toward zero, so intermediate values are rounded toward a.
        return a + (int)((b - a) * t);
    }

    private float ComputeQuakeParticlesIntensityMul(
        int elapsedMs,
        int durationMs,
        out int startAtMs,
        out int stopAtMs)
    {

        int fi = QuakeFadeInMs;
        if (fi > durationMs) fi = durationMs;
        if (fi < 0) fi = 0;

        int fo = QuakeFadeOutMs;
        if (fo > durationMs) fo = durationMs;
        if (fo < 0) fo = 0;

        // Particles begin halfway through the fade-in and stop halfway through the fade-out. For
        // 20000 ms, startAt is 2500 and stopAt is 15000; at 3750, t = 1250/2500 = 0.5, and at
        // 12500, t = 2500/5000 = 0.5.
        startAtMs = fi / 2;

        stopAtMs = durationMs - (fo / 2);

        if (elapsedMs <= startAtMs) return 0f;
        if (elapsedMs >= stopAtMs) return 0f;

        if (fi > 0 && elapsedMs < fi)
        {
            int denom = fi - startAtMs;
            if (denom <= 0) return 1f;

            float t = (float)(elapsedMs - startAtMs) / denom;
            if (t < 0f) t = 0f;
            if (t > 1f) t = 1f;
            return t;
        }

        int foStart = durationMs - fo;
        if (fo > 0 && elapsedMs > foStart)
        {
            int denom = stopAtMs - foStart;
            if (denom <= 0) return 0f;

            float t = (float)(stopAtMs - elapsedMs) / denom;
            if (t < 0f) t = 0f;
            if (t > 1f) t = 1f;
            return t;
        }

        return 1f;
    }

    private int ComputeQuakeParticlesIntervalMsFromIntensity(float intensity)
    {
        // Piecewise linear mapping: intensity 0 gives 1000 ms, 0.5 gives 250 ms and 1 gives 100
        // ms. For example, 0.25 gives 1000 + (250 - 1000) * 0.5 = 625 ms.
        if (intensity <= 0f) return QuakeParticlesIntervalStartMs;
        if (intensity >= 1f) return QuakeParticlesIntervalMs;

        if (intensity <= 0.5f)
        {
            float t = intensity / 0.5f;
            return LerpInt(QuakeParticlesIntervalStartMs, QuakeParticlesIntervalMidMs, t);
        }
        else
        {
            float t = (intensity - 0.5f) / 0.5f;
            return LerpInt(QuakeParticlesIntervalMidMs, QuakeParticlesIntervalMs, t);
        }
    }

    private void EnsureShakeEveryFrame(int qgen)
    {
        if (capi == null) return;

        // The callback has zero delay and re-registers itself on each run, so shake strength is
        // recomputed repeatedly until the generation changes or the quake ends.
        capi.Event.RegisterCallback(_ =>
        {
            if (capi == null) return;
            if (qgen != quakeGen) return;
            if (!quakeActive) return;

            if (ThunderlordPatch.IsThunderlordRoaring())
            {
                CancelQuakeBecauseThunderlordRoaring();
                return;
            }

            // Elapsed time is clamped to [0, duration], so the envelope never receives a negative
            // or overshooting value.
            int elapsed = Environment.TickCount - quakeStartTick;
            if (elapsed < 0) elapsed = 0;
            if (elapsed > quakeDurationMs) elapsed = quakeDurationMs;

            float mul = ComputeEnvelopeMul(elapsed, quakeDurationMs);
            float strength = quakeTargetStrength * mul;

            capi.World.SetCameraShake(strength);

            EnsureShakeEveryFrame(qgen);
        }, 0);
    }

    private void SpawnQuakeParticlesBurst()
    {
        var player = capi?.World?.Player?.Entity;
        if (player == null) return;

        // The burst is centred on the player's block, with floored coordinates, and uses a fresh
        // seed each time.
        EntityPos pos = capi.World.Player.Entity.Pos;
        int x = (int)Math.Floor(pos.X);
        int y = (int)Math.Floor(pos.Y);
        int z = (int)Math.Floor(pos.Z);
        int seed = capi.World.Rand.Next();

        TemporalQuakeCommandParticles.Trigger(x, y, z, seed);
    }

    private void EnsureParticlesWhileQuaking(int qgen)
    {
        if (capi == null) return;

        int elapsed = Environment.TickCount - quakeStartTick;
        if (elapsed < 0) elapsed = 0;
        if (elapsed > quakeDurationMs) elapsed = quakeDurationMs;

        float inten = ComputeQuakeParticlesIntensityMul(elapsed, quakeDurationMs, out int startAt, out int stopAt);

        // This happens only for very short or zero durations; in that case, no particles are
        // spawned.
        if (stopAt <= startAt) return;

        // Before startAt, it waits once until startAt and then re-enters without spawning.
        if (elapsed < startAt)
        {
            int d = startAt - elapsed;
            if (d < 1) d = 1;

            capi.Event.RegisterCallback(_ =>
            {
                if (capi == null) return;
                if (qgen != quakeGen) return;
                if (!quakeActive) return;

                if (ThunderlordPatch.IsThunderlordRoaring())
                {
                    CancelQuakeBecauseThunderlordRoaring();
                    return;
                }

                EnsureParticlesWhileQuaking(qgen);
            }, d);

            return;
        }

        if (elapsed >= stopAt) return;

        int interval = ComputeQuakeParticlesIntervalMsFromIntensity(inten);

        // It spawns a burst now and waits an interval derived from the current intensity, so
        // bursts come denser near the middle of the quake.
        SpawnQuakeParticlesBurst();

        capi.Event.RegisterCallback(_ =>
        {
            if (capi == null) return;
            if (qgen != quakeGen) return;
            if (!quakeActive) return;

            if (ThunderlordPatch.IsThunderlordRoaring())
            {
                CancelQuakeBecauseThunderlordRoaring();
                return;
            }

            EnsureParticlesWhileQuaking(qgen);
        }, interval);
    }

    private void StartQuakeSoundForDurationBucketMs(int bucketMs)
    {
        if (capi?.World == null) return;

        // 15000 maps to tempquake3 and 20000 to tempquake2; any other value, including 25000, maps
        // to tempquake1.
        string name = bucketMs == QuakeDuration10sMs ? "tempquake3" : bucketMs == QuakeDuration15sMs ? "tempquake2" : "tempquake1";
        var loc = new AssetLocation(QuakeSoundDomain, QuakeSoundPathPrefix + name);

        try
        {
            // Stops the previous sound first, so at most one quake sound is tracked.
            StopQuakeSound();

            var p = new SoundParams(loc)
            {
                RelativePosition = true,
                ShouldLoop = false,
                DisposeOnFinish = true,
                SoundType = TemporalCallConfig.TempQuakesAffectedByAudioDistortion ? EnumSoundType.Sound : EnumSoundType.MusicGlitchunaffected
            };

            quakeSound = capi.World.LoadSound(p);
            if (quakeSound != null && !quakeSound.IsDisposed)
            {
                quakeSound.Start();
            }
        }
        catch
        {
            quakeSound = null;
        }
    }

    private void StopQuakeSound()
    {
        if (quakeSound == null) return;

        // Errors from stopping or disposing are swallowed; the reference is cleared in every case.
        try
        {
            if (!quakeSound.IsDisposed)
            {
                quakeSound.Stop();
                quakeSound.Dispose();
            }
        }
        catch
        {
        }

        quakeSound = null;
    }

    private void StartQuakeInternal(int durationMs, int bucketMs, bool scheduleNextAfter, int scheduleToken)
    {
        if (capi == null) return;

        // While roaring, no quake starts, but the follow-up is still scheduled, so the storm's
        // quake cycle does not end.
        if (ThunderlordPatch.IsThunderlordRoaring())
        {
            if (scheduleNextAfter && IsStormActive())
            {
                ScheduleNextQuake(scheduleToken);
            }
            return;
        }

        quakeScheduleNextAfter = scheduleNextAfter;
        quakeScheduleToken = scheduleToken;

        // Captures a fresh generation that the shake, particle and end callbacks check.
        int qgen = ++quakeGen;
        float strength = NextFloat(QuakeShakeMin, QuakeShakeMax);

        quakeActive = true;
        quakeTargetStrength = strength;
        quakeDurationMs = durationMs;
        quakeStartTick = Environment.TickCount;
        lastQuakeBucketMs = bucketMs;

        // Shake starts at zero and the envelope ramps it up from there.
        capi.World.SetCameraShake(0f);

        EnsureShakeEveryFrame(qgen);
        EnsureParticlesWhileQuaking(qgen);
        StartQuakeSoundForDurationBucketMs(bucketMs);

        // After durationMs, the quake resets. If the schedule token has since gone stale, the
        // scheduled callback drops itself.
        capi.Event.RegisterCallback(_ =>
        {
            if (capi == null) return;
            if (qgen != quakeGen) return;

            ResetQuakeState(true);

            if (scheduleNextAfter && IsStormActive())
            {
                ScheduleNextQuake(scheduleToken);
            }
        }, durationMs);
    }

    private void StartQuake(int gen)
    {
        if (capi == null) return;
        if (gen != scheduleGen) return;
        if (!IsStormActive()) return;
        // If another quake is already running, it returns without rescheduling.
        if (quakeActive) return;

        if (ThunderlordPatch.IsThunderlordRoaring())
        {
            // While roaring, it retries every 5000 ms as long as the schedule generation and the
            // storm both hold.
            capi.Event.RegisterCallback(_ =>
            {
                if (capi == null) return;
                if (gen != scheduleGen) return;
                if (!IsStormActive()) return;
                StartQuake(gen);
            }, QuakeRetryWhileRoaringMs);

            return;
        }

        int duration = NextQuakeDurationMs(out int bucket);
        StartQuakeInternal(duration, bucket, true, gen);
    }

    private void OnLevelFinalize()
    {
        // Runs once per Start; only Stop resets levelReady.
        if (levelReady || capi == null) return;

        levelReady = true;
        // Particles are initialised before any quake can spawn them.
        TemporalQuakeCommandParticles.Init(capi);

        lastStormActive = IsStormActive();
        // A new generation drops any callbacks left from an earlier schedule.
        scheduleGen++;

        ScheduleStormPoll(scheduleGen);

        if (lastStormActive)
        {
            ScheduleNextQuake(scheduleGen);
        }
    }
}
