/*
 * Receives skill gains through AddGain and turns them into HUD state, which OnRenderFrame draws
 * every ortho frame. AddGain always moves the bar to the latest skill, progress and level and
 * resets its idle clock. Non-survival gains at or above MinimumXp go straight to ShowDrop.
 * Survival gains pile up in survivalPending until the frame timer flushes them. Each frame
 * advances the timers, expires old drops, draws the bar, then lays out the drops, rebuilding a
 * text texture only when its amount changed.
 */
using System;
using System.Collections.Generic;
using PandaXPDrops.Core;
using Vintagestory.API.Client;

namespace PandaXPDrops.Systems
{
    /// <summary>
    /// Draws the skill progress bar in the top right corner and the floating "+XP" notices
    /// below it. Gains of one skill within the accumulation window add up in one notice;
    /// "survival" gains are collected and shown once per batch interval.
    /// </summary>
    public class XpDropRenderer : IRenderer
    {
        /// <summary>
        /// Exact string match; gains for this skill skip the per-gain MinimumXp check and are
        /// checked as a sum at flush time.
        /// </summary>
        private const string SurvivalSkill = "survival";

        private readonly ICoreClientAPI capi;
        private readonly XpDropConfig config;

        /// <summary>
        /// New drops are appended, so the list runs oldest first and that is the on-screen stacking
        /// order.
        /// </summary>
        public readonly List<XpDrop> Drops = new List<XpDrop>();

        /// <summary>
        /// Survival XP collected since the last flush, the skill id from the last survival gain,
        /// and seconds since the last flush.
        /// </summary>
        private float survivalPending;
        private int survivalSkillId;
        private double survivalTimer;

        public string BarSkillName { get; private set; }
        public float BarProgress { get; private set; }
        public int BarLevel { get; private set; }
        /// <summary>Seconds since the bar last changed.</summary>
        public double BarIdle { get; private set; } = double.MaxValue;

        public double RenderOrder => 1.0;
        public int RenderRange => 0;

        public XpDropRenderer(ICoreClientAPI capi, XpDropConfig config)
        {
            this.capi = capi;
            this.config = config;
        }

        /// <summary>Bar alpha: 1 until the idle timeout, then a linear fade over the fade duration.</summary>
        public float BarAlpha
        {
            get
            {
                // With no skill yet the bar is hidden. Example: timeout 5 and fade 2 with idle 6
                // give 1 - (6 - 5) / 2 = 0.5; idle 7 or more gives 0.
                if (BarSkillName == null || BarIdle <= config.BarIdleTimeout) return BarSkillName == null ? 0f : 1f;
                // A zero or negative fade hides the bar as soon as the timeout passes and avoids
                // dividing by zero.
                if (config.BarFadeDuration <= 0) return 0f;
                return (float)Math.Max(0, 1 - (BarIdle - config.BarIdleTimeout) / config.BarFadeDuration);
            }
        }

        public void AddGain(int skillId, string skillName, float experience, float progress, int level)
        {
            BarSkillName = skillName;
            BarProgress = progress;
            BarLevel = level;
            BarIdle = 0;

            if (skillName == SurvivalSkill)
            {
                survivalPending += experience;
                survivalSkillId = skillId;
                return;
            }
            // A gain below MinimumXp still moves the bar but makes no floating notice.
            if (experience < config.MinimumXp) return;
            ShowDrop(skillId, skillName, experience);
        }

        private void ShowDrop(int skillId, string skillName, float experience)
        {
            foreach (var drop in Drops)
            {
                // Merges into the first drop of the same skill still younger than the window,
                // resetting its age. Example: gains of 5 and 3 made 0.4 s apart with a 1 s window
                // show one "+8" notice.
                if (drop.SkillId != skillId || drop.Age >= config.AccumulationWindow) continue;
                drop.XpAmount += experience;
                drop.Age = 0;
                drop.TextureDirty = true;
                return;
            }
            // Marked dirty so its texture is built on the next frame.
            Drops.Add(new XpDrop { SkillId = skillId, SkillName = skillName, XpAmount = experience, TextureDirty = true });
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            BarIdle += deltaTime;
            survivalTimer += deltaTime;
            // The timer runs even with nothing pending. A batch below MinimumXp is discarded, not
            // carried over: 0.2 plus 0.3 with MinimumXp 1 is dropped at the flush.
            if (survivalTimer >= config.SurvivalBatchInterval)
            {
                survivalTimer = 0;
                if (survivalPending >= config.MinimumXp) ShowDrop(survivalSkillId, SurvivalSkill, survivalPending);
                survivalPending = 0;
            }

            // Walks backwards so RemoveAt does not skip the entry after a removed one. Each
            // expired drop frees its texture before removal.
            for (int i = Drops.Count - 1; i >= 0; i--)
            {
                Drops[i].Age += deltaTime;
                if (!Drops[i].IsExpired(config.DropLifetime)) continue;
                Drops[i].Dispose();
                Drops.RemoveAt(i);
            }

            float barX = capi.Render.FrameWidth - config.BarRightMargin;
            // Width is the right margin minus Padding, but never below MinBarWidth.
            float barWidth = Math.Max(config.MinBarWidth, config.BarRightMargin - config.Padding);
            if (BarAlpha > 0)
            {
                // Grey-black background at z 50, then the green fill at z 51 over it, scaled by
                // progress clamped to 0..1.
                capi.Render.RenderRectangle(barX, config.BarTopMargin, 50, barWidth, config.BarHeight, BackgroundColor(BarAlpha));
                capi.Render.RenderRectangle(barX, config.BarTopMargin, 51, barWidth * Math.Clamp(BarProgress, 0, 1), config.BarHeight, BackgroundColor(BarAlpha, 0x4CAF50));
            }

            // Newer drops stack below older ones and all float upwards with age.
            float y = config.BarTopMargin + config.BarHeight + config.BarGap + config.TextSpawnBelowBar;
            foreach (var drop in Drops)
            {
                if (drop.TextureDirty || drop.Texture == null)
                {
                    var font = CairoFont.WhiteSmallText().WithFontSize(config.FontSize);
                    var tex = drop.Texture;
                    // "0.#" prints at most one decimal, so 12 shows as "+12" and 3.5 as "+3.5".
                    capi.Gui.TextTexture.GenOrUpdateTextTexture($"+{drop.XpAmount:0.#} {drop.SkillName}", font, ref tex);
                    drop.Texture = tex;
                    drop.TextureDirty = false;
                }
                float dropY = y - (float)(drop.Age * config.FloatSpeed);
                // A fully faded drop is not drawn but still reserves its height below, so later
                // drops do not jump up.
                if (drop.GetAlpha(config.DropLifetime, config.FadeStartPct) > 0)
                    capi.Render.Render2DLoadedTexture(drop.Texture, barX, dropY);
                y += drop.Texture.Height + config.DropSpacing;
            }
        }

        /// <summary>
        /// Puts the alpha in the top byte over the given RGB. Example: alpha 1 and BackgroundAlpha
        /// 0.5 give 127, that is 0x7F000000 for black.
        /// </summary>
        private int BackgroundColor(float alpha, int rgb = 0)
            => ((int)(alpha * config.BackgroundAlpha * 255) & 0xff) << 24 | rgb;

        public void Dispose()
        {
            foreach (var drop in Drops) drop.Dispose();
            Drops.Clear();
        }
    }
}
