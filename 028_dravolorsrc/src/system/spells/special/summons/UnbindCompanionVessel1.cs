/*
 * Lets a player unbind a companion body they aim at, or reset their own companion body when aiming
 * at nothing, and spends mana only when one of these succeeds. The constructor takes tier, mana
 * cost, cast time and range from the spell config. OnCastStep only draws particles around an aimed
 * companion. OnCastStop repeats the same ray trace on the server and picks one of three outcomes.
 * Both steps find the target by ray trace out to Range rather than through the entitySel argument.
 */
using dravolor.src.common.entity;
using dravolor.src.common.entity.companion;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.special.summons
{
    public class UnbindCompanionVessel1 : SpellBase
    {
        public UnbindCompanionVessel1() : base(ESpellNames.unbindcompanionvessel1.ToString())
        {
            Tier = 4;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.world.ToString();
            ManaCost = DravoLor.configSpell.UNBINDCOMPANIONVESSEL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.UNBINDCOMPANIONVESSEL1_BASE_CASTTIME;
            Range = DravoLor.configSpell.UNBINDCOMPANIONVESSEL1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is not EntityPlayer byPlayer) { return false; }

            // Particles are drawn only while the ray-traced entity is an EntityCompanionRM; any
            // other entity, or none, draws nothing.
            Entity target = RayTraceDestinationSelectedEntityAgent(byPlayer, Range);
            if (target is not EntityCompanionRM) { return false; }
            var pos = target.Pos.XYZ.Clone();
            // Centres the effect halfway up the target's selection box, e.g. a box 1.8 tall
            // standing at Y 64 gives Y 64.9.
            pos.Y += target.SelectionBox.YSize / 2.0;
            int helperParticleColor = 220;
            // Two particle bursts share the same centre and helperParticleColor but use different
            // settings.
            TrySpawnParticlesEntitySelectionSphere(byPlayer, 4, true, -30, pos,
                10, 10, 10, helperParticleColor, 10, 10, 10, 35,
                1, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
            TrySpawnParticlesEntitySelectionSphere(byPlayer, 4, false, 50, pos,
                100, 0, 200, helperParticleColor, 50, 20, 50, 35,
                1, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
            // Always false, whether or not particles were drawn.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The unbind and reset need the server-side player, so a call on the client, or from a
            // non-player, stops here with no message and no mana spent.
            if (byEntity is not EntityPlayer byPlayer || byEntity.World.Side != EnumAppSide.Server) { return; }
            if (byPlayer.Player is not IServerPlayer serverPlayer) { return; }

            var target = RayTraceDestinationSelectedEntityAgent(byPlayer, Range);
            if (target is EntityCompanionRM companionTarget)
            {
                // A failed unbind sends the invalid-target message and returns before mana is
                // spent; a successful unbind sends no message from this method.
                if (!CompanionManagerRM.TryUnbindCompanionVessel(serverPlayer, target))
                {
                    RMHelpers.SendPacketPlayerMessage(byPlayer.World, "msg-world-invalidcompaniontarget");
                    return;
                }
            }
            else if (target != null)
            {
                // Aiming at any entity that is not a companion is refused with the same message,
                // again without spending mana.
                RMHelpers.SendPacketPlayerMessage(byPlayer.World, "msg-world-invalidcompaniontarget");
                return;
            }
            else
            {
                // With no entity in range, the cast falls back to resetting the caster's companion
                // body; failure and success each send their own message.
                if (!CompanionManagerRM.TryResetCompanionBody(serverPlayer))
                {
                    RMHelpers.SendPacketPlayerMessage(byPlayer.World, "msg-world-nocompanionbodytoreset");
                    return;
                }
                RMHelpers.SendPacketPlayerMessage(byPlayer.World, "msg-world-companionbodyreset");
            }
            // Reached only after a successful unbind or reset.
            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
        }
        /// <summary>
        /// Always true; nothing has to be undone, because no effect or mana is applied before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) 
            => true;
    }
}
