/*
 * Plays occasional one-shot rock sounds near the player while the player is below sea level. The
 * constructor loads the config, registers a timer that rolls a chance on each tick, and adds a
 * chat command that forces a sound. Both paths go through PlayRockEcho, which needs FindAir to
 * return a position before it loads a random variant there. The most recently constructed instance
 * is exposed through Instance.
 */
using System;
using CaveSymphony.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace CaveSymphony.Systems
{
    public class RockSlideSystem
    {
        public static RockSlideSystem Instance { get; private set; }

        private readonly ICoreClientAPI api;
        private readonly Random rng = new Random();

        public RockSlideSystem(ICoreClientAPI api)
        {
            this.api = api;
            Instance = this;
            RockSlideSystemConfig.LoadOrCreate(api);
            api.Event.RegisterGameTickListener(OnInterval, RockSlideSystemConfig.IntervalMs);
            api.ChatCommands.Create("triggerrockslide")
                .WithDescription("Debug: force a rockslide")
                .RequiresPlayer()
                .HandleWith(OnTriggerRockSlide);
        }

        private void OnInterval(float dt)
        {
            if (!RockSlideSystemConfig.EnableRockSliding)
                return;

            // only underground
            var pos = api.World.Player.Entity.Pos.AsBlockPos;
            if (pos.Y >= api.World.SeaLevel)
                return;

            // chance gate
            if (rng.NextDouble() <= RockSlideSystemConfig.Chance)
            {
                PlayRockEcho();
            }
        }

        private Vintagestory.API.Common.TextCommandResult OnTriggerRockSlide(Vintagestory.API.Common.TextCommandCallingArgs args)
        {
            PlayRockEcho();
            return Vintagestory.API.Common.TextCommandResult.Success();
        }

        public void PlayRockEcho()
        {
            var center = api.World.Player.Entity.Pos.AsBlockPos;
            // If there is no air block at or beyond the configured radius, no sound plays for this
            // call.
            if (!FindAir(center, out var spot)) return;

            var variants = RockSlideSystemConfig.SoundVariants;
            var pick = variants[rng.Next(variants.Count)];
            var sndLoc = new AssetLocation("cavesymphony", $"sounds/environment/{pick}");

            var sp = new SoundParams
            {
                Location = sndLoc,
                Position = new Vec3f(spot.X + .5f, spot.Y + .5f, spot.Z + .5f),
                RelativePosition = false,
                ShouldLoop = false,
                Volume = 1f,
                Range = 32,
                SoundType = EnumSoundType.Ambient
            };
            
            api.World.LoadSound(sp)?.Start();
        }

        private bool FindAir(BlockPos origin, out BlockPos target)
        {
            int r = RockSlideSystemConfig.Radius;
            int r2 = r * r;
            for (int dx = -r; dx <= r; dx++)
                for (int dy = -r; dy <= r; dy++)
                    for (int dz = -r; dz <= r; dz++)
                    {
                        // Only points at or beyond distance r are kept. With r 3, (3,0,0) has a
                        // squared distance of 9 and is kept, and (2,2,0) has 8 and is skipped. The
                        // cube corner (3,3,3), at 27, is still scanned.
                        if (dx * dx + dy * dy + dz * dz < r2) continue;
                        var p = origin.AddCopy(dx, dy, dz);
                        if (api.World.BlockAccessor.GetBlock(p).BlockId == 0)
                        {
                            // The first match in scan order wins, and dx runs from -r upward.
                            target = p; return true;
                        }
                    }
            target = null;
            return false;
        }
    }
}
