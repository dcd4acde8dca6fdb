/*
 * Runs a dummy entity that carries a spell's particle and animation effects and follows another
 * entity, often a player. Each game tick it starts a spin animation for the two casting variants.
 * It then checks a chain of conditions about the attached entity and player: alive, still online
 * and connected, barrier left, mouse held, jump pressed, spell still active. It calls Die when one
 * fails. After that it copies the target's position, clears its own motion, runs the base tick and
 * spawns client particles from its effect string. It also ends itself by a tick count against
 * TimeToLive or after 120 seconds of summed frame time.
 */
using System.Runtime.ConstrainedExecution;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity
{
    public class EntityDummySpellEffectsRM : EntityAgent
    {
        /// <summary>
        /// Gravity is off and density is fixed and high, and motion is cleared every tick, so the
        /// dummy neither falls nor drifts away from what it follows.
        /// </summary>
        public override float MaterialDensity
        {
            get { return 100f; }
        }

        public override bool ApplyGravity { get { return false; } }

        public static string NAME { get; } = "EntityDummySpellEffectsRM";

        /// <summary>
        /// Lifetime compared against the tick counter as 20 ticks per unit. It is the only custom
        /// value added to the network stream, so both sides use the same limit.
        /// </summary>
        public float TimeToLive { get; set; }

        public ParticleSystemRM ParticlesRM;

        /// <summary>
        /// Counts ticks, one per OnGameTick that reaches the end, not seconds.
        /// </summary>
        private float oneSecAccum { get; set; }
        /// <summary>
        /// Sums dt in seconds for the 120-second hard limit.
        /// </summary>
        private float oneSecAccum2 { get; set; }
        private float oneSecAccumMouseClick { get; set; }
        /// <summary>
        /// World time in milliseconds that starts the 100 ms grace window read by
        /// TimeLapseNoMouseClick. It is set at spawn and again after a released-mouse check passes.
        /// </summary>
        private long lastNoMouseClickMs;

        // Entity to attach to
        public long EntityToAttachTo { get; set; }

        // Control
        public bool SpellcastingStop { get; set; }

        // Player to attach to
        public string EntityPlayerToAttachTo { get; set; }

        // Spell to continue
        public string SpecificSpellID { get; set; }


        // METHODS
        public EntityDummySpellEffectsRM() : base() 
        {
            // Stays false until set from outside; the held-tool checks remove non-moving spells
            // only while it is true.
            SpellcastingStop = false;
        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            oneSecAccum = 0;
            oneSecAccumMouseClick = 0;
            oneSecAccum2 = 0;
            // The particle system is created here rather than in the constructor, and a new one is
            // made on each Initialize.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            // Initialize the "know when last clicked" time at spawn
            lastNoMouseClickMs = this.World.ElapsedMilliseconds;
        }

        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
        }


        public override string GetInfoText()
        {
            // Returning null instead of the base text gives the dummy no info text.
            return null;
        }

        public override void ToBytes(System.IO.BinaryWriter writer, bool forClient)
        {
            base.ToBytes(writer, forClient);
            // Written right after the base data. FromBytes reads it from the same position, so any
            // new field must be added to both in matching order.
            writer.Write(TimeToLive);
        }

        public override void FromBytes(System.IO.BinaryReader reader, bool fromServer)
        {
            base.FromBytes(reader, fromServer);
            TimeToLive = reader.ReadSingle();
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vintagestory.API.MathTools.Vec3d hitPosition, EnumInteractMode mode)
        {
            // Interactions are ignored.
            return;
        }

        public override void OnGameTick(float dt)
        {
            if(AnimManager != null && Api?.World != null)
            {
                if(Code.Path.Contains("entitydummyspelleffectscastinggeneric"))
                {
                    // The active-animation check keeps the spin from being restarted every tick.
                    // The very high ease speeds make the blend in and out near-instant.
                    if(!AnimManager.ActiveAnimationsByAnimCode.ContainsKey("spin1"))
                    {
                        AnimManager.StartAnimation(new AnimationMetaData()
                        {
                            Animation = "spin1",
                            Code = "spin1",
                            AnimationSpeed = 2.0f,
                            EaseInSpeed = 1000.0f,
                            EaseOutSpeed = 1000.0f
                        });
                    }
                }

                if (Code.Path.Contains("entitydummyspelleffectscastingaoe"))
                {
                    // Same pattern as the generic variant, but spin4 plays at normal speed.
                    if (!AnimManager.ActiveAnimationsByAnimCode.ContainsKey("spin4"))
                    {
                        AnimManager.StartAnimation(new AnimationMetaData()
                        {
                            Animation = "spin4",
                            Code = "spin4",
                            AnimationSpeed = 1.0f,
                            EaseInSpeed = 1000.0f,
                            EaseOutSpeed = 1000.0f
                        });
                    }
                }
            }
            
             //Only have dummy be connected if it's an attachedplayer string, otherwise, go by default entity attach BOTH cannot be combined in one dummy
            if (this.EntityPlayerToAttachTo != "")
            {
                // ATTACHED PLAYER
                if (World.PlayerByUid(this.EntityPlayerToAttachTo) == null)
                {
                }
                else if (!this.World.AllOnlinePlayers.Contains(World.PlayerByUid(this.EntityPlayerToAttachTo)))
                {
                    // A UID that resolves to a player who is not among the online players ends the
                    // dummy. A UID that resolves to no player is left alone.
                    this.Die(EnumDespawnReason.Removed);
                }
            }



            // Everything up to the position copy runs only while the target id resolves to an
            // entity. Without one the dummy stays where it is and only the timers can end it.
            if (this.World.GetEntityById(this.EntityToAttachTo) != null)
            {
                // ENTITY ATTACH
                Entity EntityToAttachToE = this.World.GetEntityById(this.EntityToAttachTo);

                // Die does not leave the method, so the later checks in this tick still run after
                // a removal.
                if (!EntityToAttachToE.Alive)
                {
                    this.Die(EnumDespawnReason.Removed);
                }
                // The casting variants skip this check. Other effects with a spell id end once the
                // target's watched attributes no longer hold that id as a key.
                if (!this.Code.Path.Contains("entitydummyspelleffectscastinggeneric") && !this.Code.Path.Contains("entitydummyspelleffectscastingaoe"))
                {
                    if (this.SpecificSpellID != null && this.SpecificSpellID != "")
                    {
                        if (!EntityToAttachToE.WatchedAttributes.HasAttribute(this.SpecificSpellID))
                        {
                            this.Die(EnumDespawnReason.Removed);
                        }
                    }
                }



                // PLAYER STUFF
                if (EntityToAttachToE is EntityPlayer)
                {
                    EntityPlayer entityplayerattachedto = (EntityPlayer)EntityToAttachToE;

                    // IF YOUR BARRIER IS GONE YOUR ALNSO GONE
                    if (this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", "").Equals(ESpellNames.barrier1.ToString()) || this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", "").Equals(ESpellNames.barrier2.ToString()))
                    {
                        // The default of 0 means a missing barrier attribute also counts as
                        // depleted.
                        if (entityplayerattachedto.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0) <= 0) // Check spell val
                        {
                            this.Die(EnumDespawnReason.Removed);
                        }
                    }



                    // Force Disconnect if player not joined world, client api based
                    if (entityplayerattachedto.World.Side == EnumAppSide.Client)
                    {
                        // On the client, the dummy ends until the local player-ready event has
                        // fired.
                        if (!(entityplayerattachedto.World.Api as ICoreClientAPI).PlayerReadyFired)
                        {
                            this.Die(EnumDespawnReason.Removed);
                        }
                    }

                    // Force Disconnect if player not joined world, server api based
                    else if (entityplayerattachedto.World.Side == EnumAppSide.Server)
                    {
                        // On the server, any connection state other than Playing ends the dummy.
                        if (entityplayerattachedto.World.PlayerByUid(entityplayerattachedto.PlayerUID) is IServerPlayer sp && sp.ConnectionState != EnumClientState.Playing)
                        {
                            this.Die(EnumDespawnReason.Removed);
                        }
                    }

                    // Kill if let go of loadtype spell
                    if (!entityplayerattachedto.Controls.RightMouseDown && this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", "").Contains("casting"))
                    {
                        // Check if we are in the exemption window, then skip the die call
                        if (this.TimeLapseNoMouseClick())
                        {
                            // Check Block on currentblock accessor
                            if (entityplayerattachedto.World.BlockAccessor.GetBlock(entityplayerattachedto.Pos.AsBlockPos) != null)
                            {
                                // After a right-mouse release on a casting effect, there are two
                                // cases. Outside the 100 ms window the dummy dies and the timer is
                                // reset. Inside it, the tick continues only when the player stands
                                // in a block whose path has both duplicationarray and -normal and
                                // holds toolscrollofbinding in the left hand; that also resets the
                                // timer and extends the window. In every other case OnGameTick
                                // returns early, which skips the position copy, the base tick, the
                                // particles and both lifetime counters for this tick.
                                if (entityplayerattachedto.World.BlockAccessor.GetBlock(entityplayerattachedto.Pos.AsBlockPos).Code.Path.Contains("duplicationarray") && entityplayerattachedto.World.BlockAccessor.GetBlock(entityplayerattachedto.Pos.AsBlockPos).Code.Path.Contains("-normal"))
                                {
                                    // The empty block means "keep going": control falls through to
                                    // the timer reset below.
                                    if (!entityplayerattachedto.LeftHandItemSlot.Empty && entityplayerattachedto.LeftHandItemSlot.Itemstack.Collectible.Code.Path.Equals("toolscrollofbinding")) {  }
                                    else { return; }
                                }
                                else { return; }
                            }
                            else { return; }
                        }
                        else
                        {
                            // Outside window → clear and proceed with death
                            this.Die(EnumDespawnReason.Removed);
                        }

                        // Successful check
                        lastNoMouseClickMs = this.World.ElapsedMilliseconds;
                    }


                    // Kill if pushed jump key or let go of motivate key
                    if (entityplayerattachedto.RightHandItemSlot.Itemstack != null && entityplayerattachedto.RightHandItemSlot.Itemstack?.Item is ItemToolSpellcastingRM)
                    {
                        // If not casting, but dummy is about to disappear
                        if (!entityplayerattachedto.WatchedAttributes.GetBool("entitybehavior-iscastingspell_rm", false))
                        {
                            // These tool checks act only when the player's casting flag is false
                            // and SpellcastingStop has been set.
                            if (this.SpellcastingStop == true)
                            {
                                // If spell does not like to move, RIP
                                if (DravoLor.FullSpellDictionary.ContainsKey(entityplayerattachedto.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", null)))
                                {
                                    // The spell is looked up by the name of the player's selected
                                    // spell. It ends only casting effects, and only for spells
                                    // that do not allow moving while casting.
                                    if (DravoLor.FullSpellDictionary[entityplayerattachedto.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", null)].MoveWhileCasting == false)
                                    {
                                        if (this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", "").Contains("casting"))
                                        {
                                            this.Die(EnumDespawnReason.Removed);
                                        }   
                                    }
                                }
                            }
                        }
                    }
                    if (entityplayerattachedto.RightHandItemSlot.Itemstack != null && entityplayerattachedto.RightHandItemSlot.Itemstack?.Item is ItemToolBasicWandRM)
                    {
                        // If not casting, but dummy is about to disappear
                        if (!entityplayerattachedto.WatchedAttributes.GetBool("entitybehavior-iscastingspell_rm", false))
                        {
                            if (this.SpellcastingStop == true)
                            {
                                // If spell does not like to move, RIP
                                if (DravoLor.FullSpellDictionary[entityplayerattachedto.RightHandItemSlot.Itemstack.Collectible.LastCodePart(0)].MoveWhileCasting == false)
                                {
                                    this.Die(EnumDespawnReason.Removed);
                                }
                            }
                        }
                    }
                    // A scroll uses the same last-code-part key as the wand. It adds jump handling
                    // on top of the stop check.
                    if (entityplayerattachedto.RightHandItemSlot.Itemstack != null && entityplayerattachedto.RightHandItemSlot.Itemstack?.Item is ItemToolSpellScrollRM)
                    {
                        // If not casting, but dummy is about to disappear
                        if (!entityplayerattachedto.WatchedAttributes.GetBool("entitybehavior-iscastingspell_rm", false))
                        {
                            if (this.SpellcastingStop == true)
                            {
                                // If spell does not like to move, RIP
                                if (DravoLor.FullSpellDictionary[entityplayerattachedto.RightHandItemSlot.Itemstack.Collectible.LastCodePart(0)].MoveWhileCasting == false)
                                {
                                    if (this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", "").Contains("casting"))
                                    {
                                        this.Die(EnumDespawnReason.Removed);
                                    }
                                        
                                }
                            }
                        }

                        // For scrolls whose spell allows moving while casting, jumping ends a
                        // casting effect.
                        if (DravoLor.FullSpellDictionary[entityplayerattachedto.RightHandItemSlot.Itemstack.Collectible.LastCodePart(0)].MoveWhileCasting == true)
                        {
                            if (entityplayerattachedto.ServerControls.Jump && this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", "").Contains("casting"))
                            {
                                this.Die(EnumDespawnReason.Removed);
                            }
                        }

                        // Jumping ends a casting effect whatever the spell's move setting is.
                        if (entityplayerattachedto.ServerControls.Jump)
                        {
                            if (this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", "").Contains("casting"))
                            {
                                this.Die(EnumDespawnReason.Removed);
                            }
                        }
                    }

                    // By default, set pos to attached player, then.....
                    this.Pos.SetPos(entityplayerattachedto.Pos);
                }
                else
                {
                    // ..Set pos if entity attached to is not a player
                    this.Pos.SetPos(EntityToAttachToE.Pos);
                }
            }



            // Motion is cleared before the base tick, so physics cannot move the dummy off the
            // position it just copied.
            this.Pos.Motion.Set(0, 0, 0);
            base.OnGameTick(dt);

            // keep updating particle system
            if (this.Api.Side == EnumAppSide.Client)
            {
                // The effect string is passed on every client tick. The particle system decides
                // what, if anything, to spawn for it.
                this.ParticlesRM.SpawnParticleSpellEffects(World, this, this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", null), true);
            }

            // world particle effect
            if (this.Api.Side == EnumAppSide.Client && this.WatchedAttributes.HasAttribute("entity-watchedattributes-spelleffects_rm"))
            {
                if (this.WatchedAttributes.GetString("entity-watchedattributes-spelleffects_rm", null).Equals(ESpellSchool.world.ToString()))
                {
                    // Effects named after the world school also get item-use particles on top of
                    // the spell effect particles.
                    this.ParticlesRM.SpawnParticleItemUseStep(World, this, true, 99);
                }
            }

            // entity kill past the given time
            this.oneSecAccum++;
            // The counter rises by 1 per tick regardless of dt. With TimeToLive 3, it passes 60 on
            // the 61st completed tick and the dummy is removed. With TimeToLive 0, it is removed
            // on the first completed tick.
            if (this.oneSecAccum > 20 * this.TimeToLive)
            {
                this.Die(EnumDespawnReason.Removed);
            }

            // Secondary Kill slow
            oneSecAccum2 += dt;
            // A backstop on real elapsed time: once the summed dt passes 120 seconds, the dummy is
            // removed whatever TimeToLive is.
            if (oneSecAccum2 > 120)
            {
                oneSecAccum2 = 0;
                this.Die(EnumDespawnReason.Removed);
            }
        }



        // CUSTOM



        public bool TimeLapseNoMouseClick()
        {
            // The method returns true within 100 ms of the last reset. Example: with the last
            // reset at 5000 ms, the world time 5050 gives 5100 > 5050, so true; at 5100 the
            // comparison fails and it returns false.
            if (lastNoMouseClickMs + 100 > World.ElapsedMilliseconds)
            {
                return true;
            }
            return false;
        }
    }
}
