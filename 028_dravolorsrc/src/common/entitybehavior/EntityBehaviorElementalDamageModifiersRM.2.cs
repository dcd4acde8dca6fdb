/*
 * Adds an entity's elemental weaknesses, resistances and strengths to its hover info text, and
 * rolls item drops when the entity dies. The info text is built only on the client, and only when
 * the viewing player's clairvoyance stat is high enough. It reads the static modifier tables on
 * ModSystemElementalDamageModifiers, keyed by the entity's code path. On death, drones, sentries,
 * ravagers and the listed forms killed by a player roll for crystallized memories, with thresholds
 * that double when the killer lacks the magic-unlocked flag. Any player kill also has a small
 * chance to drop a familiar item chosen through DravoLor.NamesForUnlockedPets.
 */
using dravolor.src.common.utils;

using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text;

using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Diagnostics;

using dravolor.src.system;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entities;

using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Newtonsoft.Json.Linq;

namespace dravolor.src.common.entitybehavior
{
    /// <summary>
    /// Keeps no per-entity state beyond two string constants, so every decision is made at call
    /// time from the entity's code path, the killer's watched attributes and the static modifier
    /// tables.
    /// </summary>
    public class EntityBehaviorElementalDamageModifiersRM : EntityBehavior
    {
        /// <summary>
        /// Key of a watched boolean on the killing player. When the attribute exists and is true,
        /// the drop thresholds use a multiplier of 1; otherwise they use 2.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        /// <summary>
        /// Static so other code can name this behavior without an instance; PropertyName returns
        /// the same value.
        /// </summary>
        public static string NAME { get; } = "EntityBehaviorElementalDamageModifiersRM";

        public EntityBehaviorElementalDamageModifiersRM(Entity entity) : base(entity)
        {

        }

        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            base.Initialize(properties, typeAttributes);
        }

        /// <summary>
        /// Appends a health line, then one merged weakness line, then one line per resistance and
        /// per strength, framed by blank spacer lines, after whatever the base text adds.
        /// </summary>
        public override void GetInfoText(StringBuilder infotext)
        {
            base.GetInfoText(infotext);

            // Only the client has a local player whose stats can be read. On the server the method
            // stops after the base text, so the cast below only ever runs client side.
            if (entity.Api.World.Side.IsServer()) return;

            ICoreClientAPI capi = entity.Api as ICoreClientAPI;
            // The level comes from the local player looking at the entity, not from the entity
            // itself. A blended value of 1 or less, for example an unmodified stat of 1, shows
            // nothing beyond the base text.
            var level = capi.World.Player.Entity.Stats.GetBlended("grantspassiveskillclairvoyance");

            if (level <= 1)
            {
                return;
            }
                

            ITreeAttribute healthTree = entity.WatchedAttributes.GetTreeAttribute("health");

            // Current health at or below zero is shown as a literal 0, so an entity taken below
            // zero never shows a negative value; for example, -3.2 displays as 0.
            if (healthTree.GetFloat("currenthealth", 0) <= 0)
            {
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-health", 0, healthTree.GetFloat("maxhealth", 0).ToString("#")));
            }
            else
            {
                // "#.##" keeps up to two decimals and drops trailing zeros, so 12.5 shows as
                // "12.5" and 8.0 as "8"; the maximum uses "#", so 20 shows as "20".
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-health", healthTree.GetFloat("currenthealth", 0).ToString("#.##"), healthTree.GetFloat("maxhealth", 0).ToString("#")));
            }

            // Blank spacer line that separates the health line from the elemental lines.
            infotext.AppendLine(" ");

            // The three weakness tables are merged into one line. Each temp holds a capitalized
            // element followed by ", ", or stays empty when its table has no usable entry.
            string temp1 = "";
            string temp2 = "";
            string temp3 = "";

            if (ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary1.ContainsKey(entity.Code.Path))
            {
                // An entry whose element equals the lowercased name of EnumMagicElement.none is
                // treated as absent, so a creature can be listed in a table without showing
                // anything.
                if (!ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary1[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary1[entity.Code.Path].Element;
                    // Only the first character is upper-cased, so "fire" becomes "Fire, ".
                    temp1 = $"{char.ToUpper(element[0])}{element.Substring(1)}, ";
                }
            }

            if (ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary2.ContainsKey(entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary2[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary2[entity.Code.Path].Element;
                    temp2 = $"{char.ToUpper(element[0])}{element.Substring(1)}, ";
                }
            }

            if (ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary3.ContainsKey(entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary3[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalWeaknessModifierDictionary3[entity.Code.Path].Element;
                    temp3 = $"{char.ToUpper(element[0])}{element.Substring(1)}, ";
                }
            }

            // Worked example: table 1 gives "Fire, ", table 2 is empty and table 3 gives "Ice, ".
            // The result is "Fire, Ice, ", which the trim below turns into "Fire, Ice".
            string elementsVariableList = temp1+temp2+temp3;

            //Removes the last two characters from the string which will be the ", " from the last elements in the string as formatted above.
            if (!elementsVariableList.Equals(""))
            {
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-weakness", elementsVariableList.Substring(0, elementsVariableList.Length - 2)));
            }


            // Unlike weaknesses, each resistance table with an element other than none adds its
            // own line, so up to three resistance lines appear in table order 1 to 3.
            if (ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary1.ContainsKey(entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary1[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary1[entity.Code.Path].Element;
                    infotext.AppendLine(Lang.Get("dravolor:entityinfo-resistance", 
                        $"{char.ToUpper(element[0])}{element.Substring(1)}"));
                }
            }

            if (ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary2.ContainsKey(entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary2[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary2[entity.Code.Path].Element;
                    infotext.AppendLine(Lang.Get("dravolor:entityinfo-resistance",
                        $"{char.ToUpper(element[0])}{element.Substring(1)}"));
                }
            }

            if (ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary3.ContainsKey(entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary3[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalResistanceModifierDictionary3[entity.Code.Path].Element;
                    infotext.AppendLine(Lang.Get("dravolor:entityinfo-resistance",
                        $"{char.ToUpper(element[0])}{element.Substring(1)}"));
                }
            }

            // Strengths follow the same rule as resistances: one separate line per table, skipping
            // none.
            if (ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary1.ContainsKey(entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary1[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary1[entity.Code.Path].Element;
                    infotext.AppendLine(Lang.Get("dravolor:entityinfo-strength",
                        $"{char.ToUpper(element[0])}{element.Substring(1)}"));
                }
            }

            if (ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary2.ContainsKey(entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary2[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary2[entity.Code.Path].Element;
                    infotext.AppendLine(Lang.Get("dravolor:entityinfo-strength",
                        $"{char.ToUpper(element[0])}{element.Substring(1)}"));
                }
            }

            if (ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary3.ContainsKey(entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary3[entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    string element = ModSystemElementalDamageModifiers.ElementalStrengthModifierDictionary3[entity.Code.Path].Element;
                    infotext.AppendLine(Lang.Get("dravolor:entityinfo-strength",
                        $"{char.ToUpper(element[0])}{element.Substring(1)}"));
                }
            }

            // Trailing spacer keeps the next block of info text apart from these lines.
            infotext.AppendLine(" ");
        }

        public override string PropertyName()
        {
            return NAME;
        }

        /// <summary>
        /// Damage passes through unchanged; this class reads the elemental tables only to display
        /// them.
        /// </summary>
        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            base.OnEntityReceiveDamage(damageSource, ref damage);
        }

        /// <summary>
        /// Runs the base death handling, then decides drops from the kind of creature, who is
        /// credited with the kill and two random rolls.
        /// </summary>
        public override void OnEntityDeath(DamageSource damageSourceForDeath)
        {
            // A suffocation death caused by a devouring void station block returns before the base
            // call, so neither the base death handling nor any drop runs for those deaths.
            if (damageSourceForDeath != null && damageSourceForDeath.Type == EnumDamageType.Suffocation && damageSourceForDeath.SourceBlock != null && damageSourceForDeath.SourceBlock.Code.Path.Contains("magicstationdevouringvoid-normal-")) return;

            base.OnEntityDeath(damageSourceForDeath);

            // The base handling still runs for a null source, but the drop logic needs a cause or
            // source, so a null source stops here.
            if (damageSourceForDeath == null) return;

            System.Random randomNumber = new System.Random();
            // Next(1, 100) excludes the upper bound, so each roll lies from 1 to 99. The substance
            // roll is shared by both player checks below, and a drop happens when it is at or
            // below the threshold, so a threshold of 6 means 6 chances in 99.
            int randomChance = randomNumber.Next(1, 100);
            int ancientMagicSubstanceChance = randomNumber.Next(1, 100);

            string entityPath = this.entity.Code.Path;

            // The kind is decided by substrings of the code path. A path may match several flags;
            // the else-if chains below then give drone, sentry and ravager priority over the form
            // kinds, in that order.
            bool creatureisForm = new string[] { "drifter-", "shiver-", "bowtorn-" }.Any(entityPath.Contains);
            bool creatureisdrone = this.entity.Code.Path.Contains("elementaldrone-");
            bool creatureissentry = this.entity.Code.Path.Contains("elementalsentry-");
            bool creatureisravager = this.entity.Code.Path.Contains("elementalravager-");


            if (creatureisForm || creatureisdrone || creatureissentry || creatureisravager)
            {
                // This first block credits the kill through CauseEntity, the entity ultimately
                // responsible for the damage.
                if (damageSourceForDeath.CauseEntity != null && damageSourceForDeath.CauseEntity is EntityPlayer)
                {
                    EntityPlayer player = ((EntityPlayer)damageSourceForDeath.CauseEntity);
                    if (player != null)
                    {
                        int numberToMultiplyWithFortune;

                        // The flag must be both present and true. If it is missing or false, the
                        // multiplier of 2 doubles every threshold; for example, a ravager then
                        // drops on a roll of 10 or less instead of 5 or less.
                        bool hasMagicUnlocked = player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
                        bool isMagicUnlocked = player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);

                        if (hasMagicUnlocked && isMagicUnlocked)
                        {
                            numberToMultiplyWithFortune = 1;
                        }
                        else
                        {
                            numberToMultiplyWithFortune = 2;
                        }

                        if (creatureisdrone)
                        {
                            if (ancientMagicSubstanceChance <= (2 * numberToMultiplyWithFortune))
                            {
                                DropItem();
                            }
                        }
                        else if (creatureissentry)
                        {
                            if (ancientMagicSubstanceChance <= (3 * numberToMultiplyWithFortune))
                            {
                                DropItem();
                            }
                        }
                        else if (creatureisravager)
                        {
                            if (ancientMagicSubstanceChance <= (5 * numberToMultiplyWithFortune))
                            {
                                DropItem();
                            }
                        }
                        else if (creatureisForm)
                        {
                            // Form variants are tested in this order and the first matching
                            // substring decides. A form whose path contains none of these
                            // substrings gets no drop.
                            if (this.entity.Code.Path.Contains("-normal"))
                            {
                                if (ancientMagicSubstanceChance <= (2 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-deep"))
                            {
                                if (ancientMagicSubstanceChance <= (3 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-tainted"))
                            {
                                if (ancientMagicSubstanceChance <= (4 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-corrupt"))
                            {
                                if (ancientMagicSubstanceChance <= (5 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-nightmare"))
                            {
                                if (ancientMagicSubstanceChance <= (6 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-double-headed"))
                            {
                                // The double-headed variant has by far the highest threshold: 20
                                // in 99 with magic unlocked, or 40 in 99 without it.
                                if (ancientMagicSubstanceChance <= (20 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                        }
                    }
                }

                // Same thresholds as above, applied when the direct source entity is a player and
                // the cause is not; it uses the same roll as the cause check.
                if (damageSourceForDeath.SourceEntity != null && damageSourceForDeath.SourceEntity is EntityPlayer && !(damageSourceForDeath.CauseEntity is EntityPlayer))
                {
                    // Because the condition requires that CauseEntity is not a player, this block
                    // and the one above never both run, so one death gives at most one
                    // crystallized memories drop from these checks.
                    EntityPlayer player = ((EntityPlayer)damageSourceForDeath.SourceEntity);
                    if (player != null)
                    {
                        int numberToMultiplyWithFortune;

                        bool hasMagicUnlocked = player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
                        bool isMagicUnlocked = player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);

                        if (hasMagicUnlocked && isMagicUnlocked)
                        {
                            numberToMultiplyWithFortune = 1;
                        }
                        else
                        {
                            numberToMultiplyWithFortune = 2;
                        }

                        if (creatureisdrone)
                        {
                            if (ancientMagicSubstanceChance <= (2 * numberToMultiplyWithFortune))
                            {
                                DropItem();
                            }
                        }
                        else if (creatureissentry)
                        {
                            if (ancientMagicSubstanceChance <= (3 * numberToMultiplyWithFortune))
                            {
                                DropItem();
                            }
                        }
                        else if (creatureisravager)
                        {
                            if (ancientMagicSubstanceChance <= (5 * numberToMultiplyWithFortune))
                            {
                                DropItem();
                            }
                        }
                        else if (creatureisForm)
                        {
                            if (this.entity.Code.Path.Contains("-normal"))
                            {
                                if (ancientMagicSubstanceChance <= (2 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-deep"))
                            {
                                if (ancientMagicSubstanceChance <= (3 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-tainted"))
                            {
                                if (ancientMagicSubstanceChance <= (4 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-corrupt"))
                            {
                                if (ancientMagicSubstanceChance <= (5 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-nightmare"))
                            {
                                if (ancientMagicSubstanceChance <= (6 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                            else if (this.entity.Code.Path.Contains("-double-headed"))
                            {
                                if (ancientMagicSubstanceChance <= (20 * numberToMultiplyWithFortune))
                                {
                                    DropItem();
                                }
                            }
                        }
                    }
                }
            }


            // The familiar roll applies to every entity carrying this behavior, not only the kinds
            // above. It triggers when the cause is a player, or when the damage source type is
            // Player even if no cause entity is set.
            if ((damageSourceForDeath.CauseEntity != null && damageSourceForDeath.CauseEntity is EntityPlayer) ||
            (damageSourceForDeath.Source.Equals(EnumDamageSource.Player)))
            {
                // The world's Next(1, 201) yields 1 to 200, so only a roll of 1 passes: a 1 in 200
                // chance per qualifying death.
                int ChanceToDropFamiliar = this.entity.World.Rand.Next(1, 201);

                if (ChanceToDropFamiliar <= 1)
                {
                    RunAttemptToDropFamiliar();
                }
            }
        }

        public override void OnGameTick(float deltaTime)
        {
            base.OnGameTick(deltaTime);
        }
        #region Helpers
        /// <summary>
        /// Spawns one dravolor:crystallizedmemories at the dying entity's position. Each passing
        /// threshold check calls this once.
        /// </summary>
        protected void DropItem()
        {
            ItemStack OutputItem = new ItemStack(this.entity.World.GetItem(new AssetLocation("dravolor:crystallizedmemories")), 1);

            //Drops the item.
            this.entity.World.SpawnItemEntity(OutputItem, this.entity.Pos.XYZ);
        }

        protected void RunAttemptToDropFamiliar()
        {
            // Picks the familiar variant number from 1 to 4, since the upper bound 5 is excluded.
            int randomNumber = this.entity.World.Rand.Next(1, 5);

            // Each key is expected to end in a two-character suffix such as "-1". Removing that
            // suffix gives a base name that is matched against this entity's code path.
            foreach (string entityPath in DravoLor.NamesForUnlockedPets.Keys)
            {
                // Worked example: the key "wolf-2" shortens to "wolf". A code path such as
                // "wolf-male" contains it, and with a variant roll of 3 the request becomes
                // "wolf-3".
                string entityPathShortened = entityPath.Substring(0, entityPath.Length - 2);
                if (this.entity.Code.Path.Contains(entityPathShortened))
                {
                    AttemptToDropFamiliar($"{entityPathShortened}-{randomNumber.ToString()}");
                    // The loop stops at the first key whose base name fits, so the dictionary's
                    // enumeration order decides when several base names appear in the same code
                    // path.
                    break;
                }
            }

        }

        /// <summary>
        /// Builds the item code "dravolor:itementityfamiliar-" plus the creature name and
        /// variant, for example "...-name-3", and spawns one at the creature's position.
        /// </summary>
        protected void AttemptToDropFamiliar(string creatureIn)
        {
            ItemStack item = new ItemStack(this.entity.World.GetItem(new AssetLocation($"dravolor:itementityfamiliar-{creatureIn}")), 1);
            if(item != null)
            {
                this.entity.World.SpawnItemEntity(item, this.entity.Pos.XYZ);
            }      
        }


        #endregion
    }
}
