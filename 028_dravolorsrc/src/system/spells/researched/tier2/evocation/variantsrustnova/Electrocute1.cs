/*
 * Defines a lightning attack spell that, once its cast finishes, spawns a nova projectile just
 * behind the caster. The constructor loads tier, essence, element and the configured cost, cast
 * time, damage and range into SpellBase. Only OnCastStop acts, and only when the caster is an
 * EntityPlayer. It scales the damage, plays a local sound and a server-only completion sound,
 * creates the element's nova entity and places it, spawns it, starts the throw animation and
 * finally spends mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustnova
{
    public class Electrocute1 : SpellBase
    {
        public Electrocute1() : base(ESpellNames.electrocute1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.lightning.ToString();
            // Cost, cast time, damage and range are taken from the ELECTROCUTE1 config entries
            // when the spell is constructed.
            ManaCost = DravoLor.configSpell.ELECTROCUTE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ELECTROCUTE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ELECTROCUTE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.ELECTROCUTE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
            // Built from School, which is set above; "evocation" yields
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns false on every step without doing any work.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            //runs on completion of OnCastStart, OnCastStep
            if (byEntity is EntityPlayer player)
            {
                //uses the difficulty config values to modify damage.
                float modifiedDamage = GetModifiedDamage(player, Id);

                //plays the cast sound
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byPlayer, false, 8f, 1f);

                //plays the successful cast sound
                if (player.World.Side.IsServer())
                {
                    // Guarded by IsServer, so only the server plays it, at the caster's
                    // coordinates with pitch 1, range 16 and volume 0.5.
                    player.World.PlaySoundAt(
                        SoundAssetLocationSpellCastingSuccessful,
                        player.Pos.X,
                        player.Pos.Y,
                        player.Pos.Z,
                        null,
                        1f,
                        16f,
                        0.5f
                        );
                }

                // Element "lightning" gives
                // dravolor:spellprojectilerustnova-tier1-lightning. It must map to an
                // EntityProjectileSpellRustNovaRM, or the as cast leaves entity null for the lines
                // below.
                EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM entity = player.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;

                // Basic attributes
                entity.FiredBy = player; // The shooter
                entity.Damage = modifiedDamage; // How much health to substract when it hits an unarmored entity
                entity.ProjectileStack = slot.Itemstack; // used for calculating armor penetration      
                entity.Element = Element;      

                // The projectile is set 0.21 behind the caster and 0.25 up, with only position
                // given; no motion vector is assigned.
                entity.Pos.SetPos(player.Pos.BehindCopy(0.21).XYZ.Add(0, 0.25, 0));       
                entity.ServerPos.SetFrom(entity.Pos);

                entity.World = player.World;
                // SpawnEntity runs after Pos, World and the damage fields are filled, so the
                // entity enters the world fully set up.
                player.World.SpawnEntity(entity);

                // Mana is spent only after the spawn and the animation.
                player.StartAnimation("throw");

                //handles mana drain of casting when it has completed.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for any cancelReason.
            return true;
        }
    }
}
