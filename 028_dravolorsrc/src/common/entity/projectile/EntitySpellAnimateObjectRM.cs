/*
 * Runs a summoned pet entity that carries one object in its pet inventory and is bound to a
 * guarding player through watched attributes. On spawn it writes its id and object code into one
 * of four slots of the player's EntityBehaviorPetSystemRM; DieAndRemoveFromPlayer clears that slot
 * again before the entity dies. Each game tick checks that the owner is still present, refreshes
 * walk-speed multipliers from nearby blocks, spawns a small particle sphere and counts lifetime
 * seconds toward dispelling. The info text derives a damage figure and element from substrings of
 * the object code, and attacks on the entity go through the usual damage path.
 */
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums.spells;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.projectile
{
    /// <summary>
    /// A pet whose state is read from the WatchedAttributes keys "primaryobject",
    /// "guardedPlayerUid", "freepetslot" and "guardedEntityId"; SecondsAlive is also carried in the
    /// entity's byte stream.
    /// </summary>
    public class EntitySpellAnimateObjectRM : EntityAgent
    {
        public static string NAME { get; } = "EntitySpellAnimateObjectRM";
        /// <summary>
        /// Index into petInv of the slot that holds the animated object.
        /// </summary>
        public int ItemSlotPrimary = 0;
        /// <summary>
        /// Raised by one in OnGameTick for each accumulated second and written in ToBytes, so
        /// clients can show the remaining time.
        /// </summary>
        public int SecondsAlive { get; set; }
        /// <summary>
        /// Set to 300 in every Initialize; the tier1 info text shows 300 - SecondsAlive, e.g. 120
        /// elapsed seconds shows "3m".
        /// </summary>
        public int MaxSecondsToBeAlive { get; set; }
        /// <summary>
        /// Asset code of the carried object; it fills slot 0, is stored in the owner's pet slot,
        /// and its substrings pick damage and element in GetInfoText.
        /// </summary>
        public string ItemStackFullName { get; set; }
        /// <summary>
        /// Null on the server, where the cast fails.
        /// </summary>
        protected ICoreClientAPI capi;
        public override byte[] LightHsv
        {
            get { return base.LightHsv; }
        }
        /// <summary>
        /// Walk-speed multipliers of the block just below and the block at the feet. Both start at
        /// 0, so GetWalkSpeedMultiplier returns 0 until OnGameTick first refreshes them.
        /// </summary>
        private double mul1;
        private double mul2;
        /// <summary>
        /// Tick counter that spaces out the block sampling in OnGameTick.
        /// </summary>
        private int cnt;
        protected float accum = 0;
        /// <summary>
        /// Seconds accumulator for the lifetime counter; reset to 0 on every counted second.
        /// </summary>
        private float oneSecAccum;
        /// <summary>
        /// Accumulator for the particle interval of 0.25 seconds.
        /// </summary>
        private float oneSecAccumParticles;
        protected Vec3d motionBeforeCollide = new Vec3d();
        protected bool beforeCollided;
        protected bool stuck;
        protected long msLaunch;
        protected CollisionTester collTester = new CollisionTester();
        public Entity FiredBy;
        public float Damage;
        public int DamageTier;
        public float collidedAccum;
        public float HorizontalImpactBreakChance = 0.8f;
        public float VerticalImpactBreakChance;
        public float ImpactParticleSize = 1f;
        public int ImpactParticleCount = 20;

        /// <summary>
        /// Kept in the plain Attributes tree, not WatchedAttributes; GetBool yields false when the
        /// key is absent.
        /// </summary>
        public bool NonCollectible
        {
            get { return Attributes.GetBool("nonCollectible"); }
            set { Attributes.SetBool("nonCollectible", value); }
        }
        /// <summary>
        /// Always true, so OnInteract receives both interact and attack clicks.
        /// </summary>
        public override bool IsInteractable
        {
            get { return true; }
        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
            this.capi = api as ICoreClientAPI;
            MaxSecondsToBeAlive = 300;
            // Read on every Initialize, so a reloaded entity whose slot 0 is already filled still
            // knows its object. A missing "primaryobject" attribute falls back to the compound item.
            ItemStackFullName = WatchedAttributes.GetString("primaryobject", "dravolor:rusticcompound");
            if (this.HasBehavior<EntityBehaviorPetInventoryRM>() == true)
            {
                EntityBehaviorPetInventoryRM behavior = this.GetBehavior<EntityBehaviorPetInventoryRM>();
                // The primary slot is filled only when it is empty, so an item already in slot 0
                // is kept.
                if (behavior.petInv[ItemSlotPrimary].Empty == true)
                {
                    // The code is tried as an item first; only when no item has that code is it
                    // looked up as a block.
                    if (World.GetItem(new AssetLocation(ItemStackFullName)) == null)
                    {
                        behavior.petInv[ItemSlotPrimary].Itemstack = new ItemStack(World.GetBlock(new AssetLocation(ItemStackFullName)), 1);
                    } else
                    {
                        behavior.petInv[ItemSlotPrimary].Itemstack = new ItemStack(World.GetItem(new AssetLocation(ItemStackFullName)), 1);
                    }
                }
            }
        }

        /// <summary>
        /// Registers this entity with the owner's pet system, using the slot number stored under
        /// "freepetslot".
        /// </summary>
        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();

            // If no player is found for the guarded uid, the entity stays unregistered.
            IPlayer player = Api.World.PlayerByUid(WatchedAttributes.GetString("guardedPlayerUid", "none"));
            if (player != null)
            {
                EntityPlayer entity = player.Entity;
                if (entity?.HasBehavior<EntityBehaviorPetSystemRM>() == true)
                {
                    EntityBehaviorPetSystemRM ragsys = entity.GetBehavior<EntityBehaviorPetSystemRM>();
                    if (ragsys != null)
                    {
                        int freeslot = WatchedAttributes.GetInt("freepetslot", -1);
                        // Only values 1 to 4 register; any other value, including the default -1,
                        // leaves every pet slot untouched.
                        switch (freeslot)
                        {
                        case 1:
                            ragsys.PetSlot1EntityID = this.EntityId;
                            ragsys.PetSlot1Slot0ItemCode = ItemStackFullName;
                            break;
                        case 2:
                            ragsys.PetSlot2EntityID = this.EntityId;
                            ragsys.PetSlot2Slot0ItemCode = ItemStackFullName;
                            break;
                        case 3:
                            ragsys.PetSlot3EntityID = this.EntityId;
                            ragsys.PetSlot3Slot0ItemCode = ItemStackFullName;
                            break;
                        case 4:
                            ragsys.PetSlot4EntityID = this.EntityId;
                            ragsys.PetSlot4Slot0ItemCode = ItemStackFullName;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the hover text. The substring checks run in order and later matches override
        /// earlier ones: an "-elementalweapon" code sets damage 4 whatever was set before, and an
        /// "-ultimateweapon" code sets 7.
        /// </summary>
        public override string GetInfoText()
        {
            StringBuilder infotext = new StringBuilder();

            float damagevalue = 1f;
            // Rust is the element unless a food or elemental suffix below matches; an elemental
            // code with no known element suffix stays rust.
            EnumMagicElement weaponelement = EnumMagicElement.rust;

            if (ItemStackFullName.Contains("-bag1") == true) { damagevalue = 2f; }
            // Food objects switch the element to frost, e.g. "-food1" gives 2 frost damage.
            if (ItemStackFullName.Contains("-food1") == true || ItemStackFullName.Contains("-food2") == true) { weaponelement = EnumMagicElement.frost; damagevalue = 2f; }
            if (ItemStackFullName.Contains("-knife1") == true || ItemStackFullName.Contains("-knife2") == true) { damagevalue = 2f; }
            if (ItemStackFullName.Contains("-pickaxe1") == true || ItemStackFullName.Contains("-pickaxe2") == true) { damagevalue = 2.5f; }
            if (ItemStackFullName.Contains("-axe1") == true || ItemStackFullName.Contains("-axe2") == true) { damagevalue = 3f; }
            if (ItemStackFullName.Contains("-shovel1") == true || ItemStackFullName.Contains("-shovel2") == true) { damagevalue = 3f; }
            if (ItemStackFullName.Contains("-hoe1") == true || ItemStackFullName.Contains("-hoe2") == true) { damagevalue = 3f; }
            if (ItemStackFullName.Contains("-saw1") == true || ItemStackFullName.Contains("-saw2") == true) { damagevalue = 3f; }
            if (ItemStackFullName.Contains("-weapon1") == true) { damagevalue = 3.5f; }
            if (ItemStackFullName.Contains("-weapon2") == true) { damagevalue = 5f; }

            if (ItemStackFullName.Contains("-elementalweapon") == true)
            {
                damagevalue = 4f;

                if (ItemStackFullName.Contains("-elementalweaponfire") == true) { weaponelement = EnumMagicElement.fire; }
                if (ItemStackFullName.Contains("-elementalweaponwater") == true) { weaponelement = EnumMagicElement.water; }
                if (ItemStackFullName.Contains("-elementalweaponwind") == true) { weaponelement = EnumMagicElement.wind; }
                if (ItemStackFullName.Contains("-elementalweaponearth") == true) { weaponelement = EnumMagicElement.earth; }
                if (ItemStackFullName.Contains("-elementalweaponlightning") == true) { weaponelement = EnumMagicElement.lightning; }
                if (ItemStackFullName.Contains("-elementalweaponfrost") == true) { weaponelement = EnumMagicElement.frost; }
                if (ItemStackFullName.Contains("-elementalweaponnature") == true) { weaponelement = EnumMagicElement.nature; }
                if (ItemStackFullName.Contains("-elementalweaponarcane") == true) { weaponelement = EnumMagicElement.arcane; }
            }

            if (ItemStackFullName.Contains("-ultimateweapon") == true)
            {
                damagevalue = 7f;

                if (ItemStackFullName.Contains("-ultimateweaponfire") == true) { weaponelement = EnumMagicElement.fire; }
                if (ItemStackFullName.Contains("-ultimateweaponwater") == true) { weaponelement = EnumMagicElement.water; }
                if (ItemStackFullName.Contains("-ultimateweaponwind") == true) { weaponelement = EnumMagicElement.wind; }
                if (ItemStackFullName.Contains("-ultimateweaponearth") == true) { weaponelement = EnumMagicElement.earth; }
                if (ItemStackFullName.Contains("-ultimateweaponlightning") == true) { weaponelement = EnumMagicElement.lightning; }
                if (ItemStackFullName.Contains("-ultimateweaponfrost") == true) { weaponelement = EnumMagicElement.frost; }
                if (ItemStackFullName.Contains("-ultimateweaponnature") == true) { weaponelement = EnumMagicElement.nature; }
                if (ItemStackFullName.Contains("-ultimateweaponarcane") == true) { weaponelement = EnumMagicElement.arcane; }
            }
            // Capitalises the enum name for display, e.g. rust becomes "Rust".
            string spellelementnametosent = char.ToUpper(weaponelement.ToString()[0]) + weaponelement.ToString().Substring(1);

            // Tier1 entities show half damage, e.g. a "-weapon2" object shows 2.5 instead of 5.
            if (this.Code.Path.Contains("-tier1") == true)
            {
                damagevalue = damagevalue * 0.5f;
            }

            infotext.Append(base.GetInfoText());
            infotext.AppendLine("");

            if (this.Code.Path.Contains("-tier1") == true)
            {
                infotext.AppendLine("================================");
                // Reads the local player through capi, so this branch depends on the client API;
                // remaining seconds are MaxSecondsToBeAlive minus SecondsAlive.
                infotext.AppendLine(Lang.Get("Time Remaining: {0}", GetRemainingTime(capi.World.Player.Entity, this.MaxSecondsToBeAlive - this.SecondsAlive)));
                infotext.AppendLine("");
                infotext.AppendLine(Lang.Get("• Damage : {0} ({1})", damagevalue.ToString(), spellelementnametosent.ToString()));
                infotext.AppendLine(Lang.Get("• [Sneak] + [Right-click] to dispel."));
                infotext.AppendLine(Lang.Get("• 5% chance on hit to dispel."));
                infotext.AppendLine("================================");
            }
            else
            {
                infotext.AppendLine("================================");
                // Every code without "-tier1" shows an infinite duration.
                infotext.AppendLine(Lang.Get("Time Remaining: {0}", "∞"));
                infotext.AppendLine("");
                infotext.AppendLine(Lang.Get("• Damage : {0} ({1})", damagevalue.ToString(), spellelementnametosent.ToString()));
                infotext.AppendLine(Lang.Get("• [Sneak] + [Right-click] to dispel."));
                infotext.AppendLine(Lang.Get("• 5% chance on hit to dispel."));
                infotext.AppendLine("================================");
            }


            return infotext.ToString();
        }

        /// <summary>
        /// SecondsAlive is appended after the base data; FromBytes must read it back at the same
        /// point, or later fields would be misread.
        /// </summary>
        public override void ToBytes(BinaryWriter writer, bool forClient)
        {
            base.ToBytes(writer, forClient);
            writer.Write(SecondsAlive);
        }

        /// <summary>
        /// Mirrors ToBytes: base data first, then the one Int32.
        /// </summary>
        public override void FromBytes(BinaryReader reader, bool fromServer)
        {
            base.FromBytes(reader, fromServer);
            SecondsAlive = reader.ReadInt32();
        }

        /// <summary>
        /// Sneak-interact by the guarding entity dispels the pet; attacks compute damage the way a
        /// normal creature hit does.
        /// </summary>
        public override void OnInteract(EntityAgent byEntity, ItemSlot slot, Vec3d hitPosition, EnumInteractMode mode)
        {

            switch (mode)
            {
                case EnumInteractMode.Interact:
                    // Only the entity whose id equals "guardedEntityId" can dispel; items are
                    // dropped, and base.OnInteract still runs afterwards.
                    if (byEntity.Controls.Sneak == true && this.WatchedAttributes.GetLong("guardedEntityId", 0).Equals(byEntity.EntityId))
                    {
                        DieAndRemoveFromPlayer(true);
                    }

                    base.OnInteract(byEntity, slot, hitPosition, mode);
                    break;
                case EnumInteractMode.Attack:
                    // An empty hand hits for 0.5 at tier 0; otherwise the held collectible
                    // supplies attack power and tool tier.
                    float dmgBase = slot.Itemstack == null ? 0.5f : slot.Itemstack.Collectible.GetAttackPower(slot.Itemstack);
                    int dmgTier = slot.Itemstack != null ? slot.Itemstack.Collectible.ToolTier : 0;


                    // Scaled by the attacker's meleeWeaponsDamage stat, and also by
                    // mechanicalsDamage when the entity's properties set isMechanical; e.g. 4
                    // power at 1.2 gives 4.8.
                    float meleeMul = byEntity.Stats.GetBlended("meleeWeaponsDamage");
                    var attributes = Properties.Attributes;
                    if (attributes != null && attributes["isMechanical"].AsBool())
                    {
                        meleeMul *= byEntity.Stats.GetBlended("mechanicalsDamage");
                    }
                    dmgBase *= meleeMul;

                    IPlayer player = null;

                    // The slap sound and the tool's OnAttackingWith run only for player attackers,
                    // and not while the "invulnerable" activity runs.
                    if (byEntity is EntityPlayer && !IsActivityRunning("invulnerable"))
                    {
                        player = (byEntity as EntityPlayer).Player;
                        World.PlaySoundAt(new AssetLocation("sounds/player/slap"), Pos.X, Pos.InternalY, Pos.Z, player, true, 32);
                        slot?.Itemstack?.Collectible.OnAttackingWith(byEntity.World, byEntity, this, slot);
                    }

                    // Damage particles appear only on the client, only for hits above 1 damage,
                    // and only when the properties enable spawnDamageParticles.
                    if (Api.Side == EnumAppSide.Client && dmgBase > 1 && !IsActivityRunning("invulnerable"))
                    {
                        attributes = Properties.Attributes;
                        if (attributes != null && attributes["spawnDamageParticles"].AsBool())
                        {
                            // hitPosition is relative to the entity, so it is added to its
                            // position, and particles spawn in a box 0.15 blocks each way around
                            // it.
                            Vec3d pos = Pos.XYZ + hitPosition;
                            Vec3d minPos = pos.AddCopy(-0.15, -0.15, -0.15);
                            Vec3d maxPos = pos.AddCopy(0.15, 0.15, 0.15);
                            int textureSubId = Properties.Client.FirstTexture.Baked.TextureSubId;

                            var rand = new Vec3f();

                            // Ten single particles, each taking a random colour from the entity's
                            // first texture and a random velocity with a non-negative upward part.
                            for (int i = 0; i < 10; i++)
                            {
                                int color = (Api as ICoreClientAPI).EntityTextureAtlas.GetRandomColor(textureSubId);
                                rand.Set(1f - 2f * (float)World.Rand.NextDouble(), 2f * (float)World.Rand.NextDouble(), 1f - 2f * (float)World.Rand.NextDouble());
                                World.SpawnParticles(1, color, minPos, maxPos, rand, rand, 1.5f, 1, 0.25f + (float)World.Rand.NextDouble() * 0.25f, EnumParticleModel.Cube, player);
                            }
                        }
                    }

                    // Marked as player damage when the attacker is a player, otherwise as entity
                    // damage.
                    var damageSource = new DamageSource()
                    {
                        Source = (byEntity as EntityPlayer)?.Player != null ? EnumDamageSource.Player : EnumDamageSource.Entity,
                        SourceEntity = byEntity,
                        Type = EnumDamageType.BluntAttack,
                        HitPosition = hitPosition,
                        DamageTier = dmgTier
                    };

                    // A rider controlling this entity cannot damage it, and DidAttack is only
                    // reported when ReceiveDamage accepts the hit.
                    IMountable rideableInterface = GetInterface<IMountable>();
                    if ((rideableInterface == null || rideableInterface.Controller != byEntity) && ReceiveDamage(damageSource, dmgBase))
                    {
                        byEntity.DidAttack(damageSource, this);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Combines sneak and sprint factors, a division by 2.5 in liquid, the two block
        /// multipliers and the clamped walkspeed stat. E.g. no sneak or sprint, in liquid, mul1 1
        /// and mul2 0.5, walkspeed 1: 1 / 2.5 * 0.5 * 1 = 0.2.
        /// </summary>
        public override double GetWalkSpeedMultiplier(double groundDragFactor = 0.3D)
        {
            double speedmul = (servercontrols.Sneak ? GlobalConstants.SneakSpeedMultiplier : 1.0) * (servercontrols.Sprint ? GlobalConstants.SprintSpeedMultiplier : 1.0);

            if (FeetInLiquid)
            {
                speedmul /= 2.5;
            }

            speedmul *= mul1 * mul2;

            return speedmul * GameMath.Clamp(Stats.GetBlended("walkspeed"), 0, 999);
        }

        /// <summary>
        /// Per tick: cleanup when dead, owner checks, block sampling, particles, then lifetime
        /// counting.
        /// </summary>
        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            if (!this.Alive)
            {
                // Dead entities are removed from the owner's pet slot without dropping their
                // inventory.
                DieAndRemoveFromPlayer(false);
            }
            else
            {
                if (Alive == true)
                {
                    // A missing owner dispels the pet with its items dropped; this check runs on
                    // both sides.
                    IPlayer player = Api.World.PlayerByUid(WatchedAttributes.GetString("guardedPlayerUid", "none"));
                    if (player == null)
                    {
                        DieAndRemoveFromPlayer(true);
                        return;
                    }

                    // The server also dispels when the owner's connection state is offline.
                    if (Api.World.Side.IsServer() == true)
                    {
                        IServerPlayer playerserver = Api.World.PlayerByUid(WatchedAttributes.GetString("guardedPlayerUid", "none")) as IServerPlayer;
                        if ((playerserver == null || (playerserver != null && playerserver.ConnectionState == EnumClientState.Offline)))
                        {
                            DieAndRemoveFromPlayer(true);
                            return;
                        }
                    }
                }

                // Post-increment against 2 refreshes the multipliers on every fourth tick: cnt
                // reaches 3, the test passes and cnt resets to 0.
                if ((this.cnt++) > 2)
                {
                    this.cnt = 0;

                    EntityPos pos = this.Pos;
                    // Samples the block 0.05 below the feet and the one at 0.01 above them.
                    Block inblock = this.World.BlockAccessor.GetBlockRaw((int)pos.X, (int)(pos.InternalY - 0.05f), (int)pos.Z);
                    Block aboveblock = this.World.BlockAccessor.GetBlockRaw((int)pos.X, (int)(pos.InternalY + 0.01f), (int)pos.Z);

                    // Blocks with no code, or with "metalspike" in their path, count as a
                    // multiplier of 1.
                    this.mul1 = (inblock.Code == null || inblock.Code.Path.Contains("metalspike")) ? 1 : inblock.WalkSpeedMultiplier;
                    this.mul2 = (aboveblock.Code == null || aboveblock.Code.Path.Contains("metalspike")) ? 1 : aboveblock.WalkSpeedMultiplier;
                }

                Vec3d stuckpos = Pos.XYZ;

                // Grey particle colour: each channel is 150 plus Rand.Next(50), i.e. 150 to 199,
                // and alpha is 120 plus Rand.Next(135), i.e. 120 to 254.
                float size = 150;
                int visualred = (int)(size);
                int visualgreen = (int)(size);
                int visualblue = (int)(size);
                int visualalpha = 120;
                int randomred = 50;
                int randomgreen = 50;
                int randomblue = 50;
                int randomalpha = 135;

                oneSecAccumParticles += dt;
                // One particle every quarter second, and only for codes that contain "-tier".
                if (oneSecAccumParticles > 0.25f)
                {
                    if (this.Code.Path.Contains("-tier") == true)
                    {
                        TrySpawnParticlesEntityCompletionSphere(Api.World, 1, false, stuckpos.AddCopy(0f, 0.75f, 0f), visualred, visualgreen, visualblue, visualalpha, randomred, randomgreen, randomblue, randomalpha, .35f, 0.1f);
                    }

                    oneSecAccumParticles = 0f;
                }

                // Tier2 returns before the lifetime counter, so it never expires by time.
                if (this.Code.Path.Contains("-tier2") == true)
                {
                    return;
                }

                oneSecAccum += dt;

                // The accumulator is reset to 0 rather than reduced by 1, so each counted second
                // needs just over one second of ticks and the remainder is dropped.
                if (oneSecAccum > 1f)
                {
                    this.SecondsAlive += 1;
                    // With MaxSecondsToBeAlive at 300, the 300th counted second dispels the pet
                    // and drops its items.
                    if (this.SecondsAlive >= this.MaxSecondsToBeAlive)
                    {
                        DieAndRemoveFromPlayer(true);
                    }
                    this.oneSecAccum = 0f;
                }
            }
        }
        /// <summary>
        /// Clears only the first of the four pet slots holding this entity's id, setting its code
        /// to "none", optionally drops the inventory, then kills the entity with reason Unload and
        /// allows despawn.
        /// </summary>
        public void DieAndRemoveFromPlayer(bool dropitems)
        {
            IPlayer player = Api.World.PlayerByUid(WatchedAttributes.GetString("guardedPlayerUid", "none"));
            if (player != null)
            {
                EntityPlayer entity = player.Entity;
                if (entity?.HasBehavior<EntityBehaviorPetSystemRM>() == true)
                {
                    EntityBehaviorPetSystemRM ragsys = entity.GetBehavior<EntityBehaviorPetSystemRM>();
                    if (ragsys != null)
                    {
                        if (ragsys.PetSlot1EntityID == this.EntityId)
                        {
                            ragsys.PetSlot1EntityID = 0;
                            ragsys.PetSlot1Slot0ItemCode = "none";
                        }
                        else if (ragsys.PetSlot2EntityID == this.EntityId)
                        {
                            ragsys.PetSlot2EntityID = 0;
                            ragsys.PetSlot2Slot0ItemCode = "none";
                        }
                        else if (ragsys.PetSlot3EntityID == this.EntityId)
                        {
                            ragsys.PetSlot3EntityID = 0;
                            ragsys.PetSlot3Slot0ItemCode = "none";
                        }
                        else if (ragsys.PetSlot4EntityID == this.EntityId)
                        {
                            ragsys.PetSlot4EntityID = 0;
                            ragsys.PetSlot4Slot0ItemCode = "none";
                        }
                    }
                }
            }
            
            if (dropitems == true)
            {
                DropAllPetItems();
            }
            this.Die(EnumDespawnReason.Unload);
            this.AllowDespawn = true;
        }

        /// <summary>
        /// Drops the whole pet inventory at the entity's position; without the behaviour nothing is
        /// dropped.
        /// </summary>
        public void DropAllPetItems()
        {
            if (this.HasBehavior<EntityBehaviorPetInventoryRM>() == true)
            {
                EntityBehaviorPetInventoryRM behavior = this.GetBehavior<EntityBehaviorPetInventoryRM>();
                behavior.petInv.DropAll(new Vec3d(Pos.X, Pos.Y, Pos.Z), 0);
            }
        }

        /// <summary>
        /// Spawns maxloopIn particles on a sphere of radiusIn around a point half a block above
        /// blockposIn, on the client only.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphere(IWorldAccessor worldIn, int maxloopIn, Boolean finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn, float sizeIn)
        {
            if (worldIn.Side.IsServer())
                return;

            Vec3d pos = blockposIn;

            AdvancedParticleProperties props = new AdvancedParticleProperties();

            props.Quantity = NatFloat.createUniform(0.8f, 0.1f);
            props.Velocity = new NatFloat[] { NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f) };
            props.VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.SINUS, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.SINUS, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.SINUS, -0.2f) };
            props.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.SINUS, -.4f);
            props.Size = NatFloat.createUniform(sizeIn, 0.1f);
            props.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1);
            props.VertexFlags = 100;
            props.GravityEffect = NatFloat.createUniform(0f, 0f);
            props.LifeLength = NatFloat.createUniform(0.35f, 0.05f);
            props.ParticleModel = EnumParticleModel.Quad;
            props.SelfPropelled = true;
            props.DieInLiquid = false;
            props.DieInAir = false;

            // bps is the same object as props, so every assignment below changes props too.
            AdvancedParticleProperties bps = props;

            bps.Quantity.avg = 1.2f;
            bps.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4;
            bps.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2;
            bps.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4;

            // After this the velocity averages set just above are no longer in the array; only
            // finishedIn sets new ones in the loop.
            bps.Velocity = new NatFloat[] { NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f), NatFloat.createUniform(-0.4f, 0.8f) };

            // Zero position variance keeps each particle exactly on its chosen sphere point.
            bps.PosOffset[0].var = 0f;
            bps.PosOffset[1].var = 0f;
            bps.PosOffset[2].var = 0f;

            for (int i = 0; i < maxloopIn; i++)
            {
                // Rand.Next(n) adds 0 to n - 1 to each channel, so each random argument must be
                // positive.
                int red = rIn + worldIn.Rand.Next(randomrIn);
                int green = gIn + worldIn.Rand.Next(randomgIn);
                int blue = bIn + worldIn.Rand.Next(randombIn);
                int alpha = aIn + worldIn.Rand.Next(randomaIn);
                // The particle colour is given in HSV, so the jittered RGB is converted; zero
                // variance keeps each particle one fixed colour.
                int[] hsv = ColorUtil.RgbToHsvInts(red, green, blue);
                bps.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(alpha, 0)
                };

                Vec3d playerpos = pos.AddCopy(0, 0.5, 0);
                // A random direction normalised to unit length places the particle radiusIn away
                // from the centre.
                Vec3f normal = new Vec3f((float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5), (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();

                float radius = radiusIn;

                Vec3d ppos = playerpos.AddCopy(normal.X * radius, normal.Y * radius, normal.Z * radius);

                bps.basePos.Set(ppos.X, ppos.Y, ppos.Z);
                // Unit vector from the particle back toward the centre.
                Vec3f velocity = new Vec3f((float)(playerpos.X - ppos.X), (float)(playerpos.Y - ppos.Y), (float)(playerpos.Z - ppos.Z)).Normalize();

                // When finished, velocity is negated toward the outside with a random magnitude up
                // to 250, bursting outward, with shorter life and no terrain collision.
                if (finishedIn == true)
                {
                    float MagnitudeDelta = 250 * (float)worldIn.Rand.NextDouble();
                    Vec3f backvelocity = velocity * MagnitudeDelta;

                    bps.Velocity[0].avg = -backvelocity.X;
                    bps.Velocity[1].avg = -backvelocity.Y;
                    bps.Velocity[2].avg = -backvelocity.Z;
                    bps.LifeLength = NatFloat.createUniform(0.25f, 0.05f);

                    bps.TerrainCollision = false;
                }

                worldIn.SpawnParticles(bps);
            }
        }

        /// <summary>
        /// Formats seconds as text: 0 or less gives "0s", 4000 gives "1h 06m 40s", 300 gives "5m",
        /// 125 gives "2m 05s", 12 gives "12s".
        /// </summary>
        public static string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            float dutation = maxduration;
            // Converts to milliseconds in float before building the TimeSpan.
            float totaldurationmillisec = dutation * 1000;

            if (totaldurationmillisec <= 0) return "0s";

            TimeSpan time = TimeSpan.FromMilliseconds(totaldurationmillisec);

            // TimeSpan.Hours is the hours part within a day, so durations of a day or more lose
            // the days in this text.
            if (time.Hours > 9)
            {
                return $"{time.Hours:D2}h {time.Minutes:D2}m {time.Seconds:D2}s";
            }
            else if (time.Hours > 0)
            {
                return $"{time.Hours:D1}h {time.Minutes:D2}m {time.Seconds:D2}s";
            }
            else if (time.Minutes > 9)
            {
                if (time.Seconds > 0)
                    return $"{time.Minutes:D1}m {time.Seconds:D2}s";
                else
                    return $"{time.Minutes:D1}m";
            }
            else if (time.Minutes > 0)
            {
                if (time.Seconds > 0)
                    return $"{time.Minutes:D1}m {time.Seconds:D2}s";
                else
                    return $"{time.Minutes:D1}m";
            }
            else if (time.Seconds > 9)
            {
                return $"{time.Seconds:D2}s";
            }
            else
            {
                return $"{time.Seconds:D1}s";
            }
        }
    }
}
