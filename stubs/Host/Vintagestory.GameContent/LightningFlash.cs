// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// One lightning bolt: a zigzag of points from the sky down to origin (relative to origin, seeded),
    /// a mesh of it, two point lights, and a life of about 0.8 s that GameTick counts.
    /// </summary>
    public class LightningFlash : IDisposable
    {
        private Vec4f color = new Vec4f(1, 1, 1, 1);
        private ICoreAPI api;
        private ICoreClientAPI capi;
        private MeshRef quadRef;
        private bool soundPlayed;
        private readonly Random rand;

        public List<Vec3d> points;
        public LightiningPointLight[] pointLights = new LightiningPointLight[2];
        public Vec3d origin;
        public float secondsAlive;
        public bool Alive = true;
        public float flashAccum;
        public float rndVal;

        public LightningFlash(WeatherSystemBase weatherSys, ICoreAPI api, int? seed, Vec3d startpoint)
        {
            this.api = api;
            capi = api as ICoreClientAPI;
            rand = seed == null ? new Random() : new Random(seed.Value);
            origin = startpoint.Clone();
            rndVal = (float)rand.NextDouble();
            genPoints(weatherSys);
        }

        protected void genPoints(WeatherSystemBase weatherSys)
        {
            points = new List<Vec3d>();
            var pos = new Vec3d(0, 200, 0);
            points.Add(pos.Clone());
            while (pos.Y > 0)
            {
                pos.Add((rand.NextDouble() - 0.5) * 4, -Math.Min(pos.Y, 2 + rand.NextDouble() * 4), (rand.NextDouble() - 0.5) * 4);
                points.Add(pos.Clone());
            }
        }

        protected void genMesh(List<Vec3d> points)
        {
            if (capi == null) return;
            var mesh = new MeshData();
            foreach (var p in points) mesh.AddVertexSkipTex((float)p.X, (float)p.Y, (float)p.Z);
            quadRef?.Dispose();
            quadRef = capi.Render.UploadMesh(mesh);
        }

        public void GameTick(float dt)
        {
            secondsAlive += dt;
            flashAccum += dt;
            if (!soundPlayed && capi != null)
            {
                soundPlayed = true;
                capi.World.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear"), origin.X, origin.Y, origin.Z, null, false, 64, 1);
            }
            if (secondsAlive > 0.8f) Alive = false;
        }

        public void Render(float dt)
        {
            // Nothing in this stub calls genMesh, so quadRef stays null and Render draws nothing,
            // unlike the game, which draws the bolt.
            if (capi == null || quadRef == null) return;
            capi.Render.RenderMesh(quadRef);
        }

        public void Dispose()
        {
            quadRef?.Dispose();
            if (capi == null) return;
            // This stub never creates point lights, so this removes none.
            foreach (var pl in pointLights) if (pl != null) capi.Render.RemovePointLight(pl);
        }
    }
}
