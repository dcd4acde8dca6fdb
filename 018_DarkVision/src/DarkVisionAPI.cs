using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace DarkVision
{
    /// <summary>
    /// Public API for other mods to interact with Dark Vision's adaptation system.
    /// </summary>
    public class DarkVisionAPI : ModSystem
    {
        private DarkVisionMod clientMod;

        public override bool ShouldLoad(EnumAppSide forSide)
        {
            // Client only, because the systems it exposes exist only on the client.
            return forSide == EnumAppSide.Client;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            // Get reference to the client mod instance
            clientMod = api.ModLoader.GetModSystem<DarkVisionMod>(true);
        }

        /// <summary>
        /// Gets the player's current adaptation level.
        /// 0 = base level (unadapted)
        /// 1 = fully adapted
        /// </summary>
        /// <returns>Current adaptation value (0.0 - 1.0)</returns>
        public float GetAdaptationLevel()
        {
            // Returns 0 (unadapted) before the client mod and its adaptation system are available.
            if (clientMod?.adaptationSystem == null) return 0f;
            return clientMod.adaptationSystem.CurrentAdaptation;
        }

        /// <summary>
        /// Gets the player's target adaptation level.
        /// The current adaptation smoothly transitions toward this target.
        /// </summary>
        /// <returns>Target adaptation value (0.0 - 1.0)</returns>
        public float GetTargetAdaptationLevel()
        {
            if (clientMod?.adaptationSystem == null) return 0f;
            return clientMod.adaptationSystem.TargetAdaptation;
        }

        /// <summary>
        /// 获取玩家视线方向射线检测到的最大光照
        /// </summary>
        /// <param name="player">玩家实体</param>
        /// <returns>包含光线和光源位置信息的结构体</returns>
        public LightDetectionSystem.LightRaycastResult GetLookTargetLight(EntityPlayer player)
        {
            if (clientMod?.lightDetection == null || player == null)
            {
                return new LightDetectionSystem.LightRaycastResult { MaxLight = 0, Distance = -1 };
            }
            
            // Uses the player's world clock, so results stay in step with the detection system's
            // interval cache.
            long nowMs = player.World.ElapsedMilliseconds;
            return clientMod.lightDetection.GetLookTargetLight(player, nowMs);
        }

        /// <summary>
        /// 获取当前实际使用的最小未光亮度等级
        /// </summary>
        /// <returns>当前计算的最小未光亮度（0.0-1.0）</returns>
        public float GetCurrentMinUnlitBright()
        {
            // These getters read static fields on DarkVisionMod and need no loaded instance.
            return DarkVisionMod.CurrentMinUnlitBright;
        }

        /// <summary>
        /// 获取平滑后的最小未光亮度
        /// </summary>
        /// <returns>平滑后的最小未光亮度（0.0-1.0）</returns>
        public float GetSmoothedMinUnlitBright()
        {
            return DarkVisionMod.SmoothedMinUnlitBright;
        }

        /// <summary>
        /// 获取去饱和度强度
        /// </summary>
        /// <returns>去饱和度强度系数（0.0-1.0）</returns>
        public float GetDesaturationStrength()
        {
            return DarkVisionMod.DesaturationStrength;
        }

        /// <summary>
        /// 获取玩家当前位置的天空检查结果
        /// </summary>
        /// <param name="player">玩家实体</param>
        /// <returns>是否能看到天空；不可用或未启用天空检查时返回null</returns>
        public bool? HasSkyAccess(EntityPlayer player)
        {
            if (clientMod?.lightDetection == null || player == null)
            {
                return null;
            }
            
            // Returns null rather than false when the sky check is disabled, so callers can tell
            // "unknown" apart from "no sky".
            DarkVisionConfig config = clientMod.GetActiveConfig();
            if (!config.EnableSkyCheck)
            {
                return null;
            }
            
            LightDetectionSystem.SkyCheckResult result = clientMod.lightDetection.CheckSkyAccess(player);
            return result.HasSkyAccess;
        }

        /// <summary>
        /// set forced lag value for external mods (0.0 = full speed, 1.0 = maximum lag)
        /// </summary>
        public void SetForcedLag(float value)
        {
            // Values outside the range are clamped to it, for example 1.5 becomes 1.
            DarkVisionMod.ForcedLag = Math.Clamp(value, 0f, 1f);
        }

        /// <summary>
        /// disable forced lag
        /// </summary>
        public void ClearForcedLag()
        {
            // Null means no external override is active.
            DarkVisionMod.ForcedLag = null;
        }

        /// <summary>
        /// check whether forced lag is enabled
        /// </summary>
        public bool IsLagForced() => DarkVisionMod.ForcedLag.HasValue;
    }
}
