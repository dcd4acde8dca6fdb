/*
 * Defines a tier-3 dark-essence spell of the general school that deals arcane-element damage
 * around the point the caster is looking at. It follows the same completion-time flow as
 * TemporalTouch3 but reads its own ARCANETOUCH3 config values. OnCastStop traces the view to Range
 * and aborts with a message when the trace gives no target. On success it plays the bounce and
 * completion sounds, damages up to the configured number of entities within 1.75 blocks, starts
 * particles slightly short of the target, and consumes mana last. Start, step and cancel add no
 * behaviour.
 */
using System;
using System.Linq;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.system.player;
using dravolor.src.system.networking;
using dravolor.src.system.commands;
using dravolor.src.system.effect;
using dravolor.src.system.enums.spells;
using dravolor.src.system.itemattribute;
using dravolor.src.system.enums;
using dravolor.src.system.itemattribute.spell;
using static System.Net.Mime.MediaTypeNames;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.GameContent.Mechanics;
using dravolor.src.system.networking.packet;
using dravolor.src.system.spells.tier0.staffspell.neutral;
using System.Collections.Concurrent;

namespace dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch
{
    public class ArcaneTouch3 : SpellBase
    {
        /// <summary>
        /// Base stats come from the ARCANETOUCH3 config fields at construction. The MAXTARGETS
        /// value is read later, directly from the config, inside OnCastStop.
        /// </summary>
        public ArcaneTouch3() : base(ESpellNames.arcanetouch3.ToString())
        {
            Tier = 3;

            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.arcane.ToString();

            ManaCost = DravoLor.configSpell.ARCANETOUCH3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ARCANETOUCH3_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ARCANETOUCH3_BASE_DAMAGE;
            Range = DravoLor.configSpell.ARCANETOUCH3_BASE_RANGE;

            MoveWhileCasting = true;
            // This class sets ResearchableBySpellforge to false, which TemporalTouch3 leaves
            // unset.
            ResearchableBySpellforge = false;

            // The casting particle key pairs dark essence with the arcane element, matching the
            // EssenceType and Element set above.
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();

            // With School set to "general", this points to
            // dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty, so casting begins with no setup. Every effect waits for OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// No per-tick work happens here, and every step returns false.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }


        /// <summary>
        /// Only EntityPlayer casters are handled. For any other caster the method does nothing and
        /// no mana is consumed.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                // The cast cannot fail because the is-check above guarantees the type. For
                // example, with Range 20, the two traces below reach 20 and 18 blocks: the first
                // centres the damage and the second places the particles.
                EntityPlayer player = (EntityPlayer)byEntity;

                //do raytrace at castcomplete to prevent people from changing the direction to target something behind them
                Vec3d targetpos = RayTraceDestination(player, Range);

                //shorter raytrace so the particle effect plays a bit in front of the target
                Vec3d traceresultpos = RayTraceDestination(player, Range - 2.0f);

                //return early for invalid target
                if (targetpos == null)
                {
                    // Returning here before sounds, damage and ConsumeManaForSpell means a cast
                    // with no valid target costs no mana at this point.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    return;
                }

                //Start Server
                #region SpellEffectServer

                //determine the casting player
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                //play energy ball bounce sound
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1f);

                //play spell cast complete sound
                if (player.World.Side.IsServer())
                {
                    // This call is gated to the server side, at the caster's position, with pitch
                    // 1, range 16 and volume 0.5. A client-side run of this method skips it.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.0f, 16, 0.5f);
                }

                //calculate spell effect damage
                float damageCalculated = GetModifiedDamage(player, Id);

                // do dmg on entities around the target
                DamageEntitiesWithArea(player, targetpos, 1.75f, DravoLor.configSpell.ARCANETOUCH3_BASE_MAXTARGETS, damageCalculated, Element, 0f);

                #endregion

                //spellstuff done, start particles on the client

                #region Spell Effect Particle

                RunParticlesForSpellTypeGenericTimed(player, traceresultpos.ToVec3f(), (float)player.LocalEyePos.Y, 1, Id, "");

                #endregion

                // Mana is consumed last, so it is spent only after damage and particles have been
                // issued. isspellscrollIn is passed straight through.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always returns true. Because nothing is committed before OnCastStop, cancelling needs no
        /// cleanup.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
