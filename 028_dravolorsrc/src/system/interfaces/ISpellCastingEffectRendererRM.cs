/*
 * Client renderer contract for casting visuals: an effect starts for an entity id with a code,
 * duration and spell id, and stops by entity id alone.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.interfaces
{
    public interface ISpellCastingEffectRendererRM : IRenderer
    {

        String EffectCode { get; }
        EnumRenderStage RenderStage { get; }

        void StartEffect(long entityIdIn, String effectCodeIn, float durationIn, String spellidIn);
        void StopEffect(long entityIdIn);
    }


}
