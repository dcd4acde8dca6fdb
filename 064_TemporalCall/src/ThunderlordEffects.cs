/*
 * Polls the Thunderlord's "walk" and "roar" animations on the client and turns frame crossings
 * into footstep, roar and steam sounds, camera shake, and breath and steam particles through
 * LordParticles. The animation helper is read by reflection from a private static field of
 * ThunderlordPatch. Init registers a 50 ms tick listener once, and each tick compares each
 * animation's current frame with the frame stored on the previous tick. An effect fires only when
 * a threshold lies between those two frames. All state is static and shared by the tick, the
 * one-second steam stop callbacks and ResetForWorldSwitch, which must run before Init can take
 * effect again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TemporalCall.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace TemporalCall
{
    /*
     * Aplica:
     * SoundsAndParticles
     *   - StepSounds em 1, 60, 120
     *   - Roar ao tocar roar
     *   - Breath particle em 225 (stop em 265)
     * Early Steam (1st burst)
     *   - WalkSteamTriggers
     * Roar Steam (extra bursts)
     *   - RoarSteamTriggers
     * LordParticles -> Steam duration = 1s
    */
    internal static class ThunderlordEffects
    {
        /// <summary>
        /// Null when the field cannot be found, in which case GetThunderlordAnimUtil returns null
        /// and every tick only clears state.
        /// </summary>
        private static readonly FieldInfo ThunderlordAnimUtilField =
            typeof(ThunderlordPatch).GetField(
                "thunderlordAnimUtilInstance",
                BindingFlags.Static | BindingFlags.NonPublic);

        // Walk frames
        private static readonly int[] StepFrames = new[] { 1, 60, 120 };

        /// <summary>
        /// Set by Init and cleared only by ResetForWorldSwitch, so a second Init before a reset
        /// does nothing.
        /// </summary>
        static bool isInitialized = false;
        static ICoreClientAPI capi;

        /// <summary>
        /// A value of -1 means no listener is registered, and ResetForWorldSwitch only tries to
        /// unregister ids of 0 or more.
        /// </summary>
        private static long tickListenerId = -1L;

        // EarlySteam (Walk) triggers, formato igual você pediu: "Steam1", etc.
        private static readonly Dictionary<string, int> WalkSteamTriggers = new()
        {
           
        };

        // LordSteam (Roar) triggers — usados para LordParticles + step/roar.
        // Faça iguais ao seu WalkSteamTriggers para igualar o timing.
        private static readonly Dictionary<string, int> RoarSteamTriggers = new()
        {
            // Bursts extras "do roar" (queima extra):
            ["neck1"] = 30,
            ["neck2"] = 40,
            ["neck2-extension"] = 60,
            ["neck3"] = 70,
            ["neck4"] = 90,
        };

        // Estado
        private static int lastWalkFrame = -1;
        /// <summary>
        /// A value of -1 means there is no earlier sample. Because -1 is below every threshold, the
        /// roar and breath checks can fire on the first sampled tick: a first sample at roar frame
        /// 130 plays the roar immediately.
        /// </summary>
        private static int lastRoarFrame = -1;

        /// <summary>
        /// Counter that ties each scheduled steam stop to the burst that scheduled it. Any later
        /// burst or cancel makes older callbacks stale.
        /// </summary>
        private static int steamBurstGeneration = 0;


        // Áudios
        private static readonly AssetLocation[] StepSounds = new[]
        {
            new AssetLocation("temporalsymphony", "sounds/thunderlord/step1"),
            new AssetLocation("temporalsymphony", "sounds/thunderlord/step2"),
            new AssetLocation("temporalsymphony", "sounds/thunderlord/step3"),
        };

        /// <summary>
        /// Picked at random per roar, the same way as the step and steam arrays.
        /// </summary>
        private static readonly AssetLocation[] RoarSounds = new[]
        {
            new AssetLocation("temporalsymphony", "sounds/thunderlord/roar1"),
            new AssetLocation("temporalsymphony", "sounds/thunderlord/roar2"),
            new AssetLocation("temporalsymphony", "sounds/thunderlord/roar3"),
        };

        // Steam sounds
        private static readonly AssetLocation[] SteamSounds = new[]
{
    new AssetLocation("temporalsymphony", "sounds/thunderlord/steam1"),
    new AssetLocation("temporalsymphony", "sounds/thunderlord/steam2"),
    new AssetLocation("temporalsymphony", "sounds/thunderlord/steam3"),
};

        // Steam
        private const int SteamBurstDurationMs = 1000; // 1 segundo

        // Roar/breath timing (frames da animação ROAR)
        private const int RoarTriggerFrame = 100;
        /// <summary>
        /// If one tick jumps from below 225 to 265 or beyond, the start and stop checks both pass
        /// in that tick, so the breath starts and stops at once.
        /// </summary>
        private const int BreathTriggerFrame = 225; // frame do evento do ROAR ^
        private const int BreathStopFrame = 265;    // frame do evento do ROAR _

        // Breath
        private static bool breathActive = false;

        /// <summary>Alpha mínimo para aplicar particles e áudio. Só toca quando o personagem está visível na cena (sem camadas/máscaras).</summary>
        private const float EffectsMinAlpha = 0.65f;

        /// <summary>
        /// Entry point that must receive a non-null client API; the API is kept in the static capi
        /// for all later ticks and callbacks.
        /// </summary>
        public static void Init(ICoreClientAPI api)
        {
            if (isInitialized) return;

            ArgumentNullException.ThrowIfNull(api);

            isInitialized = true;
            capi = api;

            // The lambda captures this local, but OnClientTick works from the static capi, which
            // ResetForWorldSwitch can clear.
            ICoreClientAPI origin = api;
            // The id is kept so ResetForWorldSwitch can remove this 50 ms listener.
            tickListenerId = api.Event.RegisterGameTickListener(dt => { _ = origin; OnClientTick(dt); }, 50);
        }

        /// <summary>
        /// Runs every 50 ms. Each early exit resets frame memory so that when the creature
        /// reappears it starts from a fresh sample instead of replaying crossings.
        /// </summary>
        private static void OnClientTick(float dt)
        {
            if (capi == null) { return; }

            IWorldAccessor world = capi.World;
            if (world == null) return;

            AnimationUtil animUtil = GetThunderlordAnimUtil();
            // The creature is not present, so ongoing breath and steam are stopped rather than
            // left running.
            if (animUtil == null)
            {
                StopBreathIfActive();
                StopSteamAndCancelSchedule();
                lastWalkFrame = -1;
                lastRoarFrame = -1;
                return;
            }

            if (!IsThunderlordVisible(animUtil))
            {
                StopBreathIfActive();
                StopSteamAndCancelSchedule();
                lastWalkFrame = -1;
                lastRoarFrame = -1;
                return;
            }

            IAnimator animator = animUtil.animator;
            if (animator == null)
            {
                StopSteamAndCancelSchedule();
                lastWalkFrame = -1;
                lastRoarFrame = -1;
                return;
            }

            // -------------------------
            // WALK: sons + Walk Steam
            // -------------------------
            RunningAnimation walkAnimation = animator.GetAnimationState("walk");
            // An animation counts as playing if it is either Active or Running.
            if (walkAnimation == null || (!walkAnimation.Active && !walkAnimation.Running))
            {
                lastWalkFrame = -1;
            }
            else
            {
                // The fractional frame is truncated, so 59.8 counts as 59 and the step at 60 waits
                // for a later tick.
                int currentWalkFrame = (int)walkAnimation.CurrentFrame;

                // A backwards jump is treated as a loop restart, and the stored frame is only
                // resynchronised. A wrap landing on frame 2 therefore never fires the step at
                // frame 1, because no tick sees 1 being crossed.
                if (lastWalkFrame >= 0 && currentWalkFrame < lastWalkFrame)
                {
                    // loop
                    lastWalkFrame = currentWalkFrame;
                }
                else
                {
                    if (lastWalkFrame >= 0)
                    {
                        foreach (int stepFrame in StepFrames)
                        {
                            // Example: last 55, current 62 crosses 60 and plays one step. A single
                            // slow tick crossing two step frames plays two.
                            if (lastWalkFrame < stepFrame && currentWalkFrame >= stepFrame)
                            {
                                PlayFootstep(world);
                            }
                        }

                        // Walk Steam por faixa de frame
                        TryTriggerSteamFromTriggers(world, lastWalkFrame, currentWalkFrame, WalkSteamTriggers);
                    }

                    lastWalkFrame = currentWalkFrame;
                }
            }

            // -------------------------
            // ROAR: roar/steam/breath
            // -------------------------
            RunningAnimation roarAnimation = animator.GetAnimationState("roar");
            // This exit also ends the tick, so the roar checks below need the roar animation to be
            // playing.
            if (roarAnimation == null || (!roarAnimation.Active && !roarAnimation.Running))
            {
                StopBreathIfActive();
                lastRoarFrame = -1;
                return;
            }

            int currentRoarFrame = (int)roarAnimation.CurrentFrame;

            // A roar loop stops the breath and skips every roar effect for this tick. The next
            // tick compares against the restarted frame.
            if (lastRoarFrame >= 0 && currentRoarFrame < lastRoarFrame)
            {
                // loop
                StopBreathIfActive();
                lastRoarFrame = currentRoarFrame;
                return;
            }

            // Crossing do roar
            if (lastRoarFrame < RoarTriggerFrame && currentRoarFrame >= RoarTriggerFrame)
            {
                PlayRoar(world);
            }

            // The breathActive guard prevents a second StartBreath while the breath is already
            // running.
            if (!breathActive && lastRoarFrame < BreathTriggerFrame && currentRoarFrame >= BreathTriggerFrame)
            {
                LordParticles.StartBreath();
                breathActive = true;
            }

            if (breathActive && lastRoarFrame < BreathStopFrame && currentRoarFrame >= BreathStopFrame)
            {
                StopBreathIfActive();
            }

            // Roar Steam por faixa de frame
            if (lastRoarFrame >= 0)
            {
                // Steam needs a real previous frame, unlike the roar and breath checks above, so
                // the first sampled tick never bursts steam.
                TryTriggerSteamFromTriggers(world, lastRoarFrame, currentRoarFrame, RoarSteamTriggers);
            }

            lastRoarFrame = currentRoarFrame;
        }

        private static AnimationUtil GetThunderlordAnimUtil()
        {
            if (ThunderlordAnimUtilField == null)
            {
                return null;
            }

            // The field is static, hence the null target. The "as" cast yields null if the value
            // is not an AnimationUtil.
            return ThunderlordAnimUtilField.GetValue(null) as AnimationUtil;
        }

        /// <summary>
        /// Treats the creature as hidden when there is no renderer, when rendering is switched off,
        /// or when its render colour alpha is below 0.65. Example: an alpha of 0.5 suppresses all
        /// effects.
        /// </summary>
        private static bool IsThunderlordVisible(AnimationUtil animUtil)
        {
            AnimatableRenderer renderer = animUtil.renderer;
            if (renderer == null)
            {
                return false;
            }

            if (!renderer.ShouldRender)
            {
                return false;
            }

            // Any exception while reading the colour is swallowed, and the creature then counts as
            // visible.
            try
            {
                Vec4f color = renderer.renderColor;
                if (color != null && color.A < EffectsMinAlpha)
                {
                    return false;
                }
            }
            catch
            {

            }

            return true;
        }

        private static void PlayFootstep(IWorldAccessor world)
        {
            if (capi == null)
            {
                return;
            }

            // Sounds are placed at the local player's own position, so their loudness does not
            // depend on how far away the creature is. Without a player entity, nothing plays.
            IPlayer localPlayer = capi.World?.Player;
            EntityPos playerPosition = localPlayer?.Entity?.Pos;
            if (localPlayer == null || playerPosition == null)
            {
                return;
            }

            if (StepSounds.Length == 0)
            {
                return;
            }

            // Sons com variação aleatória
            int soundIndex = world.Rand.Next(StepSounds.Length);
            // Rand.Next with a length of 3 gives an index from 0 to 2, so every entry can be
            // chosen.
            AssetLocation footstepSound = StepSounds[soundIndex];
            Vec3d position = playerPosition.XYZ;

            // Distância e audibilidade: spatialBlendType Environment e range configurado no JSON (distanceModel4 = 100 blocos)
            world.PlaySoundAt(
                footstepSound,
                position.X,
                position.Y,
                position.Z,
                null,
                EnumSoundType.Entity,
                1f,
                100f,
                1f
            );

            if (world is IClientWorldAccessor clientWorld)
            {
                // Steps shake the camera at strength 2 and roars at 3; steam does not shake it.
                clientWorld.AddCameraShake(2f);
            }
        }

        /// <summary>
        /// Same flow as PlayFootstep. The config flag chooses whether the roar is sent as a plain
        /// Sound or as an Entity sound.
        /// </summary>
        private static void PlayRoar(IWorldAccessor world)
        {
            if (capi == null)
            {
                return;
            }

            IPlayer localPlayer = capi.World?.Player;
            EntityPos playerPosition = localPlayer?.Entity?.Pos;
            if (localPlayer == null || playerPosition == null)
            {
                return;
            }

            if (RoarSounds.Length == 0)
            {
                return;
            }

            // Sons com variação aleatória
            int soundIndex = world.Rand.Next(RoarSounds.Length);
            AssetLocation roarSound = RoarSounds[soundIndex];
            Vec3d effectPosition = playerPosition.XYZ;

            // Distância e audibilidade: spatialBlendType Environment e range configurado no JSON (distanceModel4 = 100 blocos)
            world.PlaySoundAt(
                roarSound,
                effectPosition.X,
                effectPosition.Y,
                effectPosition.Z,
                null,
                TemporalCallConfig.ThunderlordRoarAffectedByAudioDistortion ? EnumSoundType.Sound : EnumSoundType.Entity,
                1f,
                100f,
                1f
            );

            if (world is IClientWorldAccessor clientWorld)
            {
                clientWorld.AddCameraShake(3f);
            }
        }

        /// <summary>
        /// Plays only the audio half of a steam burst; TriggerSteamBurstAtBone starts the
        /// particles.
        /// </summary>
        private static void PlaySteam(IWorldAccessor world)
        {
            if (capi == null)
            {
                return;
            }

            IPlayer localPlayer = capi.World?.Player;
            EntityPos playerPosition = localPlayer?.Entity?.Pos;
            if (localPlayer == null || playerPosition == null)
            {
                return;
            }

            if (SteamSounds.Length == 0)
            {
                return;
            }

            // Sons com variação aleatória
            int soundIndex = world.Rand.Next(SteamSounds.Length);
            AssetLocation steamSound = SteamSounds[soundIndex];
            Vec3d soundPosition = playerPosition.XYZ;

            // Distância e audibilidade: spatialBlendType Environment e range configurado no JSON (distanceModel4 = 100 blocos)
            world.PlaySoundAt(
                steamSound,
                soundPosition.X,
                soundPosition.Y,
                soundPosition.Z,
                null,
                EnumSoundType.Entity,
                1f,
                100f,
                1f
            );
        }

        /// <summary>
        /// Safe to call repeatedly, since LordParticles.StopBreath runs only while the flag says a
        /// breath is active.
        /// </summary>
        private static void StopBreathIfActive()
        {
            if (!breathActive)
            {
                return;
            }

            LordParticles.StopBreath();
            breathActive = false;
        }

        private static void StopSteamAndCancelSchedule()
        {
            // The increment makes any pending one-second callback stale, so it cannot later stop a
            // burst started after this cancel.
            steamBurstGeneration++;
            LordParticles.StopSteam();
        }

        // ---------------------------
        // Helpers de Steam por bone (dicionário)
        // ---------------------------

        private static void TryTriggerSteamFromTriggers(
            IWorldAccessor world,
            int lastFrame,
            int currentFrame,
            Dictionary<string, int> triggers)
        {
            // A null or empty trigger table means no steam for that animation.
            if (triggers == null || triggers.Count == 0)
            {
                return;
            }

            // Em caso de múltiplos triggers cruzados no mesmo tick:
            // vamos disparar apenas o maior (mais recente) para não spammar.
            int bestFrame = int.MinValue;
            // Example: last 35, current 65 crosses neck2 (40) and neck2-extension (60). Only the
            // larger, 60, bursts, while neck1 (30) was already passed. Equal trigger frames keep
            // whichever the dictionary yields first.
            string bestBone = null;

            foreach (KeyValuePair<string, int> kv in triggers)
            {
                string bone = kv.Key;
                int triggerFrame = kv.Value;

                // cruzou o threshold?
                if (lastFrame < triggerFrame && currentFrame >= triggerFrame)
                {
                    if (triggerFrame > bestFrame)
                    {
                        bestFrame = triggerFrame;
                        bestBone = bone;
                    }
                }
            }

            // No trigger was crossed in this frame range.
            if (string.IsNullOrEmpty(bestBone))
            {
                return;
            }

            TriggerSteamBurstAtBone(world, bestBone);
        }

        private static void TriggerSteamBurstAtBone(
    IWorldAccessor world,
    string bone)
        {
            if (capi == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(bone))
            {
                return;
            }

            Vec3d worldPosition;
            // If the bone position is unavailable, nothing starts and the generation counter is
            // left unchanged.
            if (!ThunderlordPatch.TryGetBoneWorldPosition(bone, out worldPosition))
            {
                return;
            }

            // Example: burst A takes generation 5, and burst B half a second later takes 6. A's
            // callback sees 5 and 6 differ and returns, and B's callback stops the steam one
            // second after B.
            steamBurstGeneration++;
            int generation = steamBurstGeneration;

            // 1) dispara imediatamente o som + partícula
            LordParticles.StartSteamAtBone(bone);
            PlaySteam(world);

            // 2) parar após 1 segundo (sem travar o jogo)
            capi.Event.RegisterCallback(__ =>
            {
                // Se outro burst aconteceu depois, não deixa este callback antigo parar o novo.
                if (generation != steamBurstGeneration)
                {
                    return;
                }

                // Reached only when no burst or cancel has happened since this burst, so it stops
                // the steam that this burst started.
                LordParticles.StopSteam();
            }, SteamBurstDurationMs);
        }

        // ---------------------------
        // Reset ao trocar de mundo (Bloco 2)
        // ---------------------------

        /// <summary>
        /// Reseta estado estático e remove o listener de tick ao trocar de mundo.
        /// Chamar quando o jogador entrar em outro mundo ou sair para o menu.
        /// </summary>
        public static void ResetForWorldSwitch()
        {
            // Effects and frame memory are cleared first, so nothing keeps running into the next
            // world.
            StopBreathIfActive();
            StopSteamAndCancelSchedule();
            lastWalkFrame = -1;
            lastRoarFrame = -1;
            // The unregister needs capi, so it happens before capi is cleared just below.
            if (capi != null && tickListenerId >= 0)
            {
                TryUnregisterGameTickListener(capi, tickListenerId);
            }
            tickListenerId = -1L;
            capi = null;
            // Clearing the flag lets the next Init register a new listener for the new world.
            isInitialized = false;
        }

        /// <summary>
        /// Looks up a public UnregisterGameTickListener on the event object's runtime type, trying
        /// a long parameter first and then an int one. It does nothing if neither exists, and any
        /// exception is swallowed.
        /// </summary>
        private static void TryUnregisterGameTickListener(ICoreClientAPI api, long listenerId)
        {
            try
            {
                object eventApi = api.Event;
                Type eventType = eventApi.GetType();
                MethodInfo unregisterMethod =
                    eventType.GetMethod("UnregisterGameTickListener", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(long) }, null)
                    ?? eventType.GetMethod("UnregisterGameTickListener", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
                if (unregisterMethod == null)
                {
                    return;
                }

                // The id is stored as a long, so it is converted to int when the found overload
                // takes an int.
                if (unregisterMethod.GetParameters()[0].ParameterType == typeof(int))
                {
                    unregisterMethod.Invoke(eventApi, new object[] { (int)listenerId });
                }
                else
                {
                    unregisterMethod.Invoke(eventApi, new object[] { listenerId });
                }
            }
            catch
            {
                // Assinatura da API pode variar entre builds; ignora falha no unregister.
            }
        }
    }
}
