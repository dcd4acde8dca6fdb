/*
 * Makes a portal block act as the input of a multiblock crafting station. On the server, players
 * standing in a portal whose code is not an "off" variant get a sickness debuff kept topped up.
 * Single dropped items are routed to the core block entity, reached through the portal entity's
 * anchor position. A spell cipher dropped while the core is off goes into core slot 0 and starts a
 * recipe; after that, each dropped item is checked against the core's IngredientItems and
 * IngredientAmounts dictionaries, stored in its slot and counted down. Accepted items may roll
 * instability, while rejected items are thrown back and escalate debuffs up to an explosion.
 */
using System;
using System.Linq;
using System.Text;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.item.spell;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using EnumAppSideExtensions = Vintagestory.API.Common.EnumAppSideExtensions;

namespace dravolor.src.common.block.station.extra;

/// <summary>
/// Holds no crafting state of its own: everything lives on the portal and core block entities,
/// which are marked dirty after each change so clients receive it.
/// </summary>
public class BlockStationOculusPortalRM : Block
{
    public static string NAME { get; } = "BlockStationOculusPortalRM";

    #region Variables

    /// <summary>
    /// Assigned by casting the load-time API, so it is null on the server side, where the API is
    /// not a client API.
    /// </summary>
    public ICoreClientAPI capi;
    /// <summary>
    /// One Block instance serves every placed copy of this block type, so this particle helper is
    /// shared by all portal positions.
    /// </summary>
    private readonly ParticleSystemRM ParticleSystem = new();
    /// <summary>
    /// Used only to read whether the sickness effect is active on a player and how long it has
    /// left.
    /// </summary>
    private readonly StatusEffectsRM StatusEffects = new();

    #endregion

    #region Overrides

    public override void OnLoaded(ICoreAPI api)
    {
        // Base loading runs first so the inherited api field is set before the particle helper is
        // prepared.
        base.OnLoaded(api);
        capi = api as ICoreClientAPI;

        // Initialize particles
        ParticleSystem.InitEntityParticles();
    }

    /// <summary>
    /// Empty override, so the held item tooltip gets no extra lines from the base block.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
    }

    /// <summary>
    /// Runs for every entity overlapping the portal. Players and dropped items take separate paths,
    /// and the item path may end by despawning the entity or respawning its stack elsewhere.
    /// </summary>
    public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
    {
        if (entity == null) return;

        // apply sickness from portal
        if (EnumAppSideExtensions.IsServer(world.Side))
            if (entity is EntityPlayer player)
            {
                // Portal variants whose code path contains oculusportal-off are inactive and never
                // apply the sickness.
                if (!Code.Path.Contains("oculusportal-off"))
                {
                    var spellName = ESpellNames.rustsickness.ToString();

                    // Active state and remaining time are read together so the refresh decision
                    // below sees one consistent snapshot.
                    var isActive        = StatusEffects.IsEffectActive(player, spellName);
                    var currentDuration = StatusEffects.GetEffectRemainingMilliseconds(player, spellName);

                    // Re-applies the debuff with 5 only when it is absent or has 5000 ms or less
                    // left. For example, 7000 ms remaining skips the call and 4000 ms renews it,
                    // so the sickness never lapses while the player stays inside, yet it is not
                    // reapplied on every tick.
                    if (!isActive || currentDuration <= 5000)
                        RMHelpers.ApplySpecificDebuff(ESpellNames.rustsickness.ToString(), 5, player);
                }
            }

        // portal processing
        if (entity is EntityItem entityItem)
            if (entityItem.Itemstack != null)
                if (entity.Alive)
                {
                    // Only single items are processed; a dropped stack of 2 or more stays in the
                    // portal untouched. So every accepted ingredient lowers a required amount by
                    // exactly 1.
                    if (entityItem.Itemstack.StackSize != 1)
                        return;

                    // The whole chain must resolve: portal entity, its anchor position, the core
                    // entity there, and a connected pedestal on the core. If any link is missing,
                    // the drop does nothing.
                    if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityStationOculusPortalRM beop)
                        if (beop.OculusAnchorPos != null)
                            if (world.BlockAccessor.GetBlockEntity(beop.OculusAnchorPos.AsBlockPos) is
                                BlockEntityStationOculusCoreRM beoa)
                                if (beoa.ConnectedOculusPedestalPos != null)
                                {
                                    // recipe start
                                    if (beoa.PowerStatus.Equals(EOculusCorePowerStatus.off.ToString()))
                                        if (entityItem.Itemstack.Class == EnumItemClass.Item)
                                            if (entityItem.Itemstack.Item is ItemSpellCipherRM)
                                            {
                                                // Slot 0 holds the active cipher, so a second cipher
                                                // dropped while one is loaded is ignored.
                                                if (!beoa.Inventory[0].Empty) return;

                                                // The cipher item's last code part is passed to the
                                                // core as the recipe name.
                                                RunStartCreationProcess(world, entityItem, beoa, beop, pos,
                                                                        entityItem.Itemstack.Item.LastCodePart());
                                            }

                                    // recipe working
                                    if (!beoa.Inventory[0].Empty)
                                        if (!beoa.CraftingRecipePaused)
                                            if (beoa.IngredientItems != null)
                                                if (beoa.PowerStatus.Equals(EOculusCorePowerStatus.on.ToString()))
                                                {
                                                    // developer item shortcut revert to core idle
                                                    if (entityItem.Itemstack.Collectible.Code.Domain.Equals(
                                                            "dravolor"))
                                                        if (entityItem.Itemstack.Collectible.Code.Path.Equals("zdebug"))
                                                        {
                                                            // Debug shortcut: clearing both dictionaries removes
                                                            // every remaining requirement at once, and the debug
                                                            // item itself is consumed rather than stored.
                                                            beoa.IngredientItems.Clear();
                                                            beoa.IngredientAmounts.Clear();

                                                            // Right after the clear, the count is always zero,
                                                            // and slot 0 was already checked to be non-empty, so
                                                            // PowerStatus always switches to the essence type
                                                            // here. This is the same completion step used after
                                                            // a normal last ingredient.
                                                            if (beoa.IngredientItems.Count == 0 &&
                                                                !beoa.Inventory[0].Empty)
                                                            {
                                                                beoa.PowerStatus = beoa.RequiredEssenceType;
                                                                beoa.MarkDirty(true);
                                                            }

                                                            beoa.MarkDirty(true);
                                                            beop.MarkDirty(true);

                                                            // Despawning is left to the server side.
                                                            if (EnumAppSideExtensions.IsServer(api.World.Side))
                                                                entityItem.Die(EnumDespawnReason.PickedUp);

                                                            // Returning keeps the debug item from ever being
                                                            // compared against recipe slots.
                                                            return;
                                                        }

                                                    // Enum.GetValues yields slots in ascending numeric
                                                    // order, and both branches below end the loop. So a
                                                    // drop is only compared with the first slot that
                                                    // still has an entry in both dictionaries, and
                                                    // ingredients must be fed in slot order. For
                                                    // example, with slots 0 and 1 still open, an item
                                                    // meant for slot 1 is rejected as wrong.
                                                    foreach (ESynthesisRecipeSlot slotter in Enum.GetValues(
                                                        typeof(ESynthesisRecipeSlot)))
                                                        if (beoa.IngredientItems.ContainsKey(slotter.ToString()))
                                                            if (beoa.IngredientAmounts.ContainsKey(slotter.ToString()))
                                                                if (entityItem.Alive)
                                                                {
                                                                    // The required code stored for the slot is compared
                                                                    // with the dropped item's collectible code.
                                                                    if (beoa.IngredientItems[slotter.ToString()]
                                                                            .Equals(entityItem.Itemstack.Collectible
                                                                            .Code))
                                                                    {
                                                                        // A correct item resets the streak, so the
                                                                        // wrong-item escalation only counts consecutive
                                                                        // mistakes.
                                                                        beoa.WrongItemCounter = 0;

                                                                        // The inventory index is the slot number plus one
                                                                        // because index 0 holds the cipher; for example,
                                                                        // recipe slot 2 is stored in inventory slot 3.
                                                                        if (beoa.Inventory[(int)slotter + 1].Empty)
                                                                        {
                                                                            // The dropped entity's own ItemStack goes into the
                                                                            // slot; the entity is despawned further down.
                                                                            beoa.Inventory[(int)slotter + 1]
                                                                                .Itemstack = entityItem.Itemstack;
                                                                            beoa.Inventory
                                                                                .MarkSlotDirty((int)slotter + 1);
                                                                        }
                                                                        else
                                                                        {
                                                                            // Merges only onto a stack with the same code,
                                                                            // adding the dropped size, which is always 1 here. A
                                                                            // slot already holding a different code is left
                                                                            // unchanged.
                                                                            if (beoa.Inventory[(int)slotter + 1]
                                                                                    .Itemstack.Collectible.Code
                                                                                    .Equals(entityItem.Itemstack
                                                                                    .Collectible.Code))
                                                                            {
                                                                                beoa.Inventory[(int)slotter + 1]
                                                                                    .Itemstack.StackSize = beoa
                                                                                    .Inventory[(int)slotter + 1]
                                                                                    .Itemstack.StackSize +
                                                                                    entityItem.Itemstack.StackSize;

                                                                                beoa.Inventory
                                                                                    .MarkSlotDirty((int)slotter + 1);
                                                                            }
                                                                        }

                                                                        // Same sizzle sound as the recipe start, played at
                                                                        // the portal position without pitch randomisation.
                                                                        world.PlaySoundAt(
                                                                            new AssetLocation(
                                                                                "game:sounds/sizzle.ogg"),
                                                                            pos.X, pos.Y, pos.Z,
                                                                            null,
                                                                            false, 10.0f, 0.15f);

                                                                        // Counts the requirement down by the dropped size;
                                                                        // for example, a slot needing 3 reaches 0 after
                                                                        // three single drops.
                                                                        beoa.IngredientAmounts[slotter.ToString()] =
                                                                            beoa.IngredientAmounts[
                                                                                slotter.ToString()] -
                                                                            entityItem.Itemstack.StackSize;

                                                                        // At zero or below, both keys are removed. On the
                                                                        // next drop the following slot in enum order becomes
                                                                        // the one compared, and the completion check below
                                                                        // can see an empty dictionary.
                                                                        if (beoa.IngredientAmounts[slotter.ToString()] <=
                                                                            0)
                                                                        {
                                                                            beoa.MarkDirty(true);
                                                                            beoa.IngredientItems.Remove(
                                                                                slotter.ToString());
                                                                            beoa.IngredientAmounts.Remove(
                                                                                slotter.ToString());
                                                                            beoa.MarkDirty(true);
                                                                        }

                                                                        // Both entities are marked so clients see the new
                                                                        // slot contents and remaining amounts.
                                                                        beoa.MarkDirty(true);
                                                                        beop.MarkDirty(true);

                                                                        // roll instability
                                                                        // reset check
                                                                        if (beoa.RunestoneTierCaps <
                                                                            beoa.RunestoneTierRecipe)
                                                                        {
                                                                            // For example, recipe tier 4 with caps 2 gives
                                                                            // instabilityTier 2, which takes the rare branch; a
                                                                            // difference of 1 takes the common branch.
                                                                            var instabilityTier =
                                                                                beoa.RunestoneTierRecipe -
                                                                                beoa.RunestoneTierCaps; // newrecipevalue - currentchecker
                                                                            // Rand.Next(1, 101) yields 1 to 100 inclusive, so
                                                                            // each threshold below maps directly to a
                                                                            // percentage.
                                                                            var chance = world.Rand.Next(1, 101);

                                                                            // The >= 2 case is tested first, so the >= 1 case
                                                                            // only ever sees a difference of exactly 1.
                                                                            switch (instabilityTier)
                                                                            {
                                                                                // rare
                                                                                case >= 2:
                                                                                {
                                                                                    // The rare branch always pauses the recipe. Rolls
                                                                                    // 66–100 (35%) demand light essence, 33–65 (33%)
                                                                                    // dark, and 1–32 (32%) neutral, because the chance
                                                                                    // >= 0 test always holds. Amounts come from
                                                                                    // Rand.Next(150, 750), that is 150 to 749.
                                                                                    if (chance >= 66)
                                                                                    {
                                                                                        // While this flag is set, the working branch above
                                                                                        // accepts no further ingredients.
                                                                                        beoa.CraftingRecipePaused =
                                                                                            true;

                                                                                        // PowerStatus also moves away from on, which the
                                                                                        // working branch requires as well.
                                                                                        beoa.PowerStatus =
                                                                                            EOculusCorePowerStatus
                                                                                               .onrequiresessencelight
                                                                                               .ToString();
                                                                                        beoa.RequireEssenceLightAmount =
                                                                                            world.Rand.Next(150, 750);
                                                                                    }
                                                                                    else if (chance >= 33)
                                                                                    {
                                                                                        beoa.CraftingRecipePaused =
                                                                                            true;

                                                                                        beoa.PowerStatus =
                                                                                            EOculusCorePowerStatus
                                                                                               .onrequiresessencedark
                                                                                               .ToString();
                                                                                        beoa.RequireEssenceDarkAmount =
                                                                                            world.Rand.Next(150, 750);
                                                                                    }
                                                                                    else if (chance >= 0)
                                                                                    {
                                                                                        beoa.CraftingRecipePaused =
                                                                                            true;

                                                                                        beoa.PowerStatus =
                                                                                            EOculusCorePowerStatus
                                                                                               .onrequiresessenceneutral
                                                                                               .ToString();
                                                                                        beoa.RequireEssenceNeutralAmount =
                                                                                            world.Rand.Next(150, 750);
                                                                                    }

                                                                                    // A rift always opens two blocks below the core in
                                                                                    // this branch, using 7.0 where the common branch
                                                                                    // uses 3.0.
                                                                                    beoa.SpawnRiftAtLocation(
                                                                                        beoa.Pos.AddCopy(0, -2, 0),
                                                                                        7.0f, 30.0f);

                                                                                    // The tier difference is passed as the counter, so a
                                                                                    // difference of 2 gets medium effects and 3 or more
                                                                                    // gets big ones.
                                                                                    ApplyDebuffsForInstabilityItem(
                                                                                        beoa, beop,
                                                                                        instabilityTier);

                                                                                    var rareExChance =
                                                                                        world.Rand.Next(1, 101);

                                                                                    // A second roll of 25 or less (25%) also triggers an
                                                                                    // explosion below the core, on top of the pause,
                                                                                    // rift and debuffs.
                                                                                    if (rareExChance <= 25)
                                                                                        beoa.TriggerExplosion(
                                                                                            world,
                                                                                            beoa.Pos.AddCopy(0, -2, 0));

                                                                                    break;
                                                                                }

                                                                                // common
                                                                                case >= 1:
                                                                                {
                                                                                    // Common branch: rolls 80–100 (21%) demand light
                                                                                    // essence, 60–79 (20%) dark and 40–59 (20%) neutral,
                                                                                    // each 40 to 249 from Rand.Next(40, 250). Rolls 1–39
                                                                                    // (39%) leave the recipe running unpaused.
                                                                                    if (chance >= 80)
                                                                                    {
                                                                                        beoa.CraftingRecipePaused =
                                                                                            true;

                                                                                        beoa.PowerStatus =
                                                                                            EOculusCorePowerStatus
                                                                                               .onrequiresessencelight
                                                                                               .ToString();
                                                                                        beoa.RequireEssenceLightAmount =
                                                                                            world.Rand.Next(40, 250);
                                                                                    }
                                                                                    else if (chance >= 60)
                                                                                    {
                                                                                        beoa.CraftingRecipePaused =
                                                                                            true;

                                                                                        beoa.PowerStatus =
                                                                                            EOculusCorePowerStatus
                                                                                               .onrequiresessencedark
                                                                                               .ToString();
                                                                                        beoa.RequireEssenceDarkAmount =
                                                                                            world.Rand.Next(40, 250);
                                                                                    }
                                                                                    else if (chance >= 40)
                                                                                    {
                                                                                        beoa.CraftingRecipePaused =
                                                                                            true;

                                                                                        beoa.PowerStatus =
                                                                                            EOculusCorePowerStatus
                                                                                               .onrequiresessenceneutral
                                                                                               .ToString();
                                                                                        beoa.RequireEssenceNeutralAmount =
                                                                                            world.Rand.Next(40, 250);
                                                                                    }

                                                                                    // An independent roll of 50–100 (51%) opens a
                                                                                    // smaller rift below the core.
                                                                                    var riftChance =
                                                                                        world.Rand.Next(1, 101);

                                                                                    if (riftChance >= 50)
                                                                                        beoa.SpawnRiftAtLocation(
                                                                                            beoa.Pos.AddCopy(0, -2, 0),
                                                                                            3.0f, 30.0f);

                                                                                    // Debuffs apply on every common roll, including the
                                                                                    // 39% that paused nothing; a counter of 1 selects
                                                                                    // the small tier.
                                                                                    ApplyDebuffsForInstabilityItem(
                                                                                        beoa, beop,
                                                                                        instabilityTier);

                                                                                    break;
                                                                                }
                                                                            }
                                                                        }

                                                                        // When the last requirement was just removed,
                                                                        // PowerStatus changes from on to the core's required
                                                                        // essence type. This also closes the working branch
                                                                        // to further drops.
                                                                        if (beoa.IngredientItems.Count == 0 &&
                                                                            !beoa.Inventory[0].Empty)
                                                                        {
                                                                            beoa.PowerStatus =
                                                                                beoa.RequiredEssenceType;
                                                                            beoa.MarkDirty(true);
                                                                        }

                                                                        // Despawning and the consumed-items check run only
                                                                        // on the server, after the stack has been stored and
                                                                        // counted.
                                                                        if (EnumAppSideExtensions.IsServer(api.World
                                                                               .Side))
                                                                        {
                                                                            entityItem.Die(EnumDespawnReason.PickedUp);
                                                                            beoa.RunCheckToSeeIfTooManyItemsWereConsumed();
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // The counter is raised before the debuffs run, so
                                                                        // the first wrong item counts as 1 (small), the
                                                                        // second as 2 (medium) and the third as 3 (big plus
                                                                        // explosion).
                                                                        beoa.WrongItemCounter++;

                                                                        // Falls back to the core position itself when the
                                                                        // core block's last code part is none of the four
                                                                        // directions.
                                                                        var spawnPos = beoa.Pos.AddCopy(0, 0, 0);

                                                                        // Each facing throws the item back two blocks below
                                                                        // the core and two blocks out along one axis: north
                                                                        // +2 z, south −2 z, east −2 x, west +2 x.
                                                                        if (beoa.Block.LastCodePart()
                                                                            .Equals("north"))
                                                                            spawnPos =
                                                                                beoa.Pos.AddCopy(0, -2, 2);
                                                                        if (beoa.Block.LastCodePart()
                                                                            .Equals("south"))
                                                                            spawnPos =
                                                                                beoa.Pos.AddCopy(0, -2, -2);
                                                                        if (beoa.Block.LastCodePart()
                                                                            .Equals("east"))
                                                                            spawnPos =
                                                                                beoa.Pos.AddCopy(-2, -2, 0);
                                                                        if (beoa.Block.LastCodePart()
                                                                            .Equals("west"))
                                                                            spawnPos =
                                                                                beoa.Pos.AddCopy(2, -2, 0);

                                                                        // Debuffs are applied before the item is thrown
                                                                        // back; on the client this call returns at once.
                                                                        ApplyDebuffsForWrongItem(beoa, beop);

                                                                        // The same stack is respawned at the centre of the
                                                                        // target block with zero velocity, so a wrong item
                                                                        // is returned rather than lost.
                                                                        api.World
                                                                           .SpawnItemEntity(entityItem.Itemstack,
                                                                                new Vec3d(spawnPos.X + 0.5f,
                                                                                    spawnPos.Y +
                                                                                    0.5f,
                                                                                    spawnPos.Z + 0.5f),
                                                                                new Vec3d(0.0f, 0.0f, 0.0f));

                                                                        // Only the server despawns the original entity in
                                                                        // the portal.
                                                                        if (EnumAppSideExtensions.IsServer(api.World
                                                                               .Side))
                                                                            entityItem.Die(EnumDespawnReason
                                                                               .PickedUp);

                                                                        beop.MarkDirty(true);
                                                                        beoa.MarkDirty(true);
                                                                        // Ending the loop here means one drop is judged
                                                                        // against one slot only.
                                                                        break;
                                                                    }

                                                                    // An accepted item also ends the loop, so one drop
                                                                    // never fills two slots.
                                                                    break;
                                                                }
                                                }
                                }
                }
    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer,
                                         float dropQuantityMultiplier = 1)
    {
        // Returns no drops, so breaking the portal yields nothing.
        return null;
    }

    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
        // Fixed selection colour, independent of position.
        return new Vec4f(0f, 255f, 230f, 0f);
    }

    /*
     * custom override methods
     */
    public override void
        OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) // for neighbor block changing
    {
        // Pass-through: neighbour changes get only the base block handling.
        base.OnNeighbourBlockChange(world, pos, neibpos);
    }

    public override void
        OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed,
                        bool isImpact) // untracked entity
    {
        // Pass-through: collisions get only the base block handling.
        base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
    }

    public override bool
        ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
        base.ShouldReceiveClientParticleTicks(world, player, pos, out var wind);
        // Reports no wind influence for this block's particles.
        isWindAffected = false;
        // Returns true regardless of the base result, so the client always ticks particles for
        // every portal.
        return true;
    }

    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos,
                                                   float windAffectednessAtPos, float secondsTicking)
    {
        // Spawns portal particles on each async tick, passing the second-to-last part of this
        // block's code.
        ParticleSystem.SpawnParticleOculusPortal(manager, api.World, pos, true, LastCodePart(1));

        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }

    #endregion

    #region Custom Methods

    /// <summary>
    /// Starts a recipe from a dropped cipher. The cipher moves into core slot 0, the core is
    /// powered on and unpaused, portal placement runs from the anchor position with status on, and
    /// only then is the recipe named recipeIn set up.
    /// </summary>
    private void RunStartCreationProcess(IWorldAccessor world, EntityItem ingredient,
                                         BlockEntityStationOculusCoreRM beoa,
                                         BlockEntityStationOculusPortalRM   beop, BlockPos pos, string recipeIn)
    {
        // input ingredient
        beoa.Inventory[0].Itemstack = ingredient.Itemstack;
        // Slot 0 now holds the dropped entity's own stack, so the entity is despawned right after.
        beoa.Inventory.MarkSlotDirty(0);
        ingredient.Die(EnumDespawnReason.PickedUp);

        // power up start
        world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false,
                          10.0f, 0.15f);
        // Setting on lets the working branch accept ingredient drops for this recipe.
        beoa.PowerStatus         = EOculusCorePowerStatus.on.ToString();
        // Clears the pause flag so instability pauses do not block the new recipe.
        beoa.CraftingRecipePaused= false;

        // start the auto item fix
        beoa.RunOculusPortalBlockPlacement(world, beop.OculusAnchorPos.AsBlockPos,
                                           EOculusCorePowerStatus.on.ToString());

        // Marked dirty after placement and again after recipe setup, so clients receive the state
        // from both steps.
        beoa.MarkDirty(true);
        beop.MarkDirty(true);

        // setup recipe crafting process
        beoa.RunOculusStartItemBlockCreationProcess(recipeIn);
        beoa.MarkDirty(true);
        beop.MarkDirty(true);
    }

    /// <summary>
    /// Debuffs every living player near the core after a rejected item, scaled by
    /// beoa.WrongItemCounter. At three or more mistakes it also triggers the explosion.
    /// </summary>
    private void ApplyDebuffsForWrongItem(BlockEntityStationOculusCoreRM beoa,
                                          BlockEntityStationOculusPortalRM   beop)
    {
        // On the client this returns at once, so effects and the explosion happen only on the
        // server.
        if (EnumAppSideExtensions.IsClient(api.World.Side)) return;

        // The search centres on the middle of the block two below the core, the same spot used for
        // rifts and explosions. Players within 8 blocks horizontally and vertically are hit.
        var centerPos  = beoa.Pos.ToVec3d().AddCopy(0.5f, -2.5f, 0.5f);
        var aroundList = api.World.GetEntitiesAround(centerPos, 8.0f, 8.0f,
                                                     e => (e is EntityPlayer) && e.Alive);

        // With nobody nearby, nothing happens, not even the explosion, so the counter keeps its
        // value for the next wrong item.
        if (aroundList.Length == 0) return;

        if (aroundList != null)
        {
            for (var i = 0; i < aroundList.Count(); i++)
            {
                var entity = (Entity)aroundList.GetValue(i);
                if (entity is EntityPlayer player)
                {
                    // Each player rolls separately: 75–100 (26%), 50–74 (25%), 25–49 (25%) or 1–24
                    // (24%) selects their debuff pair or single debuff.
                    var randChance = api.World.Rand.Next(1, 101);

                    // Third or later consecutive wrong item: every player gets wither 60 and
                    // manaburn 30, plus one rolled pair at 45.
                    if (beoa.WrongItemCounter >= 3)
                    {
                        // big mess!
                        RMHelpers.ApplySpecificDebuff(ESpellNames.wither.ToString(), 60, player);
                        RMHelpers.ApplySpecificDebuff(ESpellNames.manaburn.ToString(), 30, player);

                        if (randChance >= 75)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.confusion.ToString(), 45, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.recoil.ToString(), 45, player);
                        }
                        else if (randChance >= 50)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.drift.ToString(), 45, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.frozen.ToString(), 45, player);
                        }
                        else if (randChance >= 25)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.weighted.ToString(), 45, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.fatigue.ToString(), 45, player);
                        }
                        else
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.flickerfire.ToString(), 45, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.weakness.ToString(), 45, player);
                        }
                    }
                    else if (beoa.WrongItemCounter >= 2)
                    {
                        // medium mess!
                        RMHelpers.ApplySpecificDebuff(ESpellNames.manaburn.ToString(), 15, player);

                        // Second wrong item: manaburn 15 plus one rolled pair at 30.
                        if (randChance >= 75)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.confusion.ToString(), 30, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.recoil.ToString(), 30, player);
                        }
                        else if (randChance >= 50)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.drift.ToString(), 30, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.frozen.ToString(), 30, player);
                        }
                        else if (randChance >= 25)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.weighted.ToString(), 30, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.fatigue.ToString(), 30, player);
                        }
                        else
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.flickerfire.ToString(), 30, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.weakness.ToString(), 30, player);
                        }
                    }
                    else
                    {
                        // small mess!

                        if (randChance >= 75)
                        {
                            // First wrong item: one rolled debuff at 15, with no manaburn.
                            RMHelpers.ApplySpecificDebuff(ESpellNames.recoil.ToString(), 15, player);
                        }
                        else if (randChance >= 50)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.frozen.ToString(), 15, player);
                        }
                        else if (randChance >= 25)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.fatigue.ToString(), 15, player);
                        }
                        else
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.flickerfire.ToString(), 15, player);
                        }
                    }

                    // The explosion fires below the core and the counter resets, so the next
                    // mistake starts again at small. Players later in the array are judged against
                    // the reset counter.
                    if (beoa.WrongItemCounter >= 3)
                    {
                        beoa.TriggerExplosion(api.World, beoa.Pos.AddCopy(0, -2, 0));
                        beoa.WrongItemCounter = 0;
                        beoa.MarkDirty(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same player search and roll bands as the wrong-item path, but the tier comes from
    /// counter, the recipe-over-caps difference, which is 1 or more whenever this is called.
    /// Explosions for instability are handled by the caller, not here.
    /// </summary>
    private void ApplyDebuffsForInstabilityItem(BlockEntityStationOculusCoreRM beoa,
                                                BlockEntityStationOculusPortalRM   beop, int counter)
    {
        // On the client this returns at once; only the server applies the effects.
        if (EnumAppSideExtensions.IsClient(api.World.Side)) return;

        var centerPos  = beoa.Pos.ToVec3d().AddCopy(0.5f, -2.5f, 0.5f);
        var aroundList = api.World.GetEntitiesAround(centerPos, 8.0f, 8.0f,
                                                     e => e is EntityPlayer && e.Alive);

        // With nobody in range, the instability still paused the recipe in the caller but debuffs
        // no one.
        if (aroundList.Length == 0) return;

        if (aroundList != null)
        {
            for (var i = 0; i < aroundList.Count(); i++)
            {
                var entity = (Entity)aroundList.GetValue(i);
                if (entity is EntityPlayer player)
                {
                    // Rolled per player, so players standing together can receive different
                    // debuffs.
                    var randChance = api.World.Rand.Next(1, 101);

                    // A difference of 3 or more gives one rolled pair at 45, without the wither
                    // and manaburn that the wrong-item path adds at its top tier.
                    if (counter >= 3)
                    {
                        // big instability
                        if (randChance >= 75)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.confusion.ToString(), 45, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.recoil.ToString(), 45, player);
                        }
                        else if (randChance >= 50)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.drift.ToString(), 45, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.frozen.ToString(), 45, player);
                        }
                        else if (randChance >= 25)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.weighted.ToString(), 45, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.fatigue.ToString(), 45, player);
                        }
                        else
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.flickerfire.ToString(), 45, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.weakness.ToString(), 45, player);
                        }
                    }
                    else if (counter >= 2)
                    {
                        // medium instability
                        RMHelpers.ApplySpecificDebuff(ESpellNames.manaburn.ToString(), 15, player);

                        // A difference of 2 gives manaburn 15 plus one rolled pair at 30, the same
                        // as the medium wrong-item outcome.
                        if (randChance >= 75)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.confusion.ToString(), 30, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.recoil.ToString(), 30, player);
                        }
                        else if (randChance >= 50)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.drift.ToString(), 30, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.frozen.ToString(), 30, player);
                        }
                        else if (randChance >= 25)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.weighted.ToString(), 30, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.fatigue.ToString(), 30, player);
                        }
                        else
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.flickerfire.ToString(), 30, player);
                            RMHelpers.ApplySpecificDebuff(ESpellNames.weakness.ToString(), 30, player);
                        }
                    }
                    else
                    {
                        // small instability 
                        if (randChance >= 75)
                        {
                            // A difference of 1, which only the common branch passes, gives one
                            // rolled debuff at 15.
                            RMHelpers.ApplySpecificDebuff(ESpellNames.recoil.ToString(), 15, player);
                        }
                        else if (randChance >= 50)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.frozen.ToString(), 15, player);
                        }
                        else if (randChance >= 25)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.fatigue.ToString(), 15, player);
                        }
                        else
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.flickerfire.ToString(), 15, player);
                        }
                    }
                }
            }
        }
    }

    #endregion
}
