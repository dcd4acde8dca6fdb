/*
 * Defines the arcane variant of the touch spell, with dark essence and its own ARCANETOUCH1 config
 * values. During casting, each step traces the aim up to Range and spawns a small particle sphere
 * at the returned point. On release it plays a launch sound, damages entities within 2.5 blocks of
 * the traced point with the arcane element, up to a configured cap, plays one server-side
 * completion sound, bursts particles at the hit and charges mana last. Unlike the base touch
 * spell, it is marked not researchable by the spellforge.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;




namespace dravolor.src.system.spells.researched.tier1.general.variantstemporaltouch;

public class ArcaneTouch1 : SpellBase
{
    public ArcaneTouch1() : base(ESpellNames.arcanetouch1.ToString())
    {
        //meta datas
        Tier = 1;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.general.ToString();
        // Element is passed to DamageEntitiesWithArea in OnCastStop, so it sets the element of
        // this variant's area damage.
        Element = EnumMagicElement.arcane.ToString();

        //costs
        ManaCost = DravoLor.configSpell.ARCANETOUCH1_BASE_MANACOST;
        // Cost and cast time come from the ARCANETOUCH1 keys, separate from the other touch
        // spells, so each spell is tuned on its own.
        CastTime = DravoLor.configSpell.ARCANETOUCH1_BASE_CASTTIME;

        //damage
        Damage = DravoLor.configSpell.ARCANETOUCH1_BASE_DAMAGE;

        //range
        Range = DravoLor.configSpell.ARCANETOUCH1_BASE_RANGE;

        //can move while casting
        MoveWhileCasting = true;

        //special flags - variants are not researchable
        ResearchableBySpellforge = false;

        //particles
        RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();

        //sounds
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        //run server and client code
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        //do client stuff, start with particles
        if (byEntity is EntityPlayer player)
        {
            //trace the player
            if (RayTraceDestination(player, Range) != null)
            {
                // destination is non-null at this point, and both particle calls are centred on
                // it.
                Vec3d destination = RayTraceDestination(player, Range);

                //set color for particles
                int r = 135;   //dark purple
                // Together with 45, 30 and 40 in the calls below, these values differ from the
                // rust touch spell. The 35 and all the float arguments match it.
                int g = 20;  //dark green - skylight
                int b = 215;   //purple
                int a = 220;  //255 is normal
                // The first spawn passes 1 and true, the second 3 and false. Edit both calls, and
                // the ones in OnCastStop, to keep the look consistent.
                TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, destination, r, g, b, a,
                    45, 30, 40, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, destination, r, g, b, a,
                    45, 30, 40, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
            }
        }

        // Always returns false, whether or not the trace hit.
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        //run server and client code
        if (byEntity is EntityPlayer player)
        {
            IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
            // The caster is passed as the dual-call player, so running on both sides does not
            // double the bounce for the caster.
            _ = player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8);

            // Damage is computed before the trace, from GetModifiedDamage for this spell's Id.
            float damageTransform = GetModifiedDamage(player, Id);

            //do spell effect
            //sphere effect upon target hit
            Vec3d target = RayTraceDestination(player, Range);
            // Radius 2.5 and the configured cap bound the hit. target may be null when the trace
            // finds nothing; the call still runs, and only the visuals below check for null.
            DamageEntitiesWithArea(player, target, 2.5f, DravoLor.configSpell.ARCANETOUCH1_BASE_MAXTARGETS, damageTransform, Element, 0);

            //boom sound
            if (player.World.Side == EnumAppSide.Server)
            {
                // The server-only gate with a null player sends the completion sound once to
                // everyone within 16 blocks.
                _ = player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
            }
            

            //boom visual
            if (target != null)
            {
                // These match OnCastStep's colours, so the cast and impact particles share a
                // palette.
                int r = 135;   //dark purple
                int g = 20;  //dark green - skylight
                int b = 215;   //purple
                int a = 220;  //255 is normal
                // The impact passes 100 in both calls, versus 1 and 3 while casting. The second
                // call uses 1.5 where the first uses 0.15.
                TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10, target, r, g, b, a,
                    45, 30, 40, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0, -1);
                TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1, target, r, g, b, a,
                    45, 30, 40, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1);
            }

            // Mana is charged last, even if target was null, with the scroll flag passed through.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Returns true for every cancel reason; mana is charged only in OnCastStop, so nothing
        // needs undoing.
        return true;
    }
}
