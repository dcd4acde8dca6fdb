/*
 * Spawns a temporary mana regeneration object at the spot the caster aims at. While the cast is
 * held, OnCastStep draws a small sphere at the ray-traced destination. OnCastStop traces again; if
 * nothing is hit within Range, it stops. Otherwise it plays the sounds and builds an
 * EntitySpellManaRegenObjectRM from an entity type named after the spell Id. It places that object
 * at the hit point with the caster's yaw and gives it ManaCost and a lifetime. Then it spawns the
 * object, starts the throw animation and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class GiftOfTheMage2 : SpellBase
    {
        public GiftOfTheMage2() : base(ESpellNames.giftofthemage2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();

            ManaCost = DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_DURATION;
            Range = DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_RANGE;
            // This spell turns off attribute modifiers, unlike the buff spells that leave this
            // flag at its default.
            CanUseAttributeModifiers = false;

            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        /// <summary>
        /// Returns false on every call. A preview sphere is drawn only while the trace within Range
        /// finds a destination.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;
                if (RayTraceDestination(plr, Range) != null)
                {
                    Vec3d newposition = RayTraceDestination(plr, Range);
                    int R = 120, G = 50, B = 180, magOpacity = 120;
                    int R_2 = 25, G_2 = 5, B_2 = 150, magOpacity_2 = 135;
                    // These reassignments replace the initial colours, so the sphere uses
                    // 50/100/180 and 25/30/150.
                    R = 50; G = 100; B = 180; magOpacity = 120;
                    R_2 = 25; G_2 = 30; B_2 = 150; magOpacity_2 = 135;
                    TrySpawnParticlesEntitySelectionSphere(plr, 2, true, 100, newposition, R, G, B, magOpacity, R_2, G_2, B_2, magOpacity_2, 0.15f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;
                Vec3d newPosition = RayTraceDestination(plr, Range);
                // A miss leaves the world unchanged: no sound, no spawned object and no mana cost.
                if (newPosition == null) return;
                IPlayer player = plr.World.PlayerByUid(plr.PlayerUID);

                // These two sounds are requested on both sides for the caster's player; only the
                // cast-complete sound below is limited to the server.
                plr.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), plr, player, false, 16F, 0.1f);
                plr.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), plr, player, false, 16F, 1.0f);
                if (plr.World.Side.IsServer())
                {
                    plr.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z, null, 1.0f, 16, 0.5f);
                }
                // The entity type code comes from Id; for an Id of giftofthemage2 it would be
                // dravolor:spellmanaregenobject-giftofthemage2-unstable.
                EntityProperties manaregobj = plr.World.GetEntityType(new AssetLocation("dravolor:spellmanaregenobject-" + Id + "-unstable"));
                EntitySpellManaRegenObjectRM manaregobjentity = plr.World.ClassRegistry.CreateEntity(manaregobj) as EntitySpellManaRegenObjectRM;
                manaregobjentity.Pos.SetPos(newPosition);
                manaregobjentity.Pos.SetFrom(manaregobjentity.Pos);
                manaregobjentity.World = plr.World;
                manaregobjentity.Pos.Yaw = plr.Pos.Yaw;
                // The object is given the spell's ManaCost and a fixed Duration of 180, not the
                // Duration read from config in the constructor.
                manaregobjentity.ManaCost = ManaCost;
                manaregobjentity.Duration = 180;
                plr.World.SpawnEntity(manaregobjentity);
                plr.StartAnimation("throw");
                // A scroll cast uses the overload taking the scroll flag; a normal cast passes
                // ManaCost explicitly.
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
        /// <summary>
        /// Always allows cancelling.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
