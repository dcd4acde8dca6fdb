// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Client
{
    /// <summary>Draws an entity (nothing is drawn in the stand-in).</summary>
    public abstract class EntityRenderer : IDisposable
    {
        public Entity entity;
        public ICoreClientAPI capi;

        protected EntityRenderer(Entity entity, ICoreClientAPI api) { this.entity = entity; capi = api; }

        public virtual void BeforeRender(float dt) { }
        public virtual void DoRender3DOpaque(float dt, bool isShadowPass) { }
        public virtual void DoRender3DAfterOIT(float dt, bool isShadowPass) { }

        public virtual void Dispose() { }
    }
}
