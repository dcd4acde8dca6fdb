/*
 * Defines a tier-3 alteration buff that lowers two armor-related player stats by the configured
 * Stats amount for a time. Casting start and step do nothing, and all work happens in OnCastStop.
 * It picks the duration, fills the inherited dic with the stat changes and hands them to
 * ApplyChangesTypeBuff. On the server it then flags a fixed set of inventory slots as changed and
 * plays the completion sound, and on every side it shows particles and charges mana. A positive
 * leftover duration after logout replaces the computed duration and skips the mana charge, so a
 * restored buff is not paid for again.
 */
namespace dravolor.src.system.spells.researched.tier3.alteration
{
    using dravolor.src.system.enums;
    using dravolor.src.system.enums.spells;
    using dravolor.src.system.interfaces;
    using dravolor.src.system.effects;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;
    using Vintagestory.API.Server;
    using Vintagestory.GameContent;

    /// <summary>
    /// Represents the Agility2 spell, which lowers armor durability loss
    /// and the walk speed penalty of worn armor.
    /// </summary>
    public class Agility2 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, duration and Stats are copied from DravoLor.configSpell when the spell
        /// object is built, so balance values are set in the config rather than here.
        /// </summary>
        public Agility2() : base(nameof(ESpellNames.agility2))
        {
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.light);
            School = nameof(ESpellSchool.alteration);
            ManaCost = DravoLor.configSpell.AGILITY2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.AGILITY2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.AGILITY2_BASE_DURATION;
            Stats = DravoLor.configSpell.AGILITY2_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = nameof(EParticleSpellEffects.castinglightbuff);
            // The path is built from School, so School must be assigned before this line; here it
            // resolves to dravolor:sounds/effects/castcomplete-alteration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Called when the spell casting starts.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Called during the spell casting step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns false on every step and takes no action; the buff is applied only in
            // OnCastStop.
            return false;
        }

        /// <summary>
        /// Called when the spell casting stops.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Only players get the buff; any other EntityAgent falls through, so nothing is
            // applied and no mana is charged.
            if (byEntity is EntityPlayer entityplayer)
            {
                StatusEffects statuseffects = new StatusEffects();

                // Handle Duration
                float InputDuration = GetModifiedDuration(entityplayer, Id);
                // A positive leftover duration marks a restore after logout. For example, with a
                // modified duration of 300 and 120 left, the buff is reapplied for 120; zero or
                // below keeps the modified duration.
                if (durationleftafterlogoutIn > 0)
                {
                    InputDuration = durationleftafterlogoutIn; // Override
                }

                // Universal
                dic.Clear();
                // The Clear leaves dic empty, so both key checks pass and both entries are always
                // added, with nothing left over from an earlier call.
                if (!dic.ContainsKey(nameof(EPlayerStats.armorDurabilityLoss)))
                {
                    // Both stats take the raw Stats value set in the constructor, negated, without
                    // GetModifiedStats; with Stats 0.1 each stat gets -0.1.
                    dic.Add(nameof(EPlayerStats.armorDurabilityLoss), -Stats);
                }

                if (!dic.ContainsKey(nameof(EPlayerStats.armorWalkSpeedAffectedness)))
                {
                    dic.Add(nameof(EPlayerStats.armorWalkSpeedAffectedness), -Stats);
                }

                // The scroll flag is forwarded to the shared buff logic, but the prism flags are
                // not.
                ApplyChangesTypeBuff(InputDuration, statuseffects, dic, entityplayer, isspellscrollIn);

                // Slot marking runs only on the server, after the buff is applied; empty slots are
                // skipped and each filled one is flagged as changed through ItemSlot.MarkDirty.
                if (entityplayer.World.Side == EnumAppSide.Server)
                {
                    // Mark player's armor as dirty
                    if (entityplayer.HasBehavior<EntityBehaviorPlayerInventory>())
                    {
                        EntityBehaviorPlayerInventory INVbhr = entityplayer.GetBehavior<EntityBehaviorPlayerInventory>();
                        if (INVbhr != null)
                        {
                            // These three slots are marked whenever the behavior is present; the
                            // larger group below also needs slot 31 to be non-null.
                            if (!INVbhr.Inventory[12].Empty) { INVbhr.Inventory[12].MarkDirty(); }
                            if (!INVbhr.Inventory[13].Empty) { INVbhr.Inventory[13].MarkDirty(); }
                            if (!INVbhr.Inventory[14].Empty) { INVbhr.Inventory[14].MarkDirty(); }
                        }

                        // The twenty-four slots below are marked in this fixed order, each only
                        // when not empty.
                        if (INVbhr != null && INVbhr.Inventory[31] != null)
                        {
                            if (!INVbhr.Inventory[31].Empty) { INVbhr.Inventory[31].MarkDirty(); }
                            if (!INVbhr.Inventory[32].Empty) { INVbhr.Inventory[32].MarkDirty(); }
                            if (!INVbhr.Inventory[33].Empty) { INVbhr.Inventory[33].MarkDirty(); }
                            if (!INVbhr.Inventory[23].Empty) { INVbhr.Inventory[23].MarkDirty(); }
                            if (!INVbhr.Inventory[24].Empty) { INVbhr.Inventory[24].MarkDirty(); }
                            if (!INVbhr.Inventory[25].Empty) { INVbhr.Inventory[25].MarkDirty(); }
                            if (!INVbhr.Inventory[15].Empty) { INVbhr.Inventory[15].MarkDirty(); }
                            if (!INVbhr.Inventory[16].Empty) { INVbhr.Inventory[16].MarkDirty(); }
                            if (!INVbhr.Inventory[17].Empty) { INVbhr.Inventory[17].MarkDirty(); }
                            if (!INVbhr.Inventory[34].Empty) { INVbhr.Inventory[34].MarkDirty(); }
                            if (!INVbhr.Inventory[35].Empty) { INVbhr.Inventory[35].MarkDirty(); }
                            if (!INVbhr.Inventory[36].Empty) { INVbhr.Inventory[36].MarkDirty(); }
                            if (!INVbhr.Inventory[26].Empty) { INVbhr.Inventory[26].MarkDirty(); }
                            if (!INVbhr.Inventory[27].Empty) { INVbhr.Inventory[27].MarkDirty(); }
                            if (!INVbhr.Inventory[28].Empty) { INVbhr.Inventory[28].MarkDirty(); }
                            if (!INVbhr.Inventory[18].Empty) { INVbhr.Inventory[18].MarkDirty(); }
                            if (!INVbhr.Inventory[19].Empty) { INVbhr.Inventory[19].MarkDirty(); }
                            if (!INVbhr.Inventory[20].Empty) { INVbhr.Inventory[20].MarkDirty(); }
                            if (!INVbhr.Inventory[37].Empty) { INVbhr.Inventory[37].MarkDirty(); }
                            if (!INVbhr.Inventory[38].Empty) { INVbhr.Inventory[38].MarkDirty(); }
                            if (!INVbhr.Inventory[29].Empty) { INVbhr.Inventory[29].MarkDirty(); }
                            if (!INVbhr.Inventory[30].Empty) { INVbhr.Inventory[30].MarkDirty(); }
                            if (!INVbhr.Inventory[21].Empty) { INVbhr.Inventory[21].MarkDirty(); }
                            if (!INVbhr.Inventory[22].Empty) { INVbhr.Inventory[22].MarkDirty(); }
                        }
                    }
                }

                // The sound plays at the caster's current position, only on the server.
                if (entityplayer.World.Side == EnumAppSide.Server)
                {
                    entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1.0f, 16f, 1.0f);
                }

                // Particles are keyed by the player's UID and this spell's Id.
                RunParticlesForSpellTypeBuff(entityplayer, EParticleSpellEffects.neutralbuffeffect.ToString(), entityplayer.PlayerUID, Id.ToString());

                //Spell Mana Usage
                if (durationleftafterlogoutIn <= 0)
                {
                    // Mana is charged only for a fresh cast, after the buff has been applied.
                    ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
                }
            }
        }


        /// <summary>
        /// Called when the spell casting is cancelled.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true whatever cancelReason is given.
            return true;
        }
    }
}
