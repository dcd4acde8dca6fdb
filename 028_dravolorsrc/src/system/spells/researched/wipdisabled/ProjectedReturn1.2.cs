/*
 * Declares a tier-3 neutral conjuration spell with no element. When a player finishes casting, it
 * asks for an unstable summon portal block to be placed near the caster. OnCastStart does nothing,
 * OnCastStep returns false and OnCastCancel returns true. OnCastStop plays the completion sound on
 * the server, sends the portal block request through the RMHelpers packet helper and then charges
 * mana. HorizontalAheadCopy is a separate position helper that turns the caster's yaw into an
 * offset point one block higher.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.helpers;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.wipdisabled
{
    public class ProjectedReturn1 : SpellBase
    {
        /// <summary>
        /// The id passed here is the name of the enum value.
        /// </summary>
        public ProjectedReturn1() : base(ESpellNames.projectedreturn1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            Element = EnumMagicElement.none.ToString();
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            // School "conjuration" yields "dravolor:sounds/effects/castcomplete-conjuration.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer && byEntity is EntityPlayer playerr)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                if (player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f);
                }

                // The point two units ahead of the caster is converted to a block position, which
                // serves as the base for the portal location.
                BlockPos heightctester = player.Pos.AheadCopy(2).AsBlockPos;

                // The portal goes two blocks above that base point, with the domain "dravolor:"
                // and the block code passed separately to the helper.
                RMHelpers.SendPacketSpellSummonPortalBlockChange(byEntity.World, "dravolor:", "spellsummonportal-unstable", heightctester.X, heightctester.Y + 2, heightctester.Z);

                // Mana is charged after the portal request on whichever side runs this, with the
                // scroll flag passed along.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Adding a quarter turn to yaw and taking sin for X and cos for Z works out as follows.
        /// With yaw 0, sin(π/2) = 1 and cos(π/2) = 0, so X moves by offset and Z stays put. Y is
        /// always one above the entity, and yaw, pitch and roll are copied unchanged.
        /// </summary>
        public EntityPos HorizontalAheadCopy(Entity entity, double offset)
        {
            float cos = GameMath.Cos(entity.Pos.Yaw + (float)Math.PI / 2f);
            float sin = GameMath.Sin(entity.Pos.Yaw + (float)Math.PI / 2f);
            return new EntityPos(entity.Pos.X + (double)sin * offset, entity.Pos.Y + 1, entity.Pos.Z + (double)cos * offset, entity.Pos.Yaw, entity.Pos.Pitch, entity.Pos.Roll);
        }
    }
}
