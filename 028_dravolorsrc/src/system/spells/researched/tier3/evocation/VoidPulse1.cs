/*
 * An aimed area strike: while the spell is held, a small rust-coloured particle sphere marks the
 * point the caster's view ray hits within Range. On release it plays impact and cast sounds and
 * builds an attack object from the registered entity type named after the spell Id. The object is
 * placed at the aimed point, facing the caster's yaw, and spawned into the world. The caster then
 * plays a throw animation and the mana cost is charged. The object, tied to the caster through
 * FiredBy, carries out the strike itself.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.evocation;

public class VoidPulse1 : SpellBase
{
    public VoidPulse1() :
        base(ESpellNames.voidpulse1.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.evocation.ToString();
        // The element and HasElementalVariants together let this spell use the rust-coloured
        // particle and attack variants.
        Element = EnumMagicElement.rust.ToString();
        ManaCost = DravoLor.configSpell.VOIDPULSE1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.VOIDPULSE1_BASE_CASTTIME;
        Damage = DravoLor.configSpell.VOIDPULSE1_BASE_DAMAGE;
        Range = DravoLor.configSpell.VOIDPULSE1_BASE_RANGE;
        MoveWhileCasting = true;
        HasElementalVariants = true;//have to enable this on any spell that uses elemental particles particles
        RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {

    }
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {

        if (byEntity is EntityPlayer player)
        {
            // Particles are drawn only when the ray trace finds a destination within Range, so
            // aiming beyond reach shows no marker.
            if (RayTraceDestination(player, Range) != null)
            {
                var livepos = RayTraceDestination(player, Range);
                int red = 58;
                int green = 34;
                int blue = 10;
                int alpha = 120;
                int redpart = 5;
                int greenpart = 5;
                int bluepart = 5;
                int alphaparticle = 135;

                // The marker is redrawn on every step at the current aim point, so it follows the
                // caster's view while held.
                TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100f, livepos, red, green, blue, alpha, redpart, greenpart, bluepart, alphaparticle, 0.15F);
            }
        }

        return false;
    }
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            // The impact point is traced again on release, so the strike lands where the caster
            // looks at that moment, not where the last marker was drawn.
            Vec3d spellimpactposition = RayTraceDestination(player, Range);

            IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);

            // The explosion and metal-hit sounds play at the caster with range 16, the first at
            // volume 0.1 and the second at full volume.
            player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, iplayer, false, 16f, 0.1f);
            player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, iplayer, false, 16f, 1f);

            if (player.World.Side.IsServer())
            {
                // The school's cast-complete sound plays only on the server, at half volume.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f);
            }

            // The attack object's entity type code is built from the spell Id followed by
            // -unstable, so each spell needs its own registered type with that code.
            var livetypeimpact = player.World.GetEntityType(new AssetLocation("dravolor:spellattackingobject-" + this.Id + "-unstable"));
            var scanObject = player.World.ClassRegistry.CreateEntity(livetypeimpact) as EntitySpellAttackingObjectRM;
            // FiredBy links the spawned object to the caster, so its hits can be tied back to
            // them.
            scanObject.FiredBy = player;
            float yaw = 0;

            scanObject.Pos.SetPos(spellimpactposition);
            scanObject.ServerPos.SetFrom(scanObject.Pos);
            scanObject.World = player.World;
            // The object takes the caster's yaw, so it faces the way the caster was looking.
            scanObject.Pos.Yaw = player.Pos.Yaw;

            player.World.SpawnEntity(scanObject);

            player.StartAnimation("throw");

            // Mana is charged after the object has been spawned.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Cancelling is always allowed and refunds or charges nothing.
        return true;
    }
}
