/*
 * Clears a targeted animal's breeding cooldown when a cast finishes, so the animal can mate again
 * without waiting. Only the stop handler does any work: it goes from the caster through the entity
 * selection to the animal's multiply behavior, then writes to the animal's watched attributes. The
 * start, step and cancel handlers either do nothing or return a fixed value.
 */
using System;
using System.Formats.Tar;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System.Reflection.Emit;
using dravolor.src.system.spells;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.common.entity;
using System;
using System.Formats.Tar;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spell
{
    public class Breed : SpellBase
    {
        public Breed() : base("breed")
        {
            Tier = 1;
            School = ESpellSchool.none.ToString();
            ManaCost = 12;
            CastTime = 8f;
            // School was set to "none" just above, so this path ends in
            // sounds/effects/castcompletenone.ogg in the mod's domain. The school name is joined
            // with no separator, so renaming the school changes which file is looked up.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Returns false on every tick, whatever secondsUsed or the selection holds.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;

        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only a player caster can apply the effect; for any other entity, the target is left
            // untouched.
            if (byEntity is EntityPlayer player)
            {
                if (entitySel != null)
                {
                    if (entitySel.Entity != null)
                    {
                        // Animals without the multiply behavior have no breeding cooldown to
                        // clear, so they are skipped.
                        if (entitySel.Entity.HasBehavior<EntityBehaviorMultiply>())
                        {
                            var isPregnant = entitySel.Entity.GetBehavior<EntityBehaviorMultiply>().IsPregnant;
                            // An animal that is already pregnant is left as it is; only an animal
                            // waiting between pregnancies has its cooldown reset.
                            if (!isPregnant)
                            {
                                var multiplyTree = entitySel.Entity.WatchedAttributes.GetTreeAttribute("multiply");
                                // The value is a world day count until which mating stays blocked.
                                // Setting it to 0 puts that moment before any in-game day, so the
                                // wait is already over. For example, a stored 105.5 while the
                                // world is at day 100 becomes 0.
                                multiplyTree.SetDouble("totalDaysCooldownUntil", 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for every cancel reason without inspecting it.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
