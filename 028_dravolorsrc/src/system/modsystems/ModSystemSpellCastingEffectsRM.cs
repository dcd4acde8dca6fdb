/*
 * Routes spell-casting visuals on the client to per-effect renderers keyed by effect code.
 * Renderers are registered once, on the first BlockTexturesLoaded event; each is added to the
 * dictionary and registered with the client for its own render stage. StartEffect and StopEffect
 * map an incoming code to a renderer code, so several codes can share one renderer, and forward
 * the entity id. StopAllEffects asks every renderer to stop one entity, and Dispose unregisters
 * and disposes all renderers.
 */
using dravolor.src.client.renderer;
using dravolor.src.system.interfaces;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace dravolor.src.system.modsystems
{
    public class ModSystemSpellCastingEffectsRM : ModSystem
    {
        private ICoreClientAPI capi;
        /// <summary>
        /// Guards against a second registration pass if BlockTexturesLoaded fires again; such a
        /// pass would hit the duplicate check and dispose the new renderers.
        /// </summary>
        private bool renderersRegistered;

        private readonly Dictionary<string, ISpellCastingEffectRendererRM> renderers = new Dictionary<string, ISpellCastingEffectRendererRM>(StringComparer.OrdinalIgnoreCase);

        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Client;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);

            capi = api;
            // Registration waits for this event; until it fires the dictionary is empty, so
            // StartEffect returns false for every code.
            capi.Event.BlockTexturesLoaded += OnBlockTexturesLoaded;
        }

        private void OnBlockTexturesLoaded()
        {
            if (renderersRegistered)
            {
                return;
            }

            RegisterCastingRenderers();

            renderersRegistered = true;
        }

        private void RegisterCastingRenderers()
        {
            RegisterRenderer(new ChannelingRingRendererRM(capi));
        }

        private void RegisterRenderer(ISpellCastingEffectRendererRM renderer)
        {
            // A renderer with no usable effect code is skipped without being logged or disposed.
            if (renderer == null || string.IsNullOrWhiteSpace(renderer.EffectCode))
            {
                return;
            }

            // The key compares case-insensitively, so 'ChannelingRing' and 'channelingring'
            // collide; the first renderer is kept and the later one is disposed.
            if (renderers.ContainsKey(renderer.EffectCode))
            {
                capi.Logger.Error("A casting renderer is already registered for effect code '{0}'.", renderer.EffectCode);
                renderer.Dispose();
                return;
            }

            renderers.Add(renderer.EffectCode, renderer);
            // The registration name includes the effect code, so each renderer is registered under
            // its own name.
            capi.Event.RegisterRenderer(renderer, renderer.RenderStage, $"dravolor-spellcastingeffect-{renderer.EffectCode}");
        }

        public bool StartEffect(long entityIdIn, string effectCodeIn, float durationIn, string spellidIn)
        {
            if (string.IsNullOrWhiteSpace(effectCodeIn))
            {
                return false;
            }

            // Example: 'channelingring-fire' resolves to 'channelingring', while any other code is
            // looked up as given.
            string rendererCode = GetRendererCode(effectCodeIn);

            if (!renderers.TryGetValue(rendererCode, out ISpellCastingEffectRendererRM renderer))
            {
                capi?.Logger.Warning("No casting renderer is registered for effect code '{0}'. Resolved renderer code was '{1}'.", effectCodeIn, rendererCode);
                return false;
            }

            // The original code, not the resolved one, is passed, so a shared renderer receives
            // the exact variant requested.
            renderer.StartEffect(entityIdIn, effectCodeIn, durationIn, spellidIn);
            return true;
        }

        public bool StopEffect(long entityIdIn, string effectCodeIn, string spellidIn)
        {
            if (string.IsNullOrWhiteSpace(effectCodeIn))
            {
                return false;
            }

            string rendererCode = GetRendererCode(effectCodeIn);

            if (!renderers.TryGetValue(rendererCode, out ISpellCastingEffectRendererRM renderer))
            {
                return false;
            }

            // Only the entity id is forwarded; the spell id and the exact effect code play no part
            // in what this renderer is asked to stop.
            renderer.StopEffect(entityIdIn);
            return true;
        }

        /// <summary>
        /// Sends the stop to every registered renderer, whether or not it is showing anything for
        /// that entity.
        /// </summary>
        public void StopAllEffects(long entityIdIn)
        {
            foreach (ISpellCastingEffectRendererRM renderer in renderers.Values)
            {
                renderer.StopEffect(entityIdIn);
            }
        }

        public override void Dispose()
        {
            if (capi != null)
            {
                capi.Event.BlockTexturesLoaded -= OnBlockTexturesLoaded;

                // Each renderer is unregistered from its render stage before disposal, so the
                // client no longer calls into a disposed renderer.
                foreach (ISpellCastingEffectRendererRM renderer in renderers.Values)
                {
                    capi.Event.UnregisterRenderer(renderer, renderer.RenderStage);
                    renderer.Dispose();
                }
            }

            renderers.Clear();
            renderersRegistered = false;
            capi = null;

            base.Dispose();
        }

        /// <summary>
        /// Only the 'channelingring' prefix is folded, compared case-insensitively, and anything
        /// else maps to itself; a new shared renderer needs its prefix added here.
        /// </summary>
        private string GetRendererCode(string effectCodeIn)
        {
            if (effectCodeIn.StartsWith("channelingring", StringComparison.OrdinalIgnoreCase))
            {
                return "channelingring";
            }

            return effectCodeIn;
        }
    }
}
