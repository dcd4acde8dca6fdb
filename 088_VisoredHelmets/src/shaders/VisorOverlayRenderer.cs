/*
 * Draws a full-screen black vignette in the ortho stage whose strength follows PercentZoomed, the
 * value HUDCheck sets. The constructor uploads a quad, builds an in-memory shader program and
 * rebuilds it on every shader reload. Each frame the active shader is paused while the overlay is
 * drawn with blending.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace VisoredHelmets.shaders
{
    internal class VisorOverlayRenderer : IRenderer, IDisposable
    {
        ICoreClientAPI capi;
        readonly MeshRef quadRef;
        public IShaderProgram overlayShaderProg;
        public float PercentZoomed;

        public double RenderOrder
        {
            get { return 1.1; }
        }

        public int RenderRange
        {
            get { return 1; }
        }

        public VisorOverlayRenderer(ICoreClientAPI api)
        {
            this.capi = api;

            // A quad at (-1,-1) sized 2×2 covers all of clip space, so the vertex shader passes
            // positions through unchanged.
            var meshData = QuadMeshUtil.GetCustomQuadModelData(-1f, -1f, 0, 2f, 2f);
            meshData.Rgba = null;
            this.quadRef = capi.Render.UploadMesh(meshData);
            LoadShader();
            api.Event.ReloadShader += LoadShader;
            api.Event.RegisterRenderer(this, EnumRenderStage.Ortho);
        }

        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.Ortho);
            capi.Event.ReloadShader -= LoadShader;
            overlayShaderProg?.Dispose();
            capi.Render.DeleteMesh(quadRef);
        }
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // The previous program is resumed afterwards so later ortho renderers keep their
            // shader.
            var prevProgram = capi.Render.CurrentActiveShader;
            prevProgram.Stop();

            //Start overlay
            overlayShaderProg.Use();

            capi.Render.GlToggleBlend(true, EnumBlendMode.Standard);

            overlayShaderProg.Uniform("percentZoomed", PercentZoomed);

            capi.Render.RenderMesh(quadRef);

            overlayShaderProg.Stop();

            prevProgram.Use();
        }

        public bool LoadShader()
        {
            overlayShaderProg = capi.Shader.NewShaderProgram();

            overlayShaderProg.VertexShader = capi.Shader.NewShader(EnumShaderType.VertexShader);
            overlayShaderProg.FragmentShader = capi.Shader.NewShader(EnumShaderType.FragmentShader);

            overlayShaderProg.VertexShader.Code = GetVertexShaderCode();
            overlayShaderProg.FragmentShader.Code = GetFragmentShaderCode();

            capi.Shader.RegisterMemoryShaderProgram("visoroverlay", overlayShaderProg);
            overlayShaderProg.Compile();
            return true;
        }

        private string GetVertexShaderCode()
        {
            // Maps clip x,y from -1..1 to uv 0..1, so the screen centre gets (0.5,0.5).
            return @"
        #version 330 core
        #extension GL_ARB_explicit_attrib_location: enable

        #ifdef GL_ES
        precision mediump float;
        #endif

        #extension GL_OES_standard_derivatives : enable

        layout(location = 0) in vec3 vertex;

        out vec2 uv;

        void main(void) {
          gl_Position = vec4(vertex.xy, 0, 1);
          uv = (vertex.xy + 1.0) / 2.0;
        }
      ";
        }

        private string GetFragmentShaderCode()
        {
            // Distance is measured in uv space, so the vignette is stretched to the screen's
            // aspect. At PercentZoomed 0 the scale factor is 0.5, the largest scaled distance is
            // about 0.354 (under 0.38), and alpha stays 0. At 1, a corner (distance 0.707) reaches
            // the 0.8 alpha cap while the centre stays clear.
            return @"
        #version 330 core

        in vec2 uv;
        out vec4 outColor;

        uniform float percentZoomed;
        uniform vec2 resolution;

        void main () {
          float dist = distance(uv.xy, vec2(0.5,0.5));
          float viewStrength = smoothstep(0.45, 0.38, dist * smoothstep(-1, 1, percentZoomed));
          outColor = vec4(0, 0, 0, min(0.8, 1 - viewStrength));
        }
      ";
        }
    }
}
