/*
 * Adjusts incoming damage for players and for entities whose type attributes declare elemental
 * modifiers, by subscribing handlers to the health behavior's onDamaged delegate. On the server, a
 * joining player gets a handler that runs ElementalModifierPlayer. On both sides, entity spawn and
 * load events run CalculateJsonAttributes, which reads up to three tiers of element and amount
 * pairs, records them in static per-tier tables keyed by entity code path, and subscribes handlers
 * that call ElementalModifierNPC. Each handler picks the ElementalDamageSource overload by a
 * runtime type test. Every path ends by draining a health barrier attribute and, once it is empty,
 * ending any barrier spell still recorded on the entity.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;
using dravolor.src.system.spells;
using dravolor.src.system.interfaces;
using dravolor.src.common.entitybehavior;
using Vintagestory.API.Config;
using Vintagestory.Server;

namespace dravolor.src.system
{
    /// <summary>
    /// Loaded as a mod system on both sides. It has no instance fields, and the modifier tables
    /// below are static, so every instance of this class shares them and the handlers it
    /// subscribes.
    /// </summary>
    public class ModSystemElementalDamageModifiers : ModSystem
    {
        //feed in a spells hashmap from DravoLor side to avoid redundant hashmap creation
        public static IDictionary<string, ElementalModifierBase> ElementalWeaknessModifierDictionary1 = new Dictionary<string, ElementalModifierBase>();
        /// <summary>
        /// With the table declared above, these form three tiers of three tables each, matching the
        /// three numbered attribute groups read in CalculateJsonAttributes. Each maps an entity
        /// code path to the element name and amount from that tier. The Add methods keep the first
        /// entry per key, so later spawns of the same entity type never overwrite it.
        /// </summary>
        public static IDictionary<string, ElementalModifierBase> ElementalResistanceModifierDictionary1 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalStrengthModifierDictionary1 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalWeaknessModifierDictionary2 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalResistanceModifierDictionary2 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalStrengthModifierDictionary2 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalWeaknessModifierDictionary3 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalResistanceModifierDictionary3 = new Dictionary<string, ElementalModifierBase>();
        public static IDictionary<string, ElementalModifierBase> ElementalStrengthModifierDictionary3 = new Dictionary<string, ElementalModifierBase>();
        /// <summary>
        /// A single lock object guards all nine tables, so a ContainsKey followed by Add on any of
        /// them cannot interleave with another Add made through these methods.
        /// </summary>
        private static readonly object DictionaryLock = new object();

        public ModSystemElementalDamageModifiers() { }

        /// <summary>
        /// Returning true loads the system on both client and server, which is needed because
        /// StartClientSide and StartServerSide each subscribe their own events.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide forSide)
        {
            return true;
        }
        /// <summary>
        /// Nothing is wired up here; all subscriptions happen in the side-specific Start methods
        /// below.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
        }
        /// <summary>
        /// On the client only spawn and load events are hooked. Client entities therefore get their
        /// attribute-driven handlers and behavior, but no player join handler is attached on this
        /// side.
        /// </summary>
        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            // Both events route to CalculateJsonAttributes, which subscribes a further onDamaged
            // handler each time it runs for an entity with at least one complete attribute group.
            api.Event.OnEntitySpawn += Event_OnEntitySpawnClient;
            api.Event.OnEntityLoaded += Event_OnEntityLoadedClient;
        }

        /// <summary>
        /// The server also hooks player join, because player entities get their inbound modifiers
        /// from ElementalModifierPlayer and not from JSON attributes.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            api.Event.PlayerJoin += Event_PlayerJoinServer;
            api.Event.OnEntitySpawn += Event_OnEntitySpawnServer;
            // The server's loaded-entity event is taken from the ServerMain event manager, reached
            // by casting the world object, so this line depends on the server world being a
            // ServerMain instance.
            var serverapi = api.World as ServerMain;
            serverapi.EventManager.OnEntityLoaded += Event_OnEntityLoadedServer;
        }

        //makes it so loaded entities can still gain their modifiers
        private void Event_PlayerJoinServer(IServerPlayer byPlayer)
        {
            // The player's health behavior is fetched once at join. The handler closes over
            // byPlayer, so it always acts on that player's entity.
            var behavior = byPlayer.Entity.GetBehavior<EntityBehaviorHealth>();
            // The lambda hands the adjusted amount back to the health behavior. Each join adds one
            // more subscription to the entity's onDamaged, and nothing in this class removes it.
            behavior.onDamaged += (dmg, dmgSource) =>
            {
                // The runtime type test matters because overload resolution is static. dmgSource
                // is typed DamageSource, so without this pattern match the call would always bind
                // to the DamageSource overload and ElementalType would never be read.
                if (dmgSource is ElementalDamageSource elementalDmgSource)
                {
                    return ElementalModifierPlayer(dmg, elementalDmgSource, byPlayer.Entity);
                }
                else
                {
                    return ElementalModifierPlayer(dmg, dmgSource, byPlayer.Entity);
                }
            };
        }

        //player modifier for inbound damage
        public float ElementalModifierPlayer(float dmg, DamageSource dmgSource, EntityPlayer playerIn)
        {
            //handle mana shield
            if (!playerIn.LeftHandItemSlot.Empty)
            {
                // Steps in this method run in this order: mana shield, spike shield retaliation,
                // the debuff timer doubling, resistance spells, then the health barrier. A
                // successful mana shield returns 0 below, so none of the later steps run for that
                // hit, including retaliation and barrier drain.
                ItemSlot itemSlot = playerIn.LeftHandItemSlot;
                ItemStack itemStack = itemSlot.Itemstack;
                CollectibleObject collectible = itemStack.Collectible;
                if (collectible != null)
                {
                    AssetLocation assetLocation = collectible.Code;
                    if (assetLocation != null)
                    {
                        string path = assetLocation.Path;
                        // The focus is recognised only by its item code path containing both
                        // fragments. Heal damage is excluded, so healing is never soaked up as
                        // mana.
                        if (path != null && path.Contains("toolfocus-") && path.Contains("-manashield") && dmgSource.Type != EnumDamageType.Heal)
                        {
                            // Mana lives in a watched attribute whose key is built from three
                            // string pieces. The same key is read, written and marked dirty below,
                            // so all three uses must change together.
                            int currentMana = playerIn.WatchedAttributes.GetInt("entitybehavior-resource-"+"currentmana"+ "_rm", 0);
                            // The mana cost rounds the incoming damage up: 4.2 damage costs 5 mana
                            // and 3.0 costs 3. The amount is taken before any debuff, resistance
                            // or barrier step, so the shield pays for the raw hit.
                            int cost = (int) System.Math.Ceiling(dmg);
                            // If mana is short, nothing is deducted and the hit continues through
                            // the rest of the method at full value; there is no partial
                            // absorption.
                            if (currentMana >= cost)
                            {
                                playerIn.WatchedAttributes.SetInt("entitybehavior-resource-" + "currentmana" + "_rm", currentMana - cost);
                                // MarkPathDirty flags the mana attribute so the new value is
                                // included in the next watched-attribute sync.
                                playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-" + "currentmana" + "_rm");

                                // Each absorbed hit wears the focus through the item's DamageItem
                                // call. The call passes no amount, so the wear does not depend on
                                // how much mana was spent.
                                itemStack.Item.DamageItem(playerIn.World, playerIn, itemSlot);
                            

                                // Play the sound
                                playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, false, 6, 0.15f);

                                //early out and return zero damage
                                return 0;
                            }
                        }
                    }
                }
            }

            //slight hack/design decision, need to do the explosion here so its proportional to damage take, might redo later
            //health barrier for e.g. explosions
            if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.spikeshield1.ToString()))
            {
                //slightly ugly default
                float defaultdamage = DravoLor.FullSpellDictionary[ESpellNames.spikeshield1.ToString()].Damage;
                // Spike shield is detected only by the presence of a watched attribute named after
                // the spell; the attribute's value is not read here.
                SpellBase spell = DravoLor.FullSpellDictionary[ESpellNames.spikeshield1.ToString()];
                //modify spell damage
                if (spell != null)
                {
                    SpellcastingModifierSystemRM spellModifierSystemRM = new SpellcastingModifierSystemRM();
                    // The retaliation amount is the spell's damage after
                    // SpellcastingModifierSystemRM applies the player's modifiers, replacing the
                    // base Damage read just above. The incoming dmg does not enter into it.
                    defaultdamage = spellModifierSystemRM.CalculateModifiedSpellAttributeDamage(playerIn, ESpellNames.spikeshield1.ToString());
                }


                // CauseEntity is preferred, and SourceEntity is used only when no cause entity is
                // set, as with a projectile and its thrower. A target without a health behavior
                // takes nothing.
                if (dmgSource.CauseEntity != null)
                {
                    if (dmgSource.CauseEntity.HasBehavior<EntityBehaviorHealth>())
                    {
                        // The new DamageSource sets only Source and Type, so its cause and source
                        // entities stay null. If the struck entity is a player with its own spike
                        // shield, that player's handler finds no entity to hit back, and the
                        // exchange stops after one step.
                        dmgSource.CauseEntity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Entity,
                            Type = EnumDamageType.Injury
                        }, defaultdamage);
                    }
                }
                else if (dmgSource.SourceEntity != null)
                {
                    if (dmgSource.SourceEntity.HasBehavior<EntityBehaviorHealth>())
                    {
                        dmgSource.SourceEntity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Entity,
                            Type = EnumDamageType.Injury
                        }, defaultdamage);
                    }
                }
            }
            //another instance for tier 2
            if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.spikeshield2.ToString()))
            {
                //slightly ugly default
                float defaultdamage = DravoLor.FullSpellDictionary[ESpellNames.spikeshield2.ToString()].Damage;
                // Tier 2 is checked independently of tier 1, so a player carrying both attributes
                // strikes back twice on the same hit, once with each spell's modified damage.
                SpellBase spell = DravoLor.FullSpellDictionary[ESpellNames.spikeshield2.ToString()];
                //modify spell damage
                if (spell != null)
                {
                    SpellcastingModifierSystemRM spellModifierSystemRM = new SpellcastingModifierSystemRM();
                    defaultdamage = spellModifierSystemRM.CalculateModifiedSpellAttributeDamage(playerIn, ESpellNames.spikeshield2.ToString());
                }


                if (dmgSource.CauseEntity != null)
                {
                    if (dmgSource.CauseEntity.HasBehavior<EntityBehaviorHealth>())
                    {
                        dmgSource.CauseEntity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Entity,
                            Type = EnumDamageType.Injury
                        }, defaultdamage);
                    }
                }
                else if (dmgSource.SourceEntity != null)
                {
                    if (dmgSource.SourceEntity.HasBehavior<EntityBehaviorHealth>())
                    {
                        dmgSource.SourceEntity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Entity,
                            Type = EnumDamageType.Injury
                        }, defaultdamage);
                    }
                }
            }


            //debuff handling
            //handle weakness timer
            if (playerIn.WatchedAttributes.GetInt("entitybehavior-debuff-weakness-timer" + "_rm", 0) > 0)
            {
                // Both branches double dmg, so every damage type is doubled while the timer
                // attribute is above zero. For example, 6 becomes 12 before resistances apply.
                if (dmgSource.Type == EnumDamageType.Fire || dmgSource.Type == EnumDamageType.Electricity ||
                    dmgSource.Type == EnumDamageType.Frost)
                {
                    dmg *= 2;
                }
                else
                {
                    dmg *= 2;
                }
            }

            // In this overload only the Fire, Frost and Electricity damage types get resistances.
            // Within a type, each present spell multiplies the running value, so they stack: fire
            // 10 with resistelements1 and resistfire1 gives 10 × 0.85 = 8.5, then 8.5 × 0.75 =
            // 6.375.
            if (dmgSource.Type == EnumDamageType.Fire)
            {
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                // With all four fire attributes present, 10 becomes 10 × 0.85 × 0.70 × 0.75 × 0.50
                // ≈ 2.23. No combination reaches zero, because every factor passed in is below 1.
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistfire1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistfire2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.Type == EnumDamageType.Frost)
            {
                // Frost uses the same two shared element spells as fire, plus its own frost pair
                // at 0.25 and 0.50.
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistfrost1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistfrost2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.Type == EnumDamageType.Electricity)
            {
                // The Electricity damage type is paired with the lightning resist spells, since
                // there is no separate electricity spell name.
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistlightning1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistlightning2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }

            //do not interact with health or barrier

            if (dmgSource.Type != EnumDamageType.Heal && dmgSource.Type != EnumDamageType.Gravity && dmgSource.Type != EnumDamageType.Suffocation)
            {
                // The barrier attribute must both exist and hold a positive value. A missing or
                // zero barrier leaves dmg as it stands.
                if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-spell-healthbarrier" + "_rm") && playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f) > 0)
                {
                    float modifierhealthbarrier = playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                    // When the hit meets or exceeds the barrier, the barrier is emptied and only
                    // the excess passes: barrier 5 and dmg 8 leave dmg 3 and barrier 0. Equal
                    // values, 5 and 5, also shatter it and let 0 through.
                    if (dmg >= modifierhealthbarrier)
                    {
                        playerIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                        dmg -= modifierhealthbarrier;
                        //feedback for shatter
                        if (playerIn.World.Side == EnumAppSide.Server)
                        {
                            playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/effect/crusher-impact3.ogg"), playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, 1f, 4f, 0.5f);
                        }
                    }
                    else
                    {
                        // A smaller hit is fully absorbed: barrier 5 and dmg 3 leave barrier 2 and
                        // a returned damage of 0.
                        playerIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier" + "_rm", modifierhealthbarrier - dmg);
                        dmg = 0;
                        //feedback for surviving attack
                        if (playerIn.World.Side == EnumAppSide.Server)
                        {
                            playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/arrow-impact.ogg"), playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, 1f, 4f, 0.5f);
                        }
                    }
                    // The value is read back after the write so the check below sees the stored
                    // result. In practice it is zero only after the shatter branch.
                    modifierhealthbarrier = playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                    if (modifierhealthbarrier <= 0)
                    {
                        // Once the barrier is spent, any barrier1 or barrier2 spell still recorded
                        // on the player is ended at once instead of waiting for its timer.
                        StatusEffects statusmanager = new StatusEffects();

                        if (playerIn.WatchedAttributes.HasAttribute(nameof(ESpellNames.barrier1)))
                        {
                            // The spell attribute holds a world callback id. Unregistering it
                            // stops the scheduled expiry, and removing the attribute makes later
                            // HasAttribute checks treat the spell as inactive.
                            long idbarrier1 = playerIn.WatchedAttributes.GetLong(nameof(ESpellNames.barrier1), 0);
                            playerIn.World.UnregisterCallback(idbarrier1);
                            playerIn.WatchedAttributes.RemoveAttribute(nameof(ESpellNames.barrier1));

                            // Buff list removal and the chat notice happen on the server only. On
                            // the client, the callback and attribute are still cleared.
                            if (playerIn != null && playerIn.World.Side.IsServer())
                            {
                                //remove buff from list
                                statusmanager.AttemptBuffListRemoveOnly(playerIn, nameof(ESpellNames.barrier1));
                            }

                            //awkward hack
                            if (playerIn != null && playerIn.World.Side.IsServer())
                            {
                                // The notice is sent to the player found by UID, in the general
                                // chat group, using a localized key.
                                IServerPlayer msgtarget = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                                msgtarget.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-barrier1"), EnumChatType.Notification);
                            }
                        }
                        // barrier2 is handled the same way but independently, so both spells are
                        // ended when both attributes are present.
                        if (playerIn.WatchedAttributes.HasAttribute(nameof(ESpellNames.barrier2)))
                        {
                            long idbarrier2 = playerIn.WatchedAttributes.GetLong(nameof(ESpellNames.barrier2), 0);
                            playerIn.World.UnregisterCallback(idbarrier2);
                            playerIn.WatchedAttributes.RemoveAttribute(nameof(ESpellNames.barrier2));

                            if (playerIn != null && playerIn.World.Side.IsServer())
                            {
                                //remove buff from list
                                statusmanager.AttemptBuffListRemoveOnly(playerIn, nameof(ESpellNames.barrier2));
                            }

                            //awkward hack
                            if (playerIn != null && playerIn.World.Side.IsServer())
                            {
                                IServerPlayer msgtarget = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                                msgtarget.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-barrier2"), EnumChatType.Notification);
                            }
                        }
                    }
                }
            }
            // For non-negative input the result is never negative, because every step multiplies
            // by a positive factor or subtracts at most dmg. It may be 0 when the mana shield or
            // barrier absorbs the hit.
            return dmg;
        }

        //player modifier for inbound damage
        public float ElementalModifierPlayer(float dmg, ElementalDamageSource dmgSource, EntityPlayer playerIn)
        {
            //handle mana shield
            if (!playerIn.LeftHandItemSlot.Empty)
            {
                // Same mana shield rule as the DamageSource overload, but this path only spends
                // mana: it neither wears the focus item nor plays the sizzle sound.
                ItemSlot itemSlot = playerIn.LeftHandItemSlot;
                ItemStack itemStack = itemSlot.Itemstack;
                CollectibleObject collectible = itemStack.Collectible;
                if (collectible != null)
                {
                    AssetLocation assetLocation = collectible.Code;
                    if (assetLocation != null)
                    {
                        string path = assetLocation.Path;
                        if (path != null && path.Contains("toolfocus-") && path.Contains("-manashield") && dmgSource.Type != EnumDamageType.Heal)
                        {
                            int currentMana = playerIn.WatchedAttributes.GetInt("entitybehavior-resource-" + "currentmana" + "_rm", 0);
                            int cost = (int)System.Math.Ceiling(dmg);
                            // Example: with 4 mana and a 4.5 hit, the cost is 5, so the check
                            // fails and the full 4.5 continues to the steps below.
                            if (currentMana >= cost)
                            {
                                playerIn.WatchedAttributes.SetInt("entitybehavior-resource-" + "currentmana" + "_rm", currentMana - cost);
                                playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-" + "currentmana" + "_rm");

                                //early out and return zero damage
                                return 0;
                            }
                        }
                    }
                }
            }

            //slight hack/design decision, need to do the explosion here so its proportional to damage take, might redo later
            //health barrier for e.g. explosions
            if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.spikeshield1.ToString()))
            {
                //slightly ugly default
                float defaultdamage = DravoLor.FullSpellDictionary[ESpellNames.spikeshield1.ToString()].Damage;
                // Spike shield retaliation here matches the other overload and also tries
                // CauseEntity before SourceEntity.
                SpellBase spell = DravoLor.FullSpellDictionary[ESpellNames.spikeshield1.ToString()];
                //modify spell damage
                if (spell != null)
                {
                    SpellcastingModifierSystemRM spellModifierSystemRM = new SpellcastingModifierSystemRM();
                    defaultdamage = spellModifierSystemRM.CalculateModifiedSpellAttributeDamage(playerIn, ESpellNames.spikeshield1.ToString());
                }


                if (dmgSource.CauseEntity != null)
                {
                    if (dmgSource.CauseEntity.HasBehavior<EntityBehaviorHealth>())
                    {
                        dmgSource.CauseEntity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Entity,
                            Type = EnumDamageType.Injury
                        }, defaultdamage);
                    }
                }
                else if (dmgSource.SourceEntity != null)
                {
                    if (dmgSource.SourceEntity.HasBehavior<EntityBehaviorHealth>())
                    {
                        dmgSource.SourceEntity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Entity,
                            Type = EnumDamageType.Injury
                        }, defaultdamage);
                    }
                }
            }
            //another instance for tier 2
            if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.spikeshield2.ToString()))
            {
                //slightly ugly default
                float defaultdamage = DravoLor.FullSpellDictionary[ESpellNames.spikeshield2.ToString()].Damage;
                SpellBase spell = DravoLor.FullSpellDictionary[ESpellNames.spikeshield2.ToString()];
                //modify spell damage
                if (spell != null)
                {
                    SpellcastingModifierSystemRM spellModifierSystemRM = new SpellcastingModifierSystemRM();
                    defaultdamage = spellModifierSystemRM.CalculateModifiedSpellAttributeDamage(playerIn, ESpellNames.spikeshield2.ToString());
                }


                if (dmgSource.CauseEntity != null)
                {
                    if (dmgSource.CauseEntity.HasBehavior<EntityBehaviorHealth>())
                    {
                        dmgSource.CauseEntity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Entity,
                            Type = EnumDamageType.Injury
                        }, defaultdamage);
                    }
                }
                else if (dmgSource.SourceEntity != null)
                {
                    if (dmgSource.SourceEntity.HasBehavior<EntityBehaviorHealth>())
                    {
                        dmgSource.SourceEntity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Entity,
                            Type = EnumDamageType.Injury
                        }, defaultdamage);
                    }
                }
            }


            //debuff handling
            //handle weakness timer
            if (playerIn.WatchedAttributes.GetInt("entitybehavior-debuff-weakness-timer" + "_rm", 0) > 0)
            {
                // All eight named elements and every other value take the same doubling, so the
                // timer doubles any hit regardless of ElementalType.
                if (dmgSource.ElementalType == EnumMagicElement.fire || dmgSource.ElementalType == EnumMagicElement.water ||
                    dmgSource.ElementalType == EnumMagicElement.wind || dmgSource.ElementalType == EnumMagicElement.earth ||
                    dmgSource.ElementalType == EnumMagicElement.lightning || dmgSource.ElementalType == EnumMagicElement.frost ||
                    dmgSource.ElementalType == EnumMagicElement.nature || dmgSource.ElementalType == EnumMagicElement.arcane)
                {
                    dmg *= 2;
                }
                else
                {
                    dmg *= 2;
                }
            }

            // This overload branches on ElementalType instead of the engine damage Type. It covers
            // eight elements, each with the shared element pair plus its own pair at 0.25 and
            // 0.50. An element outside these eight, such as none, gets no resistance.
            if (dmgSource.ElementalType == EnumMagicElement.fire)
            {
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistfire1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistfire2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.ElementalType == EnumMagicElement.water)
            {
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistwater1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistwater2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.ElementalType == EnumMagicElement.wind)
            {
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistwind1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistwind2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.ElementalType == EnumMagicElement.earth)
            {
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistearth1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistearth2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.ElementalType == EnumMagicElement.lightning)
            {
                // The lightning element uses the same resistlightning spells that the other
                // overload applies to the Electricity damage type.
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistlightning1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistlightning2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.ElementalType == EnumMagicElement.frost)
            {
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistfrost1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistfrost2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.ElementalType == EnumMagicElement.nature)
            {
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistnature1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistnature2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }
            else if (dmgSource.ElementalType == EnumMagicElement.arcane)
            {
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .15f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistelements2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .30f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistarcane1.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .25f);
                }
                if (playerIn.WatchedAttributes.HasAttribute(ESpellNames.resistarcane2.ToString()))
                {
                    dmg = ModifiedInboundDamage(dmg, .50f);
                }
            }

            //do not interact with health or barrier

            if (dmgSource.Type != EnumDamageType.Heal && dmgSource.Type != EnumDamageType.Gravity && dmgSource.Type != EnumDamageType.Suffocation)
            {
                // The barrier filter still tests the engine damage Type, not ElementalType. An
                // elemental hit whose Type is Heal, Gravity or Suffocation therefore bypasses the
                // barrier, whatever its element.
                if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-spell-healthbarrier" + "_rm") && playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f) > 0)
                {
                    float modifierhealthbarrier = playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                    if (dmg >= modifierhealthbarrier)
                    {
                        playerIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                        dmg -= modifierhealthbarrier;
                        //feedback for shatter
                        if (playerIn.World.Side == EnumAppSide.Server)
                        {
                            playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/effect/crusher-impact3.ogg"), playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, 1f, 4f, 0.5f);
                        }
                    }
                    else
                    {
                        playerIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier" + "_rm", modifierhealthbarrier - dmg);
                        dmg = 0;
                        //feedback for surviving attack
                        if (playerIn.World.Side == EnumAppSide.Server)
                        {
                            playerIn.World.PlaySoundAt(new AssetLocation("game:sounds/arrow-impact.ogg"), playerIn.Pos.X, playerIn.Pos.Y, playerIn.Pos.Z, null, 1f, 4f, 0.5f);
                        }
                    }
                    // As in the other overload, a re-read of zero here ends any recorded barrier
                    // spells.
                    modifierhealthbarrier = playerIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                    if (modifierhealthbarrier <= 0)
                    {
                        StatusEffects statusmanager = new StatusEffects();

                        if (playerIn.WatchedAttributes.HasAttribute(nameof(ESpellNames.barrier1)))
                        {
                            long idbarrier1 = playerIn.WatchedAttributes.GetLong(nameof(ESpellNames.barrier1), 0);
                            playerIn.World.UnregisterCallback(idbarrier1);
                            playerIn.WatchedAttributes.RemoveAttribute(nameof(ESpellNames.barrier1));

                            if (playerIn != null && playerIn.World.Side.IsServer())
                            {
                                //remove buff from list
                                statusmanager.AttemptBuffListRemoveOnly(playerIn, nameof(ESpellNames.barrier1));
                            }

                            //awkward hack
                            if (playerIn != null && playerIn.World.Side.IsServer())
                            {
                                IServerPlayer msgtarget = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                                msgtarget.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-barrier1"), EnumChatType.Notification);
                            }
                        }
                        if (playerIn.WatchedAttributes.HasAttribute(nameof(ESpellNames.barrier2)))
                        {
                            long idbarrier2 = playerIn.WatchedAttributes.GetLong(nameof(ESpellNames.barrier2), 0);
                            playerIn.World.UnregisterCallback(idbarrier2);
                            playerIn.WatchedAttributes.RemoveAttribute(nameof(ESpellNames.barrier2));

                            if (playerIn != null && playerIn.World.Side.IsServer())
                            {
                                //remove buff from list
                                statusmanager.AttemptBuffListRemoveOnly(playerIn, nameof(ESpellNames.barrier2));
                            }

                            //awkward hack
                            if (playerIn != null && playerIn.World.Side.IsServer())
                            {
                                IServerPlayer msgtarget = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                                msgtarget.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-barrier2"), EnumChatType.Notification);
                            }
                        }
                    }
                }
            }
            // The same bounds as the other overload hold: non-negative input gives a non-negative
            // result, possibly 0.
            return dmg;
        }

        /// <summary>
        /// The three element strings and amounts come straight from the entity's attributes. Each
        /// is matched by comparing the lower-cased damage Type name with the string, so the data
        /// must use lower-case names such as fire to match. The dmgSource is changed in place, so a
        /// new Type stays on the source for any code that reads it after this call.
        /// </summary>
        public float ElementalModifierNPC(float dmg, DamageSource dmgSource, Entity entityIn,
            string weaknessIn, float weaknessamountIn, string resistanceIn, float resistanceamountIn, string strengthIn, float strengthamountIn)
        {
            //weakness
            //need to modify damage source on playerEntityEffect side,
            //so calculate indirect damage for poison, fire, heat, lightning
            if (dmgSource.Type.ToString().ToLower() == weaknessIn)
            {
                // A Heal matching the weakness is turned into Injury and scaled, keeping its
                // sign. Because the type is now Injury, the barrier step below can see
                // it.
                if (dmgSource.Type.Equals(EnumDamageType.Heal))
                {
                    dmgSource.Type = EnumDamageType.Injury;
                    dmg *= weaknessamountIn;
                }
                else
                {
                    dmg *= weaknessamountIn;
                }
            }
            //resistance
            if (dmgSource.Type.ToString().ToLower() == resistanceIn)
            {
                // Resistance multiplies by the raw amount, not by (1 − amount) as the player
                // resist spells do. An amount of 0.5 halves damage, and an amount that cannot be
                // read as a float falls back to 0.0 and zeroes the hit.
                dmg *= resistanceamountIn;
            }
            //strength
            if (dmgSource.Type.ToString().ToLower() == strengthIn)
            {
                // Strength turns the hit into healing: with strengthamountIn 0.5, Fire 8 becomes
                // Heal 4. Because Type is now Heal, the barrier step below is skipped. If one
                // element is listed in several pairs, every matching multiplier applies in order,
                // so 2 and then 0.5 turn Fire 8 into Heal 8.
                dmgSource.Type = EnumDamageType.Heal;
                dmg *= strengthamountIn;
            }



            // EnumDamageType.Electricity lower-cases to "electricity", which never equals the data
            // name "lightning". These checks map the two by hand. Only the strength check sets the
            // type to Heal; the weakness and resistance checks just scale the damage and keep
            // Electricity.
            if (dmgSource.Type.Equals(EnumDamageType.Electricity) && weaknessIn.Equals(EnumMagicElement.lightning.ToString()))
            {
                // Example: an Electricity hit of 6 with resistanceIn set to lightning and an
                // amount of 0.5 becomes 3 and stays Electricity, so it still reaches the barrier.
                dmg *= weaknessamountIn;
            }
            if (dmgSource.Type.Equals(EnumDamageType.Electricity) && resistanceIn.Equals(EnumMagicElement.lightning.ToString()))
            {
                dmg *= resistanceamountIn;
            }
            if (dmgSource.Type.Equals(EnumDamageType.Electricity) && strengthIn.Equals(EnumMagicElement.lightning.ToString()))
            {
                // Once Type is Heal, no later Electricity test can match. This check therefore has
                // to stay after the two above it.
                dmgSource.Type = EnumDamageType.Heal;
                dmg *= strengthamountIn;
            }

            //do not interact with health or barrier

            if (dmgSource.Type != EnumDamageType.Heal && dmgSource.Type != EnumDamageType.Gravity && dmgSource.Type != EnumDamageType.Suffocation)
            {
                // The barrier logic matches the player methods and applies to any entity carrying
                // the barrier attribute, player or not.
                if (entityIn.WatchedAttributes.HasAttribute("entitybehavior-spell-healthbarrier" + "_rm") && entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f) > 0)
                {
                    float modifierhealthbarrier = entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                    if (dmg >= modifierhealthbarrier)
                    {
                        entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                        dmg -= modifierhealthbarrier;
                        //feedback for shatter
                        if (entityIn.World.Side == EnumAppSide.Server)
                        {
                            // NPC handlers are also subscribed on client entities through the
                            // client events, and this check keeps the sound on the server side.
                            entityIn.World.PlaySoundAt(new AssetLocation("game:sounds/effect/crusher-impact3.ogg"), entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1f, 4f, 0.5f);
                        }
                    }
                    else
                    {
                        entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier" + "_rm", modifierhealthbarrier - dmg);
                        dmg = 0;
                        //feedback for surviving attack
                        if (entityIn.World.Side == EnumAppSide.Server)
                        {
                            entityIn.World.PlaySoundAt(new AssetLocation("game:sounds/arrow-impact.ogg"), entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1f, 4f, 0.5f);
                        }
                    }
                    modifierhealthbarrier = entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                    if (modifierhealthbarrier <= 0)
                    {
                        // Timer cancellation and attribute removal apply to any entity. Buff list
                        // removal and the chat message need a player, so the pattern checks limit
                        // them to an EntityPlayer on the server.
                        StatusEffects buffmanager = new StatusEffects();
                        if (entityIn.WatchedAttributes.HasAttribute(nameof(ESpellNames.barrier1)))
                        {
                            long idbarrier1 = entityIn.WatchedAttributes.GetLong(nameof(ESpellNames.barrier1), 0);
                            entityIn.World.UnregisterCallback(idbarrier1);
                            entityIn.WatchedAttributes.RemoveAttribute(nameof(ESpellNames.barrier1));

                            if (entityIn is EntityPlayer playerIn && playerIn.World.Side.IsServer())
                            {
                                //remove buff from list
                                buffmanager.AttemptBuffListRemoveOnly(entityIn, nameof(ESpellNames.barrier1));
                            }

                            //awkward hack
                            if (entityIn is EntityPlayer playerIn1 && playerIn1.World.Side.IsServer())
                            {
                                IServerPlayer msgtarget = playerIn1.World.PlayerByUid(playerIn1.PlayerUID) as IServerPlayer;
                                msgtarget.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-barrier1"), EnumChatType.Notification);
                            }
                        }
                        if (entityIn.WatchedAttributes.HasAttribute(nameof(ESpellNames.barrier2)))
                        {
                            long idbarrier2 = entityIn.WatchedAttributes.GetLong(nameof(ESpellNames.barrier2), 0);
                            entityIn.World.UnregisterCallback(idbarrier2);
                            entityIn.WatchedAttributes.RemoveAttribute(nameof(ESpellNames.barrier2));

                            if (entityIn is EntityPlayer playerIn && playerIn.World.Side.IsServer())
                            {
                                //remove buff from list
                                buffmanager.AttemptBuffListRemoveOnly(entityIn, nameof(ESpellNames.barrier2));
                            }

                            //awkward hack
                            if (entityIn is EntityPlayer playerIn1 && playerIn1.World.Side.IsServer())
                            {
                                IServerPlayer msgtarget = playerIn1.World.PlayerByUid(playerIn1.PlayerUID) as IServerPlayer;
                                msgtarget.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-barrier2"), EnumChatType.Notification);
                            }
                        }
                    }
                }
            }

            // Unlike the player path, the result can be negative if a configured amount is
            // negative. Under strength it is a positive amount tagged Heal.
            return dmg;
        }
        /// <summary>
        /// This overload compares the lower-cased name of ElementalType, so lightning matches a
        /// lightning entry directly and no Electricity mapping is needed. Strength still sets the
        /// engine Type to Heal, which also keeps the barrier from draining.
        /// </summary>
        public float ElementalModifierNPC(float dmg, ElementalDamageSource dmgSource, Entity entityIn,
            string weaknessIn, float weaknessamountIn, string resistanceIn, float resistanceamountIn, string strengthIn, float strengthamountIn)
        {
            //weakness
            if (dmgSource.ElementalType.ToString().ToLower() == weaknessIn)
            {
                // Here a weak Heal becomes Injury and keeps its sign, as in the non-elemental
                // overload.
                if (dmgSource.Type.Equals(EnumDamageType.Heal))
                {
                    dmgSource.Type = EnumDamageType.Injury;
                    dmg *= weaknessamountIn;
                }
                else
                {
                    dmg *= weaknessamountIn;
                }
            }
            //resistance
            if (dmgSource.ElementalType.ToString().ToLower() == resistanceIn)
            {
                dmg *= resistanceamountIn;
            }
            //strength
            if (dmgSource.ElementalType.ToString().ToLower() == strengthIn)
            {
                // Only Type changes here. ElementalType stays, so the source still reports its
                // element to anything that reads it later.
                dmgSource.Type = EnumDamageType.Heal;
                dmg *= strengthamountIn;
            }

            //do not interact with health or barrier

            if (dmgSource.Type != EnumDamageType.Heal && dmgSource.Type != EnumDamageType.Gravity && dmgSource.Type != EnumDamageType.Suffocation)
            {
                // Because a Heal of the listed element was turned into Injury above, such a hit
                // can drain the barrier here, while a strength hit, now Heal, cannot.
                if (entityIn.WatchedAttributes.HasAttribute("entitybehavior-spell-healthbarrier" + "_rm") && entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f) > 0)
                {
                    float modifierhealthbarrier = entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                    if (dmg >= modifierhealthbarrier)
                    {
                        entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                        dmg -= modifierhealthbarrier;
                        //feedback for shatter
                        if (entityIn.World.Side == EnumAppSide.Server)
                        {
                            entityIn.World.PlaySoundAt(new AssetLocation("game:sounds/effect/crusher-impact3.ogg"), entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1f, 4f, 0.5f);
                        }
                    }
                    else
                    {
                        entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier" + "_rm", modifierhealthbarrier - dmg);
                        dmg = 0;
                        //feedback for surviving attack
                        if (entityIn.World.Side == EnumAppSide.Server)
                        {
                            entityIn.World.PlaySoundAt(new AssetLocation("game:sounds/arrow-impact.ogg"), entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1f, 4f, 0.5f);
                        }
                    }
                    modifierhealthbarrier = entityIn.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier" + "_rm", 0.0f);
                    if (modifierhealthbarrier <= 0)
                    {
                        // Same split as the other overload: callback and attribute cleanup for any
                        // entity, buff list and chat only for a server-side player.
                        StatusEffects buffmanager = new StatusEffects();
                        if (entityIn.WatchedAttributes.HasAttribute(nameof(ESpellNames.barrier1)))
                        {
                            long idbarrier1 = entityIn.WatchedAttributes.GetLong(nameof(ESpellNames.barrier1), 0);
                            entityIn.World.UnregisterCallback(idbarrier1);
                            entityIn.WatchedAttributes.RemoveAttribute(nameof(ESpellNames.barrier1));

                            if (entityIn is EntityPlayer playerIn && playerIn.World.Side.IsServer())
                            {
                                //remove buff from list
                                buffmanager.AttemptBuffListRemoveOnly(entityIn, nameof(ESpellNames.barrier1));
                            }

                            //awkward hack
                            if (entityIn is EntityPlayer playerIn1 && playerIn1.World.Side.IsServer())
                            {
                                IServerPlayer msgtarget = playerIn1.World.PlayerByUid(playerIn1.PlayerUID) as IServerPlayer;
                                msgtarget.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-barrier1"), EnumChatType.Notification);
                            }
                        }
                        if (entityIn.WatchedAttributes.HasAttribute(nameof(ESpellNames.barrier2)))
                        {
                            long idbarrier2 = entityIn.WatchedAttributes.GetLong(nameof(ESpellNames.barrier2), 0);
                            entityIn.World.UnregisterCallback(idbarrier2);
                            entityIn.WatchedAttributes.RemoveAttribute(nameof(ESpellNames.barrier2));

                            if (entityIn is EntityPlayer playerIn && playerIn.World.Side.IsServer())
                            {
                                //remove buff from list
                                buffmanager.AttemptBuffListRemoveOnly(entityIn, nameof(ESpellNames.barrier2));
                            }

                            //awkward hack
                            if (entityIn is EntityPlayer playerIn1 && playerIn1.World.Side.IsServer())
                            {
                                IServerPlayer msgtarget = playerIn1.World.PlayerByUid(playerIn1.PlayerUID) as IServerPlayer;
                                msgtarget.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-stopspelleffect-barrier2"), EnumChatType.Notification);
                            }
                        }
                    }
                }
            }

            return dmg;
        }

        /// <summary>
        /// ebhealth is null for entities without a health behavior. CalculateJsonAttributes then
        /// still records the modifiers but attaches no handler.
        /// </summary>
        private void Event_OnEntitySpawnClient(Entity entityIn)
        {
            EntityBehaviorHealth ebhealth = entityIn.GetBehavior<EntityBehaviorHealth>();
            JsonObject entityattributes = entityIn.Properties.Attributes;
            CalculateJsonAttributes(entityIn, entityattributes, ebhealth);
        }

        /// <summary>
        /// The load path repeats the spawn work. An entity seen by both events runs
        /// CalculateJsonAttributes twice and gains handlers from each run.
        /// </summary>
        private void Event_OnEntityLoadedClient(Entity entityIn)
        {
            EntityBehaviorHealth ebhealth = entityIn.GetBehavior<EntityBehaviorHealth>();
            JsonObject entityattributes = entityIn.Properties.Attributes;
            //recalculate all attributes if it has changed, bit redundant for spawn/load but whatever
            CalculateJsonAttributes(entityIn, entityattributes, ebhealth);
        }

        /// <summary>
        /// The server spawn hook mirrors the client one. Client and server entities are separate
        /// objects, so each side attaches its own handlers.
        /// </summary>
        private void Event_OnEntitySpawnServer(Entity entityIn)
        {
            EntityBehaviorHealth ebhealth = entityIn.GetBehavior<EntityBehaviorHealth>();
            JsonObject entityattributes = entityIn.Properties.Attributes;
            CalculateJsonAttributes(entityIn, entityattributes, ebhealth);
        }

        /// <summary>
        /// Server-loaded entities get the same processing, through the ServerMain event subscribed
        /// in StartServerSide.
        /// </summary>
        private void Event_OnEntityLoadedServer(Entity entityIn)
        {
            EntityBehaviorHealth ebhealth = entityIn.GetBehavior<EntityBehaviorHealth>();
            JsonObject entityattributes = entityIn.Properties.Attributes;
            //recalculate all attributes if it has changed, bit redundant for spawn/load but whatever
            CalculateJsonAttributes(entityIn, entityattributes, ebhealth);
        }

        //add to dictionaries
        public void AddWeaknessToDictionary1(string entitynameIn, ElementalModifierBase elementIn)
        {
            // The null check reads the table outside the lock; the lock protects the ContainsKey
            // and Add pair inside. A key already present is skipped without error, so the first
            // modifier registered for an entity code path stays.
            if (ElementalWeaknessModifierDictionary1 != null)
            {
                // The lock statement has no braces and covers only the following if and its Add.
                lock (DictionaryLock)
                if(!ElementalWeaknessModifierDictionary1.ContainsKey(entitynameIn))
                {
                    ElementalWeaknessModifierDictionary1.Add(entitynameIn, elementIn);
                }
            }
        }
        public void AddResistanceToDictionary1(string entitynameIn, ElementalModifierBase elementIn)
        {
            if (ElementalResistanceModifierDictionary1 != null)
            {
                lock (DictionaryLock)
                if (!ElementalResistanceModifierDictionary1.ContainsKey(entitynameIn))
                {
                    ElementalResistanceModifierDictionary1.Add(entitynameIn, elementIn);
                }
            }

        }
        public void AddStrengthToDictionary1(string entitynameIn, ElementalModifierBase elementIn)
        {
            if (ElementalStrengthModifierDictionary1 != null)
            {
                lock (DictionaryLock)
                if (!ElementalStrengthModifierDictionary1.ContainsKey(entitynameIn))
                {
                    ElementalStrengthModifierDictionary1.Add(entitynameIn, elementIn);
                }
            }
        }

        //add to dictionaries
        public void AddWeaknessToDictionary2(string entitynameIn, ElementalModifierBase elementIn)
        {
            // The tier 2 methods work like the tier 1 ones but write to the tier 2 tables, under
            // the same shared lock.
            if (ElementalWeaknessModifierDictionary2 != null)
            {
                lock (DictionaryLock)
                if (!ElementalWeaknessModifierDictionary2.ContainsKey(entitynameIn))
                {
                    ElementalWeaknessModifierDictionary2.Add(entitynameIn, elementIn);
                }
            }
        }
        public void AddResistanceToDictionary2(string entitynameIn, ElementalModifierBase elementIn)
        {
            if (ElementalResistanceModifierDictionary2 != null)
            {
                lock (DictionaryLock)
                if (!ElementalResistanceModifierDictionary2.ContainsKey(entitynameIn))
                {
                    ElementalResistanceModifierDictionary2.Add(entitynameIn, elementIn);
                }
            }

        }
        public void AddStrengthToDictionary2(string entitynameIn, ElementalModifierBase elementIn)
        {
            if (ElementalStrengthModifierDictionary2 != null)
            {
                lock (DictionaryLock)
                if (!ElementalStrengthModifierDictionary2.ContainsKey(entitynameIn))
                {
                    ElementalStrengthModifierDictionary2.Add(entitynameIn, elementIn);
                }
            }
        }
        //add to dictionaries
        public void AddWeaknessToDictionary3(string entitynameIn, ElementalModifierBase elementIn)
        {
            // The tier 3 methods follow the same first-entry-wins rule on the tier 3 tables.
            if (ElementalWeaknessModifierDictionary3 != null)
            {
                lock (DictionaryLock)
                if (!ElementalWeaknessModifierDictionary3.ContainsKey(entitynameIn))
                {
                    ElementalWeaknessModifierDictionary3.Add(entitynameIn, elementIn);
                }
            }
        }
        public void AddResistanceToDictionary3(string entitynameIn, ElementalModifierBase elementIn)
        {
            if (ElementalResistanceModifierDictionary3 != null)
            {
                lock (DictionaryLock)
                if (!ElementalResistanceModifierDictionary3.ContainsKey(entitynameIn))
                {
                    ElementalResistanceModifierDictionary3.Add(entitynameIn, elementIn);
                }
            }

        }
        public void AddStrengthToDictionary3(string entitynameIn, ElementalModifierBase elementIn)
        {
            if (ElementalStrengthModifierDictionary3 != null)
            {
                lock (DictionaryLock)
                if (!ElementalStrengthModifierDictionary3.ContainsKey(entitynameIn))
                {
                    ElementalStrengthModifierDictionary3.Add(entitynameIn, elementIn);
                }
            }
        }

        //sets null defaults for all entities in case of dev using json file
        //https://github.com/anegostudios/vsessentials/blob/master/Entity/Behavior/EntityBehaviorHealth.cs
        //https://github.com/anegostudios/vssurvivalmod/blob/master/Block/BlockEntityRope.cs#L706
        //hacky a f but I need to intercept the damage
        //processes the strings partially to default to none
        protected void CalculateJsonAttributes(Entity entityIn, JsonObject attributes, EntityBehaviorHealth health)
        {
            // Each of the three tiers needs all six of its keys. If any one is missing, that tier
            // is skipped entirely: no table entry, no handler, no behavior. A null attributes
            // object skips all tiers.
            if (attributes != null)
            {
                //testing different dictionaries for each weakness/resistance/strength level
                //allows eventual attribute stacking
                if (attributes.KeyExists("weaknessElement1RM") && attributes.KeyExists("weaknessAmount1RM") &&
                        attributes.KeyExists("resistanceElement1RM") && attributes.KeyExists("resistanceAmount1RM") &&
                        attributes.KeyExists("strengthElement1RM") && attributes.KeyExists("strengthAmount1RM"))
                {
                    // Element strings fall back to the name of none, and amounts to 0.0, when a
                    // present key cannot be read as that type. Entries are keyed by entity code
                    // path, so all entities of one type share one entry per table.
                    AddWeaknessToDictionary1(entityIn.Code.Path, new ElementalModifierBase(attributes["weaknessElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount1RM"].AsFloat(0.0f)));
                    AddResistanceToDictionary1(entityIn.Code.Path, new ElementalModifierBase(attributes["resistanceElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount1RM"].AsFloat(0.0f)));
                    AddStrengthToDictionary1(entityIn.Code.Path, new ElementalModifierBase(attributes["strengthElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount1RM"].AsFloat(0.0f)));

                    // Without a health behavior the tables are filled but no handler or behavior
                    // is attached, so damage to that entity is left unmodified here.
                    if (health != null)
                    {
                        // The lambda closes over the attributes object and re-reads all six values
                        // on every hit, instead of using the table entries just stored.
                        health.onDamaged += (dmg, dmgSource) =>
                        {
                            if (dmgSource is ElementalDamageSource elementalDmgSource)
                            {
                                // The same runtime type test as for players chooses the
                                // ElementalDamageSource overload when the source is elemental.
                                return ElementalModifierNPC(dmg, elementalDmgSource, entityIn, attributes["weaknessElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount1RM"].AsFloat(0.0f), attributes["resistanceElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount1RM"].AsFloat(0.0f), attributes["strengthElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount1RM"].AsFloat(0.0f));
                            }
                            else
                            {
                                return ElementalModifierNPC(dmg, dmgSource, entityIn, attributes["weaknessElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount1RM"].AsFloat(0.0f), attributes["resistanceElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount1RM"].AsFloat(0.0f), attributes["strengthElement1RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount1RM"].AsFloat(0.0f));
                            }

                        };
                        //faster to check if true it will call the class and update the behavior
                        //this is actually starting to get a little CPU heavy in multiplayer debugging when there's like 200 entities
                        //should stop going to affect stuff all the time
                        if (!entityIn.HasBehavior<EntityBehaviorElementalDamageModifiersRM>()) //is FALSE
                        {
                            // The behavior is added only when HasBehavior reports none, so a later
                            // tier or repeated run that sees it does not add another copy. Handler
                            // subscriptions, by contrast, are added for every complete tier on
                            // every run.
                            entityIn.SidedProperties.Behaviors.Add(new EntityBehaviorElementalDamageModifiersRM(entityIn));
                        }
                    }
                }
                // Tier 2 works like tier 1 with the 2RM keys. With two complete tiers an entity
                // gets two handlers, each running the full ElementalModifierNPC, barrier step
                // included.
                if (attributes.KeyExists("weaknessElement2RM") && attributes.KeyExists("weaknessAmount2RM") &&
                        attributes.KeyExists("resistanceElement2RM") && attributes.KeyExists("resistanceAmount2RM") &&
                        attributes.KeyExists("strengthElement2RM") && attributes.KeyExists("strengthAmount2RM"))
                {
                    AddWeaknessToDictionary2(entityIn.Code.Path, new ElementalModifierBase(attributes["weaknessElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount2RM"].AsFloat(0.0f)));
                    AddResistanceToDictionary2(entityIn.Code.Path, new ElementalModifierBase(attributes["resistanceElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount2RM"].AsFloat(0.0f)));
                    AddStrengthToDictionary2(entityIn.Code.Path, new ElementalModifierBase(attributes["strengthElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount2RM"].AsFloat(0.0f)));

                    if (health != null)
                    {
                        health.onDamaged += (dmg, dmgSource) =>
                        {
                            if (dmgSource is ElementalDamageSource elementalDmgSource)
                            {
                                return ElementalModifierNPC(dmg, elementalDmgSource, entityIn, attributes["weaknessElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount2RM"].AsFloat(0.0f), attributes["resistanceElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount2RM"].AsFloat(0.0f), attributes["strengthElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount2RM"].AsFloat(0.0f));
                            }
                            else
                            {
                                return ElementalModifierNPC(dmg, dmgSource, entityIn, attributes["weaknessElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount2RM"].AsFloat(0.0f), attributes["resistanceElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount2RM"].AsFloat(0.0f), attributes["strengthElement2RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount2RM"].AsFloat(0.0f));
                            }

                        };
                        if (!entityIn.HasBehavior<EntityBehaviorElementalDamageModifiersRM>()) //is FALSE
                        {
                            entityIn.SidedProperties.Behaviors.Add(new EntityBehaviorElementalDamageModifiersRM(entityIn));
                        }
                    }
                }
                // Tier 3 repeats the pattern with the 3RM keys and the tier 3 tables.
                if (attributes.KeyExists("weaknessElement3RM") && attributes.KeyExists("weaknessAmount3RM") &&
                        attributes.KeyExists("resistanceElement3RM") && attributes.KeyExists("resistanceAmount3RM") &&
                        attributes.KeyExists("strengthElement3RM") && attributes.KeyExists("strengthAmount3RM"))
                {
                    AddWeaknessToDictionary3(entityIn.Code.Path, new ElementalModifierBase(attributes["weaknessElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount3RM"].AsFloat(0.0f)));
                    AddResistanceToDictionary3(entityIn.Code.Path, new ElementalModifierBase(attributes["resistanceElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount3RM"].AsFloat(0.0f)));
                    AddStrengthToDictionary3(entityIn.Code.Path, new ElementalModifierBase(attributes["strengthElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount3RM"].AsFloat(0.0f)));

                    if (health != null)
                    {
                        health.onDamaged += (dmg, dmgSource) =>
                        {
                            if (dmgSource is ElementalDamageSource elementalDmgSource)
                            {
                                return ElementalModifierNPC(dmg, elementalDmgSource, entityIn, attributes["weaknessElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount3RM"].AsFloat(0.0f), attributes["resistanceElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount3RM"].AsFloat(0.0f), attributes["strengthElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount3RM"].AsFloat(0.0f));
                            }
                            else
                            {
                                return ElementalModifierNPC(dmg, dmgSource, entityIn, attributes["weaknessElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["weaknessAmount3RM"].AsFloat(0.0f), attributes["resistanceElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["resistanceAmount3RM"].AsFloat(0.0f), attributes["strengthElement3RM"].AsString(EnumMagicElement.none.ToString()), attributes["strengthAmount3RM"].AsFloat(0.0f));
                            }

                        };
                        if (!entityIn.HasBehavior<EntityBehaviorElementalDamageModifiersRM>()) //is FALSE
                        {
                            entityIn.SidedProperties.Behaviors.Add(new EntityBehaviorElementalDamageModifiersRM(entityIn));
                        }
                    }
                }
            }
        }

        //might need something else later, for now multiplicative works
        protected float ModifiedInboundDamage(float basedamageIn, float damagemodifierIn)
        {
            // Returns the damage reduced by a fractional resistance: 10 with 0.25 gives 7.5, and
            // with 0.50 gives 5. A modifier of 1 would give 0, and a negative one would increase
            // the damage.
            return basedamageIn * (1 - damagemodifierIn);
        }

    }
}
