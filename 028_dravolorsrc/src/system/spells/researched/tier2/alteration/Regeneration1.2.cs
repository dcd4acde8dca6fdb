/*
 * Defines a tier 2 light alteration spell that gives a regeneration buff to the living player the
 * caster is aiming at, or to the caster when nothing is aimed at. The constructor loads the base
 * values from the spell config. While the cast runs, OnCastStep spawns a particle sphere on any
 * aimed entity. OnCastStop picks the target, sends the buff packet, plays the sound on the server,
 * sends the effect packet, takes mana and then spawns a completion sphere. The entity ray trace
 * runs again at each use rather than being stored, so each check does its own lookup.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.events;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Regeneration1 : SpellBase
    {
        /// <summary>
        /// Mana cost, cast time, duration and stats all come from the config. The lowercased enum
        /// name "alteration" builds the sound asset
        /// "dravolor:sounds/effects/castcomplete-alteration.ogg".
        /// </summary>
        public Regeneration1() : base(ESpellNames.regeneration1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.REGENERATION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.REGENERATION1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.REGENERATION1_BASE_DURATION;
            Stats = DravoLor.configSpell.REGENERATION1_BASE_STATS;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing happens at cast start; the buff is applied only in OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        /// <summary>
        /// Only players get the aim preview, and the method returns false whether or not particles
        /// were spawned.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer) 
            {
                EntityPlayer player = byEntity as EntityPlayer;

                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null) 
                {
                    Vec3d destinationPos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    // Red runs from 20 to 210 and green from 20 to 220. OnCastStop uses the same
                    // ranges for its completion sphere, so preview and completion match.
                    int colorRFrom = 20;
                    int colorRTo = 210;
                    int colorGFrom = 20;
                    int colorGTo = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, destinationPos, colorRFrom, colorRTo, colorGFrom, colorGTo, 155, 25, 155, 35, 0.75f);
                }
            }

            return false;
        }

        /// <summary>
        /// The target depends on the ray trace. If it finds an entity, that entity must be a living
        /// player. If it finds none, the caster is buffed if alive.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;
                StatusEffects statusEffects = new StatusEffects();
                float modifiedDuration = GetModifiedDuration(player, Id);
                float modifiedStats = GetModifiedStats(player, Id);
                // The dead-or-alive and player checks below run on this one lookup. The particle
                // step at the end runs its own trace again.
                Entity selectedEntity = RayTraceDestinationSelectedEntityAgent(player, Range);

                if (selectedEntity != null)
                {
                    // An aimed entity that is dead or not a player gets nothing: no buff, no sound
                    // and no mana cost. The completion particles below still spawn on it.
                    if (selectedEntity.Alive && selectedEntity is EntityPlayer)
                    {
                        // A positive leftover duration replaces the computed one, and the matching
                        // check further down then skips the mana cost, so reapplying that way is
                        // free.
                        if (durationleftafterlogoutIn > 0)
                        {
                            modifiedDuration = durationleftafterlogoutIn;
                        }

                        // The duration is truncated to an int, so 12.9 becomes 12.
                        RMHelpers.SendPacketApplyBuffRegeneration1((int)modifiedDuration, selectedEntity as EntityPlayer);

                        // The sound plays only on the server side, while the packets are sent from
                        // whichever side runs this.
                        if (player.World.Side == EnumAppSide.Server)
                        {
                            player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                        }

                        if (selectedEntity is EntityAgent)
                        {
                            RMHelpers.SendPacketSpellEffectEntityPos(selectedEntity.World, selectedEntity.Pos, selectedEntity.EntityId, 5f, ESpellNames.regeneration1.ToString(), player.PlayerUID);
                        }

                        if (durationleftafterlogoutIn <= 0)
                        {
                            // Mana is taken last, after the buff and effect packets, and only for
                            // a fresh cast.
                            ConsumeManaForSpell(player, Id, isspellscrollIn);
                        }

                    }
                }
                else
                {
                    // The self-cast fallback applies only while the caster is alive, with the same
                    // leftover-duration and mana rules as the targeted branch.
                    if (player.Alive)
                    {
                        if (durationleftafterlogoutIn > 0)
                        {
                            modifiedDuration = durationleftafterlogoutIn;
                        }

                        RMHelpers.SendPacketApplyBuffRegeneration1((int)modifiedDuration, player);

                        if (player.World.Side == EnumAppSide.Server)
                        {
                            player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                        }

                        RMHelpers.SendPacketSpellEffectEntityPos(player.World, player.Pos, player.EntityId, 5f, ESpellNames.regeneration1.ToString(), player.PlayerUID);

                        if (durationleftafterlogoutIn <= 0)
                        {
                            ConsumeManaForSpell(player, Id, isspellscrollIn);
                        }
                    }
                }

                // This runs outside the target rules, so it spawns whenever an entity is aimed at,
                // even one that got no buff.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d destinationPos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int colorRFrom = 20;
                    int colorRTo = 210;
                    int colorGFrom = 20;
                    int colorGTo = 220;

                    TrySpawnParticlesEntityCompletionSphere(player, 100, true, destinationPos, colorRFrom, colorRTo, colorGFrom, colorGTo, 155, 25, 155, 35, 0.75f);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
           return true;
        }
    }
}
