/*
 * Loads, sanitises and publishes the suit settings kept in "hazmatsuitconfig.json".
 * ReadConfigServer loads the file and rewrites it through GenerateConfig: defaults when the file
 * is missing or unreadable, otherwise the loaded values rounded and clamped into fixed ranges. It
 * then loads the file again and hands the result to ReadConfig. ReadConfig makes that object
 * HazmatSuitConfig.Current and copies each value, rounded, into World.Config under the keys the
 * armor patches read with GetFloat, such as "HazmatSuitWalkSpeed". Both GenerateConfig overloads
 * also set Current, which ReadConfig then replaces with the reloaded object.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace HazmatSuit.Utility
{
    class ModConfig
    {
        /// <summary>
        /// Holds the last loaded config, which is null if loading returned nothing.
        /// </summary>
        public Config.HazmatSuitConfig? HSConfig { get; set; }

        public void ReadConfig(ICoreAPI api,Config.HazmatSuitConfig updatedConfig)
        {
            // A null argument yields an in-memory default config, which is not written to disk
            // here.
            if (updatedConfig == null)
            {
                updatedConfig = new Config.HazmatSuitConfig();
            }
            Config.HazmatSuitConfig.Current = updatedConfig;

            

            // Durabilities are rounded to whole numbers and the factors below to two decimals, so
            // for example 812.6 is published as 813.
            float tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitheadDurability, 0);
            api.World.Config.SetFloat("HazmatSuitheadDurability", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitbodyDurability, 0);
            api.World.Config.SetFloat("HazmatSuitbodyDurability", tempVarRounding);

            tempVarRounding= (float)Math.Round(updatedConfig.HazmatSuitlegsDurability, 0);
            api.World.Config.SetFloat("HazmatSuitlegsDurability", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.EnhancedSuitheadDurability, 0);
            api.World.Config.SetFloat("EnhancedSuitheadDurability", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.EnhancedSuitbodyDurability, 0);
            api.World.Config.SetFloat("EnhancedSuitbodyDurability", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.EnhancedSuitlegsDurability, 0);
            api.World.Config.SetFloat("EnhancedSuitlegsDurability", tempVarRounding);


            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitRelativeProtection, 2);
            api.World.Config.SetFloat("HazmatSuitRelativeProtection", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitFlatDamageReduction, 2);
            api.World.Config.SetFloat("HazmatSuitFlatDamageReduction", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitHEADRelativeProtection, 2);
            api.World.Config.SetFloat("HazmatSuitHEADRelativeProtection", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitHEADFlatDamageReduction, 2);
            api.World.Config.SetFloat("HazmatSuitHEADFlatDamageReduction", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.EnhancedSuitRelativeProtection, 2);
            api.World.Config.SetFloat("EnhancedSuitRelativeProtection", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.EnhancedSuitFlatDamageReduction, 2);
            api.World.Config.SetFloat("EnhancedSuitFlatDamageReduction", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.EnhancedSuitHEADRelativeProtection, 2);
            api.World.Config.SetFloat("EnhancedSuitHEADRelativeProtection", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.EnhancedSuitHEADFlatDamageReduction, 2);
            api.World.Config.SetFloat("EnhancedSuitHEADFlatDamageReduction", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatRangedWeaponAccuracy, 2);
            api.World.Config.SetFloat("HazmatRangedWeaponAccuracy", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitRangedWeaponSpeed, 2);
            api.World.Config.SetFloat("HazmatSuitRangedWeaponSpeed", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitWalkSpeed, 2);
            api.World.Config.SetFloat("HazmatSuitWalkSpeed", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitHealingEffectivness, 2);
            api.World.Config.SetFloat("HazmatSuitHealingEffectivness", tempVarRounding);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitHungerRate, 2);
            api.World.Config.SetFloat("HazmatSuitHungerRate", tempVarRounding);

            // Charge capacities and light colour values are ints and are published without
            // rounding.
            api.World.Config.SetInt("HazmatSuitSetChargeCapacity", updatedConfig.HazmatSuitSetChargeCapacity);
            api.World.Config.SetInt("EnhancedSuitSetChargeCapacity", updatedConfig.EnhancedSuitSetChargeCapacity);

            tempVarRounding = (float)Math.Round(updatedConfig.HazmatSuitShortoutChance, 2);
            api.World.Config.SetFloat("HazmatSuitShortoutChance", tempVarRounding);

            api.World.Config.SetInt("HazmatSuitLightHsvHue", updatedConfig.HazmatSuitLightHsvHue);
            api.World.Config.SetInt("HazmatSuitLightHsvSaturation", updatedConfig.HazmatSuitLightHsvSaturation);
        }


        void GenerateConfig(ICoreAPI api, Config.HazmatSuitConfig? previousConfig)
        {
            Config.HazmatSuitConfig config;
            // Starts from a config built from the loaded values, then forces each value into its
            // range. For example, a walk speed of -1.5 becomes -0.99, and a head durability of
            // 650.4 rounds to 650 and is clamped up to 700.
            config = new Config.HazmatSuitConfig(previousConfig);
            config.HazmatSuitheadDurability = (float)Math.Clamp(Math.Round(config.HazmatSuitheadDurability, 0), 700, 1000);
            config.HazmatSuitbodyDurability = (float)Math.Clamp(Math.Round(config.HazmatSuitbodyDurability, 0), 2400, 3000);
            config.HazmatSuitlegsDurability = (float)Math.Clamp(Math.Round(config.HazmatSuitlegsDurability, 0), 1500, 2000);
            config.EnhancedSuitheadDurability = (float)Math.Clamp(Math.Round(config.EnhancedSuitheadDurability, 0), 900, 1500);
            config.EnhancedSuitbodyDurability = (float)Math.Clamp(Math.Round(config.EnhancedSuitbodyDurability, 0), 2600, 3500);
            config.EnhancedSuitlegsDurability = (float)Math.Clamp(Math.Round(config.EnhancedSuitlegsDurability, 0), 1700, 2500);
            // Protection factors stay between 0.01 and 0.99 and flat reductions between 0.01 and
            // 2, so none of them can be zero.
            config.HazmatSuitRelativeProtection = (float)Math.Clamp(Math.Round(config.HazmatSuitRelativeProtection, 2), 0.01, 0.99);
            config.HazmatSuitFlatDamageReduction = (float)Math.Clamp(Math.Round(config.HazmatSuitFlatDamageReduction, 2), 0.01, 2);
            config.HazmatSuitHEADRelativeProtection = (float)Math.Clamp(Math.Round(config.HazmatSuitHEADRelativeProtection, 2), 0.01, 0.99);
            config.HazmatSuitHEADFlatDamageReduction= (float)Math.Clamp(Math.Round(config.HazmatSuitHEADFlatDamageReduction, 2), 0.01, 2);
            config.EnhancedSuitRelativeProtection = (float)Math.Clamp(Math.Round(config.EnhancedSuitRelativeProtection, 2), 0.01, 0.99);
            config.EnhancedSuitFlatDamageReduction = (float)Math.Clamp(Math.Round(config.EnhancedSuitFlatDamageReduction, 2), 0.01, 2);
            config.EnhancedSuitHEADRelativeProtection = (float)Math.Clamp(Math.Round(config.EnhancedSuitHEADRelativeProtection, 2), 0.01, 0.99);
            config.EnhancedSuitHEADFlatDamageReduction = (float)Math.Clamp(Math.Round(config.EnhancedSuitHEADFlatDamageReduction, 2), 0.01, 2);
            // Stat modifiers may be negative or positive but stay within ±0.99, so the walk speed
            // multiplier 1 plus this value stays above zero, at least 0.01.
            config.HazmatRangedWeaponAccuracy = (float)Math.Clamp(Math.Round(config.HazmatRangedWeaponAccuracy, 2), -0.99, 0.99);
            config.HazmatSuitRangedWeaponSpeed = (float)Math.Clamp(Math.Round(config.HazmatSuitRangedWeaponSpeed, 2), -0.99, 0.99);
            config.HazmatSuitWalkSpeed = (float)Math.Clamp(Math.Round(config.HazmatSuitWalkSpeed, 2), -0.99, 0.99);
            config.HazmatSuitHealingEffectivness = (float)Math.Clamp(Math.Round(config.HazmatSuitHealingEffectivness, 2), -0.99, 0.99);
            config.HazmatSuitHungerRate = (float)Math.Clamp(Math.Round(config.HazmatSuitHungerRate, 2), -0.99, 0.99);
            config.HazmatSuitShortoutChance = (float)Math.Clamp(Math.Round(config.HazmatSuitShortoutChance, 2), 0.01, 0.99);
            config.HazmatSuitLightHsvHue = Math.Clamp(config.HazmatSuitLightHsvHue, 0, 54);
            config.HazmatSuitLightHsvSaturation = Math.Clamp(config.HazmatSuitLightHsvSaturation, 2, 7);
            // Overwrites the file with the sanitised values, so out-of-range edits are corrected
            // on disk as well.
            api.StoreModConfig(config, "hazmatsuitconfig.json");
            Config.HazmatSuitConfig.Current = config;
        }

        void GenerateConfig(ICoreAPI api)
        {
            Config.HazmatSuitConfig config;

            config = new Config.HazmatSuitConfig();

            // Writes plain defaults over whatever file is there, including one that failed to
            // parse.
            api.StoreModConfig(config, "hazmatsuitconfig.json");
            Config.HazmatSuitConfig.Current = config;
        }

        public void ReadConfigServer(ICoreServerAPI api)
        {
            try
            {
                // A null result means there was nothing to load, which leads to a fresh default
                // file.
                HSConfig = LoadConfig(api);
                if (HSConfig == null)
                {
                    GenerateConfig(api);
                    HSConfig = LoadConfig(api);
                }
                else
                {
                    GenerateConfig(api, HSConfig);
                    // Reloading after the write makes HSConfig match exactly what is now on disk.
                    HSConfig = LoadConfig(api);
                }
            }
            catch
            {
                GenerateConfig(api);
                HSConfig = LoadConfig(api);
            }
            // Runs on every path and publishes whatever HSConfig ended up as.
            ReadConfig(api, this.HSConfig);
        }



        Config.HazmatSuitConfig LoadConfig(ICoreAPI api)
        {
            // Deserialises the JSON file from the mod config folder into a HazmatSuitConfig.
            return api.LoadModConfig<Config.HazmatSuitConfig>("hazmatsuitconfig.json");
        }
    }
}
