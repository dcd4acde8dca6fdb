/*
 * Defines a light-essence utility spell that, on release, snaps the caster's camera, head and body
 * to one fixed yaw. It then plays a server-side completion sound and charges mana. Only cost and
 * cast time come from the config; no damage, range or element is set, and casting steps do
 * nothing.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;




namespace dravolor.src.system.spells.researched.tier1.general;

public class TrueNorth1 : SpellBase
{
    public TrueNorth1() : base(ESpellNames.truenorth1.ToString())
    {
        //meta datas
        Tier = 1;
        EssenceType = ESpellEssenceType.light.ToString();
        School = ESpellSchool.general.ToString();

        //costs
        ManaCost = DravoLor.configSpell.TRUENORTH1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.TRUENORTH1_BASE_CASTTIME;

        //particles
        RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();

        //sounds
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        //run server and client code
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // There are no per-step effects; the step always returns false.
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        //run server and client code
        if (byEntity is EntityPlayer player)
        {
            //north = ∏ (3.14) --> 3.142
            //east = 1/2∏ (1.57) --> 1.571
            //south = 0
            //west = 3/2∏ (4.71) --> 4.713

            float yaw = 3.145f;

            // 3.145 sits just above π (3.14159), the north value in the table above. The same
            // number goes to the camera, head and body.
            if (player.World.Side.IsClient())
            {
                if (player.Api is ICoreClientAPI api)
                {
                    // Turns the local client's camera view. This is the only place here where the
                    // view heading is changed.
                    api.World.Player.CameraYaw = yaw;  //this only works on the client
                }
            }

            //spin head
            player.Pos.HeadYaw = yaw;
            // HeadYaw and BodyYaw are set on whichever side runs this, so both the client and
            // server copies of the entity get the new heading.
            player.BodyYaw = yaw;

            //boom sound
            if (player.World.Side == EnumAppSide.Server)
            {
                // The null player plus the server-only gate plays the completion sound once,
                // within 16 blocks.
                _ = player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
            }
                        
            // Mana is charged after the turn, with the scroll flag passed through unchanged.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Returns true for every cancel reason; nothing takes effect before OnCastStop.
        return true;
    }
}
