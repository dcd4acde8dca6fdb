/*
 * Adjusts every hit a player or creature takes before the health behaviour applies it. On both
 * sides, spawn and load events pass each creature's JSON attributes to CalculateJsonAttributes.
 * That method records up to three weakness, resistance and strength tiers in static dictionaries
 * keyed by entity code path, and chains one onDamaged handler per complete tier into
 * ElementalModifierNPC. On the server, each joining player gets a handler routed to
 * ElementalModifierPlayer, which applies mana shielding, spike shield retaliation, damage
 * multipliers and health-barrier absorption. Both paths share the barrier watched attribute, the
 * StatusEffects instance and RemoveDepletedBarrierEffects, which ends barrier spells once the
 * barrier reaches zero.
 */
using dravolor.src.common.entitybehavior;
using dravolor.src.common.item.tool.focus;
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.spells;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.modsystems
{
    /// <summary>
    /// Keeps no per-hit state in its own fields: barrier and mana values live in each entity's
    /// watched attributes, and the modifier tables are static, so every instance of this system
    /// writes to the same dictionaries.
    /// </summary>
    public class ModSystemElementalDamageModifiersRM : ModSystem
    {
        #region StatusEffectsRM Initialization
        /// <summary>
        /// One StatusEffectsRM serves every handler this system registers. All effect checks, and
        /// the barrier removal in RemoveDepletedBarrierEffects, go through it against whichever
        /// entity is passed in.
        /// </summary>
        readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();
        #endregion

        #region Dictionaries
        /// <summary>
        /// Nine static tables, three tiers times three kinds. Each is keyed by an entity's code
        /// path and holds the element name and amount read from that creature's JSON attributes.
        /// The Add methods keep the first entry for a path, so later spawns of the same creature
        /// type never replace it.
        /// </summary>
        public static IDictionary<string, ElementalModifierBase> ElementalWeaknessModifierDictionary1 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalResistanceModifierDictionary1 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalStrengthModifierDictionary1 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalWeaknessModifierDictionary2 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalResistanceModifierDictionary2 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalStrengthModifierDictionary2 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalWeaknessModifierDictionary3 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalResistanceModifierDictionary3 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalStrengthModifierDictionary3 = new Dictionary<string, ElementalModifierBase>();
        private static readonly object ModifierDictionaryLock = new object();
        #endregion

        #region Load Methods
        /// <summary>
        /// Loads on both sides because client and server each attach their own creature handlers,
        /// and the server also attaches player handlers.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide forSide)
        {
            return true;
        }

        public override void Start(ICoreAPI api)
        {

        }

        /// <summary>
        /// On the client only the creature path is wired. Newly spawned and loaded entities both
        /// run through CalculateJsonAttributes, while player handlers come only from the server's
        /// join event.
        /// </summary>
        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            api.Event.OnEntitySpawn += (entityIn) =>
            {
                // GetBehavior returns null for entities without a health behaviour.
                // CalculateJsonAttributes still records dictionary entries for those entities but
                // attaches no handler.
                EntityBehaviorHealth health = entityIn.GetBehavior<EntityBehaviorHealth>();
                JsonObject attributes = entityIn.Properties.Attributes;

                CalculateJsonAttributes(entityIn, attributes, health);
            };

            api.Event.OnEntityLoaded += (entityIn) =>
            {
                EntityBehaviorHealth health = entityIn.GetBehavior<EntityBehaviorHealth>();
                JsonObject attributes = entityIn.Properties.Attributes;

                CalculateJsonAttributes(entityIn, attributes, health);
            };
        }

        /// <summary>
        /// The server wires the player join hook plus the same creature path as the client, so
        /// creature modifiers are applied on both sides.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            api.Event.PlayerJoin += Event_PlayerJoinServer;

            // Spawned and loaded entities are hooked separately, so both new creatures and ones
            // read back into the world pass through CalculateJsonAttributes.
            api.Event.OnEntitySpawn += (entityIn) =>
            {
                EntityBehaviorHealth health = entityIn.GetBehavior<EntityBehaviorHealth>();
                JsonObject attributes = entityIn.Properties.Attributes;

                CalculateJsonAttributes(entityIn, attributes, health);
            };

            // The loaded-entity event is reached through the server's EventManager, which requires
            // casting the world to ServerMain.
            ServerMain serverMain = api.World as ServerMain;

            serverMain.EventManager.OnEntityLoaded += (entityIn) =>
            {
                EntityBehaviorHealth health = entityIn.GetBehavior<EntityBehaviorHealth>();
                JsonObject attributes = entityIn.Properties.Attributes;

                CalculateJsonAttributes(entityIn, attributes, health);
            };
        }
        #endregion

        #region Player Join Server
        /// <summary>
        /// Attaches one onDamaged handler to the joining player's health behaviour. The lambda
        /// captures byPlayer, so it always adjusts that player's entity, and its return value
        /// becomes the damage the health behaviour goes on to apply.
        /// </summary>
        private void Event_PlayerJoinServer(IServerPlayer byPlayer)
        {
            EntityBehaviorHealth health = byPlayer.Entity.GetBehavior<EntityBehaviorHealth>();

            health.onDamaged += (dmg, dmgSource) =>
            {
                #region Elemental Damage Modifications
                // dmgSource is statically a DamageSource. Without this runtime check and explicit
                // cast, the call would always bind to the DamageSource overload and elemental
                // types would never be read.
                if (dmgSource is ElementalDamageSource)
                {
                    return ElementalModifierPlayer(dmg, (ElementalDamageSource)dmgSource, byPlayer.Entity);
                }
                else
                {
                    return ElementalModifierPlayer(dmg, dmgSource, byPlayer.Entity);
                }
                #endregion
            };
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles hits from ordinary sources, classified by EnumDamageType. The steps run in a
        /// fixed order: mana shield (which may end the method with 0), spike shield retaliation,
        /// doubling, stoneskin, element resistances, then barrier absorption. Because of this
        /// order, the barrier only soaks what is left after every multiplier. For example, 20 fire
        /// damage with the weakness effect and resistfire2 becomes 40 and then 20 before the
        /// barrier sees it.
        /// </summary>
        public float ElementalModifierPlayer(float dmg, DamageSource dmgSource, EntityPlayer playerIn)
        {
            #region Check If Magical Spell is Active
            // The mana shield is checked first, so a fully absorbed hit skips everything else,
            // including spike shield retaliation and barrier drain.
            if (!playerIn.LeftHandItemSlot.Empty && !dmgSource.Type.Equals(EnumDamageType.Heal))
            {
                ItemSlot offhandItemSlot = playerIn.LeftHandItemSlot;
                ItemStack offhandItemStack = offhandItemSlot.Itemstack;
                if (offhandItemStack.Class.Equals(EnumItemClass.Item))
                {
                    if (offhandItemStack.Item is ItemToolFocusManaShieldingRM)
                    {
                        // Mana defaults to 0 when the attribute is missing, and the hit is rounded
                        // up to whole points: 3.2 damage costs 4 mana. If mana is below that cost,
                        // nothing is spent and the hit continues through the rest of the method at
                        // full size.
                        int currentMana = playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                        int damage = (int)Math.Ceiling(dmg);
                        if (currentMana >= damage)
                        {
                            // Writing the reduced value and marking its path dirty together make
                            // the new mana total sync to watchers of the player.
                            playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", currentMana - damage);
                            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

                            // Durability loss happens only on the server and never in creative
                            // mode. Each absorbed hit costs the focus one point, whatever the size
                            // of the hit.
                            if (playerIn.World.Side.IsServer())
                            {
                                if (playerIn.Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                                {
                                    offhandItemStack.Collectible.DamageItem(playerIn.World, playerIn, offhandItemSlot, 1, true);
                                    offhandItemSlot.MarkDirty();
                                }
                            }

                            playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, false, 6, 0.15f);

                            // Absorption is all or nothing: the whole hit is cancelled or none of
                            // it is.
                            return 0f;
                        }
                    }
                }
            }
            #endregion

            #region Spike Shield 1
            // Spike shields leave the incoming damage unchanged and instead deal the spell's
            // damage back. The dictionary's base Damage is replaced by
            // CalculateModifiedSpellAttributeDamage, which works out the value for this player.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.spikeshield1.ToString()))
            {
                float spellDamageIn = (float)DravoLor.FullSpellDictionary[ESpellNames.spikeshield1.ToString()].Damage;

                abstracts.SpellBase spellIn = DravoLor.FullSpellDictionary[ESpellNames.spikeshield1.ToString()];
                if (spellIn != null)
                {
                    SpellcastingModifierSystemRM spellModifier = new SpellcastingModifierSystemRM();
                    spellDamageIn = (float)spellModifier.CalculateModifiedSpellAttributeDamage(playerIn, ESpellNames.spikeshield1.ToString());
                }

                // CauseEntity is preferred and SourceEntity is the fallback, so exactly one entity
                // at most is struck per shield tier. An entity without a health behaviour takes
                // nothing.
                if (dmgSource.CauseEntity != null)
                {
                    Entity entityHit = dmgSource.CauseEntity;
                    if (entityHit.HasBehavior<EntityBehaviorHealth>())
                    {
                        // The retaliation uses a fresh Internal Injury source with no entities
                        // attached. If the struck entity also has a spike shield, its handler
                        // finds neither CauseEntity nor SourceEntity and sends nothing back, so
                        // the exchange cannot loop.
                        entityHit.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Injury },
                            spellDamageIn);
                    }
                }
                else if (dmgSource.SourceEntity != null)
                {
                    Entity entityHit = dmgSource.SourceEntity;
                    if (entityHit.HasBehavior<EntityBehaviorHealth>())
                    {
                        entityHit.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Injury },
                            spellDamageIn);
                    }
                }
            }
            #endregion

            #region Spike Shield 2
            // Both tiers are checked independently, so an entity carrying spikeshield1 and
            // spikeshield2 together strikes back twice for each hit it takes.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.spikeshield2.ToString()))
            {
                float spellDamageIn = (float)DravoLor.FullSpellDictionary[ESpellNames.spikeshield2.ToString()].Damage;

                abstracts.SpellBase spellIn = DravoLor.FullSpellDictionary[ESpellNames.spikeshield2.ToString()];
                if (spellIn != null)
                {
                    SpellcastingModifierSystemRM spellModifier = new SpellcastingModifierSystemRM();
                    spellDamageIn = (float)spellModifier.CalculateModifiedSpellAttributeDamage(playerIn, ESpellNames.spikeshield2.ToString());
                }

                if (dmgSource.CauseEntity != null)
                {
                    Entity entityHit = dmgSource.CauseEntity;
                    if (entityHit.HasBehavior<EntityBehaviorHealth>())
                    {
                        entityHit.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Injury },
                            spellDamageIn);
                    }
                }
                else if (dmgSource.SourceEntity != null)
                {
                    Entity entityHit = dmgSource.SourceEntity;
                    if (entityHit.HasBehavior<EntityBehaviorHealth>())
                    {
                        entityHit.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Injury },
                            spellDamageIn);
                    }
                }
            }
            #endregion

            #region Elemental Defenses and Defense-Penetrating Effects
            #region Weakness
            // Whenever this effect is active, every incoming hit is doubled whatever its type: 5
            // becomes 10, before any reduction below.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.weakness.ToString()))
            {
                if (dmgSource.Type.Equals(EnumDamageType.Fire) ||
                    dmgSource.Type.Equals(EnumDamageType.Electricity) ||
                    dmgSource.Type.Equals(EnumDamageType.Frost))
                {
                    dmg = dmg * 2;
                }
                else
                {
                    dmg = dmg * 2;
                }
            }
            #endregion

            #region Stoneskin
            // Stoneskin scales only physical types (blunt, piercing, slashing, crushing and
            // injury) by one minus the spell's Stats value. If Stats were 0.2, a 10-damage slash
            // would become 8.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.stoneskin1.ToString()))
            {
                if (dmgSource.Type.Equals(EnumDamageType.BluntAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.PiercingAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.SlashingAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.Crushing) ||
                    dmgSource.Type.Equals(EnumDamageType.Injury))
                {
                    dmg = dmg * (1f - (float)DravoLor.FullSpellDictionary[ESpellNames.stoneskin1.ToString()].Stats);
                }
            }

            // With both stoneskin tiers active, the two factors multiply. With Stats values of 0.2
            // and 0.4, 10 damage becomes 10 × 0.8 × 0.6 = 4.8.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.stoneskin2.ToString()))
            {
                if (dmgSource.Type.Equals(EnumDamageType.BluntAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.PiercingAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.SlashingAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.Crushing) ||
                    dmgSource.Type.Equals(EnumDamageType.Injury))
                {
                    dmg = dmg * (1f - (float)DravoLor.FullSpellDictionary[ESpellNames.stoneskin2.ToString()].Stats);
                }
            }
            #endregion

            #region Elemental Defenses
            /// <summary>
            /// Reduces damage of a spell from a source that deals fire damage.
            /// </summary>
            if (dmgSource.Type.Equals(EnumDamageType.Fire))
            {
                // Each matching resistance multiplies the running value, so the resistances stack
                // multiplicatively rather than adding. For example, 10 fire with resistelements1
                // and resistfire2 becomes 10 × 0.85 × 0.5 = 4.25, not 10 × 0.35.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistfire1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistfire2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals frost damage.
            /// </summary>
            if (dmgSource.Type.Equals(EnumDamageType.Frost))
            {
                // Frost uses the same fractions as fire: 0.15 and 0.3 for the general resistance,
                // and 0.25 and 0.5 for the element-specific tiers.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistfrost1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistfrost2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals lightning damage.
            /// </summary>
            if (dmgSource.Type.Equals(EnumDamageType.Electricity))
            {
                // In this overload Electricity stands for lightning. Fire, frost and electricity
                // are the only types with resistances here; other damage types pass through
                // unreduced.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistlightning1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistlightning2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }
            #endregion

            #region Healing and Fall Blocks
            // Healing, falling and suffocation never reach the barrier, so a barrier neither eats
            // heals nor soaks fall or suffocation damage.
            if (!dmgSource.Type.Equals(EnumDamageType.Heal) &&
                !dmgSource.Type.Equals(EnumDamageType.Gravity) &&
                !dmgSource.Type.Equals(EnumDamageType.Suffocation))
            {
                #region Barriers
                #region Health Barriers
                // The barrier is one float in the entity's watched attributes, read and written by
                // every ElementalModifier method. An absent or zero value means there is no
                // barrier.
                if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-spell-healthbarrier_rm"))
                {
                    float barrierIn = playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0f);

                    if (barrierIn > 0f)
                    {
                        // A hit at least as large as the barrier empties it and passes on the
                        // excess: with a barrier of 10, a hit of 15 leaves 5 damage and a barrier
                        // of 0. Equal values pass on 0 and still break the barrier.
                        if (dmg >= barrierIn)
                        {
                            playerIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", 0f);

                            dmg -= barrierIn;

                            // Sounds play only on the server. Breaking and absorbing each have
                            // their own cue.
                            if (playerIn.World.Side == EnumAppSide.Server)
                            {
                                playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/effect/crusher-impact3.ogg"),
                                    playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, 1, 4, 0.5f);
                            }
                        }
                        else
                        {
                            // A smaller hit is soaked completely: with a barrier of 10, a hit of 4
                            // leaves a barrier of 6 and returns 0.
                            playerIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", barrierIn - dmg);

                            dmg = 0;

                            if (playerIn.World.Side == EnumAppSide.Server)
                            {
                                playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/arrow-impact.ogg"),
                                    playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, 1, 4, 0.5f);
                            }
                        }

                        // The value is read back so both branches share one check. A barrier that
                        // has just reached zero ends the barrier spells through
                        // RemoveDepletedBarrierEffects.
                        barrierIn = playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0f);
                        if (barrierIn <= 0f)
                        {
                            RemoveDepletedBarrierEffects(playerIn);
                        }
                    }
                }
                #endregion
                #endregion
            }
            #endregion
            #endregion

            // The returned value is the damage the health behaviour proceeds with. It is 0 when a
            // shield or barrier absorbed the whole hit.
            return dmg;
        }

        /// <summary>
        /// Identifies and modifies damage based on a variety of factors and from either the player or a non-playable character.
        /// </summary>
        /// <param name="dmg"></param>
        /// <param name="dmgSource"></param>
        /// <param name="playerIn"></param>
        /// <returns></returns>
        public float ElementalModifierPlayer(float dmg, ElementalDamageSource dmgSource, EntityPlayer playerIn)
        {
            #region Check If Magical Spell is Active
            // The same pipeline as the DamageSource overload, except that the doubling and the
            // resistances key on ElementalType and cover all eight elements. Stoneskin and the
            // barrier exclusion still read Type, so a fire spell carrying an Injury type is both
            // reduced by stoneskin and resisted as fire.
            if (!playerIn.LeftHandItemSlot.Empty && !dmgSource.Type.Equals(EnumDamageType.Heal))
            {
                ItemSlot offhandItemSlot = playerIn.LeftHandItemSlot;
                ItemStack offhandItemStack = offhandItemSlot.Itemstack;
                if (offhandItemStack.Class.Equals(EnumItemClass.Item))
                {
                    if (offhandItemStack.Item is ItemToolFocusManaShieldingRM)
                    {
                        // The mana cost is again the hit rounded up, so 0.1 elemental damage still
                        // costs a full point. With too little mana the hit continues untouched.
                        int currentMana = playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                        int damage = (int)Math.Ceiling(dmg);
                        if (currentMana >= damage)
                        {
                            playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", currentMana - damage);
                            playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

                            // Only the server wears the focus down, and creative players never
                            // lose durability.
                            if (playerIn.World.Side.IsServer())
                            {
                                if (playerIn.Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                                {
                                    offhandItemStack.Collectible.DamageItem(playerIn.World, playerIn, offhandItemSlot, 1, true);
                                    offhandItemSlot.MarkDirty();
                                }
                            }

                            playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, false, 6, 0.15f);

                            // A successful mana shield ends processing here, so elemental
                            // resistances and barriers are not drained by absorbed spells.
                            return 0f;
                        }
                    }
                }
            }
            #endregion

            #region Spike Shield 1
            // Retaliation works exactly as in the plain overload and does not change dmg. The
            // struck entity always takes Injury damage, whatever element hit the player.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.spikeshield1.ToString()))
            {
                float spellDamageIn = (float)DravoLor.FullSpellDictionary[ESpellNames.spikeshield1.ToString()].Damage;

                abstracts.SpellBase spellIn = DravoLor.FullSpellDictionary[ESpellNames.spikeshield1.ToString()];
                if (spellIn != null)
                {
                    SpellcastingModifierSystemRM spellModifier = new SpellcastingModifierSystemRM();
                    spellDamageIn = (float)spellModifier.CalculateModifiedSpellAttributeDamage(playerIn, ESpellNames.spikeshield1.ToString());
                }

                // CauseEntity takes priority over SourceEntity, and only entities with a health
                // behaviour are damaged.
                if (dmgSource.CauseEntity != null)
                {
                    Entity entityHit = dmgSource.CauseEntity;
                    if (entityHit.HasBehavior<EntityBehaviorHealth>())
                    {
                        entityHit.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Injury },
                            spellDamageIn);
                    }
                }
                else if (dmgSource.SourceEntity != null)
                {
                    Entity entityHit = dmgSource.SourceEntity;
                    if (entityHit.HasBehavior<EntityBehaviorHealth>())
                    {
                        entityHit.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Injury },
                            spellDamageIn);
                    }
                }
            }
            #endregion

            #region Spike Shield 2
            // The second tier is evaluated separately from the first, so both can strike back on
            // the same hit.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.spikeshield2.ToString()))
            {
                float spellDamageIn = (float)DravoLor.FullSpellDictionary[ESpellNames.spikeshield2.ToString()].Damage;

                abstracts.SpellBase spellIn = DravoLor.FullSpellDictionary[ESpellNames.spikeshield2.ToString()];
                if (spellIn != null)
                {
                    SpellcastingModifierSystemRM spellModifier = new SpellcastingModifierSystemRM();
                    spellDamageIn = (float)spellModifier.CalculateModifiedSpellAttributeDamage(playerIn, ESpellNames.spikeshield2.ToString());
                }

                if (dmgSource.CauseEntity != null)
                {
                    Entity entityHit = dmgSource.CauseEntity;
                    if (entityHit.HasBehavior<EntityBehaviorHealth>())
                    {
                        entityHit.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Injury },
                            spellDamageIn);
                    }
                }
                else if (dmgSource.SourceEntity != null)
                {
                    Entity entityHit = dmgSource.SourceEntity;
                    if (entityHit.HasBehavior<EntityBehaviorHealth>())
                    {
                        entityHit.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Injury },
                            spellDamageIn);
                    }
                }
            }
            #endregion

            #region Elemental Defenses and Defense-Penetrating Effects
            #region Weakness
            // Every element listed, and anything else, is doubled, so this effect doubles any hit
            // while active: 7 elemental damage becomes 14.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.weakness.ToString()))
            {
                if (dmgSource.ElementalType.Equals(EnumMagicElement.fire) ||
                    dmgSource.ElementalType.Equals(EnumMagicElement.water) ||
                    dmgSource.ElementalType.Equals(EnumMagicElement.wind) ||
                    dmgSource.ElementalType.Equals(EnumMagicElement.earth) ||
                    dmgSource.ElementalType.Equals(EnumMagicElement.lightning) ||
                    dmgSource.ElementalType.Equals(EnumMagicElement.frost) ||
                    dmgSource.ElementalType.Equals(EnumMagicElement.nature) ||
                    dmgSource.ElementalType.Equals(EnumMagicElement.arcane))
                {
                    dmg = dmg * 2;
                }
                else
                {
                    dmg = dmg * 2;
                }
            }
            #endregion

            #region Stoneskin
            // Stoneskin here tests the physical Type, not the element, so it applies only when the
            // elemental source also carries a physical damage type.
            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.stoneskin1.ToString()))
            {
                if (dmgSource.Type.Equals(EnumDamageType.BluntAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.PiercingAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.SlashingAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.Crushing) ||
                    dmgSource.Type.Equals(EnumDamageType.Injury))
                {
                    dmg = dmg * (1f - (float)DravoLor.FullSpellDictionary[ESpellNames.stoneskin1.ToString()].Stats);
                }
            }

            if (StatusEffects.IsEffectActive(playerIn, ESpellNames.stoneskin2.ToString()))
            {
                if (dmgSource.Type.Equals(EnumDamageType.BluntAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.PiercingAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.SlashingAttack) ||
                    dmgSource.Type.Equals(EnumDamageType.Crushing) ||
                    dmgSource.Type.Equals(EnumDamageType.Injury))
                {
                    dmg = dmg * (1f - (float)DravoLor.FullSpellDictionary[ESpellNames.stoneskin2.ToString()].Stats);
                }
            }
            #endregion

            #region Elemental Defenses
            /// <summary>
            /// Reduces damage of a spell from a source that deals fire damage.
            /// </summary>
            if (dmgSource.ElementalType.Equals(EnumMagicElement.fire))
            {
                // Only the block whose element matches applies. The general resistelements tiers
                // appear in every block, so they cover all eight elements.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistfire1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistfire2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals water damage.
            /// </summary>
            if (dmgSource.ElementalType.Equals(EnumMagicElement.water))
            {
                // Water has its own resistance spells, resistwater1 and resistwater2, using the
                // same 0.25 and 0.5 fractions as the other elements.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistwater1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistwater2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals wind damage.
            /// </summary>
            if (dmgSource.ElementalType.Equals(EnumMagicElement.wind))
            {
                // Wind resistances follow the same stacking rule: with resistwind1 and resistwind2
                // both active, 10 damage becomes 10 × 0.75 × 0.5 = 3.75.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistwind1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistwind2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals earth damage.
            /// </summary>
            if (dmgSource.ElementalType.Equals(EnumMagicElement.earth))
            {
                // Earth resistances apply to the element only. An earth spell whose Type is also
                // physical is additionally reduced by stoneskin above.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistearth1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistearth2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals lightning damage.
            /// </summary>
            if (dmgSource.ElementalType.Equals(EnumMagicElement.lightning))
            {
                // In this overload lightning is matched through ElementalType, so the Electricity
                // damage type plays no part.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistlightning1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistlightning2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals frost damage.
            /// </summary>
            if (dmgSource.ElementalType.Equals(EnumMagicElement.frost))
            {
                // Frost here is the spell element, and the damage type is not checked, so the
                // Frost check in the other overload does not apply to elemental sources.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistfrost1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistfrost2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals nature damage.
            /// </summary>
            if (dmgSource.ElementalType.Equals(EnumMagicElement.nature))
            {
                // Nature resistances stack with the general resistance just like the others.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistnature1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistnature2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }

            /// <summary>
            /// Reduces damage of a spell from a source that deals arcane damage.
            /// </summary>
            if (dmgSource.ElementalType.Equals(EnumMagicElement.arcane))
            {
                // As a worked case, 20 arcane damage with resistelements2 and resistarcane1 active
                // becomes 20 × 0.7 × 0.75 = 10.5.
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.15f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.3f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistarcane1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.25f);
                }
                if (StatusEffects.IsEffectActive(playerIn, ESpellNames.resistarcane2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, 0.5f);
                }
            }
            #endregion

            #region Healing and Fall Blocks
            // The exclusions read Type, not ElementalType, so an elemental source typed as Heal
            // never reaches the barrier.
            if (!dmgSource.Type.Equals(EnumDamageType.Heal) &&
                !dmgSource.Type.Equals(EnumDamageType.Gravity) &&
                !dmgSource.Type.Equals(EnumDamageType.Suffocation))
            {
                #region Barriers
                #region Health Barriers
                // The barrier here is the same attribute the plain overload uses, so physical and
                // elemental hits drain one shared pool.
                if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-spell-healthbarrier_rm"))
                {
                    float barrierIn = playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0f);

                    if (barrierIn > 0f)
                    {
                        // Overflow passes through: with a barrier of 3, an 8-damage spell leaves 5
                        // damage and a barrier of 0.
                        if (dmg >= barrierIn)
                        {
                            playerIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", 0f);

                            dmg -= barrierIn;

                            if (playerIn.World.Side == EnumAppSide.Server)
                            {
                                playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/effect/crusher-impact3.ogg"),
                                    playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, 1, 4, 0.5f);
                            }
                        }
                        else
                        {
                            // An undersized spell is soaked completely, and the remainder is
                            // written back for the next hit.
                            playerIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", barrierIn - dmg);

                            dmg = 0;

                            if (playerIn.World.Side == EnumAppSide.Server)
                            {
                                playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/arrow-impact.ogg"),
                                    playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, 1, 4, 0.5f);
                            }
                        }

                        // The barrier is re-read after either branch so that the removal happens
                        // only when the pool is actually empty.
                        barrierIn = playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0f);
                        if (barrierIn <= 0f)
                        {
                            RemoveDepletedBarrierEffects(playerIn);
                        }
                    }
                }
                #endregion
                #endregion
            }
            #endregion
            #endregion

            // Returns the damage left after shielding, multipliers and the barrier.
            return dmg;
        }

        /// <summary>
        /// Identifies and modifies damage based on a variety of factors and from either the player or a non-playable character.
        /// </summary>
        /// <param name="dmg"></param>
        /// <param name="dmgSource"></param>
        /// <param name="entityIn"></param>
        /// <param name="weaknessIn"></param>
        /// <param name="weaknessamountIn"></param>
        /// <param name="resistanceIn"></param>
        /// <param name="resistanceamountIn"></param>
        /// <param name="strengthIn"></param>
        /// <param name="strengthamountIn"></param>
        /// <returns></returns>
        public float ElementalModifierNPC(float dmg, DamageSource dmgSource, Entity entityIn, string weaknessIn, float weaknessamountIn, string resistanceIn, float resistanceamountIn, string strengthIn, float strengthamountIn)
        {
            #region Modify Elemental Damage
            // Compares the damage type's lowercase name with the element strings from JSON, so
            // only names spelled like EnumDamageType members match: Fire gives "fire" and meets a
            // "fire" entry. The checks run in sequence on the running value, so a type listed as
            // both weakness and resistance is scaled by both amounts: 10 × 1.5 × 0.5 = 7.5.
            if (dmgSource.Type.ToString().ToLower() == weaknessIn)
            {
                if (dmgSource.Type.Equals(EnumDamageType.Heal))
                {
                    // The type is changed on the shared source object, so every later check and
                    // the barrier test below see Injury instead of Heal.
                    dmgSource.Type = EnumDamageType.Injury;
                    dmg = dmg * weaknessamountIn;
                }
                else
                {
                    dmg = dmg * weaknessamountIn;
                }
            }
            // The resistance amount is a plain multiplier. An amount of 0, the AsFloat default,
            // cancels the hit entirely.
            if (dmgSource.Type.ToString().ToLower() == resistanceIn)
            {
                dmg = dmg * resistanceamountIn;
            }
            // A strength match turns the hit into a Heal scaled by the strength amount: 10 fire
            // with an amount of 0.5 becomes a Heal of 5. Because the type is now Heal, the barrier
            // block is skipped.
            if (dmgSource.Type.ToString().ToLower() == strengthIn)
            {
                dmgSource.Type = EnumDamageType.Heal;
                dmg = dmg * strengthamountIn;
            }
            // Electricity's lowercase name is "electricity", which never equals the "lightning"
            // element string, so these checks pair Electricity with lightning entries directly.
            if (dmgSource.Type.Equals(EnumDamageType.Electricity) && weaknessIn.Equals(EnumMagicElement.lightning.ToString()))
            {
                dmg = dmg * weaknessamountIn;
            }
            if (dmgSource.Type.Equals(EnumDamageType.Electricity) && resistanceIn.Equals(EnumMagicElement.lightning.ToString()))
            {
                dmg = dmg * resistanceamountIn;
            }
            if (dmgSource.Type.Equals(EnumDamageType.Electricity) && strengthIn.Equals(EnumMagicElement.lightning.ToString()))
            {
                dmgSource.Type = EnumDamageType.Heal;
                dmg = dmg * strengthamountIn;
            }
            #endregion

            #region Barrier
            // A creature's barrier uses the same attribute and the same absorb and break rules as
            // a player's.
            if (!dmgSource.Type.Equals(EnumDamageType.Heal) &&
                !dmgSource.Type.Equals(EnumDamageType.Gravity) &&
                !dmgSource.Type.Equals(EnumDamageType.Suffocation))
            {
                #region Health Barrier
                if (entityIn.WatchedAttributes.HasAttribute("entitybehavior-spell-healthbarrier_rm"))
                {
                    float barrierIn = entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0f);

                    if (barrierIn > 0f)
                    {
                        // With a barrier of 10, a hit of 12 breaks it and passes on 2; a hit of 6
                        // leaves a barrier of 4 and 0 damage.
                        if (dmg >= barrierIn)
                        {
                            entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", 0f);

                            dmg -= barrierIn;

                            if (entityIn.World.Side == EnumAppSide.Server)
                            {
                                entityIn.World.PlaySoundAt(new AssetLocation("game:sounds/effect/crusher-impact3.ogg"),
                                    entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1, 4, 0.5f);
                            }
                        }
                        else
                        {
                            entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", barrierIn - dmg);

                            dmg = 0;

                            if (entityIn.World.Side == EnumAppSide.Server)
                            {
                                entityIn.World.PlaySoundAt(new AssetLocation("game:sounds/arrow-impact.ogg"),
                                    entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1, 4, 0.5f);
                            }
                        }

                        // On a creature, RemoveDepletedBarrierEffects ends the barrier spells
                        // without sending any chat message, because only players are notified.
                        barrierIn = entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0f);
                        if (barrierIn <= 0f)
                        {
                            RemoveDepletedBarrierEffects(entityIn);
                        }
                    }
                }
                #endregion
            }
            #endregion

            // Several tiers on one creature each register a handler, so this value may be scaled
            // again by the next tier's call.
            return dmg;
        }

        /// <summary>
        /// Identifies and modifies damage based on a variety of factors and from either the player or a non-playable character.
        /// </summary>
        /// <param name="dmg"></param>
        /// <param name="dmgSource"></param>
        /// <param name="entityIn"></param>
        /// <param name="weaknessIn"></param>
        /// <param name="weaknessamountIn"></param>
        /// <param name="resistanceIn"></param>
        /// <param name="resistanceamountIn"></param>
        /// <param name="strengthIn"></param>
        /// <param name="strengthamountIn"></param>
        /// <returns></returns>
        public float ElementalModifierNPC(float dmg, ElementalDamageSource dmgSource, Entity entityIn, string weaknessIn, float weaknessamountIn, string resistanceIn, float resistanceamountIn, string strengthIn, float strengthamountIn)
        {
            #region Modify Elemental Damage
            // ElementalType names such as "lightning" or "arcane" match the JSON strings directly,
            // so this overload needs no Electricity mapping.
            if (dmgSource.ElementalType.ToString().ToLower() == weaknessIn)
            {
                // A healing source of the creature's weak element becomes an injury scaled by the
                // amount: a heal of 4 with an amount of 2 becomes 8 injury.
                if (dmgSource.Type.Equals(EnumDamageType.Heal))
                {
                    dmgSource.Type = EnumDamageType.Injury;
                    dmg = dmg * weaknessamountIn;
                }
                else
                {
                    dmg = dmg * weaknessamountIn;
                }
            }
            // Resistance scales whatever the weakness check left: 10 damage with weakness 2 and
            // resistance 0.5 on the same element ends at 10.
            if (dmgSource.ElementalType.ToString().ToLower() == resistanceIn)
            {
                dmg = dmg * resistanceamountIn;
            }
            // A strength element turns the spell into healing of the scaled amount, and the Heal
            // type then bypasses the barrier below.
            if (dmgSource.ElementalType.ToString().ToLower() == strengthIn)
            {
                dmgSource.Type = EnumDamageType.Heal;
                dmg = dmg * strengthamountIn;
            }
            #endregion
            #region Barrier
            // These exclusions read the current Type, which the element checks above may have
            // changed to Heal or Injury.
            if (!dmgSource.Type.Equals(EnumDamageType.Heal) &&
                !dmgSource.Type.Equals(EnumDamageType.Gravity) &&
                !dmgSource.Type.Equals(EnumDamageType.Suffocation))
            {
                #region Health Barrier
                if (entityIn.WatchedAttributes.HasAttribute("entitybehavior-spell-healthbarrier_rm"))
                {
                    // The barrier value defaults to 0, so a present but empty attribute falls
                    // through without changing damage.
                    float barrierIn = entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0f);

                    if (barrierIn > 0f)
                    {
                        if (dmg >= barrierIn)
                        {
                            entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", 0f);

                            dmg -= barrierIn;

                            if (entityIn.World.Side == EnumAppSide.Server)
                            {
                                entityIn.World.PlaySoundAt(new AssetLocation("game:sounds/effect/crusher-impact3.ogg"),
                                    entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1, 4, 0.5f);
                            }
                        }
                        else
                        {
                            entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", barrierIn - dmg);

                            dmg = 0;

                            if (entityIn.World.Side == EnumAppSide.Server)
                            {
                                entityIn.World.PlaySoundAt(new AssetLocation("game:sounds/arrow-impact.ogg"),
                                    entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1, 4, 0.5f);
                            }
                        }

                        // The value is re-read so that a barrier broken by this hit ends the
                        // barrier effects immediately.
                        barrierIn = entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm", 0f);
                        if (barrierIn <= 0f)
                        {
                            RemoveDepletedBarrierEffects(entityIn);
                        }
                    }
                }
                #endregion
            }
            #endregion

            // Returns the adjusted damage, or the heal amount when a strength match converted the
            // hit.
            return dmg;
        }
        #endregion

        #region Modifier Dictionary Setting Methods
        /// <summary>
        /// Adds a weakness to the 1+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddWeaknessToDictionary1(string entitynameIn, ElementalModifierBase elementIn)
        {
            // The null check guards the static field. An existing key is left as it is, so the
            // first creature of a code path to be processed fixes the stored modifier for the
            // session.
            lock (ModifierDictionaryLock)
            if (ElementalWeaknessModifierDictionary1 != null)
            {
                if (!ElementalWeaknessModifierDictionary1.ContainsKey(entitynameIn))
                {
                    ElementalWeaknessModifierDictionary1.Add(entitynameIn, elementIn);
                }
            }
        }

        /// <summary>
        /// Adds a resistance to the 1+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddResistanceToDictionary1(string entitynameIn, ElementalModifierBase elementIn)
        {
            // Resistances follow the same first-wins rule, keyed by the same code path as the
            // weakness table.
            lock (ModifierDictionaryLock)
            if (ElementalResistanceModifierDictionary1 != null)
            {
                if (!ElementalResistanceModifierDictionary1.ContainsKey(entitynameIn))
                {
                    ElementalResistanceModifierDictionary1.Add(entitynameIn, elementIn);
                }
            }
        }

        /// <summary>
        /// Adds a strength to the 1+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddStrengthToDictionary1(string entitynameIn, ElementalModifierBase elementIn)
        {
            // A duplicate path is ignored silently rather than throwing, which Add alone would do.
            lock (ModifierDictionaryLock)
            if (ElementalStrengthModifierDictionary1 != null)
            {
                if (!ElementalStrengthModifierDictionary1.ContainsKey(entitynameIn))
                {
                    ElementalStrengthModifierDictionary1.Add(entitynameIn, elementIn);
                }
            }
        }

        /// <summary>
        /// Adds a weakness to the 2+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddWeaknessToDictionary2(string entitynameIn, ElementalModifierBase elementIn)
        {
            // Tier 2 tables are filled only when all six tier 2 keys exist on the creature.
            lock (ModifierDictionaryLock)
            if (ElementalWeaknessModifierDictionary2 != null)
            {
                if (!ElementalWeaknessModifierDictionary2.ContainsKey(entitynameIn))
                {
                    ElementalWeaknessModifierDictionary2.Add(entitynameIn, elementIn);
                }
            }
        }

        /// <summary>
        /// Adds a resistance to the 2+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddResistanceToDictionary2(string entitynameIn, ElementalModifierBase elementIn)
        {
            lock (ModifierDictionaryLock)
            if (ElementalResistanceModifierDictionary2 != null)
            {
                if (!ElementalResistanceModifierDictionary2.ContainsKey(entitynameIn))
                {
                    ElementalResistanceModifierDictionary2.Add(entitynameIn, elementIn);
                }
            }
        }

        /// <summary>
        /// Adds a strength to the 2+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddStrengthToDictionary2(string entitynameIn, ElementalModifierBase elementIn)
        {
            lock (ModifierDictionaryLock)
            if (ElementalStrengthModifierDictionary2 != null)
            {
                if (!ElementalStrengthModifierDictionary2.ContainsKey(entitynameIn))
                {
                    ElementalStrengthModifierDictionary2.Add(entitynameIn, elementIn);
                }
            }
        }

        /// <summary>
        /// Adds a weakness to the 3+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddWeaknessToDictionary3(string entitynameIn, ElementalModifierBase elementIn)
        {
            // Tier 3 mirrors the other tiers: first registration wins and duplicates are skipped.
            lock (ModifierDictionaryLock)
            if (ElementalWeaknessModifierDictionary3 != null)
            {
                if (!ElementalWeaknessModifierDictionary3.ContainsKey(entitynameIn))
                {
                    ElementalWeaknessModifierDictionary3.Add(entitynameIn, elementIn);
                }
            }
        }

        /// <summary>
        /// Adds a resistance to the 3+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddResistanceToDictionary3(string entitynameIn, ElementalModifierBase elementIn)
        {
            lock (ModifierDictionaryLock)
            if (ElementalResistanceModifierDictionary3 != null)
            {
                if (!ElementalResistanceModifierDictionary3.ContainsKey(entitynameIn))
                {
                    ElementalResistanceModifierDictionary3.Add(entitynameIn, elementIn);
                }
            }
        }

        /// <summary>
        /// Adds a strength to the 3+ id list.
        /// </summary>
        /// <param name="entitynameIn"></param>
        /// <param name="elementIn"></param>
        public void AddStrengthToDictionary3(string entitynameIn, ElementalModifierBase elementIn)
        {
            lock (ModifierDictionaryLock)
            if (ElementalStrengthModifierDictionary3 != null)
            {
                if (!ElementalStrengthModifierDictionary3.ContainsKey(entitynameIn))
                {
                    ElementalStrengthModifierDictionary3.Add(entitynameIn, elementIn);
                }
            }
        }
        #endregion

        /// <summary>
        /// Calculates modified attributes based on Json Attributes.
        /// </summary>
        /// <param name="entityIn"></param>
        /// <param name="attributes"></param>
        /// <param name="health"></param>
        protected void CalculateJsonAttributes(Entity entityIn, JsonObject attributes, EntityBehaviorHealth health)
        {
            #region Set Json Attributes
            // Entities whose properties carry no Attributes object get no modifiers and no
            // handler.
            if (attributes != null)
            {
                #region 1+ Attributes
                // A tier counts only when all six of its keys are present; a creature with five of
                // them gets nothing from that tier. Tiers are independent, so a creature can
                // define tiers 1 and 3 without 2.
                if (attributes.KeyExists("weaknessElement1RM") && attributes.KeyExists("weaknessAmount1RM") &&
                    attributes.KeyExists("resistanceElement1RM") && attributes.KeyExists("resistanceAmount1RM") &&
                    attributes.KeyExists("strengthElement1RM") && attributes.KeyExists("strengthAmount1RM"))
                {
                    // Entries are keyed by Code.Path, the code without its domain. Missing values
                    // default to the element "none" and the amount 0.
                    AddWeaknessToDictionary1(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["weaknessElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount1RM"].AsFloat(0)));
                    AddResistanceToDictionary1(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["resistanceElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount1RM"].AsFloat(0)));
                    AddStrengthToDictionary1(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["strengthElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount1RM"].AsFloat(0)));

                    // Without a health behaviour there is nothing to hook, so only the
                    // dictionaries are filled.
                    if (health != null)
                    {
                        // The handler re-reads the JSON attributes on every hit rather than using
                        // the dictionary entry, so each creature applies its own attributes even
                        // when the dictionary holds another creature's first-registered values.
                        health.onDamaged += (dmg, dmgSource) =>
                        {
                            #region Elemental Damage Modifications
                            // The runtime type picks the overload: elemental sources are compared
                            // by ElementalType, and others by their damage type name.
                            if (dmgSource is ElementalDamageSource)
                            {
                                return ElementalModifierNPC(dmg, (ElementalDamageSource)dmgSource, entityIn,
                                    attributes["weaknessElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount1RM"].AsFloat(0),
                                    attributes["resistanceElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount1RM"].AsFloat(0),
                                    attributes["strengthElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount1RM"].AsFloat(0));
                            }
                            else
                            {
                                return ElementalModifierNPC(dmg, dmgSource, entityIn, attributes["weaknessElement1RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["weaknessAmount1RM"].AsFloat(0), attributes["resistanceElement1RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["resistanceAmount1RM"].AsFloat(0), attributes["strengthElement1RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["strengthAmount1RM"].AsFloat(0));
                            }
                            #endregion
                        };
                        #region Json Attribute Handling
                        // The behaviour is added once per entity no matter how many tiers match,
                        // because HasBehavior guards the Add.
                        if (!entityIn.HasBehavior<EntityBehaviorElementalDamageModifiersRM>())
                        {
                            entityIn.SidedProperties.Behaviors.Add(new EntityBehaviorElementalDamageModifiersRM(entityIn));
                        }
                        #endregion
                    }
                }
                #endregion

                #region 2+ Attributes
                // Tier 2 adds its own handler, so a creature with tiers 1 and 2 passes each hit
                // through two ElementalModifierNPC calls, each applying its own multipliers and
                // barrier step.
                if (attributes.KeyExists("weaknessElement2RM") && attributes.KeyExists("weaknessAmount2RM") &&
                    attributes.KeyExists("resistanceElement2RM") && attributes.KeyExists("resistanceAmount2RM") &&
                    attributes.KeyExists("strengthElement2RM") && attributes.KeyExists("strengthAmount2RM"))
                {
                    AddWeaknessToDictionary2(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["weaknessElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount2RM"].AsFloat(0)));
                    AddResistanceToDictionary2(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["resistanceElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount2RM"].AsFloat(0)));
                    AddStrengthToDictionary2(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["strengthElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount2RM"].AsFloat(0)));

                    if (health != null)
                    {
                        // This handler captures the same attributes object but reads the tier 2
                        // keys, so the two tiers never share amounts.
                        health.onDamaged += (dmg, dmgSource) =>
                        {
                            #region Elemental Damage Modifications
                            if (dmgSource is ElementalDamageSource)
                            {
                                return ElementalModifierNPC(dmg, (ElementalDamageSource)dmgSource, entityIn,
                                    attributes["weaknessElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount2RM"].AsFloat(0),
                                    attributes["resistanceElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount2RM"].AsFloat(0),
                                    attributes["strengthElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount2RM"].AsFloat(0));
                            }
                            else
                            {
                                return ElementalModifierNPC(dmg, dmgSource, entityIn, attributes["weaknessElement2RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["weaknessAmount2RM"].AsFloat(0), attributes["resistanceElement2RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["resistanceAmount2RM"].AsFloat(0), attributes["strengthElement2RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["strengthAmount2RM"].AsFloat(0));
                            }
                            #endregion
                        };
                        #region Json Attribute Handling
                        if (!entityIn.HasBehavior<EntityBehaviorElementalDamageModifiersRM>())
                        {
                            entityIn.SidedProperties.Behaviors.Add(new EntityBehaviorElementalDamageModifiersRM(entityIn));
                        }
                        #endregion
                    }
                }
                #endregion

                #region 3+ Attributes
                // Tier 3 repeats the pattern with its own keys and its own handler.
                if (attributes.KeyExists("weaknessElement3RM") && attributes.KeyExists("weaknessAmount3RM") &&
                    attributes.KeyExists("resistanceElement3RM") && attributes.KeyExists("resistanceAmount3RM") &&
                    attributes.KeyExists("strengthElement3RM") && attributes.KeyExists("strengthAmount3RM"))
                {
                    AddWeaknessToDictionary3(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["weaknessElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount3RM"].AsFloat(0)));
                    AddResistanceToDictionary3(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["resistanceElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount3RM"].AsFloat(0)));
                    AddStrengthToDictionary3(entityIn.Code.Path, new ElementalModifierBase(
                        attributes["strengthElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount3RM"].AsFloat(0)));

                    if (health != null)
                    {
                        // A creature defining all three tiers ends up with three stacked handlers,
                        // and their multipliers compound: amounts of 2, 1.5 and 0.5 on the same
                        // element turn 10 into 15.
                        health.onDamaged += (dmg, dmgSource) =>
                        {
                            #region Elemental Damage Modifications
                            if (dmgSource is ElementalDamageSource)
                            {
                                return ElementalModifierNPC(dmg, (ElementalDamageSource)dmgSource, entityIn,
                                    attributes["weaknessElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount3RM"].AsFloat(0),
                                    attributes["resistanceElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount3RM"].AsFloat(0),
                                    attributes["strengthElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount3RM"].AsFloat(0));
                            }
                            else
                            {
                                return ElementalModifierNPC(dmg, dmgSource, entityIn, attributes["weaknessElement3RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["weaknessAmount3RM"].AsFloat(0), attributes["resistanceElement3RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["resistanceAmount3RM"].AsFloat(0), attributes["strengthElement3RM"].AsString(EnumMagicElement.none.ToString()),
                                    attributes["strengthAmount3RM"].AsFloat(0));
                            }
                            #endregion
                        };
                        #region Json Attribute Handling
                        if (!entityIn.HasBehavior<EntityBehaviorElementalDamageModifiersRM>())
                        {
                            entityIn.SidedProperties.Behaviors.Add(new EntityBehaviorElementalDamageModifiersRM(entityIn));
                        }
                        #endregion
                    }
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Ends both barrier spell tiers once the shared barrier value reaches zero; a null entity
        /// is ignored. Each tier is handled on its own, so only the tiers still active are removed.
        /// </summary>
        private void RemoveDepletedBarrierEffects(Entity entityIn)
        {
            if (entityIn == null)
            {
                return;
            }

            // One barrier value backs both spells, so a break ends whichever of barrier1 and
            // barrier2 is active.
            RemoveDepletedBarrierEffect(
                entityIn,
                StatusEffects,
                ESpellNames.barrier1.ToString(),
                "msg-world-stopspelleffect-barrier1"
            );

            RemoveDepletedBarrierEffect(
                entityIn,
                StatusEffects,
                ESpellNames.barrier2.ToString(),
                "msg-world-stopspelleffect-barrier2"
            );
        }

        /// <summary>
        /// The StatusEffectsRM instance is passed in explicitly, and effectIdIn and messageIdIn
        /// pair each spell with its own language key.
        /// </summary>
        private void RemoveDepletedBarrierEffect(Entity entityIn, StatusEffectsRM statusEffects, string effectIdIn, string messageIdIn)
        {
            // Effect removal and messages happen only on the server; the client run returns here.
            if (entityIn.World.Side.IsClient())
            {
                return;
            }
            // An inactive effect returns before any message, so a player is told only about
            // barrier spells that were actually running.
            if (!statusEffects.IsEffectActive(entityIn, effectIdIn))
            {
                return;
            }
            statusEffects.RemoveEffect(entityIn, effectIdIn);
            if (entityIn.World.Side != EnumAppSide.Server)
            {
                return;
            }
            // Creatures lose the effect silently. Players also have it dropped from their buff
            // list and receive a localized chat notice under the dravolor domain.
            EntityPlayer playerIn = entityIn as EntityPlayer;
            if (playerIn != null)
            {
                statusEffects.AttemptBuffListRemoveOnly(playerIn, effectIdIn);
                // The IServerPlayer is looked up by UID because SendMessage belongs to the server
                // player, not the entity. If no player is found, no message is sent.
                IServerPlayer byPlayer = entityIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                if (byPlayer == null)
                {
                    return;
                }
                byPlayer.SendMessage(GlobalConstants.GeneralChatGroup,
                    Lang.Get("dravolor:" + messageIdIn),
                    EnumChatType.Notification);
            }
        }
        #region Inbound Damage Methods
        /// <summary>
        /// Modifies inbound damage.
        /// </summary>
        /// <param name="basedamageIn"></param>
        /// <param name="damagemodifierIn"></param>
        /// <returns></returns>
        protected float ModifiedInboundDamage(float basedamageIn, float damagemodifierIn)
        {
            // Scales by one minus the modifier: 0.25 keeps 75 percent, so 10 becomes 7.5. A
            // modifier of 1 cancels the hit, and anything above 1 turns the result negative.
            return basedamageIn * (1f - damagemodifierIn);
        }
        #endregion
    }
}
