/*
 * Self-buff spell that gives the casting player a status effect for a duration. OnCastStop
 * computes the modified duration and takes an override when called with time left after a logout.
 * It also keeps any health barrier the player already had across the re-apply. It then plays the
 * success sound, shows light-buff particles and charges mana. Casting start and steps do nothing;
 * the effect comes from ApplyChangesTypeBuff with the shared dic.
 */
using System;
using System.Linq.Expressions;
using HarmonyLib;
using dravolor.src.common.blockentity;
using dravolor.src.client;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.entity.creatures;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.system.commands;
using dravolor.src.server;
using dravolor.src.system.ai.behaviors;
using dravolor.src.system.blocks.structural.magic;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.profession.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Client.NoObf;
using Vintagestory.Common.Database;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.Server;
using Vintagestory.ServerMods.NoObf;
using static System.Net.Mime.MediaTypeNames;
using static Vintagestory.Server.ServerPlayerData;
using System.Runtime.InteropServices.JavaScript;
using dravolor.src.system.effects;
using dravolor.src.networking.packets;
using Newtonsoft.Json;
using dravolor.src.common.entity.fx;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    public class Barrier1 : SpellBase
    {
        /// <summary>
        /// Duration and Stats come from the spell config; GetModifiedDuration and GetModifiedStats
        /// below start from these per player.
        /// </summary>
        public Barrier1() : base(ESpellNames.barrier1.ToString())
        {

            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            this.ManaCost = DravoLor.configSpell.BARRIER1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.BARRIER1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.BARRIER1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.BARRIER1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg"); 

        }

        /// <summary>
        /// No work at cast start or during steps; the buff is applied only when casting stops.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

            return false;
        }

        /// <summary>
        /// Only player casters are handled. Any other entity gets no buff, sound or mana charge.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f)
        {

            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerEntity = (EntityPlayer)byEntity;

                //new effect instance
                StatusEffects statuseffect = new StatusEffects();


                float durationmodifier = GetModifiedDuration(playerEntity, Id);
                var modifierstats = GetModifiedStats(playerEntity, Id);

                //save barrier if it already exists
                float barrier = (float)playerEntity.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm");


                // A positive time left from before a logout replaces the modified duration. For
                // example, 42 seconds left gives a 42-second buff instead of the full modified
                // value.
                if (durationleftafterlogoutIn > 0)
                {
                    durationmodifier = durationleftafterlogoutIn;
                }

                //apply the actual effect
                dic.Clear();
                // dic is not declared in this class; it is emptied right before each apply, so
                // each call starts from an empty dic.
                ApplyChangesTypeBuff(durationmodifier, statuseffect, dic, playerEntity, isspellscrollIn);

                // The barrier value read before the apply is written back after it. A saved 10 is
                // restored as 10. A saved value of 0 or less leaves whatever the apply wrote.
                if (barrier > 0)
                {
                    playerEntity.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", barrier);
                }

                // The success sound plays only on the server, at the player's position.
                if (playerEntity.World.Side == EnumAppSide.Server)
                {
                    playerEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerEntity.Pos.X, playerEntity.Pos.Y, playerEntity.Pos.Z, null, 1f, 16, 1f);
                }

                //show particle effects
                RunParticlesForSpellTypeBuff(playerEntity, ((EParticleSpellEffects)EParticleSpellEffects.lightbuffeffect).ToString(), playerEntity.PlayerUID, (Id).ToString());

                if (durationleftafterlogoutIn <= 0)//if this is not trued, then it was called on player login so dont consume mana
                {
                    ConsumeManaForSpell(playerEntity, Id, isspellscrollIn);
                }
            }

        }


        /// <summary>
        /// Cancelling is always allowed; nothing is applied before OnCastStop, so there is nothing
        /// to undo.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

            return true;
        }
    }
}
