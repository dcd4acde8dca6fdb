/*
 * Brings a dead, unharvested entity back to life through the entity selection the cast ends on.
 * While casting, OnCastStep only draws a particle sphere around whatever entity a ray trace within
 * Range hits. OnCastStop checks the selection, revives the entity, stops its death animations,
 * notifies a revived player's client, plays the sound, runs particles and charges mana. A missing
 * selection, or a living or harvested target, ends in a failure message with no mana spent.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.language;
using dravolor.src.system.recipes.ingredients;
using dravolor.src.system.util;
using dravolor.src.system.utilities;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Revive1 : SpellBase
    {
        public Revive1() : base(ESpellNames.revive1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.REVIVE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.REVIVE1_BASE_CASTTIME;
            // Range is read from config, and no Duration or Stats are set; the stop path reads
            // neither.
            this.Range = DravoLor.configSpell.REVIVE1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                if (this.RayTraceDestinationSelectedEntityAgent(entityplayer, this.Range) != null)
                {
                    Vec3d selectedpos = this.RayTraceDestinationSelectedEntityAgent(entityplayer, this.Range).Pos.XYZ;

                    // Particles fade from RGBA (120, 120, 120, 120) to (55, 55, 155, 135). The
                    // sphere uses 10 lines, radiusSquare 250 and speed 0.75.
                    int colormodstartr = 120;
                    int colormodstartg = 120;
                    int colormodstartb = 120;
                    int alphastart = 120;

                    int colormodendr = 055;
                    int colormodendg = 055;
                    int colormodendb = 155;
                    int alphaend = 135;

                    float speedmodifier = 0.75f;

                    this.TrySpawnParticlesEntitySelectionSphere(entityplayer: entityplayer, numlinesforspacerelative: 10, reverseifplayerorcreature: false, radiusSquare: 250, source: selectedpos, colormodstartr: colormodstartr, colormodstartg: colormodstartg, colormodstartb: colormodstartb, alphastart: alphastart, colormodendr: colormodendr, colormodendg: colormodendg, colormodendb: colormodendb, alphaend: alphaend, speedmodifier: speedmodifier);
                }
            }

            return false;
        }

        /// <summary>
        /// The target comes from entitySel, not from the ray trace used while casting.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (entitySel != null)
            {
                // Both conditions must hold: a living target is rejected, and so is a dead one
                // that carries the harvested watched attribute.
                if (!entitySel.Entity.Alive && !entitySel.Entity.WatchedAttributes.HasAttribute("harvested"))
                {
                    // The entity is revived before the death animations are cleared so that it is
                    // live again when its animation state is rebuilt.
                    entitySel.Entity.Revive();

                    // The death and die codes are checked separately, and AnimationsDirty is set
                    // only when the matching animation was actually running.
                    if (entitySel.Entity.AnimManager.IsAnimationActive("death"))
                    {
                        entitySel.Entity.StopAnimation("death");

                        entitySel.Entity.AnimManager.AnimationsDirty = true;
                    }

                    if (entitySel.Entity.AnimManager.IsAnimationActive("die"))
                    {
                        entitySel.Entity.StopAnimation("die");

                        entitySel.Entity.AnimManager.AnimationsDirty = true;
                    }

                    // Only on the server, and only for a revived player, an entity packet with id
                    // 196 is sent to that player's own client, found by PlayerUID.
                    if (entitySel.Entity is EntityPlayer && byEntity.World.Side.IsServer())
                    {
                        (byEntity.Api as ICoreServerAPI).Network.SendEntityPacket((byEntity.Api.World.PlayerByUid((entitySel.Entity as EntityPlayer).PlayerUID) as IServerPlayer), entitySel.Entity.EntityId, 196);
                    }

                    // The sound plays at the revived entity's position, whereas the buff spells
                    // play it at the caster.
                    if (entitySel.Entity.World.Side == EnumAppSide.Client)
                    {
                        entitySel.Entity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, entitySel.Entity.Pos.X, entitySel.Entity.Pos.Y, entitySel.Entity.Pos.Z, (IPlayer)null, 1.0f, 16.0f, 1f);
                    }

                    // Particles, the message and the mana charge all need a player caster. A
                    // non-player caster still revives the target but pays nothing.
                    if (byEntity is EntityPlayer)
                    {
                        EntityPlayer entityplayer = (EntityPlayer)byEntity;

                        if (entitySel.Entity is EntityAgent)
                        {
                            // this.Id is passed both as the particle effect name and as the spell
                            // id.
                            this.RunParticlesForSpellTypeBuff(entitySel.Entity as EntityAgent, this.Id, entityplayer.PlayerUID, this.Id);
                        }

                        this.PlayerMessageGeneric(entityplayer, "msg-world-startspelleffect-revive1");

                        // Mana is charged on every successful revive; there is no
                        // durationleftafterlogoutIn check here.
                        this.ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
                    }
                }
                else
                {
                    // Failure calls pass only a dash-prefixed suffix, here -targetisinvalid and
                    // below -notargetselected.
                    this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                }
            }
            else
            {
                this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
            }
        }

        /// <summary>
        /// Returns true for any cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
