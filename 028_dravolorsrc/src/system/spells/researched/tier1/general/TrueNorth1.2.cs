/*
 * Defines a tier-one light spell that turns the casting player to a fixed yaw when the cast is
 * released. OnCastStop sets the camera yaw on the client and sets head and body yaw on whichever
 * side runs it. It then plays the completion sound on the server, shows a light buff effect and
 * consumes mana. The start, step and cancel hooks do no work.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier1.general;

public class TrueNorth1 : SpellBase
{
    public TrueNorth1() : base(ESpellNames.truenorth1.ToString())
    {
        Tier = 1;
        EssenceType = ESpellEssenceType.light.ToString();
        School = ESpellSchool.general.ToString();

        ManaCost = DravoLor.configSpell.TRUENORTH1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.TRUENORTH1_BASE_CASTTIME;

        RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();

        // Built from the lowercased school name, giving the shared general-school completion
        // sound.
        SoundAssetLocationSpellCastingSuccessful = new($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        //empty
    }

    /// <summary>
    /// Returns false on every step; the effect is applied only at stop.
    /// </summary>
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
    {
        if (byEntity is EntityPlayer player)
        {
            // Fixed yaw of 3.145 radians, applied to camera, head and body alike.
            float yaw = 3.145f;

            // Camera yaw is reachable only through the client API, so the server skips this step.
            if (player.World.Side.IsClient())
            {
                if (player.Api is ICoreClientAPI capi)
                {
                    capi.World.Player.CameraYaw = yaw;
                }
            }

            // Head and body yaw are set on both sides so the entity's orientation agrees with the
            // camera.
            player.Pos.HeadYaw = yaw;
            player.BodyYaw = yaw;

            if (player.World.Side == EnumAppSide.Server)
            {
                // Server-only completion sound, range 16 at full volume.
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
            }

            RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.lightbuffeffect.ToString(), player.PlayerUID, Id.ToString());

            // Mana is always consumed for a player caster, since this spell has no failure path.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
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
