/*
 * Runs a tier-3 conjuration spell that turns a nearby summoned object into an animated entity tied
 * to one of the caster's four pet slots. While the spell is being cast, OnCastStep draws a
 * particle sphere at the point the caster's ray trace hits, and it finds that point again on each
 * call. When casting completes, OnCastStop checks the pet-slot behavior and takes the lowest free
 * slot from GetFirstEmptySlot. It then searches within radius 2 of the ray-trace point for an item
 * or entity whose code path contains "summonedobject-". The first match is despawned, an explosion
 * effect and sounds play, and a new animated-object entity spawns there with the object's code,
 * the caster's IDs and the slot number; mana is charged only after that spawn.
 */
using dravolor.src.common.entity.familiar;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    public class AnimateObject2 : SpellBase
    {
        /// <summary>
        /// The spell's identity comes from the enum name's string, and cost, cast time, damage and
        /// range come from the shared spell config, so balance changes belong in that config rather
        /// than here.
        /// </summary>
        public AnimateObject2() : base(enums.spells.ESpellNames.animateobject2.ToString())
        {
            Tier = 3;
            EssenceType = enums.spells.ESpellEssenceType.neutral.ToString();
            School = enums.spells.ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.ANIMATEOBJECT2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ANIMATEOBJECT2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ANIMATEOBJECT2_BASE_DAMAGE;
            Range = DravoLor.configSpell.ANIMATEOBJECT2_BASE_RANGE;

            //NOT RECCOMENDING CHANGING ANYTHING BELOW
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The sound path is built from the lowercased school, so conjuration gives
            // "dravolor:sounds/effects/castcomplete-conjuration.ogg"; a school with no matching
            // sound file would make this asset path point at nothing.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //cast start
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        // Called frequently to check cast.
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer caster)
            {
                // Particles are drawn only when the ray trace finds a destination within Range; a
                // miss returns null and that tick draws nothing.
                if (RayTraceDestination(caster, Range) != null)
                {
                    // The ray trace runs a second time here rather than reusing the value tested
                    // above.
                    Vec3d destination = RayTraceDestination(caster, Range);

                    //magicparticles
                    int startcolorr = 150;
                    int startcolorg = 150;
                    int startcolorb = 150;
                    int startcolora = 120;
                    float range = 0.25f;
                    float maxdistance = 3.0f;
                    // The fade values are 50,50,50, and the length-like argument works out as
                    // (int)(3.0 * 45) = 135.
                    TrySpawnParticlesEntitySelectionSphere(caster, 2, true, 50, destination, startcolorr, startcolorg, startcolorb, startcolora, 50, 50, 50, (int)(maxdistance * 45), range);
                }
            }
            // Returns false on every call, whether or not particles were drawn.
            return false;
        }

        // Called when cast is completed.
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer caster)
            {
                // Two failure paths follow from here: a caster with no pet-system behavior gets
                // "-errorinsettings1", and a behavior lookup that returns null gets
                // "-errorinsettings2".
                if (caster.HasBehavior<EntityBehaviorPetSystemRM>())
                {
                    EntityBehaviorPetSystemRM bhpetsystem = caster.GetBehavior<EntityBehaviorPetSystemRM>();

                    if (bhpetsystem != null)
                    {

                        bool ConjurationCoreEquippedIn = PlayerHasConjurationCoreEquipped(caster);

                        // With the default argument all four pet slots are checked.
                        int freepetSlot = GetFirstEmptySlot(bhpetsystem);
                        // A full set of pet slots ends the cast here, before anything in the world
                        // is consumed or any mana is charged.
                        if (freepetSlot == -1)
                        {
                            PlayerMessageSpellFailed(caster, "-petslotsarefull");
                            return;
                        }

                        Vec3d destination = RayTraceDestination(caster, Range);
                        // "none" marks that no summoned object was found; the check after the loop
                        // relies on this exact string.
                        string RegisteredPetType = "none";

                        //check if player is targeting a "animate object" to "place" in the world

                        Entity[] entitiesAOE = AOEGetAllItemEntitiesForAnimateObject(caster, destination, 2);
                        // The loop takes only the first matching entity and removes it with
                        // Die(PickedUp), so the object is used up by the spell. The EntityItem
                        // branch matches on the carried itemstack's code, and the second branch
                        // matches on the entity's own code.
                        foreach (Entity entity in entitiesAOE)
                        {
                            if (entity is EntityItem entityItem)
                            {
                                if (entityItem.Itemstack.Collectible.Code.Path.Contains("summonedobject-"))
                                {
                                    RegisteredPetType = entityItem.Itemstack.Collectible.Code;
                                    entityItem.Die(EnumDespawnReason.PickedUp, null);
                                    break;
                                }
                            }
                            if (entity is Entity entity1)
                            {
                                if (entity1.Code.Path.Contains("summonedobject-"))
                                {
                                    RegisteredPetType = entity1.Code;
                                    entity1.Die(EnumDespawnReason.PickedUp, null);
                                    break;
                                }
                            }
                        }
                        // Reaching this point with the sentinel still in place means no item or
                        // entity nearby had "summonedobject-" in its code path, so the cast fails
                        // without charging mana.
                        if (RegisteredPetType == null || RegisteredPetType.Equals("none"))
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                            return;
                        }

                        // The explosion particles are configured and spawned only on the server
                        // side. With radius 15, strength is 5, so MinQuantity is 500 and
                        // AddQuantity is (int)(20 * 15^0.75) ≈ 152.
                        if (byEntity.World.Side.IsServer())
                        {
                            //aoe explosion
                            WeatherSystemServer weatherSys = ((byEntity.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>());
                            SimpleParticleProperties explosionFireParticles = ExplosionParticles.ExplosionFireParticles;
                            int radius = 15;
                            float strength = (float)radius / 3;
                            explosionFireParticles.MinPos.Set(destination.X, destination.Y, destination.Z);
                            explosionFireParticles.MinQuantity = 100 * strength;
                            explosionFireParticles.AddQuantity = (int)(20 * Math.Pow(radius, 0.75));
                            AdvancedParticleProperties explosionFireTrailCubicles = ExplosionParticles.ExplosionFireTrailCubicles;
                            // Velocity, lifetime, quantity and size all scale with strength: the
                            // vertical velocity averages 5.02 with a spread of 0.45, and lifetime
                            // averages 7.5.
                            explosionFireTrailCubicles.Velocity = new NatFloat[]
                            {
                            NatFloat.createUniform(0f, 1f + strength * 0.05f),
                            NatFloat.createUniform(0.02f + strength, 0.2f + strength * 0.05f),
                            NatFloat.createUniform(0f, 1f + strength * 0.05f)
                            };
                            explosionFireTrailCubicles.basePos.Set(destination.X, destination.Y, destination.Z);
                            explosionFireTrailCubicles.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                            explosionFireTrailCubicles.LifeLength = NatFloat.createUniform(1.5f * strength, 0.5f);
                            explosionFireTrailCubicles.Quantity = NatFloat.createUniform(5 * strength, 10f);
                            // sizecalc is 5^0.75 ≈ 3.34, so trail cubicles average about 1.17 in
                            // size with a spread of about 0.40.
                            float sizecalc = (float)Math.Pow(strength, 0.75);
                            explosionFireTrailCubicles.Size = NatFloat.createUniform(0.35f * sizecalc, 0.12f * sizecalc);
                            explosionFireTrailCubicles.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(strength, 0.15), 0.015f * sizecalc);
                            caster.World.SpawnParticles(explosionFireParticles);
                            caster.World.SpawnParticles(explosionFireTrailCubicles);
                        }
                        IPlayer byPlayer = caster.World.PlayerByUid(caster.PlayerUID);
                        // The caster is passed as the dual-call player, so both sides can make
                        // this call without the caster hearing it twice. The explosion plays at
                        // volume 0.1 and the metal hit at full volume, both within range 16.
                        caster.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), caster, byPlayer, false, 16, 0.1f);
                        caster.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), caster, byPlayer, false, 16, 1);

                        //play sound for caster
                        if (caster.World.Side.IsServer())
                        {
                            // The school's success sound is played only from the server, with no
                            // excluded player, at half volume.
                            caster.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, caster.Pos.X, caster.Pos.Y, caster.Pos.Z, null, 1f, 16, 0.5f);
                        }
                        //animateobject

                        EntityProperties entityType = caster.World.GetEntityType(new AssetLocation("dravolor:spellanimateobject-meleeweapon-tier2-normal"));
                        // Spawning and mana use happen only when the created entity is an
                        // EntitySpellAnimateObjectRM.
                        if (caster.World.ClassRegistry.CreateEntity(entityType) is EntitySpellAnimateObjectRM entityAnimateObject)
                        {
                            // The consumed object's code is stored in the synced attributes under
                            // "primaryobject".
                            entityAnimateObject.WatchedAttributes.SetString("primaryobject", RegisteredPetType);

                            //proj stat stuff
                            entityAnimateObject.Pos.X = destination.X;
                            entityAnimateObject.Pos.Y = destination.Y;
                            entityAnimateObject.Pos.Z = destination.Z;
                            // The new entity starts at the ray-trace point and takes on the
                            // caster's current motion and yaw.
                            entityAnimateObject.Pos.Motion.X = byEntity.Pos.Motion.X;
                            entityAnimateObject.Pos.Motion.Y = byEntity.Pos.Motion.Y;
                            entityAnimateObject.Pos.Motion.Z = byEntity.Pos.Motion.Z;
                            entityAnimateObject.Pos.Yaw = byEntity.Pos.Yaw;
                            entityAnimateObject.World = caster.World;
                            // ServerPos is copied from Pos so that both positions agree at spawn.
                            // PositionBeforeFalling is set to the same point, so fall tracking
                            // starts from the spawn location.
                            entityAnimateObject.ServerPos.SetFrom(entityAnimateObject.Pos);
                            entityAnimateObject.PositionBeforeFalling.Set(entityAnimateObject.Pos.X, entityAnimateObject.Pos.Y, entityAnimateObject.Pos.Z);
                            entityAnimateObject.Attributes.SetString("origin", "playerplaced");

                            // The caster's entity ID and player UID are stored as guard targets in
                            // the synced attributes.
                            entityAnimateObject.WatchedAttributes.SetLong("guardedEntityId", byEntity.EntityId);
                            if (caster != null)

                            {
                                entityAnimateObject.WatchedAttributes.SetString("guardedPlayerUid", caster.PlayerUID);
                            }

                            // The slot number (1 to 4) chosen above is recorded on the entity
                            // itself.
                            entityAnimateObject.WatchedAttributes.SetInt("freepetslot", freepetSlot);

                            byEntity.World.SpawnEntity(entityAnimateObject);
                            caster.StartAnimation("throw");
                            //consume mana
                            ConsumeManaForSpell(caster, Id, isspellscrollIn);
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-errorinsettings2");
                        return;
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-errorinsettings1");
                    return;
                }
            }
        }

        // Called when casting is cancelled.
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Returns a slot from 1 to 4, or -1 when no slot is free. With restricttoslot1In true
        /// only slot 1 is checked, and with false all four slots are checked.
        /// </summary>
        public int GetFirstEmptySlot(EntityBehaviorPetSystemRM petsystemIn, bool restricttoslot1In = false)
        {
            if (restricttoslot1In)
            {
                // A slot counts as free when its stored entity ID is 0. With the restriction on
                // and slot 1 taken, execution falls through to -1.
                if (petsystemIn.PetSlot1EntityID == 0)
                {
                    return 1;
                }
            }
            else
            {
                // The slots are checked in order, so the lowest free one wins; for example, with
                // slot 1 holding an entity and slot 2 at 0, the result is 2.
                if (petsystemIn.PetSlot1EntityID == 0)
                {
                    return 1;
                }
                else if (petsystemIn.PetSlot2EntityID == 0)
                {
                    return 2;
                }
                else if (petsystemIn.PetSlot3EntityID == 0)
                {
                    return 3;
                }
                else if (petsystemIn.PetSlot4EntityID == 0)
                {
                    return 4;
                }
            }

            return -1;
        }

        private bool PlayerHasConjurationCoreEquipped(EntityPlayer player)
        {
            bool hasitem = false;
            // Only index 7 of the caller's "character" inventory is checked.
            IInventory characterinv = player.Player.InventoryManager.GetOwnInventory("character");
            ItemSlot charslot = characterinv[7];
            string codearmorslot = charslot?.Itemstack?.Collectible?.Code?.Path;
            if (charslot.Empty == false)
            {
                // The item's code path must contain both "attunementcore-" and "-conjuration"; a
                // slot holding any other item, or an empty slot, gives false.
                if (codearmorslot != null && codearmorslot.Contains("attunementcore-") && codearmorslot.Contains("-conjuration"))
                {
                    hasitem = true;
                }
            }
            return hasitem;
        }
    }
}
