/*
 * Conjuration spell that turns a nearby summoned object into an animated creature. While the
 * player casts, OnCastStep draws a grey particle sphere at the ray-traced destination. OnCastStop
 * works in order. It needs the caster's pet-system behavior and a free pet slot from
 * GetFirstEmptySlot. It then searches the area for an item or entity whose code contains
 * "summonedobject-" and consumes the first match. It plays explosion effects and sounds. Last, it
 * spawns the animate-object entity at the destination, passing it data through attributes, and
 * takes mana. The slot number and consumed object's code reach the new entity only through those
 * attributes.
 */
using System;
using System.Linq;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.entity.creatures;
using dravolor.src.client;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.ai.behaviors;
using dravolor.src.networking.packets;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.Client.NoObf;
using HarmonyLib;
using System.IO;
using System.Linq.Expressions;
using System.Reflection.Metadata.Ecma335;
using Vintagestory.Server;
using Vintagestory.Common.Database;
using System.Runtime.InteropServices.JavaScript;
using static Vintagestory.Server.ServerPlayerData;
using Vintagestory.ServerMods.NoObf;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    /// <summary>
    /// Declares no fields, so each cast depends only on the values the constructor sets on
    /// SpellBase and on the arguments of the hooks.
    /// </summary>
    public class AnimateObject1 : SpellBase
    {
        /// <summary>
        /// Spell values are read from the spell config once, at construction. The success sound
        /// path is built from School in lower case, so "conjuration" gives
        /// ".../castcomplete-conjuration.ogg".
        /// </summary>
        public AnimateObject1() : base(ESpellNames.animateobject1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            this.ManaCost = DravoLor.configSpell.ANIMATEOBJECT1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.ANIMATEOBJECT1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.ANIMATEOBJECT1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.ANIMATEOBJECT1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing happens at cast start; all checks and effects run in OnCastStep and OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }

        /// <summary>
        /// Only players get the preview, and the method returns false on every path, whether or not
        /// a destination was found.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerEntity = (EntityPlayer)byEntity;

                // The sphere is drawn only when a destination is found within Range; without one,
                // the step shows nothing.
                if (RayTraceDestination(playerEntity, Range) != null)
                {
                    Vec3d blockcenter = RayTraceDestination(playerEntity, Range);
                    // The colour is an even grey, 150 on each channel with alpha 120, and is
                    // passed into the sphere call below.
                    int particlesred = 150;
                    int particlesgreen = 150;
                    int particlesblue = 150;
                    int particlesalpha = 120;
                    float particlesscale = 0.25f;

                    TrySpawnParticlesEntitySelectionSphere(playerEntity,2,true,50,blockcenter,particlesred,particlesgreen,particlesblue,particlesalpha,50,50,50,135,particlesscale);


                }
            }

            return false;
        }

        /// <summary>
        /// Runs the whole cast. Each failure sends a message and returns before anything is
        /// consumed, spawned or charged.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerEntity = (EntityPlayer)byEntity;

                // Missing behavior and null behavior give different message suffixes
                // ("-errorinsettings1" and "-errorinsettings2"), so the two failures can be told
                // apart.
                if(playerEntity.HasBehavior<EntityBehaviorPetSystemRM>() == false)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-errorinsettings1");
                    return;
                }

                var petsystem = (EntityBehaviorPetSystemRM)playerEntity.GetBehavior<EntityBehaviorPetSystemRM>();

                if(petsystem == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-errorinsettings2");
                    return;
                }

                bool isconjurationcoreequipped = PlayerHasConjurationCoreEquipped(playerEntity);

                //Get First Empty Slot
                var freeslot = GetFirstEmptySlot(petsystem,false);

                // With restricttoslot1In false, all four slots are checked, so the spell fails
                // only when none is free.
                if (freeslot == -1)
                {
                    PlayerMessageSpellFailed(playerEntity, "-petslotsarefull");
                    return;
                }
                
                //rayTrace destination
                Vec3d blockcenter = RayTraceDestination(playerEntity, Range);
                    
                //get item entities in aoe
                var entities = AOEGetAllItemEntitiesForAnimateObject(playerEntity, blockcenter, 2f);

                // "none" marks that nothing was found; the check below fails the spell when it is
                // still there after the loop.
                string primaryobject = "none";

                // Only the first match is used: it is removed with Die(PickedUp) and the loop
                // breaks, so other summoned objects in range stay.
                foreach (Entity entity in entities)
                {
                    // For a dropped item the check uses the item's own code. If that does not
                    // match, the entity's code is still checked below.
                    if (entity as EntityItem is EntityItem)
                    {
                        EntityItem targetentity = entity as EntityItem;
                        if (targetentity.Itemstack.Collectible.Code.Path.Contains("summonedobject-") == true)
                        {
                             // The AssetLocation is converted to a string here. That string is
                             // what the new entity later receives as "primaryobject".
                             primaryobject = targetentity.Itemstack.Collectible.Code;
                             targetentity.Die(EnumDespawnReason.PickedUp);
                             break;
                        }
                    }
                    if(entity != null)
                    {
                        if (entity.Code.Path.Contains("summonedobject-") == true)
                        {
                             primaryobject = entity.Code;
                             entity.Die(EnumDespawnReason.PickedUp);
                             break;
                        }
                    }
                }

                // The null test also covers a code that converted to null.
                if(primaryobject == null || primaryobject.Equals("none") == true)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                    return;
                }


                //server only
                if (playerEntity.World.Side.IsServer())
                {

                    WeatherSystemServer weatherSys = (playerEntity.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);

                    // Only the server sets up and spawns the explosion particles. The sounds below
                    // play on both sides.
                    SimpleParticleProperties particles = ExplosionParticles.ExplosionFireParticles;

                    int explosionStrength = 15;
                    // Integer division: 15 / 3 gives 5, so expfactor is 5f. A strength of 16 would
                    // still give 5, not 5.33. MinQuantity then becomes 100 × 5 = 500.
                    float expfactor = explosionStrength / 3;

                    particles.MinPos.Set(blockcenter.X, blockcenter.Y, blockcenter.Z);
                    particles.MinQuantity = 100 * expfactor;

                    // 15^0.75 is about 7.62, so AddQuantity is (int)(20 × 7.62) = 152.
                    particles.AddQuantity = (int)(20 * Math.Pow(explosionStrength, 0.75));

                    AdvancedParticleProperties trail = ExplosionParticles.ExplosionFireTrailCubicles;
                    // With expfactor 5, the horizontal velocities are uniform around 0 with
                    // variance 1.25. The vertical velocity averages 5.02 with variance 0.45.
                    trail.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1 + expfactor * 0.05F),
                        NatFloat.createUniform(0.02F + expfactor, 0.2F + expfactor * 0.05F),
                        NatFloat.createUniform(0, 1 + expfactor * 0.05F)
                    };
                    trail.basePos.Set(blockcenter.X, blockcenter.Y, blockcenter.Z);

                    trail.GravityEffect = NatFloat.createUniform(0.5F, 0f);
                    // Life length averages 1.5 × 5 = 7.5 with variance 0.5. Quantity averages 25
                    // with variance 10.
                    trail.LifeLength = NatFloat.createUniform(1.5F * expfactor, 0.5F);
                    trail.Quantity = NatFloat.createUniform(5 * expfactor, 10);

                    // sizeMul is 5^0.75, about 3.34. The trail size is then about 1.17 ± 0.40, and
                    // the secondary particles about 0.19 ± 0.05.
                    float sizeMul = (float)Math.Pow(expfactor, 0.75);
                    trail.Size = NatFloat.createUniform(0.35F * sizeMul, 0.12F * sizeMul);
                    trail.SecondaryParticles[0].Size = NatFloat.createUniform(0.15F * (float)Math.Pow(expfactor, 0.15), 0.015F * sizeMul);
                        
                    playerEntity.World.SpawnParticles(particles);
                    playerEntity.World.SpawnParticles(trail);

                }


                // Both sounds play at the caster, not at the destination, within a range of 16 and
                // with volumes 0.1 and 1.
                IPlayer plr = playerEntity.World.PlayerByUid(playerEntity.PlayerUID);
                playerEntity.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), playerEntity, plr, false, 16, 0.1f);
                playerEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), playerEntity, plr, false, 16, 1f);


                    
                // The success sound plays only on the server, at the caster's position.
                if (playerEntity.World.Side == EnumAppSide.Server)
                {
                    playerEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerEntity.Pos.X, playerEntity.Pos.Y, playerEntity.Pos.Z, null, 1f, 16, 0.5f);
                }
                


                //spawn entity
                EntityProperties entityType = playerEntity.World.GetEntityType(new AssetLocation("dravolor:spellanimateobject-meleeweapon-tier1-normal"));
                // If the configured type does not create an EntitySpellAnimateObjectRM, the cast
                // is null and nothing spawns. No animation plays and no mana is taken, though the
                // object was already consumed.
                var newentity = playerEntity.World.ClassRegistry.CreateEntity(entityType) as EntitySpellAnimateObjectRM;

                if(newentity != null)
                {
                    // Watched attributes sync to clients, so the consumed object's code is
                    // available to the new entity on both sides.
                    newentity.WatchedAttributes.SetString("primaryobject",primaryobject);
                    newentity.Pos.X = blockcenter.X;
                    newentity.Pos.Y = blockcenter.Y;
                    newentity.Pos.Z = blockcenter.Z;
                    // The new entity starts with the caster's motion and yaw, not a standing
                    // start.
                    newentity.Pos.Motion.X = byEntity.Pos.Motion.X;
                    newentity.Pos.Motion.Y = byEntity.Pos.Motion.Y;
                    newentity.Pos.Motion.Z = byEntity.Pos.Motion.Z;
                    newentity.Pos.Yaw = byEntity.Pos.Yaw;

                    newentity.World = playerEntity.World;
                    // ServerPos is copied only after Pos is fully set, so both start at the
                    // destination.
                    newentity.ServerPos.SetFrom(newentity.Pos);

                    // Sets PositionBeforeFalling to the spawn point instead of leaving it at a
                    // default.
                    newentity.PositionBeforeFalling.Set(newentity.Pos.X, newentity.Pos.Y, newentity.Pos.Z);

                    // Set origin attribute
                    newentity.Attributes.SetString("origin", "playerplaced");

                    // Shorthand for setting the 'guardedEntityId' attribute
                    newentity.WatchedAttributes.SetLong("guardedEntityId", byEntity.EntityId);
                        
                    if(playerEntity != null)
                    { 
                        newentity.WatchedAttributes.SetString("guardedPlayerUid", playerEntity.PlayerUID);
                    }

                    // Passes the slot number, 1 to 4, from GetFirstEmptySlot to the new entity; -1
                    // cannot reach here because of the check above.
                    newentity.WatchedAttributes.SetInt("freepetslot",freeslot);

                    byEntity.World.SpawnEntity(newentity);

                    playerEntity.StartAnimation("throw");

                    // Mana is charged only after a successful spawn, so every failure above costs
                    // nothing.
                    ConsumeManaForSpell(playerEntity, Id, isspellscrollIn);

                } 
            }
        }


        /// <summary>
        /// Cancelling is always allowed and has no cleanup, since nothing is created before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }

        /// <summary>
        /// Returns a slot number from 1 to 4, or -1 when none is usable. A slot counts as empty
        /// when its entity id is 0. True checks only slot 1, false checks all four.
        /// </summary>
        public int GetFirstEmptySlot(EntityBehaviorPetSystemRM petsystemIn, bool restricttoslot1In)
        {
            if(restricttoslot1In == true)
            {
                if(petsystemIn.PetSlot1EntityID == 0L){return 1;}else{return -1;}
            }
            else
            {
                // Slots are checked from lowest to highest: with slots 1 and 2 taken and 3 empty,
                // 3 is returned even if 4 is also empty.
                if(petsystemIn.PetSlot1EntityID == 0L){return 1;}
                if(petsystemIn.PetSlot2EntityID == 0L){return 2;}
                if(petsystemIn.PetSlot3EntityID == 0L){return 3;}
                if(petsystemIn.PetSlot4EntityID == 0L){return 4;}
            }

            return -1;
        }

        //attunement core - conjuration check for equipped
        private bool PlayerHasConjurationCoreEquipped(EntityPlayer player)
        {
            // Looks only at the LowerBody slot of the "character" inventory. For example, a path
            // of "attunementcore-conjuration" gives true. A core of another school, or an item in
            // any other slot, gives false.
            IInventory inv = player.Player.InventoryManager.GetOwnInventory("character");
            bool attunementcore = false;

            ItemSlot slot = inv[(int)EnumCharacterDressType.LowerBody];
            var invpath = slot?.Itemstack?.Collectible?.Code?.Path;

            if (!slot.Empty)
            {
                if(invpath != null)
                {
                    // The path must contain both "attunementcore-" and "-conjuration"; either
                    // alone is not enough.
                    if(invpath.Contains("attunementcore-") == true && invpath.Contains("-conjuration") == true)
                    {
                        attunementcore = true;
                    }
                }
            }
            
            return attunementcore;
        }
    }
}
