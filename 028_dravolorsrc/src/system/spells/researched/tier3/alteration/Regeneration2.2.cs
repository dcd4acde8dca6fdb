/*
 * Casts a light-essence regeneration buff, either on a living player found by a ray trace within
 * Range or, when the trace finds nothing, on the caster. While the cast is held, OnCastStep draws
 * a selection particle sphere around whatever entity the trace hits. OnCastStop traces again,
 * sends the buff packet, plays the completion sound on the client, charges mana and draws a larger
 * completion sphere. A positive durationleftafterlogoutIn replaces the computed duration and skips
 * the mana charge, so the same stop path can reapply a buff without charging again.
 */
using dravolor.src.system.animations;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.utilities;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Regeneration2 : SpellBase
    {
        public Regeneration2() : base(ESpellNames.regeneration2.ToString())
        {
            // Tier, essence and school are stored as enum names. School is lower-cased for the
            // sound path, so alteration yields
            // dravolor:sounds/effects/castcomplete-alteration.ogg.
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.REGENERATION2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.REGENERATION2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.REGENERATION2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.REGENERATION2_BASE_STATS;
            this.MoveWhileCasting = true;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// The trace runs once to test for a hit and again to read its position. The method returns
        /// false on every call, whether or not anything was hit.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                if (this.RayTraceDestinationSelectedEntityAgent(entityplayer, this.Range) != null)
                {
                    Vec3d selectedpos = this.RayTraceDestinationSelectedEntityAgent(entityplayer, this.Range).Pos.XYZ;

                    // Particles fade from RGBA (20, 210, 20, 220) to (155, 25, 155, 35).
                    // Zero-padded literals such as 020 are ordinary decimals in C#, not octal.
                    int colormodstartr = 020;
                    int colormodstartg = 210;
                    int colormodstartb = 020;
                    int alphastart = 220;

                    int colormodendr = 155;
                    int colormodendg = 025;
                    int colormodendb = 155;
                    int alphaend = 035;

                    float speedmodifier = 0.75f;

                    this.TrySpawnParticlesEntitySelectionSphere(entityplayer: entityplayer, numlinesforspacerelative: 10, reverseifplayerorcreature: false, radiusSquare: 250, source: selectedpos, colormodstartr: colormodstartr, colormodstartg: colormodstartg, colormodstartb: colormodstartb, alphastart: alphastart, colormodendr: colormodendr, colormodendg: colormodendg, colormodendb: colormodendb, alphaend: alphaend, speedmodifier: speedmodifier);
                }
            }

            return false;
        }

        /// <summary>
        /// One ray trace fixes the target. Any hit, even one that cannot take the buff, blocks the
        /// fallback to the caster; only a null hit buffs the caster.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = byEntity as EntityPlayer;

                StatusEffects statuseffects = new StatusEffects();

                float duration = this.GetModifiedDuration(entityplayer, this.Id);
                float stats = this.GetModifiedStats(entityplayer, this.Id);

                Entity? selectedEntity = this.RayTraceDestinationSelectedEntityAgent(entityplayer, this.Range);
                if (selectedEntity != null)
                {
                    // A dead hit, or a living hit that is not a player, reaches no branch, so
                    // nothing is applied and no mana is spent.
                    if (selectedEntity.Alive)
                    {
                        if (selectedEntity is EntityPlayer)
                        {
                            if (durationleftafterlogoutIn > 0)
                            {
                                duration = durationleftafterlogoutIn;
                            }

                            // The int cast truncates, so a duration of 59.8 is sent as 59. The
                            // buff goes to the selected player, not the caster.
                            RMHelpers.SendPacketApplyBuffRegeneration2((int)duration, selectedEntity as EntityPlayer);

                            if (byEntity.World.Side == EnumAppSide.Client)
                            {
                                byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, (IPlayer)null, 1.0f, 16.0f, 1f);
                            }

                            if (selectedEntity is EntityAgent)
                            {
                                // The target already passed the EntityPlayer test, and
                                // EntityPlayer derives from EntityAgent, so this check holds
                                // whenever it runs.
                                RMHelpers.SendPacketSpellEffectEntityPos(selectedEntity.World, selectedEntity.Pos, selectedEntity.EntityId, 5, ESpellNames.regeneration2.ToString(), entityplayer.PlayerUID);
                            }

                            // Only a fresh cast pays. With durationleftafterlogoutIn at 42, the
                            // buff is resent for 42 and no mana is taken.
                            if (durationleftafterlogoutIn <= 0)
                            {
                                this.ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
                            }
                        }
                    }
                }
                else
                {
                    if (entityplayer.Alive)
                    {
                        if (durationleftafterlogoutIn > 0)
                        {
                            duration = durationleftafterlogoutIn;
                        }

                        // The self branch both sends the packet and applies status effects through
                        // ApplyChangesTypeBuff, passing the inherited dic field unchanged.
                        RMHelpers.SendPacketApplyBuffRegeneration2((int)duration, entityplayer);

                        this.ApplyChangesTypeBuff(duration, statuseffects, this.dic, entityplayer, isspellscrollIn);

                        if (byEntity.World.Side == EnumAppSide.Client)
                        {
                            byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, (IPlayer)null, 1.0f, 16.0f, 1f);
                        }

                        if (durationleftafterlogoutIn <= 0)
                        {
                            this.ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
                        }
                    }
                }

                // A fresh trace places the completion sphere, so it appears around any hit, buffed
                // or not, and not at all on a self-cast.
                if (this.RayTraceDestinationSelectedEntityAgent(entityplayer, this.Range) != null)
                {
                    Vec3d selectedpos = this.RayTraceDestinationSelectedEntityAgent(entityplayer, this.Range).Pos.XYZ;

                    int colormodstartr = 020;
                    int colormodstartg = 210;
                    int colormodstartb = 020;
                    int alphastart = 220;

                    int colormodendr = 155;
                    int colormodendg = 025;
                    int colormodendb = 155;
                    int alphaend = 035;

                    float speedmodifier = 0.75f;

                    // Uses the same colours and speed as the step sphere, but with 100 lines and
                    // reverseifplayerorcreature set.
                    this.TrySpawnParticlesEntityCompletionSphere(entityplayer, numlinesforspacerelative: 100, reverseifplayerorcreature: true, source: selectedpos, colormodstartr: colormodstartr, colormodstartg: colormodstartg, colormodstartb: colormodstartb, alphastart: alphastart, colormodendr: colormodendr, colormodendg: colormodendg, colormodendb: colormodendb, alphaend: alphaend, speedmodifier: speedmodifier);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
