/*
 * Tracks how much of a "kingsessence" liquid a player drinks and turns the running total into
 * timed stat buffs, then debuffs or death. When saturation arrives and the held item's first
 * content is that liquid, a container-limited amount is added to the watched attribute "kzkelt",
 * and buffs plus the "kzkelttm" timer are set for the new total's tier. About once per second
 * OnKingsEssenceDrunk counts "kzkelttm" and "kzkeltdebuff" down and, once the buff timer is zero,
 * turns the total into a debuff tier and clears it. All stat changes share the "khazaddum"
 * modifier key, so later values replace earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;

namespace khazaddum
{
    public class EntityBehaviorKhazaddum : EntityBehavior
    {
        ICoreClientAPI capi;
        /// <summary>
        /// Holds the server API only on the server; on the client the cast in Initialize leaves it
        /// null.
        /// </summary>
        ICoreServerAPI sapi;

        // Опрашиваем всё раз в секунды и считаем циклы
        float TickTime = 0.0f;
        /// <summary>
        /// Seconds gathered toward the 1 s, 10 s and 600 s periods in OnGameTick; each one goes
        /// back to zero when its period fires.
        /// </summary>
        float LongTickTime = 0.0f;
        float VeryLongTickTime = 0.0f;
        private bool initialized;

        private Dictionary<ItemStack, ContainerLiquidState> containerStates = new Dictionary<ItemStack, ContainerLiquidState>();
        /// <summary>
        /// Amount drunk per sip as a fraction of 100 units, matched by substring of the container
        /// code path; "default" is also the fallback.
        /// </summary>
        private Dictionary<string, float> containerConsumptionRates = new Dictionary<string, float>
        {
            { "bottle", 0.25f },
            { "default", 1.0f }
        };

        public EntityBehaviorKhazaddum(Entity entity) : base(entity)
        {
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            sapi = entity.Api as ICoreServerAPI;
            OnStartup();
        }

        private void OnStartup()
        {
        }

        private class ContainerLiquidState
        {
            public int PreviousLiquidAmount { get; set; }
            public string LiquidCode { get; set; }
            public string LiquidName { get; set; }
            public int MaxStackSize { get; set; }
            public float ConsumptionRate { get; set; }
        }

        private float GetContainerConsumptionRate(ItemStack containerStack)
        {
            if (containerStack == null) return containerConsumptionRates["default"];

            string containerCode = containerStack.Collectible?.Code?.Path;
            if (string.IsNullOrEmpty(containerCode)) return containerConsumptionRates["default"];

            // The first key found in the path wins, so a path containing "bottle" gives 0.25, and
            // a path containing none of the keys falls back to 1.0.
            foreach (var rate in containerConsumptionRates)
            {
                if (containerCode.Contains(rate.Key))
                {
                    return rate.Value;
                }
            }

            return containerConsumptionRates["default"];
        }

        public virtual ItemStack[] GetContents(IWorldAccessor world, ItemStack itemstack)
        {
            // A null stack or a missing "contents" tree gives an empty array, never null.
            if (itemstack == null) return new ItemStack[0];

            ITreeAttribute tree = itemstack.Attributes.GetTreeAttribute("contents");
            if (tree == null) return new ItemStack[0];

            // The array is sized by entry count and each entry is placed by its numeric key, so
            // keys "0" and "2" give a length of 2 with "2" dropped; keys that are not numbers are
            // skipped and unfilled slots stay null.
            ItemStack[] contents = new ItemStack[tree.Count];
            foreach (var entry in tree)
            {
                ItemStack itemStack = (entry.Value as ItemstackAttribute)?.value;
                if (itemStack != null)
                {
                    // Resolving sets the stack's Collectible, which ApplyLiquidEffects reads for
                    // the liquid code.
                    itemStack.ResolveBlockOrItem(world);
                }
                if (int.TryParse(entry.Key, out int slotIndex) && slotIndex < contents.Length)
                {
                    contents[slotIndex] = itemStack;
                }
            }
            return contents;
        }

        public override void OnEntityReceiveSaturation(float saturation, EnumFoodCategory foodCat = EnumFoodCategory.Vegetable, float saturationLossDelay = 10f, float nutritionGainMultiplier = 1f)
        {
            // Runs only for players and only when saturation is positive; the base behaviour is
            // called in every case.
            if (entity is EntityPlayer player && saturation > 0)
            {
                // The consumed item is read from the player's active hotbar slot, since the
                // callback gets only saturation values.
                ItemStack holdingStack = player.Player?.InventoryManager?.ActiveHotbarSlot?.Itemstack;
                if (holdingStack != null)
                {
                    ItemStack[] contents = GetContents(entity.World, holdingStack);
                    // A filled first slot means a liquid container; any other held item, including
                    // an empty container, goes down the regular-food path.
                    if (contents != null && contents.Length > 0 && contents[0] != null)
                    {
                        ItemStack liquidStack = contents[0];
                        ProcessContainerLiquidConsumption(player, holdingStack, liquidStack);
                    }
                    else
                    {
                        ProcessRegularFood(player, holdingStack);
                    }
                }
            }
            base.OnEntityReceiveSaturation(saturation, foodCat, saturationLossDelay, nutritionGainMultiplier);
        }

        private void ProcessContainerLiquidConsumption(EntityPlayer player, ItemStack containerStack, ItemStack liquidStack)
        {
            int liquidAmount = liquidStack.StackSize;

            float consumptionRate = GetContainerConsumptionRate(containerStack);

            // Добавляем округление
            int consumedAmount = (int)(consumptionRate * 100);

            // The amount is the rate times 100, truncated, but never more than the liquid present:
            // a bottle holding 60 units counts 25, while a default container holding 60 counts 60.
            // The container's contents are not changed here.
            if (consumedAmount < liquidAmount)
            {
                ApplyLiquidEffects(player, liquidStack, consumedAmount);
            }
            else
            {
                ApplyLiquidEffects(player, liquidStack, liquidAmount);
            }
        }

        private void ProcessRegularFood(EntityPlayer player, ItemStack foodStack)
        {
            if (foodStack == null) return;

            var collectible = foodStack.Collectible;
            if (collectible?.Code != null)
            {
                string foodCode = collectible.Code.Path;
                string foodName = foodStack.GetName();
                int foodAmount = foodStack.StackSize;

                // Logs the held item's name, stack size and code before passing them on.
                sapi.Logger.Debug($"Игрок {player.GetName()} съел: {foodName} x{foodAmount} код:{foodCode}");

                ProcessFoodConsumption(player, foodCode, foodName, foodAmount);
            }
        }

        private void ApplyLiquidEffects(EntityPlayer player, ItemStack liquidStack, int consumedAmount)
        {
            string liquidCode = liquidStack.Collectible?.Code?.Path;

            // Only an exact code path of "kingsessence" counts; other liquids leave the total
            // untouched.
            if (liquidCode == "kingsessence")
            {
                int kzke = entity.WatchedAttributes.GetInt("kzkelt", 0);
                kzke += consumedAmount;
                entity.WatchedAttributes.SetInt("kzkelt", kzke);
                // The total keeps growing across drinks until OnKingsEssenceDrunk clears it, so
                // the tier comes from the sum: drinking 100 twice from a default container sets
                // the 100 tier, then the 200 tier with its 120-tick timer.
                KingsEssenceDrunkBaf(kzke);
            }
        }

        private void OnKingsEssenceDrunk()
        {
            // The buff timer value read here, before it is lowered, also gates the debuff check
            // below.
            int tmptoxkepl = entity.WatchedAttributes.GetInt("kzkelttm", 0);
            if (tmptoxkepl > 0)
            {
                entity.WatchedAttributes.SetInt("kzkelttm", tmptoxkepl - 1);
                // The buff ends on the tick its timer reaches zero, which resets every stat under
                // the mod key.
                if (tmptoxkepl - 1 == 0)
                {
                    RemoveAllDebuffs();
                }
            }

            int attbufftime = entity.WatchedAttributes.GetInt("kzkeltdebuff", 0);
            if (attbufftime > 0)
            {
                entity.WatchedAttributes.SetInt("kzkeltdebuff", attbufftime - 1);
                if (attbufftime - 1 == 0 && tmptoxkepl <= 1)
                {
                    // When the debuff timer runs out and no buff timer is still running, every
                    // stat under this mod's key is reset, including the debuff values.
                    RemoveAllDebuffs();
                }
            }

            // Uses the value read at the start, so the total is judged one tick after the buff
            // timer reaches zero and on every later tick while it stays there. For example, a
            // timer of 1 becomes 0 on this tick and the buffs are removed; the next tick converts
            // the total.
            if (tmptoxkepl == 0)
            {
                int toxpl = entity.WatchedAttributes.GetInt("kzkelt", 0);
                // Each tier sets the debuff timer from GetDebuffDuration and clears the total, so
                // one total triggers one debuff; a total under 10 is left to keep growing.
                if (toxpl >= 1000)
                {
                    entity.WatchedAttributes.SetInt("kzkeltdebuff", GetDebuffDuration(toxpl));
                    // The top tier kills the entity instead of lowering stats, and the total is
                    // cleared after the death call.
                    entity.Die();
                    entity.WatchedAttributes.SetInt("kzkelt", 0);
                }
                else if (toxpl >= 500)
                {
                    entity.WatchedAttributes.SetInt("kzkeltdebuff", GetDebuffDuration(toxpl));
                    // Debuff values use the same key as the buffs, so they replace any buff values
                    // still set; RemoveAllDebuffs later zeroes both.
                    entity.Stats.Set("walkspeed", "khazaddum", -0.9f, true);
                    entity.Stats.Set("hungerrate", "khazaddum", 3f, true);
                    entity.Stats.Set("meleeWeaponsDamage", "khazaddum", -0.9f, true);
                    entity.Stats.Set("rangedWeaponsDamage", "khazaddum", -0.9f, true);
                    entity.Stats.Set("rangedWeaponsAcc", "khazaddum", -0.9f, true);
                    entity.Stats.Set("rangedWeaponsSpeed", "khazaddum", -0.9f, true);
                    entity.Stats.Set("maxhealthExtraPoints", "khazaddum", -5f, true);
                    entity.WatchedAttributes.SetInt("kzkelt", 0);
                }
                else if (toxpl >= 200)
                {
                    entity.WatchedAttributes.SetInt("kzkeltdebuff", GetDebuffDuration(toxpl));
                    entity.Stats.Set("walkspeed", "khazaddum", -0.5f, true);
                    entity.Stats.Set("hungerrate", "khazaddum", 1f, true);
                    entity.Stats.Set("meleeWeaponsDamage", "khazaddum", -0.2f, true);
                    entity.Stats.Set("rangedWeaponsDamage", "khazaddum", -0.2f, true);
                    entity.Stats.Set("rangedWeaponsAcc", "khazaddum", -0.2f, true);
                    entity.Stats.Set("rangedWeaponsSpeed", "khazaddum", -0.2f, true);
                    entity.Stats.Set("maxhealthExtraPoints", "khazaddum", -5f, true);
                    entity.WatchedAttributes.SetInt("kzkelt", 0);
                }
                else if (toxpl >= 100)
                {
                    entity.WatchedAttributes.SetInt("kzkeltdebuff", GetDebuffDuration(toxpl));
                    // This tier changes only walk speed and hunger rate; other stats keep whatever
                    // value they already hold under the key.
                    entity.Stats.Set("walkspeed", "khazaddum", -0.1f, true);
                    entity.Stats.Set("hungerrate", "khazaddum", 0.5f, true);
                    entity.WatchedAttributes.SetInt("kzkelt", 0);
                }
                else if (toxpl >= 10)
                {
                    // The lowest tier only starts a 2-tick debuff timer and clears the total; no
                    // stat is changed.
                    entity.WatchedAttributes.SetInt("kzkeltdebuff", GetDebuffDuration(toxpl));
                    entity.WatchedAttributes.SetInt("kzkelt", 0);
                }

            }
        }

        /// <summary>
        /// Sets all eighteen stats that buffs or debuffs touch back to 0 under this mod's key,
        /// ending buffs and debuffs alike.
        /// </summary>
        private void RemoveAllDebuffs()
        {
            entity.Stats.Set("walkspeed", "khazaddum", 0f, true);
            entity.Stats.Set("meleeWeaponsDamage", "khazaddum", 0f, true);
            entity.Stats.Set("rangedWeaponsDamage", "khazaddum", 0f, true);
            entity.Stats.Set("rangedWeaponsAcc", "khazaddum", 0f, true);
            entity.Stats.Set("rangedWeaponsSpeed", "khazaddum", 0f, true);
            entity.Stats.Set("miningSpeedMul", "khazaddum", 0f, true);
            entity.Stats.Set("maxhealthExtraPoints", "khazaddum", 0f, true);
            entity.Stats.Set("healingeffectivness", "khazaddum", 0f, true);
            entity.Stats.Set("hungerrate", "khazaddum", 0f, true);
            entity.Stats.Set("animalLootDropRate", "khazaddum", 0f, true);
            entity.Stats.Set("animalHarvestingTime", "khazaddum", 0f, true);
            entity.Stats.Set("animalSeekingRange", "khazaddum", 0f, true);
            entity.Stats.Set("forageDropRate", "khazaddum", 0f, true);
            entity.Stats.Set("oreDropRate", "khazaddum", 0f, true);
            entity.Stats.Set("rustyGearDropRate", "khazaddum", 0f, true);
            entity.Stats.Set("wildCropDropRate", "khazaddum", 0f, true);
            entity.Stats.Set("wholeVesselLootChance", "khazaddum", 0f, true);
            entity.Stats.Set("mechanicalsDamage", "khazaddum", 0f, true);
        }

        /// <summary>
        /// Gives the debuff length in ticks for a total: 250 falls in the 200 tier and gives 30,
        /// and anything below 10 gives 0. The tier limits match those in OnKingsEssenceDrunk.
        /// </summary>
        private int GetDebuffDuration(int toxLevel)
        {
            if (toxLevel >= 1000) return 10;
            if (toxLevel >= 500) return 60;
            if (toxLevel >= 200) return 30;
            if (toxLevel >= 100) return 10;
            if (toxLevel >= 10) return 2;
            return 0;
        }

        /// <summary>
        /// Picks the highest tier the total reaches and sets the buff timer and all eighteen stats
        /// for it; a total below 10 sets nothing. Timers run 60, 130, 120, 60 and 5 ticks from the
        /// top tier down.
        /// </summary>
        private void KingsEssenceDrunkBaf(int toxpl)
        {
            if (toxpl >= 1000)
            {
                // Because the total only grows between clears, a later drink can move into a
                // higher tier, overwriting the values and restarting the timer with that tier's
                // length.
                entity.WatchedAttributes.SetInt("kzkelttm", 60);
                entity.Stats.Set("walkspeed", "khazaddum", 1f, true);
                entity.Stats.Set("meleeWeaponsDamage", "khazaddum", 2f, true);
                entity.Stats.Set("rangedWeaponsDamage", "khazaddum", 1f, true);
                entity.Stats.Set("rangedWeaponsAcc", "khazaddum", 10f, true);
                entity.Stats.Set("rangedWeaponsSpeed", "khazaddum", 2f, true);
                entity.Stats.Set("miningSpeedMul", "khazaddum", 10f, true);
                entity.Stats.Set("maxhealthExtraPoints", "khazaddum", 20f, true);
                entity.Stats.Set("healingeffectivness", "khazaddum", 1f, true);
                entity.Stats.Set("hungerrate", "khazaddum", -2f, true);
                entity.Stats.Set("animalLootDropRate", "khazaddum", 3f, true);
                entity.Stats.Set("animalHarvestingTime", "khazaddum", -1f, true);
                entity.Stats.Set("animalSeekingRange", "khazaddum", -1f, true);
                entity.Stats.Set("forageDropRate", "khazaddum", 5f, true);
                entity.Stats.Set("oreDropRate", "khazaddum", 10f, true);
                entity.Stats.Set("rustyGearDropRate", "khazaddum", 1f, true);
                entity.Stats.Set("wildCropDropRate", "khazaddum", 1f, true);
                entity.Stats.Set("wholeVesselLootChance", "khazaddum", 1f, true);
                entity.Stats.Set("mechanicalsDamage", "khazaddum", 1f, true);
            }
            else if (toxpl >= 500)
            {
                entity.WatchedAttributes.SetInt("kzkelttm", 130);
                entity.Stats.Set("walkspeed", "khazaddum", 0.4f, true);
                entity.Stats.Set("meleeWeaponsDamage", "khazaddum", 0.5f, true);
                entity.Stats.Set("rangedWeaponsDamage", "khazaddum", 1f, true);
                entity.Stats.Set("rangedWeaponsAcc", "khazaddum", 1f, true);
                entity.Stats.Set("rangedWeaponsSpeed", "khazaddum", 0.7f, true);
                entity.Stats.Set("miningSpeedMul", "khazaddum", 1f, true);
                entity.Stats.Set("maxhealthExtraPoints", "khazaddum", 15f, true);
                entity.Stats.Set("healingeffectivness", "khazaddum", 1f, true);
                entity.Stats.Set("hungerrate", "khazaddum", -2f, true);
                entity.Stats.Set("animalLootDropRate", "khazaddum", 1f, true);
                entity.Stats.Set("animalHarvestingTime", "khazaddum", -1f, true);
                entity.Stats.Set("animalSeekingRange", "khazaddum", -1f, true);
                entity.Stats.Set("forageDropRate", "khazaddum", 0.9f, true);
                entity.Stats.Set("oreDropRate", "khazaddum", 1f, true);
                entity.Stats.Set("rustyGearDropRate", "khazaddum", 0.2f, true);
                entity.Stats.Set("wildCropDropRate", "khazaddum", 0.9f, true);
                entity.Stats.Set("wholeVesselLootChance", "khazaddum", 0.9f, true);
                entity.Stats.Set("mechanicalsDamage", "khazaddum", 0.3f, true);
            }
            else if (toxpl >= 200)
            {
                entity.WatchedAttributes.SetInt("kzkelttm", 120);
                entity.Stats.Set("walkspeed", "khazaddum", 0.2f, true);
                entity.Stats.Set("meleeWeaponsDamage", "khazaddum", 0.2f, true);
                entity.Stats.Set("rangedWeaponsDamage", "khazaddum", 0.2f, true);
                entity.Stats.Set("rangedWeaponsAcc", "khazaddum", 0.2f, true);
                entity.Stats.Set("rangedWeaponsSpeed", "khazaddum", 0.2f, true);
                entity.Stats.Set("miningSpeedMul", "khazaddum", 0.3f, true);
                entity.Stats.Set("maxhealthExtraPoints", "khazaddum", 5f, true);
                entity.Stats.Set("healingeffectivness", "khazaddum", 0.5f, true);
                entity.Stats.Set("hungerrate", "khazaddum", -0.5f, true);
                entity.Stats.Set("animalLootDropRate", "khazaddum", 0.5f, true);
                entity.Stats.Set("animalHarvestingTime", "khazaddum", -0.5f, true);
                entity.Stats.Set("animalSeekingRange", "khazaddum", -0.9f, true);
                entity.Stats.Set("forageDropRate", "khazaddum", 0.3f, true);
                entity.Stats.Set("oreDropRate", "khazaddum", 0.2f, true);
                entity.Stats.Set("rustyGearDropRate", "khazaddum", 0.2f, true);
                entity.Stats.Set("wildCropDropRate", "khazaddum", 0.5f, true);
                entity.Stats.Set("wholeVesselLootChance", "khazaddum", 0.3f, true);
                entity.Stats.Set("mechanicalsDamage", "khazaddum", 0.1f, true);
            }
            else if (toxpl >= 100)
            {
                entity.WatchedAttributes.SetInt("kzkelttm", 60);
                entity.Stats.Set("walkspeed", "khazaddum", 0.1f, true);
                entity.Stats.Set("meleeWeaponsDamage", "khazaddum", 0.1f, true);
                entity.Stats.Set("rangedWeaponsDamage", "khazaddum", 0.1f, true);
                entity.Stats.Set("rangedWeaponsAcc", "khazaddum", 0.1f, true);
                entity.Stats.Set("rangedWeaponsSpeed", "khazaddum", 0.1f, true);
                entity.Stats.Set("miningSpeedMul", "khazaddum", 0.15f, true);
                entity.Stats.Set("maxhealthExtraPoints", "khazaddum", 3f, true);
                entity.Stats.Set("healingeffectivness", "khazaddum", 0.2f, true);
                entity.Stats.Set("hungerrate", "khazaddum", -0.2f, true);
                entity.Stats.Set("animalLootDropRate", "khazaddum", 0.3f, true);
                entity.Stats.Set("animalHarvestingTime", "khazaddum", -0.3f, true);
                entity.Stats.Set("animalSeekingRange", "khazaddum", -0.5f, true);
                entity.Stats.Set("forageDropRate", "khazaddum", 0.15f, true);
                entity.Stats.Set("oreDropRate", "khazaddum", 0.1f, true);
                entity.Stats.Set("rustyGearDropRate", "khazaddum", 0.1f, true);
                entity.Stats.Set("wildCropDropRate", "khazaddum", 0.5f, true);
                entity.Stats.Set("wholeVesselLootChance", "khazaddum", 0.15f, true);
                entity.Stats.Set("mechanicalsDamage", "khazaddum", 0.1f, true);
            }
            else if (toxpl >= 10)
            {
                entity.WatchedAttributes.SetInt("kzkelttm", 5);
                entity.Stats.Set("walkspeed", "khazaddum", 0.2f, true);
                entity.Stats.Set("meleeWeaponsDamage", "khazaddum", 0.2f, true);
                entity.Stats.Set("rangedWeaponsDamage", "khazaddum", 0.2f, true);
                entity.Stats.Set("rangedWeaponsAcc", "khazaddum", 0.2f, true);
                entity.Stats.Set("rangedWeaponsSpeed", "khazaddum", 0.2f, true);
                entity.Stats.Set("miningSpeedMul", "khazaddum", 0.3f, true);
                entity.Stats.Set("maxhealthExtraPoints", "khazaddum", 5f, true);
                entity.Stats.Set("healingeffectivness", "khazaddum", 0.5f, true);
                entity.Stats.Set("hungerrate", "khazaddum", -0.5f, true);
                entity.Stats.Set("animalLootDropRate", "khazaddum", 0.5f, true);
                entity.Stats.Set("animalHarvestingTime", "khazaddum", -0.5f, true);
                entity.Stats.Set("animalSeekingRange", "khazaddum", -1f, true);
                entity.Stats.Set("forageDropRate", "khazaddum", 0.3f, true);
                entity.Stats.Set("oreDropRate", "khazaddum", 0.2f, true);
                entity.Stats.Set("rustyGearDropRate", "khazaddum", 0.2f, true);
                entity.Stats.Set("wildCropDropRate", "khazaddum", 0.5f, true);
                entity.Stats.Set("wholeVesselLootChance", "khazaddum", 0.3f, true);
                entity.Stats.Set("mechanicalsDamage", "khazaddum", 0.1f, true);
            }
        }

        private void KillforEssence()
        {
        }

        public override void OnGameTick(float deltaTime)
        {
            base.OnGameTick(deltaTime);

            // Each accumulator is set to zero when it fires rather than reduced by its period, so
            // overshoot is dropped: frames of 0.3 s fire at 1.2 s and the extra 0.2 s is lost.
            TickTime += deltaTime;
            if (TickTime >= 1f)
            {
                // OnKingsEssenceDrunk runs from here, so both watched timers count down in these
                // roughly one-second steps.
                TikeTime();
                TickTime = 0f;
            }
            LongTickTime += deltaTime;
            if (LongTickTime >= 10f)
            {
                LongTikeTime();
                LongTickTime = 0f;
            }
            VeryLongTickTime += deltaTime;
            if (VeryLongTickTime >= 600f)
            {
                VeryLongTikeTime();
                VeryLongTickTime = 0f;
            }
        }

        private void KingsEssence()
        {
        }

        private void TikeTime()
        {
            OnKingsEssenceDrunk();
        }

        private void LongTikeTime()
        {
        }

        private void VeryLongTikeTime()
        {
        }

        public override string PropertyName()
        {
            // Behaviour code, the same string used as the stat modifier key throughout.
            return "khazaddum";
        }
        private void ProcessFoodConsumption(EntityPlayer player, string foodCode, string foodName, int amount)
        {
        }
    }
}
