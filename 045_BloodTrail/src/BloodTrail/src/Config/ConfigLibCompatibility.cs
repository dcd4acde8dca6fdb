/*
 * Adds two custom editors to ConfigLib, one for the server settings and one for the client
 * settings, each drawn whenever ConfigLib renders it. Each editor first handles the Save, Restore
 * and Defaults buttons against the static settings object on Core. It then draws ImGui widgets
 * that write edited values straight back into that same object, so edits take effect in memory at
 * once and reach the file only on Save. The widget helpers label each field with localized text
 * and a hidden unique ID, attach a localized hint, and clamp numeric input to a minimum.
 */
using System.Numerics;
using ConfigLib;
using ImGuiNET;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace BloodTrail.src.Config;

public class ConfigLibCompatibility
{
    /// <summary>
    /// Language keys are built by appending the property name, e.g. "BloodSpread" looks up
    /// "bloodtrail:Config.Setting.BloodSpread" for the label and
    /// "bloodtrail:Config.Hint.BloodSpread" for the tooltip.
    /// </summary>
    private const string settingPrefix = "bloodtrail:Config.Setting.";
    private const string hintPrefix = "bloodtrail:Config.Hint.";
    public ConfigLibCompatibility(ICoreAPI api)
    {
        // ConfigLib calls each callback with its editor id and the button state; api is captured
        // so the callbacks can read and write files later.
        api.ModLoader.GetModSystem<ConfigLibModSystem>().RegisterCustomConfig(Lang.Get("bloodtrail:bloodtrail-server"), (id, buttons) => EditConfigServer(id, buttons, api));
        api.ModLoader.GetModSystem<ConfigLibModSystem>().RegisterCustomConfig(Lang.Get("bloodtrail:bloodtrail-client"), (id, buttons) => EditConfigClient(id, buttons, api));
    }
    private void EditConfigServer(string id, ControlButtons buttons, ICoreAPI api)
    {
        // Save is handled before Restore and Defaults, so it writes the values that were on
        // screen; if several buttons are set at once, Defaults is applied last and wins.
        if (buttons.Save)
        {
            ModConfig.WriteConfig<ConfigServer>(api, Core.ConfigServerName, Core.ConfigServer);
        }

        if (buttons.Restore)
        {
            // Restore goes through ReadConfig, which also rewrites the file, or falls back to
            // defaults in memory if the file cannot be read.
            Core.ConfigServer = ModConfig.ReadConfig<ConfigServer>(api, Core.ConfigServerName);
        }

        if (buttons.Defaults)
        {
            // A fresh instance with no previous config carries the property initializer defaults;
            // nothing is written to disk until Save.
            Core.ConfigServer = new ConfigServer(api);
        }

        // StartPre fills the server settings only on the server side, so on a side where it was
        // never loaded this draws nothing until Restore or Defaults supplies an object.
        if (Core.ConfigServer != null)
        {
            BuildSettingsServer(Core.ConfigServer, id);
        }
    }
    private void EditConfigClient(string id, ControlButtons buttons, ICoreAPI api)
    {
        if (buttons.Save)
        {
            ModConfig.WriteConfig<ConfigClient>(api, Core.ConfigClientName, Core.ConfigClient);
        }

        if (buttons.Restore)
        {
            Core.ConfigClient = ModConfig.ReadConfig<ConfigClient>(api, Core.ConfigClientName);
        }

        if (buttons.Defaults)
        {
            Core.ConfigClient = new ConfigClient(api);
        }

        if (Core.ConfigClient != null)
        {
            BuildSettingsClient(Core.ConfigClient, id);
        }
    }

    private void BuildSettingsServer(ConfigServer config, string id)
    {
        ImGui.Indent();
        // BleedingDuration is floored at 1 second. BleedingChance is floored at 0 here, and its
        // property setter also clamps it to 0–100.
        config.BleedingDuration = OnInputInt(id, config.BleedingDuration, "BleedingDuration", 1);
        config.CausedByPlayer = OnCheckBox(id, config.CausedByPlayer, "CausedByPlayer");
        config.DamageThreshold = OnInputFloat(id, config.DamageThreshold, "DamageThreshold", 0);
        config.BleedingChance = OnInputInt(id, config.BleedingChance, "BleedingChance", 0);
        ImGui.Unindent();
        // CollapsingHeader returns true only while the section is expanded, so these fields are
        // drawn only then; their values are kept either way.
        if (ImGui.CollapsingHeader(Lang.Get($"{settingPrefix}Tab.DOT")))
        {
            ImGui.Indent();
            config.BleedDamageEnabled = OnCheckBox(id, config.BleedDamageEnabled, "BleedDamageEnabled");
            // Floored at 0.1 so the damage interval that GlobalBleedTick subtracts from its
            // accumulator stays positive.
            config.BleedDamageTick = OnInputFloat(id, config.BleedDamageTick, "BleedDamageTick", 0.1f);
            config.BleedDamage = OnInputFloat(id, config.BleedDamage, "BleedDamage", 0f);
            ImGui.Unindent();
        }
    }

    private void BuildSettingsClient(ConfigClient config, string id)
    {
        ImGui.Indent();
        // BleedEffect sits outside every header, so it is always visible.
        config.BleedEffect = OnCheckBox(id, config.BleedEffect, "BleedEffect");
        ImGui.Unindent();

        if (ImGui.CollapsingHeader(Lang.Get($"{settingPrefix}Tab.Duration")))
        {
            ImGui.Indent();
            config.BleedTickInMS = OnInputInt(id, config.BleedTickInMS, "BleedTickInMS", 0);
            config.BloodDuration = OnInputFloat(id, config.BloodDuration, "BloodDuration", 0f);
            config.BleedDurationAfterDeath = OnInputFloat(id, config.BleedDurationAfterDeath, "BleedDurationAfterDeath", 0f);
            config.BloodDurationUnderRain = OnInputFloat(id, config.BloodDurationUnderRain, "BloodDurationUnderRain", 0f);
            ImGui.Unindent();
        }
        if (ImGui.CollapsingHeader(Lang.Get($"{settingPrefix}Tab.Amount")))
        {
            ImGui.Indent();
            config.MinBloodParticlesAmount = OnInputInt(id, config.MinBloodParticlesAmount, "MinBloodParticlesAmount", 0);
            config.MinBloodParticleAmountRunning = OnInputInt(id, config.MinBloodParticleAmountRunning, "MinBloodParticleAmountRunning", 0);
            config.MaxBloodParticlesAmount = OnInputInt(id, config.MaxBloodParticlesAmount, "MaxBloodParticlesAmount", 0);
            config.MaxBloodParticlesAmountRunning = OnInputInt(id, config.MaxBloodParticlesAmountRunning, "MaxBloodParticlesAmountRunning", 0);
            ImGui.Unindent();
        }
        if (ImGui.CollapsingHeader(Lang.Get($"{settingPrefix}Tab.Size")))
        {
            ImGui.Indent();
            config.MinBloodParticlesSize = OnInputFloat(id, config.MinBloodParticlesSize, "MinBloodParticlesSize", 0f);
            config.MaxBloodParticlesSize = OnInputFloat(id, config.MaxBloodParticlesSize, "MaxBloodParticlesSize", 0f);
            config.MaxBloodParticlesSizeRunning = OnInputFloat(id, config.MaxBloodParticlesSizeRunning, "MaxBloodParticlesSizeRunning", 0f);
            ImGui.Unindent();
        }
        if (ImGui.CollapsingHeader(Lang.Get($"{settingPrefix}Tab.Extra")))
        {
            ImGui.Indent();
            config.BloodSpread = OnInputFloat(id, config.BloodSpread, "BloodSpread", 0f);

            config.DisappearInWater = OnCheckBox(id, config.DisappearInWater, "DisappearInWater");
            config.AffectedByRain = OnCheckBox(id, config.AffectedByRain, "AffectedByRain");
            config.AffectedByRunning = OnCheckBox(id, config.AffectedByRunning, "AffectedByRunning");

            config.ConfettiBlood = OnCheckBox(id, config.ConfettiBlood, "ConfettiBlood");
            config.RainbowBlood = OnCheckBox(id, config.RainbowBlood, "RainbowBlood");

            // ColorPicker4 edits all four vector components in place; no minimum clamp applies
            // here.
            config.BloodParticlesColor = OnColorPicker(id, config.BloodParticlesColor, "BloodParticlesColor");
            ImGui.Unindent();
        }
    }

    private bool OnCheckBox(string id, bool value, string name)
    {
        bool newValue = value;
        // ImGui shows only the text before "##" and uses the whole string as the widget ID, so
        // adding name and id keeps IDs distinct across both editors even when labels match.
        ImGui.Checkbox(Lang.Get(settingPrefix + name) + $"##{name}-{id}", ref newValue);
        // SetItemTooltip attaches to the most recently drawn widget, so it must directly follow
        // the widget it describes.
        ImGui.SetItemTooltip(Lang.Get(hintPrefix + name));
        return newValue;
    }

    private int OnInputInt(string id, int value, string name, int minValue = 0)
    {
        int newValue = value;
        // Plus and minus buttons change the value by 1, or by 10 as the fast step.
        ImGui.InputInt(Lang.Get(settingPrefix + name) + $"##{name}-{id}", ref newValue, 1, 10);
        ImGui.SetItemTooltip(Lang.Get(hintPrefix + name));
        // Clamps rather than rejects, e.g. typing -5 with minValue 0 returns 0.
        return (newValue < minValue) ? minValue : newValue;
    }
    private float OnInputFloat(string id, float value, string name, float minValue = 0f)
    {
        float newValue = value;
        // Steps are 0.01 and 1 for the fast step; the result is clamped the same way as integers.
        ImGui.InputFloat(Lang.Get(settingPrefix + name) + $"##{name}-{id}", ref newValue, 0.01f, 1f);
        ImGui.SetItemTooltip(Lang.Get(hintPrefix + name));
        return (newValue < minValue) ? minValue : newValue;
    }
    private Vector4 OnColorPicker(string id, Vector4 value, string name)
    {
        Vector4 newValue = value;
        ImGui.ColorPicker4(Lang.Get(settingPrefix + name) + $"##{name}-{id}", ref newValue);
        ImGui.SetItemTooltip(Lang.Get(hintPrefix + name));
        return newValue;
    }

}
