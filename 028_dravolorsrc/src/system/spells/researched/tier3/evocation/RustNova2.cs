/*
 * Casts a tier-3 rust evocation spell whose effect all happens when casting stops. The constructor
 * reads cost, cast time, damage and range from the spell config. OnCastStart does nothing and
 * OnCastStep returns false. For a player caster, OnCastStop works out the modified damage, plays
 * the sounds, builds a nova projectile entity, places it just behind the player and spawns it. It
 * then starts the throw animation and charges mana. OnCastCancel returns true.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.evocation
{
    public class RustNova2 : SpellBase
    {
        /// <summary>
        /// Base stats are read from DravoLor.configSpell once, at construction. The success sound
        /// path is built from the lowercased School, so "evocation" gives
        /// "dravolor:sounds/effects/castcomplete-evocation.ogg".
        /// </summary>
        public RustNova2() : base(ESpellNames.rustnova2.ToString())
        {
            Tier = (int)ESpellTier.Tier3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.rust.ToString();
            ManaCost = DravoLor.configSpell.RUSTNOVA2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RUSTNOVA2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.RUSTNOVA2_BASE_DAMAGE;
            Range = DravoLor.configSpell.RUSTNOVA2_BASE_RANGE;
            MoveWhileCasting = true;
            HasElementalVariants = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // No per-step work is done, and every step returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only a player caster gets an effect. Any other EntityAgent spawns nothing and spends
            // no mana.
            if (byEntity is EntityPlayer player)
            {
                float dmgModified = GetModifiedDamage(player, Id);
                IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);
                // The bounce sound plays on whichever side runs this method, with range 8 and
                // volume 1. The completion sound below is limited to the server.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, iplayer, false, 8, 1);
                if (player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, pitch: 1, range: 16, volume: 0.5f);
                }
                // The entity code uses "tier2" and the lowercased Element, so Element "rust" looks
                // up "dravolor:spellprojectilerustnova-tier2-rust".
                EntityProperties eprop = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier2-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM spawnDmg = player.World.ClassRegistry.CreateEntity(eprop) as EntityProjectileSpellRustNovaRM;
                spawnDmg.FiredBy = player;
                spawnDmg.Damage = dmgModified;
                spawnDmg.ProjectileStack = slot.Itemstack;
                spawnDmg.Element = Element;
                // The spawn point is 0.21 blocks behind the player and raised 0.25 blocks. Unlike
                // the orb spell, no motion is assigned here.
                spawnDmg.Pos.SetPos(player.Pos.BehindCopy(0.21).XYZ.Add(0, (double)0.25, 0));
                // This copies the position onto the server position, keeping the stored positions
                // the same before spawning.
                spawnDmg.ServerPos.SetFrom(spawnDmg.Pos);
                spawnDmg.World = player.World;
                player.World.SpawnEntity(spawnDmg);
                player.StartAnimation("throw");
                // Mana is charged after the projectile has been spawned. isspellscrollIn is passed
                // through to ConsumeManaForSpell unchanged.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
