/*
 * Plays looping client-side music during temporal storms, switching between a calm track and a
 * battle track depending on whether an aggressive creature is near the player, and fires a random
 * one-shot intense cue when enough hostiles gather close by. Start hooks a 50 ms tick and the
 * level-finalize event. OnTick compares the storm flag with the previous tick to find when a storm
 * starts and ends. It loads the tracks on the start edge, tears them down on the end edge, and
 * polls for hostiles in between. Once loaded, both tracks loop together and only their volumes
 * change, through one shared fade state that StepFade advances each tick.
 */
using System;
using Newtonsoft.Json;
using TemporalCall.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using VSEssentialsMod.Entity.AI.Task;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
namespace TemporalCall
{
    /// <summary>
    /// Stop resets tickId to 0, so the guard in Start lets a later Start run again.
    /// </summary>
    internal sealed class TemporalStormSoundtracks
    {
        private ICoreClientAPI capi;
        private bool levelReady = false;
        /// <summary>
        /// Null means no baseline yet. The first ready tick only records the storm state, so a
        /// storm already running is not taken as a rising edge.
        /// </summary>
        private bool? lastStormActive = null;
        private bool inCombat = false;
        /// <summary>
        /// Zero means no tick listener is registered. Start and Stop both use it as that flag.
        /// </summary>
        private long tickId = 0L;

        /// <summary>
        /// Both tracks are loaded and started at volume 0 and left looping, so a swap is only a
        /// volume change.
        /// </summary>
        private ILoadedSound? idle;
        private ILoadedSound? battle;

        // Intense cue one-shots, one picked at random per cue
        private static readonly string[] IntenseCueFiles = new[] { "tempintense1.ogg", "tempintense2.ogg", "tempintense3.ogg" };

        // Tunables
        private static float IntenseCooldownSeconds { get; } = 30f;

        // defer to config property
        private static double IntenseRadiusBlocks => TemporalCallConfig.IntenseEnemyRange;
        /// <summary>
        /// These read the config on every access, so changed values take effect on the next scan.
        /// </summary>
        private static int IntenseEnemyThreshold => TemporalCallConfig.IntenseEnemyThreshold;

        private static float SwapCooldownSeconds { get; } = 4f;
        private static double DetectRadius => TemporalCallConfig.DetectRadius;
        private static float CrossfadeSeconds { get; } = 0.7f;
        private static float IdleIntroSeconds { get; } = 5f;

        // Cooldown timers
        private float intenseCooldownS = 0f;
        /// <summary>
        /// Time since the last intense scan. It is reset only when a scan actually runs.
        /// </summary>
        private float intenseScanAccumS = 0f;
        /// <summary>
        /// Counted down only while storm music is enabled. While above zero it blocks another
        /// combat swap.
        /// </summary>
        private float swapCooldownS = 0f;

        // Tag masks, resolved once the level is finalized
        private bool tagMasksReady;                 
        /// <summary>
        /// These stay empty until OnLevelFinalize builds them, and tagMasksReady keeps the
        /// hostility checks off until then.
        /// </summary>
        private TagSetFast mechMask = TagSetFast.Empty;
        private TagSetFast rustMask = TagSetFast.Empty;

        // Track swap serialization - only the newest scheduled swap may crossfade.
        private int swapSeq = 0;

        // Fade for start/stop and swaps (smooths transitions)
        private bool fadeActive;
        /// <summary>
        /// One fade runs at a time, and starting a new one overwrites these fields. A null fadeFrom
        /// means a plain fade-in.
        /// </summary>
        private float fadeElapsed;
        private float fadeDuration;
        private ILoadedSound? fadeFrom, fadeTo;
        private float fadeFromStart, fadeFromEnd, fadeToStart, fadeToEnd;

        // One-shot intense cue - won't overlap itself
        private ILoadedSound? intenseCue;

        /// <summary>
        /// Only a sound that is not disposed and not already playing gets started, so repeated
        /// calls are harmless.
        /// </summary>
        private static void EnsureStarted(ILoadedSound s)
        {
            if (s.IsDisposed) return;
            if (!s.IsPlaying) s.Start();
        }

        /// <summary>
        /// If a player already exists, the level finalized before this call, so masks and baseline
        /// are built now. The event subscription covers a later finalize.
        /// </summary>
        public void Start(ICoreClientAPI api)
        {  // Only called once due to registration flag anyway.
            if (tickId != 0L) return;
            capi = api;
            // Level already loaded: finalize right away
            if (capi.World?.Player != null) OnLevelFinalize();
            api.Event.LevelFinalize += OnLevelFinalize;
            tickId = api.Event.RegisterGameTickListener(OnTick, 50);

        }

        /// <summary>
        /// Unregisters the tick, fades out and disposes every sound, then puts all state back to
        /// its initial values.
        /// </summary>
        public void Stop()
        {
            if (capi != null && tickId != 0L)
            {
                capi.Event.UnregisterGameTickListener(tickId);
                tickId = 0L;
            }
            FadeOutAndDisposeTracks();
            capi = null;
            levelReady = false;
            lastStormActive = null;
            inCombat = false;
            swapCooldownS = 0f;
            mechMask = TagSetFast.Empty;
            rustMask = TagSetFast.Empty;
            tagMasksReady = false;
            fadeActive = false; fadeFrom = fadeTo = null;
        }

        /// <summary>
        /// Runs every 50 ms. It advances the fade, detects storm edges, handles idle/battle swaps
        /// and steps the intense cue.
        /// </summary>
        private void OnTick(float dt)
        {
            if (capi == null || !levelReady) return;

            bool stormMusicEnabled = TemporalCallConfig.TemporalStormMusic;

            if (stormMusicEnabled)
            {
                // When storm music is disabled the fade is not advanced, so the track volumes stay
                // where they were.
                StepFade(dt);
            }

            // Returning here also skips the lastStormActive update, so no edge is lost while the
            // system is missing.
            SystemTemporalStability sys = capi.ModLoader.GetModSystem<SystemTemporalStability>();
            if (sys == null) return;


            if (stormMusicEnabled)
            {
                swapCooldownS = Math.Max(0f, swapCooldownS - dt);
            }

            TemporalStormRunTimeData storm = sys.StormData;
            bool stormActive = storm?.nowStormActive == true;

            // The first tick only records a baseline.
            if (!lastStormActive.HasValue)
            {
                lastStormActive = stormActive;
                return;
            }

           

            // Storm just started (rising edge)
            if (lastStormActive == false && stormActive)
            {
                if (stormMusicEnabled)
                {
                    EnsureTracks();

                    bool battleNow = AggressiveNearby(radius: DetectRadius);

                    if (!battleNow && idle != null && !idle.IsDisposed)
                    {
                        EnsureStarted(idle);

                        // silence battle immediately and start idle with intro fade-in
                        if (battle != null && !battle.IsDisposed)
                        {
                            // Battle is kept running but muted, so a later crossfade has a playing
                            // source.
                            EnsureStarted(battle);
                            battle.SetVolume(0f);
                        }
                        // This replaces any fade in progress. Battle is not part of it and stays
                        // at 0.
                        StartFadeIn(idle, duration: 5f); // 5 second intro

                        inCombat = false;
                    }
                    else
                    {
                        // StartCrossfade first puts idle at full volume, then over 0.7 s lowers it
                        // to 0 while battle rises to 1.
                        SetCombat(true, immediate: false);
                    }
                    // After the start edge, no swap can happen for the next 4 s.
                    swapCooldownS = SwapCooldownSeconds;

                }
                
            }

            // Storm ended
            if (lastStormActive == true && !stormActive)
            {
                // Tracks and any intense cue fade out over CrossfadeSeconds and are disposed. The
                // next storm reloads them.
                FadeOutAndDisposeTracks();
                swapCooldownS = 0f;
                // intenseCue one-shot - fades itself out if still playing
            }
            // This also runs on the rising-edge tick. The cooldown just set keeps it from swapping
            // again in that same tick.
            if (stormActive)
            {
                if (stormMusicEnabled)
                {
                    bool battleNow = AggressiveNearby(radius: DetectRadius);
                    // Example: if a hostile appears 1 s after a swap, the change waits until the 4
                    // s cooldown has run out, then the crossfade starts if the hostile is still
                    // there.
                    if (battleNow != inCombat && swapCooldownS <= 0f)
                    {
                        SetCombat(battleNow, immediate: false);
                        swapCooldownS = SwapCooldownSeconds;
                    }
                }
                // The cue runs whether or not music is enabled, but only while a storm is active.
                StepIntenseCue(dt); // independent of music

              }
            lastStormActive = stormActive;
        }
        // Music tracks
        private void EnsureTracks()
        {
            // Loads only a track that is missing or disposed, so calling this repeatedly reuses
            // tracks that are already running.
            if (capi == null || capi.World == null) return;

            string idleFile = "stormmusic1.ogg";
            string battleFile = "stormmusic2.ogg";

            if (idle == null || idle.IsDisposed)
            {
                // Relative position keeps the music with the listener. This sound type is the one
                // the code chooses for music that should not be glitch-distorted.
                idle = capi.World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("temporalsymphony", "sounds/music/" + idleFile),
                    RelativePosition = true,
                    ShouldLoop = true,             
                    DisposeOnFinish = false,
                    SoundType = EnumSoundType.MusicGlitchunaffected,
                    
                    Volume = 0f
                });

                // Start once and keep it running; volume controls audibility
                if (idle != null && !idle.IsDisposed)
                {
                    idle.SetLooping(true);
                    idle.Start();
                    idle.SetVolume(0f);
                }
            }

            if (battle == null || battle.IsDisposed)
            {
                battle = capi.World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("temporalsymphony", "sounds/music/" + battleFile),
                    RelativePosition = true,
                    ShouldLoop = true,
                    DisposeOnFinish = false,
                    SoundType = EnumSoundType.MusicGlitchunaffected,
                    Volume = 0f
                });

                if (battle != null && !battle.IsDisposed)
                {
                    battle.SetLooping(true);
                    battle.Start();
                    battle.SetVolume(0f);
                }
            }
        }




        /// <summary>
        /// Also resets combat state and the intense timers, so the next storm starts with no
        /// cooldown and a fresh scan interval.
        /// </summary>
        private void FadeOutAndDisposeTracks()
        {
            fadeActive = false;  // stop any in-flight fade before the tracks go
            fadeFrom = fadeTo = null;
            StopAndDispose(idle);
            StopAndDispose(battle);
            StopAndDispose(intenseCue);
            idle = null;
            battle = null;
            intenseCue = null;

            inCombat = false;
            intenseCooldownS = 0f; ;
            intenseScanAccumS = 0f;
        }

        /// <summary>
        /// Each Stop and Dispose has its own try, so a failing Stop still lets Dispose run. The
        /// fade callback keeps its own reference, so callers may null their field right away.
        /// </summary>
        internal static void StopAndDispose(ILoadedSound? s)
        {
            // Fade out over CrossfadeSeconds, then stop and dispose;
            // stop and dispose right away if the fade can't start.
            if (s == null || s.IsDisposed) return;
            try
            {
                s.FadeOut(CrossfadeSeconds, _ =>
                {
                    try { s.Stop(); } catch { }
                    try { s.Dispose(); } catch { }
                });
            }
            catch
            {
                try { s.Stop(); } catch { }
                try { s.Dispose(); } catch { }
            }
        }

        // -------------------
        // Helpers
        // -------------------

        private bool AggressiveNearby(double radius)
        {
            if (!tagMasksReady) return false;      // until level is finalized

            EntityAgent me = capi?.World?.Player?.Entity;
            if (me == null) return false;

            Vec3d pos = me.Pos.XYZ;

            // The search uses radius both horizontally and vertically. Any match other than the
            // player that is living and aggressive counts as a battle.
            Entity nearest = capi.World.GetNearestEntity(pos, (float)radius, (float)radius, e =>
            {
                if (e == me) return false;
                if (e is not EntityAgent ea || !ea.Alive) return false;
                return HostilityOf(ea) == EnumCreatureHostility.Aggressive;
            });

            return nearest != null;
        }

        // Aggressive if the spawn group is "hostile" or the entity carries a mechanical/rust tag
        private EnumCreatureHostility HostilityOf(EntityAgent ag)
        {
            // The group name is compared case-insensitively, so "Hostile" also matches.
            string group = ag.Properties?.Server?.SpawnConditions?.Runtime?.Group;
            if (!string.IsNullOrEmpty(group) && group.Equals("hostile", StringComparison.OrdinalIgnoreCase))
                return EnumCreatureHostility.Aggressive;
            TagSetFast tags = ag.Properties?.Tags ?? TagSetFast.Empty;
            // Without a spawn group match, an entity counts as aggressive only if one of its tags
            // is in the mechanical or rust mask.
            return (tags.Overlaps(ref mechMask) || tags.Overlaps(ref rustMask))
                ? EnumCreatureHostility.Aggressive
                : EnumCreatureHostility.Passive;
        }

        // Counts hostiles nearby to trigger the intense cue

        private void StepIntenseCue(float dt)
        {
            // Cooldown between cues (so it doesn’t fire every second)
            intenseCooldownS = Math.Max(0f, intenseCooldownS - dt);

            // Simple rate limit (so you don't scan every tick)
            intenseScanAccumS += dt;
            // The cooldown is checked before the interval, so the accumulator keeps growing during
            // a cooldown. After a 30 s cooldown, the scan runs on the very next tick.
            if (intenseCooldownS > 0f) return;
            if (intenseScanAccumS < IntenseScanIntervalSeconds) return;
            intenseScanAccumS = 0f;

            int aggressiveCount = CountAggressiveNearby(IntenseRadiusBlocks);
            // Example: with a threshold of 3 and only 2 hostiles in range, nothing fires, and the
            // next scan comes 0.5 s later.
            if (aggressiveCount < IntenseEnemyThreshold) return;

            // Fire one-shot
            PlayIntenseCue();

            // Spacing reset
            intenseCooldownS = IntenseCooldownSeconds;
        }

        private const float IntenseScanIntervalSeconds = 0.5f;

        /// <summary>
        /// Uses GetNearestEntity only as a visitor. The predicate counts matches and always
        /// rejects, so every candidate in range is checked.
        /// </summary>
        private int CountAggressiveNearby(double radius)
        {
            if (!tagMasksReady) return 0;

            EntityAgent me = capi?.World?.Player?.Entity;
            if (me == null) return 0;

            Vec3d pos = me.Pos.XYZ;

            int hostileCount = 0;
            capi.World.GetNearestEntity(pos, (float)radius, (float)radius, e =>
            {
                if (e == me) return false;
                if (e is not EntityAgent a || !a.Alive) return false;

                double dx = a.Pos.X - pos.X;
                double dz = a.Pos.Z - pos.Z;
                // Narrows the search to a horizontal circle. Example: with radius 10, an entity at
                // dx 8, dz 8 gives 128 > 100 and is skipped.
                if (dx * dx + dz * dz > radius * radius) return false;

                if (HostilityOf(a) == EnumCreatureHostility.Aggressive) hostileCount++;
                return false;  // never pick one; keep scanning to count them all
            });

            return hostileCount;
        }

        // One-shot intense cue; skipped while the previous one is still playing
        private void PlayIntenseCue()
        {
            if (capi == null || capi.World == null) return;
            // A cue still playing blocks a new one. The cooldown in StepIntenseCue is still reset
            // even when this returns early.
            if (intenseCue != null && !intenseCue.IsDisposed && intenseCue.IsPlaying) return;

            // Rand.Next(3) picks index 0, 1 or 2.
            string cueFile = IntenseCueFiles[capi.World.Rand.Next(IntenseCueFiles.Length)];

            // A config option decides whether the cue is subject to audio distortion.
            // DisposeOnFinish frees it once it ends.
            intenseCue = capi.World.LoadSound(new SoundParams()
            {
                Location = new AssetLocation("temporalsymphony", "sounds/" + cueFile),
                RelativePosition = true,
                ShouldLoop = false,
                DisposeOnFinish = true,
                SoundType = TemporalCallConfig.TempIntenseAffectedByAudioDistortion ? EnumSoundType.Sound : EnumSoundType.SoundGlitchunaffected,
                Volume = 1f
            });

            if (intenseCue != null && !intenseCue.IsDisposed)
            {
                intenseCue.Start();
            }
        }

        // -------------------
        // Fade helpers
        // -------------------


        private void SetCombat(bool combat, bool immediate)
        {
            // inCombat is recorded even if the tracks can't be used, so OnTick won't keep asking
            // for the same swap.
            inCombat = combat;
            EnsureTracks();

            if (idle == null || idle.IsDisposed || battle == null || battle.IsDisposed) return;

            // Only the newest scheduled swap is allowed to crossfade.
            int seq = ++swapSeq;

            // Entering combat fades idle down and battle up. Leaving combat does the reverse.
            ILoadedSound from = combat ? idle : battle;
            ILoadedSound to = combat ? battle : idle;

            // Ensure both tracks are playing before fading
            EnsureStarted(to);
            EnsureStarted(from);

            // With 50 ms ticks, 0.01 s completes on the first StepFade, so the swap is effectively
            // instant.
            float duration = immediate ? 0.01f : CrossfadeSeconds;
            if (seq != swapSeq) return; // superseded by a newer swap during warm-up
            StartCrossfade(from: from, to: to, duration: duration);
        }




        /// <summary>
        /// The volumes always restart at 1 and 0, whatever they are now. A swap that interrupts a
        /// half-done fade first jumps the outgoing track to full.
        /// </summary>
        private void StartCrossfade(ILoadedSound from, ILoadedSound to, float duration)
        {
            if (from.IsDisposed || to.IsDisposed) return;

            // from starts at full volume, to starts silent
            fadeFrom = from;
            fadeTo = to;

            fadeFromStart = 1f; fadeFromEnd = 0f;
            fadeToStart = 0f; fadeToEnd = 1f;

            from.SetVolume(fadeFromStart);
            to.SetVolume(fadeToStart);

            // The floor keeps the division in StepFade from hitting zero.
            fadeDuration = Math.Max(0.001f, duration);
            fadeElapsed = 0f;
            fadeActive = true;
        }

        // Fade in from silence (storm intro)

        private void StartFadeIn(ILoadedSound to, float duration)
        {
            // Only the target's volume is set. Another track keeps the level it had when the fade
            // was replaced.
            if (to.IsDisposed) return;

            fadeFrom = null; // nothing to fade down
            fadeTo = to;

            fadeToStart = 0f;
            fadeToEnd = 1f;
            to.SetVolume(fadeToStart);

            fadeDuration = Math.Max(0.001f, duration);
            fadeElapsed = 0f;
            fadeActive = true;
        }

  

        /// <summary>
        /// Linear fade driven by tick time. Example: for 0.7 s at dt 0.05, after 7 ticks t is 0.5,
        /// so both tracks sit at 0.5. After 14 ticks t reaches 1 and the fade ends.
        /// </summary>
        private void StepFade(float dt)
        {
            if (!fadeActive) return;

            //  clear active if either end is gone
            if ((fadeFrom != null && fadeFrom.IsDisposed) || (fadeTo != null && fadeTo.IsDisposed))
            {
                fadeActive = false;
                return;
            }

            fadeElapsed += dt;
            // Clamping keeps a late final tick from pushing volumes past their end values.
            float t = Math.Min(1f, fadeElapsed / fadeDuration);

            if (fadeFrom != null) fadeFrom.SetVolume(Lerp(fadeFromStart, fadeFromEnd, t));
            if (fadeTo != null) fadeTo.SetVolume(Lerp(fadeToStart, fadeToEnd, t));

            if (t >= 1f)
            {
                fadeActive = false;
            }
        }

        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        /// <summary>
        /// Marks the level ready, builds the two tag masks by deserializing JSON tag lists, and
        /// takes the current storm state as the baseline edge.
        /// </summary>
        private void OnLevelFinalize()
        {
            levelReady = true;
            mechMask = JsonConvert.DeserializeObject<TagSetFast>("[\"mechanical\"]");
            rustMask = JsonConvert.DeserializeObject<TagSetFast>("[\"rust-creature\"]");
            tagMasksReady = true;
            SystemTemporalStability sys = capi.ModLoader.GetModSystem<SystemTemporalStability>();
            // Using the current state means a storm already running at load gets music here
            // instead of waiting for a rising edge that would never come.
            lastStormActive = sys?.StormData?.nowStormActive ?? false;
            if (lastStormActive == true && TemporalCallConfig.TemporalStormMusic)
            {
                EnsureTracks();
                // Snaps straight to idle at full volume, with no 5 s intro, while battle drops to
                // 0.
                SetCombat(false, immediate: true);
            }
        }
    }
}
