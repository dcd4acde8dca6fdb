/*
 * Defines a tier-3 neutral incantation that places a mana-regeneration entity at the point the
 * caster aims at. While the cast is held, OnCastStep ray-traces a destination within Range and
 * draws a particle sphere there each step. On release, OnCastStop traces again and plays two game
 * sounds, plus the school sound on the server. It then creates the entity from a type code built
 * from the spell id, puts it at the traced point, spawns it, starts the throw animation and
 * charges mana. Attribute modifiers are switched off for this spell in the constructor.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.staticlists;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    /// <summary>Valnetix Magic — Spell Class (systemmagictradition/spells/researched/tier3/incantation).</summary>
    public class GiftOfTheMage2 : SpellBase
    {
        /// <summary>
        /// Range and Duration are read from configuration along with cost and cast time. The entity
        /// spawned below gets its own fixed lifetime instead of this Duration.
        /// </summary>
        public GiftOfTheMage2() : base(ESpellNames.giftofthemage2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_DURATION;
            this.Range = DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_RANGE;
            this.CanUseAttributeModifiers = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;

                // The destination is traced twice per step, once for the null check and once for
                // the value. A null result skips the particles.
                if (RayTraceDestination(plr, this.Range) != null)
                {
                    Vec3d ParticleOrigin1 = RayTraceDestination(plr, this.Range);

                    int red = 120;
                    int blue = 50;
                    int green = 180;
                    int size = 120;

                    int minvelocity = 25;
                    int addvelocity = 5;
                    int minquantity = 150;
                    int maxquantity = 135;

                    red = 50;
                    blue = 100;
                    green = 180;
                    size = 120;

                    minvelocity = 25;
                    addvelocity = 30;
                    minquantity = 150;
                    maxquantity = 135;

                    // The sphere is centred on the traced point and uses the values set just
                    // above.
                    TrySpawnParticlesEntitySelectionSphere(plr, 2, true, 100, ParticleOrigin1, red, blue, green, size, minvelocity, addvelocity, minquantity, maxquantity, 0.15f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;

                if (plr != null)
                {
                    // Traced once at release. This point becomes the spawned entity's position.
                    Vec3d dest = RayTraceDestination(plr, Range);

                    var player = plr.World.PlayerByUid(plr.PlayerUID);

                    // These two sounds are played at the caster, for the caster's own player
                    // object, outside the server-side check.
                    plr.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), plr, player, false, 16f, 0.1f);
                    plr.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), plr, player, false, 16f, 1.0f);

                    if (plr.World.Side.IsServer())
                    {
                        plr.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z, null, 1f, 16f, 0.5f);
                    }

                    // The type code inserts the spell id into a fixed pattern. For example, an Id
                    // of giftofthemage2 gives
                    // dravolor:spellmanaregenobject-giftofthemage2-unstable.
                    var entityspellmanaregenobjecttype = plr.World.GetEntityType(new AssetLocation("dravolor:spellmanaregenobject-" + Id + "-unstable"));

                    EntitySpellManaRegenObjectRM spellmanaregenobject = plr.World.ClassRegistry.CreateEntity(entityspellmanaregenobjecttype) as EntitySpellManaRegenObjectRM;

                    // The entity takes the traced point and the caster's yaw, and carries this
                    // spell's mana cost.
                    spellmanaregenobject.Pos.SetPos(dest);
                    spellmanaregenobject.Pos.SetFrom(spellmanaregenobject.Pos);
                    spellmanaregenobject.World = plr.World;
                    spellmanaregenobject.Pos.Yaw = plr.Pos.Yaw;
                    spellmanaregenobject.ManaCost = this.ManaCost;
                    // Lifetime is fixed at 180 here, independent of the configured Duration.
                    spellmanaregenobject.Duration = 180;

                    plr.World.SpawnEntity(spellmanaregenobject);

                    // Plays the caster's throw animation as the entity is placed.
                    plr.StartAnimation("throw");

                    // Scroll casts use the overload that takes the scroll flag. Normal casts pass
                    // ManaCost directly.
                    if (isspellscrollIn)
                    {
                        ConsumeManaForSpell(plr, Id, isspellscrollIn);
                    }
                    else
                    {
                        ConsumeManaForSpell(plr, Id, ManaCost);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Returns true for every cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
