/*
 * Casts a timed self-buff that lowers the caster's armor durability loss and armor walk-speed
 * effect, and can also restore a buff that still had time left when the player logged out.
 * Construction pulls cost, cast time, duration and strength from the spell config. All of the
 * cast's work happens in OnCastStop. It works out the duration, fills the shared stat dictionary,
 * applies the buff, and on the server resends the contents of a fixed set of inventory slots. It
 * then plays sound and particles, and charges mana only for a fresh cast.
 */
using dravolor.src.system.common;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Agility1 : SpellBase
    {
        /// <summary>
        /// Registers the spell under the agility1 name and reads every number from
        /// DravoLor.configSpell, so changing the config changes this spell without touching this
        /// code.
        /// </summary>
        public Agility1() : base(ESpellNames.agility1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.AGILITY1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.AGILITY1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.AGILITY1_BASE_DURATION;
            Stats = DravoLor.configSpell.AGILITY1_BASE_STATS;

            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // School has to be set before this line because it forms the sound path. For the
            // alteration school the path is dravolor:sounds/effects/castcomplete-alteration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty on purpose: nothing is reserved or shown when the cast starts, so there is nothing
        /// to undo on cancel.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { }

        /// <summary>
        /// No per-tick work or aim preview, since the buff targets the caster and not a point in
        /// the world.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {    
            return false;
        }

        /// <summary>
        /// Any entity that is not an EntityPlayer falls through without a buff, sound or mana cost.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerCasting = (EntityPlayer)byEntity;

                StatusEffects statusEffects = new StatusEffects();

                // The base duration comes from SpellBase, which can adjust it per player for this
                // spell id.
                float duration = GetModifiedDuration(playerCasting, this.Id);
                // A positive value means an existing buff is being restored, so the remaining time
                // replaces the normal duration. For example, 30 seconds left at logout gives a
                // 30-second buff now.
                if (durationleftafterlogoutIn > 0)
                {
                    duration = durationleftafterlogoutIn;
                }

                //Overwrite or define stats when re-entrant
                dic.Clear();

                // The dictionary is cleared just above, so on every cast it holds only these two
                // entries and they are built from the current Stats value, not from an earlier
                // cast.
                if (!dic.ContainsKey(EPlayerStats.armorDurabilityLoss.ToString()))
                {
                    // Stats is negated so that it lowers both values. With a Stats of 0.2, both
                    // armorDurabilityLoss and armorWalkSpeedAffectedness get -0.2.
                    dic.Add(EPlayerStats.armorDurabilityLoss.ToString(), -Stats);
                }

                if (!dic.ContainsKey(EPlayerStats.armorWalkSpeedAffectedness.ToString()))
                {
                    dic.Add(EPlayerStats.armorWalkSpeedAffectedness.ToString(), -Stats);
                }

                // The stat changes are applied before the slot sync below, so the slots are resent
                // after the buff is already in place.
                ApplyChangesTypeBuff(duration, statusEffects, dic, playerCasting, isspellscrollIn);

                // Slot syncing is only done on the server. The client receives the changed slots
                // instead of marking them itself.
                if(playerCasting.World.Side == EnumAppSide.Server)
                {
                    if (playerCasting.HasBehavior<EntityBehaviorPlayerInventory>())
                    {
                        EntityBehaviorPlayerInventory inv = (EntityBehaviorPlayerInventory)playerCasting.GetBehavior<EntityBehaviorPlayerInventory>();
                        if (inv != null)
                        {
                            // Only non-empty slots are marked. MarkDirty flags a slot as modified
                            // so that its contents are synchronised again.
                            if (!inv.Inventory[12].Empty)
                            {
                                inv.Inventory[12].MarkDirty();
                            }
                            if (!inv.Inventory[13].Empty)
                            {
                                inv.Inventory[13].MarkDirty();
                            }
                            if (!inv.Inventory[14].Empty)
                            {
                                inv.Inventory[14].MarkDirty();
                            }
                        }

                        // This block only runs when slot 31 exists. It then marks the listed slots
                        // from 15 to 38 that hold an item, in the same way as slots 12 to 14
                        // above.
                        if (inv != null && inv.Inventory[31] != null)
                        {
                            if (!inv.Inventory[31].Empty)
                            {
                                inv.Inventory[31].MarkDirty();
                            }
                            if (!inv.Inventory[32].Empty)
                            {
                                inv.Inventory[32].MarkDirty();
                            }
                            if (!inv.Inventory[33].Empty)
                            {
                                inv.Inventory[33].MarkDirty();
                            }
                            if (!inv.Inventory[23].Empty)
                            {
                                inv.Inventory[23].MarkDirty();
                            }
                            if (!inv.Inventory[24].Empty)
                            {
                                inv.Inventory[24].MarkDirty();
                            }
                            if (!inv.Inventory[25].Empty)
                            {
                                inv.Inventory[25].MarkDirty();
                            }
                            if (!inv.Inventory[15].Empty)
                            {
                                inv.Inventory[15].MarkDirty();
                            }
                            if (!inv.Inventory[16].Empty)
                            {
                                inv.Inventory[16].MarkDirty();
                            }
                            if (!inv.Inventory[17].Empty)
                            {
                                inv.Inventory[17].MarkDirty();
                            }
                            if (!inv.Inventory[34].Empty)
                            {
                                inv.Inventory[34].MarkDirty();
                            }
                            if (!inv.Inventory[35].Empty)
                            {
                                inv.Inventory[35].MarkDirty();
                            }
                            if (!inv.Inventory[36].Empty)
                            {
                                inv.Inventory[36].MarkDirty();
                            }
                            if (!inv.Inventory[26].Empty)
                            {
                                inv.Inventory[26].MarkDirty();
                            }
                            if (!inv.Inventory[27].Empty)
                            {
                                inv.Inventory[27].MarkDirty();
                            }
                            if (!inv.Inventory[28].Empty)
                            {
                                inv.Inventory[28].MarkDirty();
                            }
                            if (!inv.Inventory[18].Empty)
                            {
                                inv.Inventory[18].MarkDirty();
                            }
                            if (!inv.Inventory[19].Empty)
                            {
                                inv.Inventory[19].MarkDirty();
                            }
                            if (!inv.Inventory[20].Empty)
                            {
                                inv.Inventory[20].MarkDirty();
                            }
                            if (!inv.Inventory[37].Empty)
                            {
                                inv.Inventory[37].MarkDirty();
                            }
                            if (!inv.Inventory[38].Empty)
                            {
                                inv.Inventory[38].MarkDirty();
                            }
                            if (!inv.Inventory[29].Empty)
                            {
                                inv.Inventory[29].MarkDirty();
                            }
                            if (!inv.Inventory[30].Empty)
                            {
                                inv.Inventory[30].MarkDirty();
                            }
                            if (!inv.Inventory[21].Empty)
                            {
                                inv.Inventory[21].MarkDirty();
                            }
                            if (!inv.Inventory[22].Empty)
                            {
                                inv.Inventory[22].MarkDirty();
                            }
                        }
                    }
                }

                // The completion sound plays at the caster's position on the server, with a range
                // of 16 blocks, so nearby players hear it too.
                if (playerCasting.World.Side == EnumAppSide.Server)
                {
                    playerCasting.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerCasting.Pos.X, playerCasting.Pos.Y, playerCasting.Pos.Z, null, 1, 16, 1);
                }

                // Particles are requested on both sides. They are keyed to the caster's UID and
                // this spell's id.
                RunParticlesForSpellTypeBuff(playerCasting, EParticleSpellEffects.neutralbuffeffect.ToString(), playerCasting.PlayerUID, Id.ToString());

                // Restoring a buff after logout costs nothing. Mana is only taken when
                // durationleftafterlogoutIn is zero or negative, which is a normal cast.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(playerCasting, Id, isspellscrollIn);
                }            
            }
        }

        /// <summary>
        /// Cancelling always returns true without cleanup, because no effect exists until
        /// OnCastStop runs.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
