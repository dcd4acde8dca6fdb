/*
 * Consumes a summoned object lying near the point the caster aims at and spawns an animated-object
 * entity tied to the caster's pet system. While the spell is held, OnCastStep draws a grey
 * particle sphere at the ray-traced destination. On release, OnCastStop checks the pet behaviour
 * and gets a slot from GetFirstEmptySlot. It then removes the first matching object within radius
 * 2 and spawns the new entity at that spot, storing the object code, owner and slot in its watched
 * attributes. Mana is charged only after the entity has been created, and only player casters get
 * any effect.
 */
using System;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.API.Common;
using System.Linq;
using Vintagestory.API.Client;
using dravolor.src.system.abstracts;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using dravolor.src.common.entity.projectile;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    public class AnimateObject1 : SpellBase
    {
        public AnimateObject1() : base(ESpellNames.animateobject1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.ANIMATEOBJECT1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ANIMATEOBJECT1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ANIMATEOBJECT1_BASE_DAMAGE;
            Range = DravoLor.configSpell.ANIMATEOBJECT1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The sound path is built from the lower-cased school, so "conjuration" yields MODID +
            // ":sounds/effects/castcomplete-conjuration.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + (School.ToLower()) + ".ogg");
        }

        /// <summary>
        /// Nothing happens at cast start; the preview runs in OnCastStep and the actual effect in
        /// OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // RayTraceDestination is called once for the null test and again for the value;
                // when it returns null, no preview is drawn for this step.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d destination = RayTraceDestination(player, Range);
                    int color_r = 150;
                    int color_g = 150;
                    int color_b = 150;
                    int color_maxalpha = 120;
                    // The preview is grey (RGB 150, 150, 150, max alpha 120) and is redrawn at the
                    // current destination on every step.
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 50f, destination, color_r, color_g, color_b, color_maxalpha, 50, 50, 50, 135, 0.25f);
                }
            }

            // Always returns false, whatever the caster is aiming at.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // Two separate failure messages tell a missing behaviour apart from a lookup that
                // returns null.
                if (!player.HasBehavior<EntityBehaviorPetSystemRM>())
                {
                    PlayerMessageSpellFailed((byEntity as EntityPlayer), "-errorinsettings1");
                }
                else
                {
                    EntityBehaviorPetSystemRM petitem = player.GetBehavior<EntityBehaviorPetSystemRM>();
                    if (petitem == null)
                    {
                        PlayerMessageSpellFailed((byEntity as EntityPlayer), "-errorinsettings2");
                    }
                    else
                    {
                        bool hasattunementcore_conjuration = PlayerHasConjurationCoreEquipped(player);
                        // Passing false searches all four slots; "-petslotsarefull" comes only
                        // when none is free.
                        int petslot = GetFirstEmptySlot(petitem, false);


                        if (petslot == -1)
                        {
                            PlayerMessageSpellFailed(player, "-petslotsarefull");
                        }
                        else
                        {

                            // The destination is traced again at release, so it follows where the
                            // caster aims now rather than where the last preview was drawn.
                            Vec3d destination = RayTraceDestination(player, Range);

                            string primaryobject = "none";
                            Entity[] nearbyentities = AOEGetAllItemEntitiesForAnimateObject(player, destination, 2);
                            // The first candidate that matches ends the loop and is removed with
                            // Die(PickedUp), so at most one summoned object is used per cast.
                            foreach (Entity entity in nearbyentities)
                            {

                                // Dropped items are matched by the code of the stack they carry,
                                // and other entities by their own entity code below; either way
                                // the full code is kept as a string for the pet.
                                EntityItem entityitem = entity as EntityItem;
                                if (entityitem != null)
                                {
                                    if (entityitem.Itemstack.Collectible.Code.Path.Contains("summonedobject-"))
                                    {
                                        primaryobject = entityitem.Itemstack.Collectible.Code;
                                        entityitem.Die(EnumDespawnReason.PickedUp);
                                        break;
                                    }
                                }

                                if (entity != null)
                                {
                                    if (entity.Code.Path.Contains("summonedobject-"))
                                    {
                                        primaryobject = entity.Code;
                                        entity.Die(EnumDespawnReason.PickedUp);
                                        break;
                                    }
                                }
                            }

                            // "none" is the sentinel for no match found, and a null code is
                            // treated the same way, so nothing spawns and no mana is charged.
                            if (primaryobject == null || primaryobject.Equals("none"))
                            {
                                PlayerMessageSpellFailed((byEntity as EntityPlayer), "-notargetselected");
                            }
                            else
                            {

                                // The burst uses strength 15, giving scale 5: MinQuantity becomes
                                // 500, AddQuantity is (int)(20 * 15^0.75) = 152, and the Y
                                // velocity is centred on 5.02.
                                if (player.World.Side.IsServer())
                                {
                                    var mod = (player.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                                    SimpleParticleProperties particles = ExplosionParticles.ExplosionFireParticles;
                                    int strength = 15;
                                    float scale = strength / 3f;
                                    particles.MinPos.Set(destination.X, destination.Y, destination.Z);
                                    particles.MinQuantity = 100f * scale;
                                    particles.AddQuantity = (int)(20 * Math.Pow(strength, 0.75));
                                    player.World.SpawnParticles(particles);

                                    var hd = ExplosionParticles.ExplosionFireTrailCubicles;
                                    hd.Velocity = new NatFloat[]
                                    {
                                        NatFloat.createUniform(0f, 1f+scale*0.05f),
                                        NatFloat.createUniform(0.02f+scale, 0.2f+scale*0.05f),
                                        NatFloat.createUniform(0f, 1f+scale*0.05f),
                                    };
                                    hd.basePos.Set(destination.X, destination.Y, destination.Z);
                                    hd.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                                    hd.LifeLength = NatFloat.createUniform(1.5f*scale, 0.5f);
                                    hd.Quantity = NatFloat.createUniform(5f*scale, 10);
                                    // With scale 5, sizeMul = 5^0.75 ≈ 3.34, so cubicle size is
                                    // uniform around 1.17 with spread 0.40, and lifetime centres
                                    // on 7.5 seconds.
                                    float sizeMul = (float)Math.Pow(scale, 0.75);
                                    hd.Size = NatFloat.createUniform(0.35f*sizeMul, 0.12f*sizeMul);
                                    hd.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f*(float)Math.Pow(scale, 0.15), 0.015f*sizeMul);
                                    player.World.SpawnParticles(hd);
                                }
                                IPlayer byDPlayer = player.World.PlayerByUid(player.PlayerUID);                                
                                // Both impact sounds are played through the caster's own IPlayer
                                // on either side, within range 16.
                                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, byDPlayer, false, 16, 0.1f);
                                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byDPlayer, false, 16, 1f);

                                if (player.World.Side.IsServer())
                                {
                                    // The cast-complete sound is played only on the server, at the
                                    // caster's position.
                                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 0.5f);
                                }

                                // The spawned type is always the fixed melee-weapon tier-1 entity,
                                // whatever object was consumed; the consumed code reaches the
                                // entity only through the "primaryobject" attribute.
                                EntityProperties spawnobjecttype = player.World.GetEntityType(new AssetLocation(DravoLor.MODID + ":spellanimateobject-meleeweapon-tier1-normal"));
                                EntitySpellAnimateObjectRM spawnobject = player.World.ClassRegistry.CreateEntity(spawnobjecttype) as EntitySpellAnimateObjectRM;
                                // If the created entity is not an EntitySpellAnimateObjectRM,
                                // nothing spawns and no mana is taken, but the summoned object has
                                // already been removed above.
                                if (spawnobject != null)
                                {
                                    // All attributes are set before SpawnEntity, so they are
                                    // present when the entity first enters the world.
                                    spawnobject.WatchedAttributes.SetString("primaryobject", primaryobject);
                                    spawnobject.Pos.X = destination.X;
                                    spawnobject.Pos.Y = destination.Y;
                                    spawnobject.Pos.Z = destination.Z;
                                    spawnobject.Pos.Motion.X = byEntity.Pos.Motion.X;
                                    spawnobject.Pos.Motion.Y = byEntity.Pos.Motion.Y;
                                    spawnobject.Pos.Motion.Z = byEntity.Pos.Motion.Z;
                                    spawnobject.Pos.Yaw = byEntity.Pos.Yaw;
                                    spawnobject.World = player.World;
                                    spawnobject.ServerPos.SetFrom(spawnobject.Pos);
                                    // PositionBeforeFalling starts at the spawn point, so the fall
                                    // is measured from the destination.
                                    spawnobject.PositionBeforeFalling.Set(spawnobject.Pos.X, spawnobject.Pos.Y, spawnobject.Pos.Z);
                                    spawnobject.Attributes.SetString("origin", "playerplaced");
                                    spawnobject.WatchedAttributes.SetLong("guardedEntityId", byEntity.EntityId);
                                    if (player != null)
                                    {
                                        spawnobject.WatchedAttributes.SetString("guardedPlayerUid", player.PlayerUID);
                                    }
                                    // The slot number found above is recorded so the pet knows
                                    // which slot of the owner's pet system it occupies.
                                    spawnobject.WatchedAttributes.SetInt("freepetslot", petslot);
                                    byEntity.World.SpawnEntity(spawnobject);

                                    player.StartAnimation("throw");
                                    // Mana is charged last, only after a successful spawn, through
                                    // ConsumeManaForSpell with the scroll flag.
                                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                                }
                            }
                        }
                    }
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// A slot is free when its stored entity ID is 0L. With true, only slot 1 is checked: it
        /// returns 1 or -1. With false, slots 1 to 4 are checked in order and the first free one is
        /// returned. Example: with slot 1 holding ID 42 and slot 2 holding 0, false gives 2 and
        /// true gives -1.
        /// </summary>
        public int GetFirstEmptySlot(EntityBehaviorPetSystemRM petsystemIn, bool restricttoslot1In)
        {
            if (restricttoslot1In)
            {
                return (petsystemIn.PetSlot1EntityID == 0L) ? 1 : -1;
            }
            else
            {
                if (petsystemIn.PetSlot1EntityID == 0L) { return 1; }
                if (petsystemIn.PetSlot2EntityID == 0L) { return 2; }
                if (petsystemIn.PetSlot3EntityID == 0L) { return 3; }
                if (petsystemIn.PetSlot4EntityID == 0L) { return 4; }
            }

            return -1;
        }

        /// <summary>
        /// Reports whether slot index 7 of the character inventory holds an item whose code path
        /// contains both "attunementcore-" and "-conjuration".
        /// </summary>
        private bool PlayerHasConjurationCoreEquipped(EntityPlayer player)
        {
            IInventory playercharacterscreen = player.Player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);//Gets the Character area of the inventory
            bool hasconjurationcorein = false;

            ItemSlot amuletslot = playercharacterscreen[7];
            var amuletslotpath = amuletslot?.Itemstack?.Collectible?.Code?.Path;

            if (amuletslot.Empty == false && amuletslotpath != null && amuletslotpath.Contains("attunementcore-") && amuletslotpath.Contains("-conjuration"))
            {
                hasconjurationcorein = true;
            }

            return hasconjurationcorein;
        }
    }
}
