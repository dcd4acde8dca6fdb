/*
 * A portal spell that, when the cast ends, plays the completion sound on the server and asks, by
 * packet through RMHelpers, for an unstable summon portal block near the caster; it then spends
 * mana. The domain and the block code are passed separately. HorizontalAheadCopy computes a point
 * along the caster's horizontal facing, but OnCastStop uses Pos.AheadCopy instead.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.wipdisabled
{
    public class ProjectedReturn1 : SpellBase
    {
        public ProjectedReturn1() : base(ESpellNames.projectedreturn1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            Element = EnumMagicElement.none.ToString();
            RunParticlesCasting = dravolor.src.system.enums.EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Returns false and has no effect while the cast is held.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { return false; }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is not EntityPlayer) { return; }
            EntityPlayer byPlayer = (EntityPlayer)byEntity;

            // The completion sound plays only on the server, at half volume with a range of 16.
            if (byPlayer.World.Side.IsServer())
            {
                byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, 
                    byPlayer.Pos.Z, null, 1, 16, 0.5f);
            }

            // AheadCopy(2) follows both yaw and pitch, so looking up or down moves the chosen
            // point up or down; the point is then converted to block coordinates.
            var blockPos = byPlayer.Pos.AheadCopy(2).AsBlockPos;
            // Y is raised by 2, so the portal block is requested two blocks above that point.
            RMHelpers.SendPacketSpellSummonPortalBlockChange(byEntity.World, "dravolor:", 
                "spellsummonportal-unstable", blockPos.X, blockPos.Y + 2, blockPos.Z);
            // Mana is spent right after the request is sent, on whichever side runs this code.
            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) 
            => true;
        /// <summary>
        /// cos(yaw+π/2) equals −sin(yaw) and sin(yaw+π/2) equals cos(yaw), so the result is X +
        /// cos(yaw)·offset and Z − sin(yaw)·offset, always one block above the entity, with its
        /// rotation kept; yaw 0 with offset 2 gives X+2 with Z unchanged. Pitch does not move the
        /// point.
        /// </summary>
        public EntityPos HorizontalAheadCopy(Entity entity, double offset)
        {
            float x = GameMath.Cos(entity.Pos.Yaw + GameMath.PIHALF);
            float z = GameMath.Sin(entity.Pos.Yaw + GameMath.PIHALF);
            return new EntityPos(entity.Pos.X + z * offset, entity.Pos.Y + 1, entity.Pos.Z + x * offset, 
                entity.Pos.Yaw, entity.Pos.Pitch, entity.Pos.Roll);
        }
    }
}
