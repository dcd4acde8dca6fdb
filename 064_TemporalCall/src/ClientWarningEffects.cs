using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using TemporalCall.Config;

namespace TemporalCall
{
    /// <summary>
    /// Owns the timed audio for one warning: the warning sting, the bell strikes and the recurring
    /// bass that is gated by bassRecurring.
    /// </summary>
    public class ClientWarningEffects
    {
        private readonly ICoreClientAPI capi;
        private bool bassRecurring = false;
        // Incremented on each warning so callbacks from an earlier warning do nothing.
        private int warningGeneration = 0;

        // The bass's timing is based fundamentally on the first bass/snare cycle ending
        // 1sec before the visual effects start.
        private const int BassStartDelayMs = 5500 + BassEarlyStopMs;
        // Time between bass cycles.
        private const int BassIntervalMs = 7000;
        /// <summary>
        /// Example: the bass starts at 5500 + 1000 = 6500 ms, and the last cycle must begin before
        /// 30000 - 1000 = 29000 ms.
        /// </summary>
        private const int BassEarlyStopMs = 1000;
        // Length of the warning sequence.
        private const int VisualDurationMs = 30000;

        // Bell strikes start this long after the warning.
        private const int BellAdvanceMs = 5000;

        public ClientWarningEffects(ICoreClientAPI capi)
        {
            this.capi = capi;
        }

        public void TriggerSound(byte type)
        {
            // If a second warning happens mid-effect, kill off anything
            // from the first one first.
            StopLoopingBass();
            int generation = ++warningGeneration;

            // Only Imminent warnings schedule the boss spawn and the bass. Approaching plays just
            // the warning sound.
            if (type == (byte)WarningEffectType.Imminent)
            {
                // Enables the recurring bass
                bassRecurring = true;

                // Fifteen seconds in, forcibly spawns in a Thunderlord...
                capi.Event.RegisterCallback((dt) => { if (generation == warningGeneration) ThunderlordPatch.ForceThunderlordAppear(1f); }, 15000);

                // Stops the bass shortly before the sequence ends.
                capi.Event.RegisterCallback(_ => { if (generation == warningGeneration) StopLoopingBass(); }, VisualDurationMs - BassEarlyStopMs);

                // Stop before the cut-off...
                int stopAt = VisualDurationMs - BassEarlyStopMs;
                // The callbacks scheduled here fire at 6500, 13500, 20500 and 27500 ms. A later
                // StopLoopingBass mutes them through the flag but does not unregister them.
                for (int t = BassStartDelayMs; t < stopAt; t += BassIntervalMs)
                {
                    capi.Event.RegisterCallback(_ => { if (generation == warningGeneration) PlayBassOnce(); }, t);
                }
            }

            // This warning for the Imminent comes with the bell + bass on top.
            string file = type == (byte)WarningEffectType.Approaching
                ? "tempwarning1.ogg"
                : "tempwarning2.ogg";

            capi.World.LoadSound(new SoundParams
            {
                Location = new AssetLocation("temporalsymphony", $"sounds/{file}"),
                RelativePosition = true,
                DisposeOnFinish = true,
                Volume = 1f,
                SoundType = EnumSoundType.Sound
            }).Start();
        }


        /// <summary>
        /// strength is a byte, so hits runs from 1 to 256 and the guard below never trips.
        /// </summary>
        public void TriggerBell(byte strength)
        {
            if (!TemporalCallConfig.BellWarnings) return;

            // Total single-strikes = strength bells of warning + 1 gong.
            // Strength 0 ("a faint reverberation") --> gong only.
            int hits = strength + 1;
            if (hits <= 0) return;

            // Spread the gong + bell strikes across the 20 second warning, starting after BellAdvanceMs.
            float totalMs = 20000f;
            // Example: with strength 2 there are 3 hits and the spacing is 5000 ms, so strikes
            // fall at 10000, 15000 and 20000 ms. The first strike always comes after BellAdvanceMs
            // and the last one before 25000 ms.
            float spacing = totalMs / (hits + 1);

            for (int i = 1; i <= hits; i++)
            {
                int delay = BellAdvanceMs + (int)(spacing * i);

                capi.Event.RegisterCallback(_ =>
                {
                    capi.World.LoadSound(new SoundParams
                    {
                        Location = new AssetLocation("temporalsymphony", $"sounds/tempwarningbell.ogg"),
                        RelativePosition = true,
                        DisposeOnFinish = true,
                        Volume = 1f,
                        SoundType = EnumSoundType.Sound
                    }).Start();
                }, delay);
            }
        }

        public void TriggerWaningBell()
        {
            if (!TemporalCallConfig.BellWarnings) return;
            capi.World.LoadSound(new SoundParams
            {
                Location = new AssetLocation("temporalsymphony", $"sounds/tempwarningbell-waning.ogg"),
                RelativePosition = true,
                DisposeOnFinish = true,
                Volume = 1f,
                SoundType = EnumSoundType.Entity
            }).Start();
        }

        // Plays one bass cycle while the bass is recurring.
        private void PlayBassOnce()
        {
            // Callbacks that were already scheduled check this flag when they fire, so stopping
            // the bass silences any cycles still pending.
            if (!bassRecurring) return;

            // Crescendo — the Thunderlord center-stage, I figure strongest element is first.
            capi.World.LoadSound(new SoundParams
            {
                Location = new AssetLocation("temporalsymphony", "sounds/bass1.ogg"),
                DisposeOnFinish = true,
                Volume = 1f,
                SoundType = EnumSoundType.Sound
            }).Start();

            // Diminuendo — Thunderlord lurking
            capi.World.LoadSound(new SoundParams
            {
                Location = new AssetLocation("temporalsymphony", "sounds/bass2.ogg"),
                DisposeOnFinish = true,
                Volume = 1f,
                SoundType = EnumSoundType.Sound
            }).Start();
        }

        public void StopLoopingBass()
        {
            bassRecurring = false;
        }
    }
}
