/*
 * Conjuration spell that swaps places between the caster and a dead creature the caster has
 * selected. OnCastStop does all the work. The target must be an EntityAgent, not alive, and
 * reachable under hasDirectContact with Range. Then both are teleported to each other's earlier
 * position, each keeping its own facing. A sound plays at the target, a spell-effect packet goes
 * out at the caster, and player casters pay mana. Each failed check sends its own failure message.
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
    public class CorpseSwap1 : SpellBase
    {
        /// <summary>
        /// Range from the spell config limits the swap through the contact check below. Duration is
        /// set but not read here.
        /// </summary>
        public CorpseSwap1() : base(ESpellNames.corpseswap1.ToString())
        {

            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            this.ManaCost = DravoLor.configSpell.CORPSESWAP1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.CORPSESWAP1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.CORPSESWAP1_BASE_DURATION;
            this.Range = DravoLor.configSpell.CORPSESWAP1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// No work at cast start or during steps; everything happens when casting stops.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f)
        {
           
            // Any selection that is missing or not an EntityAgent fails with "-notargetselected".
            if (entitySel != null && entitySel.Entity is EntityAgent)
            {
                EntityAgent entitySelPos = entitySel.Entity as EntityAgent;
                // Both positions are read here, before either teleport. After the first teleport
                // the caster's Pos already points at the target's spot.
                Vec3d entitySelPosXYZ = entitySelPos.Pos.XYZ;

                EntityAgent entityagentPos = byEntity as EntityAgent;
                Vec3d entityagentPosXYZ = entityagentPos.Pos.XYZ;

                // Only dead targets can be swapped; a living one fails with "-targetisalive".
                if (entitySel.Entity.Alive == false)
                {
                    
                    // Range is passed for both distance arguments of the contact check; a target
                    // out of contact fails with "-targettoofar".
                    if (hasDirectContact(entitySel.Entity, byEntity, (float)Range, (float)Range))
                    {

                        // The names are crossed: the "Pitch" variables hold Yaw and the "Yaw"
                        // variables hold Pitch. They are written back crossed the same way, so
                        // each entity keeps its own yaw and pitch.
                        var slPitch = entitySelPos.Pos.Yaw;
                        var slYaw = entitySelPos.Pos.Pitch;

                        var agPitch = entityagentPos.Pos.Yaw;
                        var agYaw = entityagentPos.Pos.Pitch;

                        //Teleport both
                        entityagentPos.TeleportToDouble(entitySelPosXYZ.X, entitySelPosXYZ.Y, entitySelPosXYZ.Z);
                        entityagentPos.Pos.Yaw = agPitch;
                        entityagentPos.Pos.Pitch = agYaw;

                        entitySelPos.TeleportToDouble(entityagentPosXYZ.X, entityagentPosXYZ.Y, entityagentPosXYZ.Z);
                        entitySelPos.Pos.Yaw = slPitch;
                        entitySelPos.Pos.Pitch = slYaw;

                        // On the server, the sound plays at the target's position after the swap,
                        // which is where the caster stood.
                        if (entitySel.Entity.World.Side == EnumAppSide.Server)
                        {
                            entitySel.Entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entitySel.Entity.Pos.X, entitySel.Entity.Pos.Y, entitySel.Entity.Pos.Z, null, 1f, 16, 1f);
                        }
                        // The effect packet is sent for the caster's position after the teleport,
                        // so it shows at the target's old spot.
                        RMHelpers.SendPacketSpellEffectEntityPos(byEntity.World, byEntity.Pos, byEntity.EntityId, 3f, School,"");

                        // Only player casters are charged mana; any other EntityAgent caster swaps
                        // without cost.
                        if (byEntity as EntityPlayer is EntityPlayer)
                        {
                            EntityPlayer playerEntity = (EntityPlayer)byEntity as EntityPlayer;
                            ConsumeManaForSpell(playerEntity, Id, isspellscrollIn);
                        }

                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoofar");
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisalive");
                    return;
                }

            }
            else
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                return;
            }

        }


        /// <summary>
        /// Cancelling is always allowed; no state changes before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

            return true;
        }
    }
}
