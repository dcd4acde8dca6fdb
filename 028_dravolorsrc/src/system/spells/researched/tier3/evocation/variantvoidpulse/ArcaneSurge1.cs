/*
 * An arcane strike with the same cast flow as the rust area strike. While the spell is held, a
 * purple particle sphere marks the point the caster's view ray hits. On release, sounds play and
 * an attack object is built from the entity type named after this spell's Id. It is placed at the
 * aimed point, facing the caster's yaw, and spawned. The caster then plays a throw animation and
 * mana is consumed. The object, linked through FiredBy, carries the damage.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantvoidpulse;

public class ArcaneSurge1 : SpellBase
{
    public ArcaneSurge1() :
        base(ESpellNames.arcanesurge1.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.evocation.ToString();
        // Arcane element with a dark essence; together with the dark arcane casting particles,
        // this sets the spell apart from the rust strike.
        Element = EnumMagicElement.arcane.ToString();
        ManaCost = DravoLor.configSpell.ARCANESURGE1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.ARCANESURGE1_BASE_CASTTIME;
        Damage = DravoLor.configSpell.ARCANESURGE1_BASE_DAMAGE;
        MoveWhileCasting = true;
        // The spellforge cannot research this spell.
        ResearchableBySpellforge = false;
        RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {

    }
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {

        if (byEntity is EntityPlayer player)
        {
            // The marker is drawn only when the trace finds a point within Range; otherwise this
            // step shows nothing.
            if (RayTraceDestination(player, Range) != null)
            {
                var livepos = RayTraceDestination(player, Range);
                int red = 100;
                int green = 0;
                int blue = 100;
                int alpha = 120;
                int redpart = 50;
                int greenpart = 20;
                int bluepart = 50;
                int alphaparticle = 135;

                // The sphere uses the purple colour set above, redrawn each step at the current
                // aim point so it follows the caster's view.
                TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100f, livepos, red, green, blue, alpha, redpart, greenpart, bluepart, alphaparticle, 0.15F);
            }
        }

        return false;
    }
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            // The aim is traced once more at release, and that point becomes the spawn position of
            // the attack object.
            Vec3d spellimpactposition = RayTraceDestination(player, Range);

            IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);

            // The two impact sounds play at the caster with range 16; the explosion is kept quiet
            // at 0.1 volume under the full-volume hit.
            player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, iplayer, false, 16f, 0.1f);
            player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, iplayer, false, 16f, 1f);

            if (player.World.Side.IsServer())
            {
                // The cast-complete sound for the evocation school plays only on the server side,
                // at half volume.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f);
            }

            // The -unstable entity type for this spell's Id must be registered for the attack
            // object to be created.
            var livetypeimpact = player.World.GetEntityType(new AssetLocation("dravolor:spellattackingobject-" + this.Id + "-unstable"));
            var scanObject = player.World.ClassRegistry.CreateEntity(livetypeimpact) as EntitySpellAttackingObjectRM;
            // FiredBy ties the strike object to the caster who fired it.
            scanObject.FiredBy = player;

            scanObject.Pos.SetPos(spellimpactposition);
            scanObject.ServerPos.SetFrom(scanObject.Pos);
            scanObject.World = player.World;
            // Copying the caster's yaw orients the spawned object along the caster's facing.
            scanObject.Pos.Yaw = player.Pos.Yaw;

            player.World.SpawnEntity(scanObject);

            player.StartAnimation("throw");

            // Mana is taken only after the strike object is in the world.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Cancelling is always allowed, with nothing to undo.
        return true;
    }
}
