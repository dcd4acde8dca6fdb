using System;
using System.Collections.Generic;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.particle;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.interfaces
{
    public abstract partial class SpellBase : ISpell
    {
        #region Members

        public string Id { get; } = "";
        public string Name { get; }
        public string Description { get; set; } = "";
        public int Tier { get; set; } = 0;
        public string Acquired { get; set; } = ESpellAcquired.researched.ToString();
        public string Element { get; set; } = EnumMagicElement.none.ToString();
        public string EssenceType { get; set; } = ESpellEssenceType.none.ToString();
        public string School { get; set; } = ESpellEssenceType.none.ToString();
        public int ManaCost { get; set; } = 0;
        public float CastTime { get; set; } = 0;
        public float Duration { get; set; } = 0;
        public float Damage { get; set; } = 0;
        public float Range { get; set; } = 0;
        public float Stats { get; set; } = 0;
        public float Effect { get; set; } = 0;
        public bool EffectsOtherClosePlayers { get; set; } = false;
        public string RunParticlesCasting { get; set; }
        public string RunParticlesComplete { get; set; }
        public string RunParticlesEffect { get; set; }
        public bool MoveWhileCasting { get; set; } = false;
        public bool CanUseAttributeModifiers { get; set; } = true;
        public bool HasElementalVariants { get; set; } = false;
        public AssetLocation SoundAssetLocationSpellCastingSuccessful { get; set; }
        public bool ResearchableBySpellforge { get; set; } = true;
        // ISpell's buff kind, which this older base does not set itself.
        public EnumBuffType BuffType { get; set; }
        public EnumBuffDurationType BuffDurationType { get; set; }
        protected float OnStepChannelingTicker { get; set; } = 0;
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;
        public ParticleSystemRM ParticlesRM;
        public Dictionary<string, float> ?dic = new Dictionary<string, float>();

        #endregion Members

        #region Constructor

        protected SpellBase(string idIn)
        {
            Id = idIn;
            Name = Lang.Get("dravolor:spell-name-" + Id);
            Description = Lang.Get("dravolor:spell-description-" + Id);

            Acquired = ESpellAcquired.researched.ToString();
            Element = EnumMagicElement.none.ToString();
            EssenceType = ESpellEssenceType.none.ToString();
            School = ESpellEssenceType.none.ToString();
            ManaCost = 0;
            CastTime = 0f;
            Duration = 0f;
            Damage = 0f;
            Stats = 0f;
            Effect = 0f;
            // Range starts at the game's default picking range rather than 0, which replaces the
            // property's initial value.
            Range = GlobalConstants.DefaultPickingRange;
            MoveWhileCasting = false;
            CanUseAttributeModifiers = true;
            EffectsOtherClosePlayers = false;
            ResearchableBySpellforge = true;
            HasElementalVariants = false;
            OnStepChannelingTicker = 0f;

            ParticlesRM = new ParticleSystemRM();
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
            // School is still "none" at this point, so every spell gets the "castcomplete-none"
            // sound unless it sets the location again later.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        #endregion Constructor

        #region TemporaryOverrideableFileArea

        protected readonly Vec3d tmpPos = new Vec3d();
        protected readonly Vec3d rayTraceFrom = new Vec3d();
        protected readonly Vec3d rayTraceTo = new Vec3d();
        protected BlockSelection blockSel = new BlockSelection();
        protected EntitySelection entitySel = new EntitySelection();

        public void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float casttimeforparticlesIn, string spellnameIn)
        {
            // The spell's settings are looked up by spellnameIn in the full dictionary, not taken
            // from this instance. An unknown name throws KeyNotFoundException.
            if (DravoLor.FullSpellDictionary[spellnameIn].Id.Equals(ESpellNames.transmutation1.ToString())
                || DravoLor.FullSpellDictionary[spellnameIn].Id.Equals(ESpellNames.transmutation2.ToString())
                || DravoLor.FullSpellDictionary[spellnameIn].Id.Equals(ESpellNames.transmutation3.ToString()))
            {
                // The particle time is 1.5 times the given cast time, so the particles run past
                // the end of the cast. For example, 2 s becomes 3 s.
                RMHelpers.SendPacketSpellEffectEntityPosCastingGenericSpell(byEntity.World, byEntity.Pos, byEntity.EntityId, (casttimeforparticlesIn * 1.5f), DravoLor.FullSpellDictionary[spellnameIn].RunParticlesCasting, true, "", DravoLor.FullSpellDictionary[spellnameIn].EssenceType);
            }
            else if (DravoLor.FullSpellDictionary[spellnameIn].EffectsOtherClosePlayers)
            {
                // Spells that affect nearby players send the AOE particle packet. Transmutation
                // spells are checked first, so they always get the generic packet.
                RMHelpers.SendPacketSpellEffectEntityPosCastingAOESpell(byEntity.World, byEntity.Pos, byEntity.EntityId, (casttimeforparticlesIn * 1.5f), DravoLor.FullSpellDictionary[spellnameIn].RunParticlesCasting, true, "", DravoLor.FullSpellDictionary[spellnameIn].EssenceType);
            }
            else
            {
                RMHelpers.SendPacketSpellEffectEntityPosCastingGenericSpell(byEntity.World, byEntity.Pos, byEntity.EntityId, (casttimeforparticlesIn * 1.5f), DravoLor.FullSpellDictionary[spellnameIn].RunParticlesCasting, true, "", DravoLor.FullSpellDictionary[spellnameIn].EssenceType);
            }
        }

        #endregion TemporaryOverrideableFileArea

        #region AbstractMethodsNotImplemented

        public abstract void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);

        public abstract bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);

        public abstract void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn);

        // ISpell's stop, which also says whether to apply the effect as endless; the spells of this
        // older base take the stop without it.
        public void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn) => OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, isspellscrollIn, inprismofmagnificationIn, inprismofduplicationIn, durationleftafterlogoutIn);

        public abstract bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);

        #endregion AbstractMethodsNotImplemented

        #region HelperGetModifierMethods

        /// <summary>
        /// Gets all entities with players near player.
        /// </summary>
        /// <returns>Entity array of entities.</returns>
        protected Entity[] AOEGetEntityPlayers(EntityAgent? byEntityIn)
        {
            // players gets 2 blocks added to radius
            double distance = 4.5f;
            // The search centre is half a block offset from the entity position. The 4.5 radius
            // applies both horizontally and vertically, and the caster is excluded.
            Entity[] entities = byEntityIn.World.GetEntitiesAround(byEntityIn.Pos.XYZ.AddCopy(0.5f, 0.5f, 0.5f), (float)distance, (float)distance, (e) => e as EntityPlayer != null && !e.Equals(byEntityIn));
            return entities;
        }

        /// <summary>
        /// Gets modified mana cost from an EntityPlayer given spell data.
        /// </summary>
        /// <param name="playerIn">The player.</param>
        /// <returns>int amount manacost.</returns>
        public int GetModifiedManaCost(EntityPlayer? playerIn, string spellnameIn)
        {
            int modifiedamount = 0;

            // The dictionary indexer throws on an unknown name instead of returning null. The null
            // check only catches a null stored under a key.
            abstracts.SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                // When the spell entry is null, the method returns 0 rather than the base
                // ManaCost.
                modifiedamount = SpellcastingModifiersRM.CalculateModifiedSpellAttributeManaCost(playerIn, spellnameIn);
            }

            return modifiedamount;
        }

        /// <summary>
        /// Gets modified cast time from an EntityPlayer given spell data.
        /// </summary>
        /// <param name="playerIn">The player.</param>
        /// <returns>float amount cast time.</returns>
        public float GetModifiedCastTime(EntityPlayer? playerIn, string spellnameIn)
        {
            float modifiedamount = 0f;

            abstracts.SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                modifiedamount = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(playerIn, spellnameIn);
            }

            return modifiedamount;
        }

        /// <summary>
        /// Gets modified duration from an EntityPlayer given spell data.
        /// </summary>
        /// <param name="playerIn">The player.</param>
        /// <returns>float amount duration.</returns>
        public float GetModifiedDuration(EntityPlayer? playerIn, string spellnameIn)
        {
            float modifiedamount = 0f;

            abstracts.SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                modifiedamount = SpellcastingModifiersRM.CalculateModifiedSpellAttributeDuration(playerIn, spellnameIn);
            }

            return modifiedamount;
        }

        /// <summary>
        /// Gets modified damage from an EntityPlayer given spell data.
        /// </summary>
        /// <param name="playerIn">The player.</param>
        /// <returns>float amount modified damage amount.</returns>
        public float GetModifiedDamage(EntityPlayer? playerIn, string spellnameIn)
        {
            float modifiedamount = 0f;

            abstracts.SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                modifiedamount = SpellcastingModifiersRM.CalculateModifiedSpellAttributeDamage(playerIn, spellnameIn);
            }

            return modifiedamount;
        }

        /// <summary>
        /// Gets modified stats from an EntityPlayer given spell data.
        /// </summary>
        /// <param name="playerIn">The player.</param>
        /// <returns>float amount modified stats amount.</returns>
        public float GetModifiedStats(EntityPlayer? playerIn, string spellnameIn)
        {
            float modifiedamount = 0f;

            abstracts.SpellBase spell = DravoLor.FullSpellDictionary[spellnameIn];
            if (spell != null)
            {
                modifiedamount = SpellcastingModifiersRM.CalculateModifiedSpellAttributeStats(playerIn, spellnameIn);
            }

            return modifiedamount;
        }

        #endregion HelperGetModifierMethods

        #region MagicEssenceHelpers

        /// <summary>
        /// Consumes mana for casting a spell also adds cooldowns and ticks off more exp to the next tier of magiclevel.
        /// </summary>
        /// <returns>void.</returns>
        public void ConsumeManaForSpell(EntityPlayer byPlayer, string idIn, int custommanacostIn)
        {
            if (byPlayer.World.Side.IsServer())
            {
                // The modified cost is worked out first. Any positive custom cost then replaces
                // it, while zero or a negative value keeps the modified cost.
                int modifiedmanacost = GetModifiedManaCost(byPlayer, idIn);

                if (custommanacostIn > 0)
                {
                    modifiedmanacost = custommanacostIn;
                }

                // Mana is subtracted with no lower bound, so a cost larger than the current mana
                // leaves a negative value. MarkPathDirty then syncs the attribute to clients.
                byPlayer.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", (byPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) - modifiedmanacost));
                byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

                // Experience comes from the cost that was actually charged. That is the custom
                // cost whenever one was given.
                byPlayer.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", (byPlayer.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0) + SpellcastingModifiersRM.CalculateExpSpellTierAmount(byPlayer.World, modifiedmanacost)));
                byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
            }

            // The cooldown runs even on the client side, but RunGlobalCooldown only does anything
            // on the server.
            RunGlobalCooldown(byPlayer);
        }

        /// <summary>
        /// Consumes mana for casting a spell also adds cooldowns and ticks off more exp to the next tier of magiclevel. Spell scrolls consume nothing.
        /// </summary>
        /// <returns>void.</returns>
        public void ConsumeManaForSpell(EntityPlayer byPlayer, string idIn, bool isspellscrollIn)
        {
            // Spell scrolls skip all three steps: the mana charge, the experience gain and the
            // global cooldown.
            if (!isspellscrollIn)
            {
                if (byPlayer.World.Side.IsServer())
                {
                    int modifiedmanacost = GetModifiedManaCost(byPlayer, idIn);
                    byPlayer.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", (byPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) - modifiedmanacost));
                    byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

                    byPlayer.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", (byPlayer.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0) + SpellcastingModifiersRM.CalculateExpSpellTierAmount(byPlayer.World, modifiedmanacost)));
                    byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
                }

                RunGlobalCooldown(byPlayer);
            }
        }

        /// <summary>
        /// Run global cooldown cast, to try and mitigate huge burst damage.
        /// </summary>
        /// <returns>void.</returns>
        protected void RunGlobalCooldown(EntityPlayer byPlayer)
        {
            // The shared dic is cleared before each use, so the cooldown always applies with an
            // empty stat table for its 0.5 second duration.
            StatusEffects statuseffects = new StatusEffects();

            // if is server.
            if (byPlayer.World.Side == EnumAppSide.Server)
            {
                dic.Clear();
                // 0.5f = 500 ms.
                statuseffects.TemporaryEntityPlayerStats(byPlayer, dic, "dravolor", 0.5f, ESpellNames.globalcooldown.ToString());
            }
        }

        #endregion MagicEssenceHelpers

        #region CharacterRayTraceHelpers

        // https://github.com/anegostudios/VintagestoryWiki/wiki/Modding:-Examples-(code)#ray-tracing
        /// <summary>
        /// Checks whether the target entity is close to the player entity with nothing blocking between them.
        /// </summary>
        /// <returns>True/False for if targetEntity has a direct contact/line of sight with nothing blocking between them.</returns>
        protected bool hasDirectContact(Entity targetEntity, Entity playerEntity, float minDist, float minVerDist)
        {
            Cuboidd targetEntityBox = targetEntity.SelectionBox.ToDouble().Translate(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);
            // The distance check measures from half the player's height, pushed forward by half
            // the box width along the yaw. It does not measure from the feet.
            this.tmpPos.Set(playerEntity.Pos).Add(0, playerEntity.SelectionBox.Y2 / 2, 0).Ahead(playerEntity.SelectionBox.XSize / 2, 0, playerEntity.Pos.Yaw);

            // first check. is there close enough contact and also above y min contact
            double dist = targetEntityBox.ShortestDistanceFrom(tmpPos);
            double verDist = Math.Abs(targetEntityBox.ShortestVerticalDistanceFrom(tmpPos.Y));
            // Both limits are strict. A target exactly at minDist or minVerDist is rejected before
            // any ray is cast.
            if (dist >= minDist || verDist >= minVerDist)
            {
                return false;
            }

            // ray trace from raytracefrom to raytraceto check for objects if there is a block between it the raytracefrom -> raytrace to collide it collids, then return false.
            rayTraceFrom.Set(playerEntity.Pos);
            // Lifts both ends by 1/32 of a block, so the lowest ray starts just above the feet and
            // does not begin inside the floor block.
            rayTraceFrom.Y += 1f / 32f;
            rayTraceTo.Set(targetEntity.Pos);
            rayTraceTo.Y += 1f / 32f;
            bool blockhit = false;
            // The result is written into the blockSel and entitySel fields. The parameter names in
            // this method's callers do not shadow them, so every call reuses one shared pair of
            // selections.
            playerEntity.World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref this.blockSel, ref this.entitySel, null, null);
            // RayTraceForSelection sets blockSel to null when nothing solid is in the way, so
            // blockhit being true here means this ray is clear, not that a block was struck.
            blockhit = blockSel == null;

            // try a another raytrace to see if higher points are blocked, such as between eyes
            if (!blockhit)
            {
                // Each raise adds 7/16 of the box height on top of the earlier raise. For a 1.8
                // tall box the offsets are about 0.03, then 0.82, then 1.61 above the feet.
                rayTraceFrom.Y += playerEntity.SelectionBox.Y2 * 7 / 16;
                rayTraceTo.Y += targetEntity.SelectionBox.Y2 * 7 / 16;
                playerEntity.World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref this.blockSel, ref this.entitySel, null, null);
                blockhit = blockSel == null;
            }

            // try high raytrace to make sure no blocks are inbetween
            if (!blockhit)
            {
                rayTraceFrom.Y += playerEntity.SelectionBox.Y2 * 7 / 16;
                rayTraceTo.Y += targetEntity.SelectionBox.Y2 * 7 / 16;
                playerEntity.World.RayTraceForSelection(rayTraceFrom, rayTraceTo, ref this.blockSel, ref this.entitySel, null, null);
                blockhit = blockSel == null;
            }

            // if there is a line of sight to target, then return true.
            if (!blockhit)
            {
                // Reached only when all three rays, low, middle and high, each hit a block. A
                // single clear ray is enough to count as line of sight.
                return false;
            }

            return true;
        }

        #endregion CharacterRayTraceHelpers

        #region AOEHelpers

        /// <summary>
        /// Gets the ray trace distance in the world from the player's sight view. Great method for checking in-between blocks, or potential air vs ore for example.
        /// </summary>
        /// <returns>Vec3d, a position in world that coordinates to where you see in the distance from the entity player's eye location.</returns>
        protected Vec3d RayTraceDestination(Entity sourceentityIn, float maxDist)
        {
            // These self-assignments leave yaw and pitch unchanged.
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;

            // Pos.XYZ returns a new vector, so adding the eye offset does not move the entity.
            Vec3d start = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float dist = maxDist;

            BlockSelection blockSel = new BlockSelection();
            EntitySelection entitySel = new EntitySelection();
            // Blocks whose top face is not solid can be passed through, and players are ignored as
            // targets.
            sourceentityIn.World.RayTraceForSelection(start, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, dist, ref blockSel, ref entitySel, (pos, block) => !block.SideSolid[BlockFacing.UP.Index], (e) => e as EntityPlayer == null);

            // A block hit takes priority over an entity hit. If neither is hit, the point maxDist
            // ahead along the view is used.
            Vec3d blockentityHitPos = start;
            if (blockSel != null)
            {
                blockentityHitPos = blockSel.FullPosition;
            }
            else if (entitySel != null)
            {
                blockentityHitPos = entitySel.Position;
            }
            else
            {
                blockentityHitPos = start.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
            }

            return blockentityHitPos;
        }

        /// <summary>
        /// Gets the ray trace distance in the world from the player's sight view. Great method for checking in-between blocks, or potential air vs ore for example. This method is for getting entity in position, player ignored. Can be teleport target, could be damage target.
        /// </summary>
        protected Entity RayTraceDestinationSelectedEntityAgent(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;

            Vec3d start = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float dist = maxDist;

            BlockSelection blockSel = new BlockSelection();
            EntitySelection entitySel = new EntitySelection();
            // Only blocks with exactly one collision box stop the ray. Any EntityAgent can be
            // selected, including players.
            sourceentityIn.World.RayTraceForSelection(start, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, dist, ref blockSel, ref entitySel, (pos, block) => block.CollisionBoxes.Length == 1, (e) => e as EntityAgent != null);

            Entity entitytype = null;

            if (entitySel != null)
            {
                // entity location being sent
                entitytype = entitySel.Entity;
            }

            // Returns null when no entity was selected.
            return entitytype;
        }

        /// <summary>
        /// Gets the ray trace distance in the world from the player's sight view. Great method for checking in-between blocks, or potential air vs ore for example. This method is for getting position but with entity and player ignored. Can be teleport target, could be damage target.
        /// </summary>
        protected BlockPos RayTraceDestinationSelectedBlockPosition(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;

            Vec3d start = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float dist = maxDist;

            BlockSelection blockSel = new BlockSelection();
            EntitySelection entitySel = new EntitySelection();
            // Every block counts as a hit and agents are ignored. When nothing is hit, the
            // full-range point is rounded to a block position.
            sourceentityIn.World.RayTraceForSelection(start, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, dist, ref blockSel, ref entitySel, (pos, block) => true, (e) => e as EntityAgent == null);

            Vec3d blockentityHitPos = start;
            if (blockSel != null)
            {
                // The selected block's own position is used, not the exact point where the ray
                // struck it.
                blockentityHitPos = blockSel.Position.ToVec3d();
            }
            else
            {
                blockentityHitPos = start.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
            }

            return blockentityHitPos.AsBlockPos;
        }

        /// <summary>
        /// Damages entities with AOE given radius damage area method larger radius for elemental weapon usage. Utilizes custom damage source; players are not damaged.
        /// </summary>
        protected void DamageEntitiesWithArea(EntityPlayer? playerIn, Vec3d? blockSelIn, float radiusIn, int maxamountIn, float damageIn, string elementIn, float knockbackstrengthIn)
        {
            int amount = 0;
            int maxnumberin = maxamountIn;
            if (blockSelIn != null)
            {
                // The area is centred half a block offset from blockSelIn, and radiusIn is used
                // both horizontally and vertically, as AOEGetAllEntities shows.
                foreach (Entity entity in AOEGetAllEntities(playerIn, blockSelIn, radiusIn))
                {
                    if (amount < maxnumberin)
                    {
                        // super main part. if server then damage entity, if client better not do that or itll be inconsistent.
                        if (playerIn.World.Side.IsServer())
                        {
                            // Players found in the area are skipped for damage but still count
                            // against maxamountIn, because amount increases after this check.
                            if (entity as EntityPlayer == null)
                            {
                                DamageSource source = new ElementalDamageSource()
                                {
                                    Source = EnumDamageSource.Player,
                                    SourceEntity = playerIn,
                                    CauseEntity = playerIn,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), elementIn),
                                    KnockbackStrength = knockbackstrengthIn
                                };

                                entity.ReceiveDamage(source, damageIn);
                            }
                        }
                        else
                        {
                            // i know it looks goofy removing this function, but the updates for the foreach loop and damaging everything hammers the server, not the client.
                        }
                        // The count increases on the client too, where no damage is done, so both
                        // sides stop after the same number of entities.
                        amount++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Damages entities with AOE given radius damage area method larger radius for elemental weapon usage. Players and animated objects are healed by the full amount, other entities take half of it as damage. Utilizes custom damage source.
        /// </summary>
        protected void DamageEntitiesAndHealPlayersWithArea(EntityPlayer? playerIn, Vec3d? blockSelIn, float radiusIn, int maxamountIn, float damageIn, string elementIn, float knockbackstrengthIn)
        {
            int amount = 0;
            int maxnumberin = maxamountIn;
            if (blockSelIn != null)
            {
                foreach (Entity entity in AOEGetAllEntities(playerIn, blockSelIn, radiusIn))
                {
                    if (amount < maxnumberin)
                    {
                        // super main part. if server then damage entity, if client better not do that or itll be inconsistent.
                        if (playerIn.World.Side.IsServer())
                        {
                            // Players and animated objects get a Heal type source with the full
                            // amount. No element or knockback is set on it.
                            if (entity as EntityPlayer != null || entity as EntitySpellAnimateObjectRM != null)
                            {
                                DamageSource source = new ElementalDamageSource()
                                {
                                    Source = EnumDamageSource.Player,
                                    SourceEntity = playerIn,
                                    CauseEntity = playerIn,
                                    Type = EnumDamageType.Heal
                                };

                                entity.ReceiveDamage(source, damageIn);
                            }
                            else
                            {
                                DamageSource source = new ElementalDamageSource()
                                {
                                    Source = EnumDamageSource.Player,
                                    SourceEntity = playerIn,
                                    CauseEntity = playerIn,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), elementIn),
                                    KnockbackStrength = knockbackstrengthIn
                                };

                                // Every other entity takes half the value as injury. For example,
                                // damageIn 10 heals allies by 10 and deals 5 to the rest.
                                entity.ReceiveDamage(source, (damageIn * 0.5f));
                            }
                        }
                        else
                        {
                            // i know it looks goofy removing this function, but the updates for the foreach loop and damaging everything hammers the server, not the client.
                        }
                        amount++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all entities around player for AOE spell action.
        /// </summary>
        /// <returns>Entity array of entities.</returns>
        protected Entity[] AOEGetAllEntities(EntityAgent entityIn, Vec3d posIn, float distance)
        {
            float distancein = distance;
            // The filter accepts every entity, because each entity is either a player or not a
            // player. The caster and players are included.
            Entity[] entities = entityIn.World.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), distancein, distancein, (entity) => (entity as EntityPlayer != null || entity is not EntityPlayer));
            return entities;
        }

        /// <summary>
        /// Gets all entities around player for AOE spell action, but excludes players.
        /// </summary>
        /// <returns>Entity array of entities.</returns>
        protected Entity[] AOEGetAllNonPlayerEntities(EntityAgent entityIn, Vec3d posIn, float distance)
        {
            float distancein = distance;
            // The filter is true only for entities that are not players.
            Entity[] entities = entityIn.World.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), distancein, distancein, (entity) => (entity as EntityPlayer == null));
            return entities;
        }

        /// <summary>
        /// Gets all item entities around player for AOE spell action only for summoned item.
        /// </summary>
        /// <returns>Entity array of entities.</returns>
        protected Entity[] AOEGetAllItemEntitiesForAnimateObject(EntityAgent entityIn, Vec3d posIn, float distance)
        {
            float distancein = distance;

            // https://github.com/anegostudios/vsessentialsmod/blob/master/Systems/EntityPassivePhysics.cs#L56
            Entity[] entities = entityIn.World.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), distancein, distancein, (e) => (e as EntityItem != null && ItemMatchesRequiredStringsForAnimateObject(e as EntityItem)));
            return entities;
        }

        /// <summary>
        /// Item matched for animation of object summon(s) utility summoned item(s).
        /// </summary>
        protected bool ItemMatchesRequiredStringsForAnimateObject(EntityItem item)
        {
            // Drops with no stack, no collectible or no code are rejected, so the Contains checks
            // never see a null path.
            if (item?.Itemstack?.Collectible?.Code == null)
            {
                return false;
            }

            string codePath = item.Itemstack.Collectible.Code.Path;

            // All matches are plain substring checks, so any code path that contains both
            // "summonedobject-" and one of these fragments qualifies. For example, "axe1" also
            // matches inside "pickaxe1".
            return
            (
                codePath.Contains("summonedobject-") &&
                (
                codePath.Contains("bag1") ||
                codePath.Contains("food1") ||
                codePath.Contains("food2") ||
                codePath.Contains("-summonerssoul1") ||
                codePath.Contains("-summonerssoul2") ||
                codePath.Contains("knife1") ||
                codePath.Contains("knife2") ||
                codePath.Contains("pickaxe1") ||
                codePath.Contains("pickaxe2") ||
                codePath.Contains("axe1") ||
                codePath.Contains("axe2") ||
                codePath.Contains("shovel1") ||
                codePath.Contains("shovel2") ||
                codePath.Contains("hoe1") ||
                codePath.Contains("hoe2") ||
                codePath.Contains("saw1") ||
                codePath.Contains("saw2") ||
                codePath.Contains("-weapon1") ||
                codePath.Contains("-weapon2") ||
                codePath.Contains("elementalweaponfire") ||
                codePath.Contains("elementalweaponwater") ||
                codePath.Contains("elementalweaponwind") ||
                codePath.Contains("elementalweaponearth") ||
                codePath.Contains("elementalweaponlightning") ||
                codePath.Contains("elementalweaponfrost") ||
                codePath.Contains("elementalweaponnature") ||
                codePath.Contains("elementalweaponarcane") ||
                codePath.Contains("ultimateweaponfire") ||
                codePath.Contains("ultimateweaponwater") ||
                codePath.Contains("ultimateweaponwind") ||
                codePath.Contains("ultimateweaponearth") ||
                codePath.Contains("ultimateweaponlightning") ||
                codePath.Contains("ultimateweaponfrost") ||
                codePath.Contains("ultimateweaponnature") ||
                codePath.Contains("ultimateweaponarcane")
                )
            );
        }

        #endregion AOEHelpers
    }
}
