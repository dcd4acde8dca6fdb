/*
 * Pays an oculus core's pending essence requirement when its pedestal is used, and finishes a
 * grimoire craft once that requirement reaches zero. The method follows the pedestal's link to a
 * core and the core's link to a provider, then tests that one provider position against four block
 * entity types: obelisk, celestial prism, devouring void and essence nexus. The core's PowerStatus
 * string selects which counter is drawn down: neutral, light, dark, or the untyped
 * RequiredEssenceAmount. A full payment sets the status to on and rebuilds the portal blocks,
 * while a partial one empties the provider and leaves the remainder on the core for the next call.
 * After each payment the provider, core and pedestal are marked dirty.
 */
using HarmonyLib;
using dravolor.src.common.blockentity.station;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.JavaScript;
using System.Runtime.Versioning;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using dravolor.src.system;
using dravolor.src.common;
using dravolor.src.common.item.spell;


#pragma warning disable


namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {

        #region oculus

        //Runs the oculus crafting process, consuming essence from the connected essence provider
        public void RunOculusPedestalCraftingConsumeEssence(Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, Block blockIn, ICachingBlockAccessor blockaccessorIn)
        {

            // Flat reward: every successful grimoire craft grants exactly 1 magic experience,
            // whichever provider paid for it.
            int PlayerMagicEXP = 1;
            // Every lookup goes through worldIn's block accessor. The pedestal comes from posIn,
            // and the core and provider come from positions stored on the block entities
            // themselves.
            BlockEntity BlckEnt = (worldIn.BlockAccessor.GetBlockEntity(posIn));


            // The as-cast yields null both when no block entity exists at posIn and when it is
            // another kind of station. Either way the call ends with no change and no effects.
            BlockEntityStationOculusPedestalRM BEOculusPedestal = BlckEnt as BlockEntityStationOculusPedestalRM;
            if (BEOculusPedestal != null)
            {

                // A pedestal without a linked core does nothing, and neither does a core without a
                // linked provider.
                if (BEOculusPedestal.ConnectedOculusCorePos != null)
                {
                    // The stored core link is converted to a block position and resolved at call
                    // time. A link pointing at a block that is no longer an oculus core resolves
                    // to null or another type, and the chain stops at the next check.
                    BlockEntityStationOculusCoreRM Oculuscore = worldIn.BlockAccessor.GetBlockEntity(BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                    if (Oculuscore != null)
                    {

                        // All four provider lookups read this same position, so a core linked to
                        // nothing skips every provider type at once.
                        if (Oculuscore.ConnectedEssenceProviderPos != null)
                        {
                            // In this method an obelisk supplies only neutral essence. It is never
                            // consulted for the light, dark or anything requirements.
                            BlockEntityStationObeliskRM BEEssenceProvider = worldIn.BlockAccessor.GetBlockEntity(Oculuscore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;



                            // PowerStatus is compared with string Equals, which is case-sensitive,
                            // against the enum member's name. It must be non-null whenever a
                            // provider of a matching type is found, because Equals is called on it
                            // directly.
                            if (BEEssenceProvider != null)
                            {

                                // Essence is drawn only when the core waits for neutral essence
                                // and the obelisk holds some. A zero store leaves everything
                                // untouched and marks nothing dirty.
                                if (Oculuscore.PowerStatus.Equals(enums.EOculusCorePowerStatus.onrequiresessenceneutral.ToString()) && (BEEssenceProvider.StoredEssenceCurrent > 0))
                                {
                                    // Both locals start at 0 and are overwritten on each path
                                    // below. currentAmount becomes the obelisk's new store and
                                    // RequireAmount the core's new neutral requirement.
                                    int currentAmount = 0;
                                    // RequireAmount is also the gate for the craft step further
                                    // down, so its final value decides whether a grimoire is
                                    // attempted in this call.
                                    int RequireAmount = 0;
                                    // Full payment: the obelisk keeps the surplus and the core
                                    // switches on. The portal blocks are removed before being
                                    // placed again, so the "on" state replaces any earlier
                                    // placement instead of stacking on it.
                                    if (BEEssenceProvider.StoredEssenceCurrent >= Oculuscore.RequireEssenceNeutralAmount)
                                    {

                                        // Example: 25 stored and 10 required leave 15 in the
                                        // obelisk.
                                        currentAmount = BEEssenceProvider.StoredEssenceCurrent - Oculuscore.RequireEssenceNeutralAmount;

                                        // A zero requirement also takes this path. With 5 stored
                                        // and 0 required, currentAmount stays 5, nothing is spent,
                                        // yet the core still powers on and the craft check below
                                        // runs.
                                        RequireAmount = 0;
                                        // This method never sets a requiring status, so once the
                                        // core is on the neutral check here cannot match again
                                        // until something else changes PowerStatus.
                                        Oculuscore.PowerStatus = enums.EOculusCorePowerStatus.on.ToString();
                                        // The portal calls use the core's own world handle and
                                        // position, not worldIn and posIn, so the portal blocks
                                        // are handled around the core and not around the pedestal.
                                        Oculuscore.RunOculusPortalBlockPlacementRemove(Oculuscore.Api.World, Oculuscore.Pos);
                                        Oculuscore.RunOculusPortalBlockPlacement(Oculuscore.Api.World, Oculuscore.Pos, enums.EOculusCorePowerStatus.on.ToString());
                                        // The neutral counter is zeroed only after the status
                                        // change and portal rebuild. The same local then drives
                                        // the craft step below.
                                        Oculuscore.RequireEssenceNeutralAmount = RequireAmount;
                                    }
                                    else
                                    {
                                        // The partial path leaves PowerStatus, the portal blocks
                                        // and the paused flag alone, so the core keeps asking for
                                        // neutral essence.
                                        currentAmount = 0;
                                        // Partial payment drains the obelisk to 0 and stores the
                                        // shortfall, so a later call continues from what is left.
                                        // Example: 4 stored and 10 required leave 6 required.
                                        RequireAmount = Oculuscore.RequireEssenceNeutralAmount - BEEssenceProvider.StoredEssenceCurrent;
                                        // Here the stored amount is positive and below the
                                        // requirement, so the remainder is at least 1. That keeps
                                        // the craft block below from running on a partial payment.
                                        Oculuscore.RequireEssenceNeutralAmount = RequireAmount;
                                    }
                                    // One assignment after the branch serves both paths. It writes
                                    // the surplus on a full payment and 0 on a partial one.
                                    BEEssenceProvider.StoredEssenceCurrent = currentAmount;
                                    // Particles play at the pedestal, the core and the provider on
                                    // every payment, partial or full.
                                    this.RunSpellEffectBlockPos(worldIn, posIn, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    // The core and provider effect positions come from the same
                                    // stored links used for the lookups, so the particles appear
                                    // where those block entities were found.
                                    this.RunSpellEffectBlockPos(worldIn, BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    this.RunSpellEffectBlockPos(worldIn, Oculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());

                                    // The craft is attempted only in the call that clears the
                                    // requirement, never on partial payments.
                                    if (RequireAmount == 0)
                                    {

                                        // For the obelisk this is the one line that clears the
                                        // pause. The other provider branches also clear it inside
                                        // their full-payment block, before the effects play.
                                        Oculuscore.CraftingRecipePaused = false;
                                        // The condition reduces to "IngredientItems is null or
                                        // empty". Crafting proceeds only when no ingredients
                                        // remain outstanding.
                                        if ((!(Oculuscore.IngredientItems == null || Oculuscore.IngredientItems.Count != 0) || Oculuscore.IngredientItems == null))
                                        {

                                            // An empty slot 0 ends the craft step here. The
                                            // power-on and the payment above still stand.
                                            if (((Oculuscore.Inventory[0]).Empty == false))
                                            {
                                                // Only a spell cipher in slot 0 produces a grimoire.
                                                // The essence is already spent and the core powered
                                                // even if the slot holds something else.
                                                if (((Oculuscore.Inventory[0]).Empty == false) && (Oculuscore.Inventory[0].Itemstack.Class == EnumItemClass.Item) && (Oculuscore.Inventory[0].Itemstack.Item is ItemSpellCipherRM))
                                                {
                                                    // The spell id is the last dash-separated part of
                                                    // the cipher's item code. The grimoire created is
                                                    // chosen by that suffix.
                                                    string spellID = (((RegistryObject)Oculuscore.Inventory[0].Itemstack.Collectible).LastCodePart(0));

                                                    // Only an item output produces a grimoire and
                                                    // experience. A block output is accepted but does
                                                    // nothing here.
                                                    if (Oculuscore.OutputItemId != null)
                                                    {
                                                        // The item output is tested before the block output,
                                                        // so when both ids are set the grimoire path is
                                                        // taken. The spell id is passed on as read from the
                                                        // cipher.
                                                        Oculuscore.RunOculusCreateSpecificGrimoire(worldIn, spellID);
                                                        if (playerIn != null)
                                                        {
                                                            // Experience goes only to player entities. Crafts
                                                            // driven by other entities or with no entity still
                                                            // create the grimoire.
                                                            if (playerIn is EntityPlayer)
                                                            {
                                                                // The type test just above guarantees this cast
                                                                // succeeds. Experience is added once for each call
                                                                // that completes a craft.
                                                                ApplyPlayerMagicExpGain((EntityPlayer)playerIn, PlayerMagicEXP);
                                                            }
                                                        }

                                                    }
                                                    else if (Oculuscore.OutputBlockId != null)
                                                    {
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    // All three block entities are marked dirty so the changed
                                    // essence, requirement and status are saved and synced.
                                    BEEssenceProvider.MarkDirty();
                                    Oculuscore.MarkDirty();
                                    BEOculusPedestal.MarkDirty();
                                }


                            }

                            // Each provider lookup below tests the same position, so only one of
                            // the four casts can be non-null. The branches are not else-linked, so
                            // the order matters only if a status change in one branch could match
                            // a later check. Here every paying branch sets PowerStatus to "on",
                            // which no later check accepts.
                            BlockEntityStationCelestialPrismRM BECelestialPrism = worldIn.BlockAccessor.GetBlockEntity(Oculuscore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;


                            // The light branch follows the obelisk branch, with
                            // RequireEssenceLightAmount in place of the neutral counter. The
                            // status string must equal onrequiresessencelight exactly.
                            if (BECelestialPrism != null)
                            {
                                // Light essence is drawn only from a celestial prism, and only
                                // while the core waits for light.
                                if (Oculuscore.PowerStatus.Equals(enums.EOculusCorePowerStatus.onrequiresessencelight.ToString()) && (BECelestialPrism.StoredEssenceCurrent > 0))
                                {
                                    // currentAmount becomes the prism's new store and
                                    // RequireAmount the core's new light requirement.
                                    int currentAmount = 0;
                                    int RequireAmount = 0;
                                    if (BECelestialPrism.StoredEssenceCurrent >= Oculuscore.RequireEssenceLightAmount)
                                    {

                                        // Example: 12 stored against 8 required leaves 4 in the
                                        // prism and sets the light requirement to 0.
                                        currentAmount = BECelestialPrism.StoredEssenceCurrent - Oculuscore.RequireEssenceLightAmount;

                                        RequireAmount = 0;
                                        // The paused flag is cleared here and again below. Both
                                        // sit on the full-payment path, so a partial payment
                                        // leaves the pause as it was.
                                        Oculuscore.CraftingRecipePaused = false;
                                        Oculuscore.PowerStatus = enums.EOculusCorePowerStatus.on.ToString();
                                        Oculuscore.RunOculusPortalBlockPlacementRemove(Oculuscore.Api.World, Oculuscore.Pos);
                                        Oculuscore.RunOculusPortalBlockPlacement(Oculuscore.Api.World, Oculuscore.Pos, enums.EOculusCorePowerStatus.on.ToString());
                                        // Writing the zero back to the core means a later light
                                        // request starts from whatever value is set next, not from
                                        // an old remainder.
                                        Oculuscore.RequireEssenceLightAmount = RequireAmount;
                                    }
                                    else
                                    {
                                        currentAmount = 0;
                                        // Example: 3 stored against 8 required leaves 5 light
                                        // still required and the prism empty.
                                        RequireAmount = Oculuscore.RequireEssenceLightAmount - BECelestialPrism.StoredEssenceCurrent;
                                        Oculuscore.RequireEssenceLightAmount = RequireAmount;
                                    }
                                    // As with the obelisk, the prism's store is assigned directly.
                                    // The nexus branches below pass an amount to a method instead.
                                    BECelestialPrism.StoredEssenceCurrent = currentAmount;
                                    // Effects play on every payment that gets this far, so each of
                                    // several partial payments shows particles at all three
                                    // blocks.
                                    this.RunSpellEffectBlockPos(worldIn, posIn, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    this.RunSpellEffectBlockPos(worldIn, BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    this.RunSpellEffectBlockPos(worldIn, Oculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    // Only the full-payment block leaves RequireAmount at 0. The
                                    // partial block cannot, because the prism held less than was
                                    // required.
                                    if (RequireAmount == 0)
                                    {

                                        Oculuscore.CraftingRecipePaused = false;
                                        // Even after the core has switched on, a non-empty
                                        // ingredient list blocks the grimoire in this call.
                                        if ((!(Oculuscore.IngredientItems == null || Oculuscore.IngredientItems.Count != 0) || Oculuscore.IngredientItems == null))
                                        {

                                            if ((!(Oculuscore.Inventory[0]).Empty))
                                            {
                                                // The item class is checked before the Item property
                                                // is read for the cipher test, so a block in slot 0
                                                // fails at the class test.
                                                if (((Oculuscore.Inventory[0]).Empty == false) && (Oculuscore.Inventory[0].Itemstack.Class == EnumItemClass.Item) && (Oculuscore.Inventory[0].Itemstack.Item is ItemSpellCipherRM))
                                                {
                                                    // Example: for a code path such as spellcipher-abc
                                                    // the spell id is abc.
                                                    string spellID = (((RegistryObject)Oculuscore.Inventory[0].Itemstack.Collectible).LastCodePart(0));

                                                    if (Oculuscore.OutputItemId != null)
                                                    {
                                                        // This call gets worldIn, while the portal calls
                                                        // above use the core's own Api.World.
                                                        Oculuscore.RunOculusCreateSpecificGrimoire(worldIn, spellID);
                                                        if (playerIn != null)
                                                        {
                                                            if (playerIn is EntityPlayer)
                                                            {
                                                                ApplyPlayerMagicExpGain((EntityPlayer)playerIn, PlayerMagicEXP);
                                                            }
                                                        }

                                                    }
                                                    else if (Oculuscore.OutputBlockId != null)
                                                    {
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The dirty marks also run after a partial payment, so the
                                    // emptied prism and the reduced light requirement are saved
                                    // before the next call.
                                    BECelestialPrism.MarkDirty();
                                    Oculuscore.MarkDirty();
                                    BEOculusPedestal.MarkDirty();
                                }
                            }

                            // Among the non-nexus providers, only the void is tested against two
                            // statuses: dark, then anything.
                            BlockEntityStationDevouringVoidRM BEDevourVoid = worldIn.BlockAccessor.GetBlockEntity(Oculuscore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;

                            // PowerStatus is read again at each check below, so the anything check
                            // sees whatever status the dark branch left.
                            if (BEDevourVoid != null)
                            {
                                // Dark essence is drawn only from a devouring void, and only while
                                // the core waits for dark.
                                if (Oculuscore.PowerStatus.Equals(enums.EOculusCorePowerStatus.onrequiresessencedark.ToString()) && (BEDevourVoid.StoredEssenceCurrent > 0))
                                {
                                    // These locals belong to the dark block. The anything branch
                                    // declares its own pair, so no value carries over between
                                    // them.
                                    int currentAmount = 0;
                                    int RequireAmount = 0;
                                    if (BEDevourVoid.StoredEssenceCurrent >= Oculuscore.RequireEssenceDarkAmount)
                                    {

                                        // Example: 10 stored against 7 required leaves 3 in the
                                        // void and sets the dark requirement to 0.
                                        currentAmount = BEDevourVoid.StoredEssenceCurrent - Oculuscore.RequireEssenceDarkAmount;

                                        RequireAmount = 0;
                                        Oculuscore.CraftingRecipePaused = false;
                                        Oculuscore.PowerStatus = enums.EOculusCorePowerStatus.on.ToString();
                                        Oculuscore.RunOculusPortalBlockPlacementRemove(Oculuscore.Api.World, Oculuscore.Pos);
                                        Oculuscore.RunOculusPortalBlockPlacement(Oculuscore.Api.World, Oculuscore.Pos, enums.EOculusCorePowerStatus.on.ToString());
                                        // Only the dark counter is zeroed. RequiredEssenceAmount,
                                        // used by the anything branch, is not touched here.
                                        Oculuscore.RequireEssenceDarkAmount = RequireAmount;
                                    }
                                    else
                                    {
                                        // A partial dark payment leaves the status as
                                        // onrequiresessencedark, so the next call with essence in
                                        // the void continues the same requirement.
                                        currentAmount = 0;
                                        // Example: 2 stored against 7 required leaves 5 dark still
                                        // required and the void empty.
                                        RequireAmount = Oculuscore.RequireEssenceDarkAmount - BEDevourVoid.StoredEssenceCurrent;
                                        Oculuscore.RequireEssenceDarkAmount = RequireAmount;
                                    }
                                    // The void's store is written back before the anything check
                                    // below reads StoredEssenceCurrent again.
                                    BEDevourVoid.StoredEssenceCurrent = currentAmount;
                                    this.RunSpellEffectBlockPos(worldIn, posIn, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    this.RunSpellEffectBlockPos(worldIn, BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    this.RunSpellEffectBlockPos(worldIn, Oculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    // As in the other branches, a shortfall keeps RequireAmount at
                                    // 1 or more, so no grimoire is attempted until the last
                                    // payment.
                                    if (RequireAmount == 0)
                                    {

                                        Oculuscore.CraftingRecipePaused = false;
                                        // An ingredient list that still has entries means the core
                                        // is waiting on items, so the essence powers the core but
                                        // no grimoire is made yet.
                                        if ((!(Oculuscore.IngredientItems == null || Oculuscore.IngredientItems.Count != 0) || Oculuscore.IngredientItems == null))
                                        {

                                            if ((!(Oculuscore.Inventory[0]).Empty))
                                            {
                                                if (((Oculuscore.Inventory[0]).Empty == false) && (Oculuscore.Inventory[0].Itemstack.Class == EnumItemClass.Item) && (Oculuscore.Inventory[0].Itemstack.Item is ItemSpellCipherRM))
                                                {
                                                    string spellID = (((RegistryObject)Oculuscore.Inventory[0].Itemstack.Collectible).LastCodePart(0));
                                                    if (Oculuscore.OutputItemId != null)
                                                    {
                                                        // The provider type never reaches
                                                        // RunOculusCreateSpecificGrimoire. A grimoire paid
                                                        // with dark essence is created the same way as one
                                                        // paid with neutral or light.
                                                        Oculuscore.RunOculusCreateSpecificGrimoire(worldIn, spellID);
                                                        if (playerIn != null)
                                                        {
                                                            if (playerIn is EntityPlayer)
                                                            {
                                                                ApplyPlayerMagicExpGain((EntityPlayer)playerIn, PlayerMagicEXP);
                                                            }
                                                        }

                                                    }
                                                    else if (Oculuscore.OutputBlockId != null)
                                                    {
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // These marks belong to the dark branch. The anything branch
                                    // below marks the same three block entities again only if it
                                    // runs.
                                    BEDevourVoid.MarkDirty();
                                    Oculuscore.MarkDirty();
                                    BEOculusPedestal.MarkDirty();
                                }
                                // This check runs right after the dark check on the same void.
                                // That branch sets PowerStatus to "on" when it pays in full, so
                                // the "anything" branch cannot also fire in the same call.
                                if (Oculuscore.PowerStatus.Equals(enums.EOculusCorePowerStatus.onrequiresessenceanything.ToString()) && (BEDevourVoid.StoredEssenceCurrent > 0))
                                {
                                    // In this block the untyped counter is paid from the void. It
                                    // runs only when the core's status is exactly
                                    // onrequiresessenceanything.
                                    int currentAmount = 0;
                                    int RequireAmount = 0;
                                    // The "anything" requirement is kept in RequiredEssenceAmount,
                                    // separate from the three typed amounts.
                                    if (BEDevourVoid.StoredEssenceCurrent >= Oculuscore.RequiredEssenceAmount)
                                    {

                                        // Example: 15 stored against 12 required leaves 3 in the
                                        // void and sets RequiredEssenceAmount to 0.
                                        currentAmount = BEDevourVoid.StoredEssenceCurrent - Oculuscore.RequiredEssenceAmount;

                                        RequireAmount = 0;
                                        Oculuscore.CraftingRecipePaused = false;
                                        Oculuscore.PowerStatus = enums.EOculusCorePowerStatus.on.ToString();
                                        Oculuscore.RunOculusPortalBlockPlacementRemove(Oculuscore.Api.World, Oculuscore.Pos);
                                        Oculuscore.RunOculusPortalBlockPlacement(Oculuscore.Api.World, Oculuscore.Pos, enums.EOculusCorePowerStatus.on.ToString());
                                        // This counter is separate from RequireEssenceDarkAmount,
                                        // so paying an anything requirement from the void leaves
                                        // any dark remainder as it was.
                                        Oculuscore.RequiredEssenceAmount = RequireAmount;
                                    }
                                    else
                                    {
                                        currentAmount = 0;
                                        // Example: 5 stored against 12 required leaves 7 still
                                        // required and the void empty.
                                        RequireAmount = Oculuscore.RequiredEssenceAmount - BEDevourVoid.StoredEssenceCurrent;
                                        // Like the typed counters, the untyped remainder stays on
                                        // the core between calls and is never reset on a partial
                                        // payment.
                                        Oculuscore.RequiredEssenceAmount = RequireAmount;
                                    }
                                    BEDevourVoid.StoredEssenceCurrent = currentAmount;
                                    this.RunSpellEffectBlockPos(worldIn, posIn, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    this.RunSpellEffectBlockPos(worldIn, BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    this.RunSpellEffectBlockPos(worldIn, Oculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                    if (RequireAmount == 0)
                                    {

                                        Oculuscore.CraftingRecipePaused = false;
                                        if ((!(Oculuscore.IngredientItems == null || Oculuscore.IngredientItems.Count != 0) || Oculuscore.IngredientItems == null))
                                        {

                                            if ((!(Oculuscore.Inventory[0]).Empty))
                                            {
                                                if (((Oculuscore.Inventory[0]).Empty == false) && (Oculuscore.Inventory[0].Itemstack.Class == EnumItemClass.Item) && (Oculuscore.Inventory[0].Itemstack.Item is ItemSpellCipherRM))
                                                {
                                                    string spellID = (((RegistryObject)Oculuscore.Inventory[0].Itemstack.Collectible).LastCodePart(0));
                                                    if (Oculuscore.OutputItemId != null)
                                                    {
                                                        // The spell id again comes only from the cipher in
                                                        // slot 0. Which counter was paid has no effect on
                                                        // the grimoire chosen.
                                                        Oculuscore.RunOculusCreateSpecificGrimoire(worldIn, spellID);
                                                        if (playerIn != null)
                                                        {
                                                            if (playerIn is EntityPlayer)
                                                            {
                                                                ApplyPlayerMagicExpGain((EntityPlayer)playerIn, PlayerMagicEXP);
                                                            }
                                                        }

                                                    }
                                                    else if (Oculuscore.OutputBlockId != null)
                                                    {
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    BEDevourVoid.MarkDirty();
                                    Oculuscore.MarkDirty();
                                    BEOculusPedestal.MarkDirty();
                                }


                            }


                            // Unlike the other three providers, a nexus also carries a
                            // CurrentLinkedEssenceProvider string, and each nexus check compares
                            // it with an enum member name.
                            BlockEntityStationEssenceNexusRM BEEssenceNexus = worldIn.BlockAccessor.GetBlockEntity(Oculuscore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;


                            // The four nexus checks are separate ifs. Each paying branch either
                            // sets on or keeps its own distinct status, so at most one of them
                            // pays per call. Because of the && short-circuit, the link string is
                            // read only after the status matches, and it must be non-null at that
                            // point.
                            if (BEEssenceNexus != null)
                            {
                                // The nexus pays only when its linked provider type matches the
                                // essence the core asks for. A nexus linked to light never pays a
                                // neutral requirement, even if it holds essence.
                                if (Oculuscore.PowerStatus.Equals(enums.EOculusCorePowerStatus.onrequiresessenceneutral.ToString()) && (BEEssenceNexus.CurrentLinkedEssenceProvider.Equals(enums.ELinkedEssenceProvider.neutral.ToString()))) 
                                {
                                    // Here the stock test is nested inside the status test instead
                                    // of being joined to it. A nexus holding 0 is therefore
                                    // neither charged nor marked dirty, and the core is left
                                    // unchanged.
                                    if (BEEssenceNexus.StoredEssenceCurrent > 0)
                                    {
                                        // In the nexus branches currentAmount is never written to
                                        // the nexus. It is used only to work out the spent amount
                                        // passed on below.
                                        int currentAmount = 0;
                                        int RequireAmount = 0;
                                        if (BEEssenceNexus.StoredEssenceCurrent >= Oculuscore.RequireEssenceNeutralAmount)
                                        {

                                            // Example: 14 stored against 10 required gives
                                            // currentAmount 4, and 10 is passed on as spent.
                                            currentAmount = BEEssenceNexus.StoredEssenceCurrent - Oculuscore.RequireEssenceNeutralAmount;

                                            RequireAmount = 0;
                                            Oculuscore.CraftingRecipePaused = false;
                                            // The status switches to on here, which keeps the
                                            // light, dark and anything nexus checks below from
                                            // matching in this same call.
                                            Oculuscore.PowerStatus = enums.EOculusCorePowerStatus.on.ToString();
                                            Oculuscore.RunOculusPortalBlockPlacementRemove(Oculuscore.Api.World, Oculuscore.Pos);
                                            Oculuscore.RunOculusPortalBlockPlacement(Oculuscore.Api.World, Oculuscore.Pos, enums.EOculusCorePowerStatus.on.ToString());
                                            // As in the obelisk branch, the nexus branches write
                                            // the remainder back into the typed requirement, so the
                                            // next call continues from what is left.
                                            Oculuscore.RequireEssenceNeutralAmount = RequireAmount;
                                        }
                                        else
                                        {
                                            currentAmount = 0;
                                            // Example: needing 10 with 4 stored gives
                                            // RequireAmount 6, and stored is treated as fully
                                            // spent.
                                            RequireAmount = Oculuscore.RequireEssenceNeutralAmount - BEEssenceNexus.StoredEssenceCurrent;
                                            Oculuscore.RequireEssenceNeutralAmount = RequireAmount;
                                        }
                                        // The nexus is charged the amount actually spent: the
                                        // neutral requirement on a full payment, or everything
                                        // it held on a shortfall.
                                        BEEssenceNexus.UpdateStoredEssenceOnItemLacrima(BEEssenceNexus.StoredEssenceCurrent - currentAmount);
                                        // The nexus store is not assigned in this method. The
                                        // spent amount goes to UpdateStoredEssenceOnItemLacrima,
                                        // and that argument was computed from the store before any
                                        // change was made here.
                                        this.RunSpellEffectBlockPos(worldIn, posIn, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        this.RunSpellEffectBlockPos(worldIn, BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        this.RunSpellEffectBlockPos(worldIn, Oculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        if (RequireAmount == 0)
                                        {

                                            Oculuscore.CraftingRecipePaused = false;
                                            if ((!(Oculuscore.IngredientItems == null || Oculuscore.IngredientItems.Count != 0) || Oculuscore.IngredientItems == null))
                                            {

                                                if ((!(Oculuscore.Inventory[0]).Empty))
                                                {
                                                    if (((Oculuscore.Inventory[0]).Empty == false) && (Oculuscore.Inventory[0].Itemstack.Class == EnumItemClass.Item) && (Oculuscore.Inventory[0].Itemstack.Item is ItemSpellCipherRM))
                                                    {
                                                        string spellID = (((RegistryObject)Oculuscore.Inventory[0].Itemstack.Collectible).LastCodePart(0));
                                                        if (Oculuscore.OutputItemId != null)
                                                        {
                                                            // A grimoire paid through the nexus is made the same
                                                            // way as one paid by a direct provider, with only
                                                            // the cipher's spell id passed on.
                                                            Oculuscore.RunOculusCreateSpecificGrimoire(worldIn, spellID);
                                                            if (playerIn != null)
                                                            {
                                                                if (playerIn is EntityPlayer)
                                                                {
                                                                    ApplyPlayerMagicExpGain((EntityPlayer)playerIn, PlayerMagicEXP);
                                                                }
                                                            }

                                                        }
                                                        else if (Oculuscore.OutputBlockId != null)
                                                        {
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        // These marks sit inside the stock test, so they run after
                                        // a full or partial payment but not when the nexus is
                                        // empty.
                                        BEEssenceNexus.MarkDirty();
                                        Oculuscore.MarkDirty();
                                        BEOculusPedestal.MarkDirty();
                                    }


                                }

                                // Light through the nexus needs both the light status and a nexus
                                // linked to light. A nexus linked to dark or neutral is skipped
                                // even while it holds essence.
                                if (Oculuscore.PowerStatus.Equals(enums.EOculusCorePowerStatus.onrequiresessencelight.ToString()) && (BEEssenceNexus.CurrentLinkedEssenceProvider.Equals(enums.ELinkedEssenceProvider.light.ToString())))
                                {
                                    if (BEEssenceNexus.StoredEssenceCurrent > 0)
                                    {
                                        int currentAmount = 0;
                                        int RequireAmount = 0;
                                        // Light via the nexus: a full payment powers the core, and
                                        // a shortfall carries over in RequireEssenceLightAmount.
                                        if (BEEssenceNexus.StoredEssenceCurrent >= Oculuscore.RequireEssenceLightAmount)
                                        {

                                            // Example: 9 stored against 5 required gives
                                            // currentAmount 4, passes 5 as spent, and sets the
                                            // light requirement to 0.
                                            currentAmount = BEEssenceNexus.StoredEssenceCurrent - Oculuscore.RequireEssenceLightAmount;

                                            RequireAmount = 0;
                                            Oculuscore.CraftingRecipePaused = false;
                                            Oculuscore.PowerStatus = enums.EOculusCorePowerStatus.on.ToString();
                                            Oculuscore.RunOculusPortalBlockPlacementRemove(Oculuscore.Api.World, Oculuscore.Pos);
                                            Oculuscore.RunOculusPortalBlockPlacement(Oculuscore.Api.World, Oculuscore.Pos, enums.EOculusCorePowerStatus.on.ToString());
                                            Oculuscore.RequireEssenceLightAmount = RequireAmount;
                                        }
                                        else
                                        {
                                            // Example: 2 stored against 5 required leaves 3 light
                                            // required and passes 2 as spent.
                                            currentAmount = 0;
                                            RequireAmount = Oculuscore.RequireEssenceLightAmount - BEEssenceNexus.StoredEssenceCurrent;
                                            Oculuscore.RequireEssenceLightAmount = RequireAmount;
                                        }
                                        // Same as the neutral case: the nexus is charged the
                                        // light essence actually spent.
                                        BEEssenceNexus.UpdateStoredEssenceOnItemLacrima(BEEssenceNexus.StoredEssenceCurrent - currentAmount);
                                        // As in the neutral nexus branch, effects play after the
                                        // nexus update, on full and partial payments alike.
                                        this.RunSpellEffectBlockPos(worldIn, posIn, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        this.RunSpellEffectBlockPos(worldIn, BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        this.RunSpellEffectBlockPos(worldIn, Oculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        if (RequireAmount == 0)
                                        {

                                            Oculuscore.CraftingRecipePaused = false;
                                            if ((!(Oculuscore.IngredientItems == null || Oculuscore.IngredientItems.Count != 0) || Oculuscore.IngredientItems == null))
                                            {

                                                if ((!(Oculuscore.Inventory[0]).Empty))
                                                {
                                                    if (((Oculuscore.Inventory[0]).Empty == false) && (Oculuscore.Inventory[0].Itemstack.Class == EnumItemClass.Item) && (Oculuscore.Inventory[0].Itemstack.Item is ItemSpellCipherRM))
                                                    {
                                                        string spellID = (((RegistryObject)Oculuscore.Inventory[0].Itemstack.Collectible).LastCodePart(0));
                                                        if (Oculuscore.OutputItemId != null)
                                                        {
                                                            Oculuscore.RunOculusCreateSpecificGrimoire(worldIn, spellID);
                                                            if (playerIn != null)
                                                            {
                                                                if (playerIn is EntityPlayer)
                                                                {
                                                                    ApplyPlayerMagicExpGain((EntityPlayer)playerIn, PlayerMagicEXP);
                                                                }
                                                            }

                                                        }
                                                        else if (Oculuscore.OutputBlockId != null)
                                                        {
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // The light branch is marked dirty only after a payment,
                                        // so a status or link mismatch leaves all three block
                                        // entities unmarked.
                                        BEEssenceNexus.MarkDirty();
                                        Oculuscore.MarkDirty();
                                        BEOculusPedestal.MarkDirty();
                                    }


                                }

                                // The dark check runs after the light one on the same nexus. A
                                // light payment either sets on or leaves the light status, and
                                // neither matches dark.
                                if (Oculuscore.PowerStatus.Equals(enums.EOculusCorePowerStatus.onrequiresessencedark.ToString()) && (BEEssenceNexus.CurrentLinkedEssenceProvider.Equals(enums.ELinkedEssenceProvider.dark.ToString())))
                                {
                                    if (BEEssenceNexus.StoredEssenceCurrent > 0)
                                    {
                                        int currentAmount = 0;
                                        int RequireAmount = 0;
                                        // Dark via the nexus: a full payment powers the core, and
                                        // a shortfall carries over in RequireEssenceDarkAmount.
                                        if (BEEssenceNexus.StoredEssenceCurrent >= Oculuscore.RequireEssenceDarkAmount)
                                        {

                                            // Example: 6 stored against 6 required counts as a
                                            // full payment. currentAmount is 0, 6 is passed as
                                            // spent, and the core switches on.
                                            currentAmount = BEEssenceNexus.StoredEssenceCurrent - Oculuscore.RequireEssenceDarkAmount;

                                            RequireAmount = 0;
                                            Oculuscore.CraftingRecipePaused = false;
                                            Oculuscore.PowerStatus = enums.EOculusCorePowerStatus.on.ToString();
                                            Oculuscore.RunOculusPortalBlockPlacementRemove(Oculuscore.Api.World, Oculuscore.Pos);
                                            Oculuscore.RunOculusPortalBlockPlacement(Oculuscore.Api.World, Oculuscore.Pos, enums.EOculusCorePowerStatus.on.ToString());
                                            Oculuscore.RequireEssenceDarkAmount = RequireAmount;
                                        }
                                        else
                                        {
                                            // Example: 1 stored against 4 required leaves 3 dark
                                            // required and passes 1 as spent.
                                            currentAmount = 0;
                                            RequireAmount = Oculuscore.RequireEssenceDarkAmount - BEEssenceNexus.StoredEssenceCurrent;
                                            Oculuscore.RequireEssenceDarkAmount = RequireAmount;
                                        }
                                        // Same as the neutral case: the nexus is charged the
                                        // dark essence actually spent.
                                        BEEssenceNexus.UpdateStoredEssenceOnItemLacrima(BEEssenceNexus.StoredEssenceCurrent - currentAmount);
                                        this.RunSpellEffectBlockPos(worldIn, posIn, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        this.RunSpellEffectBlockPos(worldIn, BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        this.RunSpellEffectBlockPos(worldIn, Oculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        if (RequireAmount == 0)
                                        {

                                            Oculuscore.CraftingRecipePaused = false;
                                            if ((!(Oculuscore.IngredientItems == null || Oculuscore.IngredientItems.Count != 0) || Oculuscore.IngredientItems == null))
                                            {

                                                if ((!(Oculuscore.Inventory[0]).Empty))
                                                {
                                                    if (((Oculuscore.Inventory[0]).Empty == false) && (Oculuscore.Inventory[0].Itemstack.Class == EnumItemClass.Item) && (Oculuscore.Inventory[0].Itemstack.Item is ItemSpellCipherRM))
                                                    {
                                                        string spellID = (((RegistryObject)Oculuscore.Inventory[0].Itemstack.Collectible).LastCodePart(0));
                                                        if (Oculuscore.OutputItemId != null)
                                                        {
                                                            // The output id check and the experience step match
                                                            // the other branches, so a dark-paid craft earns the
                                                            // same single point.
                                                            Oculuscore.RunOculusCreateSpecificGrimoire(worldIn, spellID);
                                                            if (playerIn != null)
                                                            {
                                                                if (playerIn is EntityPlayer)
                                                                {
                                                                    ApplyPlayerMagicExpGain((EntityPlayer)playerIn, PlayerMagicEXP);
                                                                }
                                                            }
                                                        }
                                                        else if (Oculuscore.OutputBlockId != null)
                                                        {
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        BEEssenceNexus.MarkDirty();
                                        Oculuscore.MarkDirty();
                                        BEOculusPedestal.MarkDirty();
                                    }


                                }
                                // "Anything" accepts a nexus linked to neutral, light or dark. Any
                                // other link value skips payment.
                                if (Oculuscore.PowerStatus.Equals(enums.EOculusCorePowerStatus.onrequiresessenceanything.ToString()) && (BEEssenceNexus.CurrentLinkedEssenceProvider.Equals(enums.ELinkedEssenceProvider.neutral.ToString()) || BEEssenceNexus.CurrentLinkedEssenceProvider.Equals(enums.ELinkedEssenceProvider.light.ToString()) || BEEssenceNexus.CurrentLinkedEssenceProvider.Equals(enums.ELinkedEssenceProvider.dark.ToString()))) 
                                {
                                    if (BEEssenceNexus.StoredEssenceCurrent > 0)
                                    {
                                        // As in the void's anything branch, these locals cover
                                        // only the untyped RequiredEssenceAmount, never the three
                                        // typed counters.
                                        int currentAmount = 0;
                                        int RequireAmount = 0;
                                        // Example: 20 stored against 8 required leaves 12, and the
                                        // core switches on.
                                        if (BEEssenceNexus.StoredEssenceCurrent >= Oculuscore.RequiredEssenceAmount)
                                        {

                                            currentAmount = BEEssenceNexus.StoredEssenceCurrent - Oculuscore.RequiredEssenceAmount;

                                            RequireAmount = 0;
                                            Oculuscore.CraftingRecipePaused = false;
                                            Oculuscore.PowerStatus = enums.EOculusCorePowerStatus.on.ToString();
                                            Oculuscore.RunOculusPortalBlockPlacementRemove(Oculuscore.Api.World, Oculuscore.Pos);
                                            Oculuscore.RunOculusPortalBlockPlacement(Oculuscore.Api.World, Oculuscore.Pos, enums.EOculusCorePowerStatus.on.ToString());
                                            Oculuscore.RequiredEssenceAmount = RequireAmount;
                                        }
                                        else
                                        {
                                            // Example: 3 stored against 9 required leaves
                                            // RequiredEssenceAmount at 6 and passes 3 as spent.
                                            currentAmount = 0;
                                            RequireAmount = Oculuscore.RequiredEssenceAmount - BEEssenceNexus.StoredEssenceCurrent;
                                            Oculuscore.RequiredEssenceAmount = RequireAmount;
                                        }
                                        // As in the three typed nexus branches, the amount spent
                                        // is passed on. With 10 stored and 4 required that value
                                        // is 4, and with a shortfall it is all that was stored.
                                        BEEssenceNexus.UpdateStoredEssenceOnItemLacrima(BEEssenceNexus.StoredEssenceCurrent - currentAmount);
                                        this.RunSpellEffectBlockPos(worldIn, posIn, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        this.RunSpellEffectBlockPos(worldIn, BEOculusPedestal.ConnectedOculusCorePos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        this.RunSpellEffectBlockPos(worldIn, Oculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3.0f, enums.EParticleSpellEffects.transmutation.ToString());
                                        if (RequireAmount == 0)
                                        {

                                            Oculuscore.CraftingRecipePaused = false;
                                            if ((!(Oculuscore.IngredientItems == null || Oculuscore.IngredientItems.Count != 0) || Oculuscore.IngredientItems == null))
                                            {

                                                if ((!(Oculuscore.Inventory[0]).Empty))
                                                {
                                                    if (((Oculuscore.Inventory[0]).Empty == false) && (Oculuscore.Inventory[0].Itemstack.Class == EnumItemClass.Item) && (Oculuscore.Inventory[0].Itemstack.Item is ItemSpellCipherRM))
                                                    {
                                                        string spellID = (((RegistryObject)Oculuscore.Inventory[0].Itemstack.Collectible).LastCodePart(0));
                                                        if (Oculuscore.OutputItemId != null)
                                                        {
                                                            // This is the last place a grimoire can be made.
                                                            // Every path to it needs a cleared requirement, no
                                                            // outstanding ingredients, a cipher in slot 0 and an
                                                            // item output id.
                                                            Oculuscore.RunOculusCreateSpecificGrimoire(worldIn, spellID);
                                                            if (playerIn != null)
                                                            {
                                                                if (playerIn is EntityPlayer)
                                                                {
                                                                    ApplyPlayerMagicExpGain((EntityPlayer)playerIn, PlayerMagicEXP);
                                                                }
                                                            }

                                                        }
                                                        else if (Oculuscore.OutputBlockId != null)
                                                        {
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        // This is the last payment path. When no branch matches,
                                        // the method returns with no change, no effects and no
                                        // dirty marks.
                                        BEEssenceNexus.MarkDirty();
                                        Oculuscore.MarkDirty();
                                        BEOculusPedestal.MarkDirty();
                                    }


                                }
                            }

                        }

                    }

                }
            }

        }

        #endregion oculus


    }

}
