/*
 * Defines an innate entropy spell that turns a dead creature's body into random material drops.
 * While the cast is held, OnCastStep draws particle spheres at the point the caster's ray reaches
 * within Range. When the cast ends, OnCastStop takes the entity under that ray. If it is dead, not
 * yet flagged "harvested" and has a health behavior, it rolls drops scaled by the body's
 * MaxHealth, spawns them at the centre of its selection box and sets the flag. Mana is charged
 * only after such a harvest; otherwise a no-target failure message is shown.
 */
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.innate
{
    /// <summary>
    /// All of the spell's behaviour comes from SpellBase overrides. Every override only acts when
    /// the caster is an EntityPlayer.
    /// </summary>
    public class Entropy1 : SpellBase
    {
        /// <summary>
        /// The enum name passed to the base constructor becomes the spell's Id. That Id is used
        /// below to build the success sound path and is passed to ConsumeManaForSpell.
        /// </summary>
        public Entropy1() : base(ESpellNames.entropy1.ToString())
        {
            Tier = 0;
            EssenceType = ESpellEssenceType.world.ToString();
            Acquired = ESpellAcquired.innate.ToString();
            School = ESpellSchool.entropy.ToString();
            // Mana cost, cast time and range are read from the mod's spell config when the spell
            // is constructed, not on each cast. A config change made after construction does not
            // reach an existing instance.
            ManaCost = DravoLor.configSpell.ENTROPY1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ENTROPY1_BASE_CASTTIME;
            Range = DravoLor.configSpell.ENTROPY1_BASE_RANGE;
            MoveWhileCasting = true;
            CanUseAttributeModifiers = false;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingtransmutation1.ToString();
            // Id is lower-cased to form the asset name. For example, an Id of "entropy1" gives
            // "dravolor:sounds/effects/castcomplete-entropy1.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + Id.ToLower() + ".ogg");
        }

        /// <summary>
        /// The empty override means starting the cast has no effect. Targeting, sounds and drops
        /// all happen in OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Purely visual, and returns false on every path. This includes a non-player caster and a
        /// ray that hits nothing, in which case no particles are spawned.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // RayTraceDestination is called here and again below. The null check only guards
                // the first result.
                if (RayTraceDestination(player, Range) != null)
                {
                    //---------------------------
                    // spawn just source particles
                    //---------------------------
                    var destinationPos = RayTraceDestination(player, Range).AddCopy(0, -0.5f, 0);
                    // Two RGB triples that are passed as the colour sets of the first and third
                    // sphere calls below.
                    int b1R = 200, b1G = 90, b1B = 40;
                    int b2R = 220, b2G = 50, b2B = 50;
                    // These values feed the sphere calls as-is. The second and fourth calls
                    // replace some of them with literal zeros or ones.
                    int radiusPosY = 25, radiusPosZ = 35;

                    // The first pair of calls passes true with counts of 50 and 40. The second
                    // pair passes false and 0 with 10 as the second argument. Everything is
                    // centred on the same lowered destination point.
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 50, destinationPos, b1R, b1G, b1B, b2R, b2G, b2B, radiusPosY, radiusPosZ, 0.15f, 0.15f, 0.05f);
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 40, destinationPos, 0, 0, 0, b2R, 30, 0, 0, radiusPosZ, 0.15f, 0.15f, 0.05f);

                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 0, destinationPos, b1R, b1G, b1B, b2R, b2G, b2B, radiusPosY, radiusPosZ, .75f, 0.15f, 0.05f);
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 0, destinationPos, 0, 0, 0, b2R, 1, 1, 1, radiusPosZ, .75f, 0.15f, 0.05f);
                    //---------------------------
                }
            }
            // The caller receives false whether or not particles were drawn.
            return false;
        }

        /// <summary>
        /// Runs the whole effect: sounds, target lookup, drop rolls, the harvested flag, then mana
        /// or a failure message, and finally the throw animation. durationleftafterlogoutIn and
        /// applyAsInfiniteIn are not read here.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // The IPlayer is looked up from the entity's UID so it can be passed as the
                // sound's dualCallByPlayer argument in the two calls below.
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                // These two sounds play on both sides at the caster, with a 16-block range. Their
                // volumes are 0.1 and 1.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, byPlayer, false, 16, 0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16, 1f);
                // always sound for the caster
                if (player.World.Side.IsServer()) player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);

                // Set only after a body is actually harvested. It decides between charging mana
                // and showing the failure message.
                bool targetEntityFound = false;
                
                // Only the entity selected by the ray within Range is considered. A null result
                // leaves targetEntityFound false, which leads to the failure message.
                Entity entity = RayTraceDestinationSelectedEntityAgent(player, Range);
                if (entity != null)
                {
                    EntityAgent targetagent = entity as EntityAgent;
                    
                    // Living targets fall through with no drops and no harvested flag, so the cast
                    // counts as having no target.
                    if (!targetagent.Alive)
                    {
                        // Logs the world side and the body's position each time a dead entity is
                        // selected, before the harvested and health checks.
                        RMReferences.Logger(player.World.Side.ToString() + " | ------------ selected base entity pos:" + entity.Pos.XYZ);

                        // The harvested attribute is a watched attribute. Once set below, it makes
                        // every later cast on the same body skip this block. The health behavior
                        // is required because MaxHealth is read from it.
                        if (!targetagent.Alive && !(targetagent.WatchedAttributes.HasAttribute("harvested")) && targetagent.HasBehavior<EntityBehaviorHealth>())
                        {
                            var targetEntityHealth = targetagent.GetBehavior<EntityBehaviorHealth>();
                            // Every drop tier below compares this value against fixed thresholds.
                            // A body under 1 MaxHealth gets none of the health-gated drops.
                            float mobmaxhealth = targetEntityHealth.MaxHealth;
                            // The body's block position is used for the sunlight checks that gate
                            // moonstone for every body and blood shard for non-mechanical ones. In
                            // both, the light level must be 15 or lower.
                            var mobpos = targetagent.Pos;

                            //check if in light
                            if (player.World.BlockAccessor.GetLightLevel(mobpos.AsBlockPos, EnumLightLevelType.TimeOfDaySunLight) <= 15)
                            {
                                // moonstone
                                if (mobmaxhealth >= 20f)
                                {
                                    // Next(1, 101) yields 1 to 100. The test below passes for 50
                                    // through 100, which is 51 of the 100 values, about a 51%
                                    // chance.
                                    int chanceofmoonstone = player.World.Rand.Next(1, 101);
                                    if (!(chanceofmoonstone < 50))
                                    {
                                        int mstoneMin = 1;
                                        // With MaxHealth of 45, mstoneMin becomes 2, so the amount
                                        // is drawn from 0 to 2. From 20 up to just under 40 it
                                        // stays 1, giving 0 or 1.
                                        if (mobmaxhealth >= 40f) { mstoneMin = 2; }
                                        else if (mobmaxhealth >= 20f) { mstoneMin = 1; }
                                        // The upper bound of Random.Next is exclusive, hence the
                                        // +1. The amount can be zero.
                                        int amountmoonstone = player.World.Rand.Next(0, mstoneMin + 1);

                                        var rboon = player.World.GetItem(new AssetLocation("dravolor:moonstone"));
                                        // Drops appear at the world position of the body's
                                        // selection box centre: its position plus the box midpoint
                                        // on each axis. Every spawn below uses the same point.
                                        player.World.SpawnItemEntity(new ItemStack(rboon, amountmoonstone), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));
                                    }
                                }
                            }

                            // mechanical solders
                            if (targetagent.Properties?.Attributes?.IsTrue("isMechanical") ?? false)
                            {
                                // eldritanium
                                if (mobmaxhealth >= 1f)
                                {
                                    // Any MaxHealth of 1 or more reaches this branch, so the final
                                    // >= 0 case only repeats the default of 1.
                                    int metalamountMin = 1;
                                    // Tiers step every 15 health. For example, MaxHealth 35 gives
                                    // 3, and the eldrathium bits are drawn from 0 to 3.
                                    if (mobmaxhealth >= 60f) { metalamountMin = 5; }
                                    else if (mobmaxhealth >= 45f) { metalamountMin = 4; }
                                    else if (mobmaxhealth >= 30f) { metalamountMin = 3; }
                                    else if (mobmaxhealth >= 15f) { metalamountMin = 2; }
                                    else if (mobmaxhealth >= 0f) { metalamountMin = 1; }
                                    // Eldrathium and abysium are both rolled unconditionally for
                                    // every mechanical body with MaxHealth of at least 1. There is
                                    // no chance roll before either of them.
                                    int amountmetalbits = player.World.Rand.Next(0, metalamountMin + 1);
                                    var mbElcheseventwounder = player.World.GetItem(new AssetLocation("game:metalbit-eldrathium"));
                                    player.World.SpawnItemEntity(new ItemStack(mbElcheseventwounder, amountmetalbits), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));
                                }
                                // abysium
                                if (mobmaxhealth >= 1f)
                                {
                                    int elcheseventwoAmountMin = 1;
                                    // Abysium tiers step every 10 health up to 6. For example,
                                    // MaxHealth 25 gives 3, so 0 to 3 pieces.
                                    if (mobmaxhealth >= 50f) { elcheseventwoAmountMin = 6; }
                                    else if (mobmaxhealth >= 40f) { elcheseventwoAmountMin = 5; }
                                    else if (mobmaxhealth >= 30f) { elcheseventwoAmountMin = 4; }
                                    else if (mobmaxhealth >= 20f) { elcheseventwoAmountMin = 3; }
                                    else if (mobmaxhealth >= 10f) { elcheseventwoAmountMin = 2; }
                                    else if (mobmaxhealth >= 0f) { elcheseventwoAmountMin = 1; }
                                    int amountelcheseventwo = player.World.Rand.Next(0, elcheseventwoAmountMin + 1);
                                    var elcheseventwowounder = player.World.GetItem(new AssetLocation("dravolor:abysium"));
                                    player.World.SpawnItemEntity(new ItemStack(elcheseventwowounder, amountelcheseventwo), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));

                                }
                                // primordial fragment
                                if (mobmaxhealth >= 10f)
                                {
                                    // Needs MaxHealth of at least 10, then the same 51% roll as
                                    // moonstone.
                                    int chanceofprimordialfragment = player.World.Rand.Next(1, 101);
                                    if (!(chanceofprimordialfragment < 50))
                                    {
                                        int pfragmentMin = 1;
                                        if (mobmaxhealth >= 40f) { pfragmentMin = 4; }
                                        else if (mobmaxhealth >= 30f) { pfragmentMin = 3; }
                                        else if (mobmaxhealth >= 20f) { pfragmentMin = 2; }
                                        else if (mobmaxhealth >= 10f) { pfragmentMin = 1; }
                                        // For mechanical bodies the fragment count starts at 0. A
                                        // successful chance roll can therefore still drop nothing.
                                        int amountpfragment = player.World.Rand.Next(0, pfragmentMin + 1);
                                        var pfragment = player.World.GetItem(new AssetLocation("dravolor:primordialfragment"));
                                        player.World.SpawnItemEntity(new ItemStack(pfragment, amountpfragment), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));

                                    }
                                }
                                // FOR MECHANIAL MOBS --- PERSIST DESPAWN
                                targetagent.AllowDespawn = true;
                            } // NON MECHANICAL LIFE FORMS
                            else
                            {
                                
                                // crystalized souls
                                if (mobmaxhealth >= 26f)
                                {
                                    // With a minimum of 0, the bound 0 + 2 makes the soul shard
                                    // amount 0 or 1 for any body of 26 MaxHealth or more.
                                    int soulshardamountMin = 0;
                                    int amountsoulshard = player.World.Rand.Next(0, soulshardamountMin + 2);
                                    var rboSoulShard = player.World.GetItem(new AssetLocation("dravolor:soulshard-normal"));
                                    player.World.SpawnItemEntity(new ItemStack(rboSoulShard, amountsoulshard), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));
                                }

                                // abysium
                                if (mobmaxhealth >= 1f)
                                {
                                    // Same abysium table as the mechanical branch, so living and
                                    // mechanical bodies of equal health roll identical abysium
                                    // ranges.
                                    int elcheseventwoAmountMin = 1;
                                    if (mobmaxhealth >= 50f) { elcheseventwoAmountMin = 6; }
                                    else if (mobmaxhealth >= 40f) { elcheseventwoAmountMin = 5; }
                                    else if (mobmaxhealth >= 30f) { elcheseventwoAmountMin = 4; }
                                    else if (mobmaxhealth >= 20f) { elcheseventwoAmountMin = 3; }
                                    else if (mobmaxhealth >= 10f) { elcheseventwoAmountMin = 2; }
                                    else if (mobmaxhealth >= 0f) { elcheseventwoAmountMin = 1; }
                                    int amountelcheseventwo = player.World.Rand.Next(0, elcheseventwoAmountMin + 1);
                                    var elcheseventwowounder = player.World.GetItem(new AssetLocation("dravolor:abysium"));
                                    player.World.SpawnItemEntity(new ItemStack(elcheseventwowounder, amountelcheseventwo), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));

                                }

                                // primordial fragment
                                if (mobmaxhealth >= 10f)
                                {
                                    int chanceofprimordialfragment = player.World.Rand.Next(1, 101);
                                    if (!(chanceofprimordialfragment < 50))
                                    {
                                        int pfragmentMin = 1;
                                        if (mobmaxhealth >= 40f) { pfragmentMin = 4; }
                                        else if (mobmaxhealth >= 30f) { pfragmentMin = 3; }
                                        else if (mobmaxhealth >= 20f) { pfragmentMin = 2; }
                                        else if (mobmaxhealth >= 10f) { pfragmentMin = 1; }
                                        // Unlike the mechanical branch, the lower bound here is 1.
                                        // A successful roll always gives at least one fragment, up
                                        // to 4 at MaxHealth 40 or above.
                                        int amountpfragment = player.World.Rand.Next(1, pfragmentMin + 1);
                                        var pfragment = player.World.GetItem(new AssetLocation("dravolor:primordialfragment"));
                                        player.World.SpawnItemEntity(new ItemStack(pfragment, amountpfragment), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));

                                    }
                                }

                                // essence of ash
                                if (mobmaxhealth >= 20f)
                                {
                                    // Essence of ash needs MaxHealth of at least 20 and then
                                    // passes the same 51% roll.
                                    int chanceofessenceash = player.World.Rand.Next(1, 101);
                                    if (!(chanceofessenceash < 50))
                                    {
                                        int essenceashamountMin = 1;
                                        // Tiers step every 10 health starting at 25. Between 20
                                        // and 25 no tier matches and the default 1 stays, so 0 or
                                        // 1 ash; MaxHealth 55 or above gives 0 to 4.
                                        if (mobmaxhealth >= 55f) { essenceashamountMin = 4; }
                                        else if (mobmaxhealth >= 45f) { essenceashamountMin = 3; }
                                        else if (mobmaxhealth >= 35f) { essenceashamountMin = 2; }
                                        else if (mobmaxhealth >= 25f) { essenceashamountMin = 1; }
                                        int amountessenceash = player.World.Rand.Next(0, essenceashamountMin + 1);

                                        // Next(1, 4) yields 1, 2 or 3, each equally likely. 3
                                        // picks neutral, 2 picks light and 1 picks dark ash, so
                                        // each variant comes up about a third of the time.
                                        int typechosse = player.World.Rand.Next(1, 4);
                                        if (typechosse >= 3)
                                        {
                                            var rboEssAsh = player.World.GetItem(new AssetLocation("dravolor:essenceashtier1-neutral"));
                                            player.World.SpawnItemEntity(new ItemStack(rboEssAsh, amountessenceash), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));
                                        }
                                        else if (typechosse >= 2)
                                        {
                                            var rboEssAshLight = player.World.GetItem(new AssetLocation("dravolor:essenceashtier1-light"));
                                            player.World.SpawnItemEntity(new ItemStack(rboEssAshLight, amountessenceash), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));
                                        }
                                        else
                                        {
                                            var rboEssAshDark = player.World.GetItem(new AssetLocation("dravolor:essenceashtier1-dark"));
                                            player.World.SpawnItemEntity(new ItemStack(rboEssAshDark, amountessenceash), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));
                                        }
                                    }
                                }

                                // essence of memories
                                if (mobmaxhealth >= 40f)
                                {
                                    // Memories need MaxHealth of at least 40. The test below
                                    // passes only for 90 through 100, which is 11 of 100 values,
                                    // about an 11% chance.
                                    int chanceofessencemem = player.World.Rand.Next(1, 101);
                                    if (!(chanceofessencemem < 90))
                                    {
                                        int mstoneMin = 0;
                                        // Inside this block MaxHealth is already at least 40, so
                                        // the >= 10 case always applies when the first does not.
                                        // The amount is 0 or 1 below 50 MaxHealth and 0 to 2 from
                                        // 50 up.
                                        if (mobmaxhealth >= 50f) { mstoneMin = 2; }
                                        else if (mobmaxhealth >= 10f) { mstoneMin = 1; }
                                        int amountessencemem = player.World.Rand.Next(0, mstoneMin + 1);

                                        var rboEssMem = player.World.GetItem(new AssetLocation("dravolor:crystallizedmemories"));
                                        player.World.SpawnItemEntity(new ItemStack(rboEssMem, amountessencemem), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));

                                    }
                                }

                                // blood shard
                                if (!(player.World.BlockAccessor.GetLightLevel(mobpos.AsBlockPos, EnumLightLevelType.TimeOfDaySunLight) > 15))
                                {
                                    if (mobmaxhealth >= 20f)
                                    {
                                        // Blood shard repeats the moonstone rules: MaxHealth of at
                                        // least 20, a 51% roll, and 0 to 2 shards from MaxHealth
                                        // 40 up, otherwise 0 or 1.
                                        int chancebloodshard = player.World.Rand.Next(1, 101);
                                        if (!(chancebloodshard < 50))
                                        {
                                            int mstoneMin = 1;
                                            if (mobmaxhealth >= 40f) { mstoneMin = 2; }
                                            else if (mobmaxhealth >= 20f) { mstoneMin = 1; }
                                            int amountastralpowderipure = player.World.Rand.Next(0, mstoneMin + 1);

                                            var rboBloodShard = player.World.GetItem(new AssetLocation("dravolor:bloodstone"));
                                            player.World.SpawnItemEntity(new ItemStack(rboBloodShard, amountastralpowderipure), new Vec3d(targetagent.Pos.X + targetagent.SelectionBox.MidX, targetagent.Pos.Y + targetagent.SelectionBox.MidY, targetagent.Pos.Z + targetagent.SelectionBox.MidZ));

                                        }
                                    }
                                }

                                // FOR LIFE FORMS --- PERSIST DESPAWN
                                targetagent.AllowDespawn = true;
                            }


                            // Reached only for a dead, unharvested body with health. The body is
                            // marked harvested so a later cast finds no target, and the flag is
                            // set even when every roll above dropped nothing, so mana is still
                            // charged.
                            targetagent.WatchedAttributes.SetBool("harvested", true);
                            // Once set, this flag stays true for the rest of the call.
                            if (!targetEntityFound) targetEntityFound = true;
                        } // end target not harvested already

                    } // end selected mob is not alive
                 
                }


                // A harvest charges mana even if every roll spawned nothing. The failure path
                // covers no entity, a living entity, an already harvested body and a body without
                // health.
                if (targetEntityFound)
                {
                    // isspellscrollIn is passed through so ConsumeManaForSpell can treat scroll
                    // casts its own way.
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
                else // display error message
                {
                    PlayerMessageSpellFailed((byEntity as EntityPlayer), "-notargetselected");
                }

                // The throw animation plays on both the success and failure paths, but only for
                // player casters.
                player.StartAnimation("throw");
            }
        }

        /// <summary>
        /// Every cancel reason is accepted. Nothing is undone here, since no state is changed
        /// before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
