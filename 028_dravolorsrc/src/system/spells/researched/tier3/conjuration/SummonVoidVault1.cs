/*
 * Places a block at the spot the caster is aiming at, as a tier 3 dark conjuration spell, but only
 * if that spot is air. The constructor reads its cost, cast time, duration, stats and range from
 * the spell config. While the cast is held, each step traces the aim again and draws grey
 * particles on the target block. When the cast stops, the server plays the success sound, checks
 * that the traced block has id 0, places the vault block there and charges mana. If the target is
 * not empty, it sends a failure message instead.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    public class SummonVoidVault1 : SpellBase
    {
        public SummonVoidVault1() : base(ESpellNames.summonvoidvault1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.conjuration.ToString();
            Element = EnumMagicElement.none.ToString();

            ManaCost = DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_MANACOST; 
            CastTime = DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_CASTTIME; 
            Duration = DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_DURATION; 

            Stats = DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_STATS; 

            Range = DravoLor.configSpell.SUMMONVOIDVAULT1_BASE_RANGE;

            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            // The school string is lower-cased into the sound path, so a school of "conjuration"
            // gives "dravolor:sounds/effects/castcomplete-conjuration.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Does nothing unless the caster is a player who hits a block within Range. Returning
        /// false tells the caller to keep the cast going.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
          
            if (byEntity is EntityPlayer eplayer)
            {           
               if(RayTraceDestinationSelectedBlockPosition(eplayer, Range) != null)
                {
                    // The block position is traced a second time and turned into a Vec3d here,
                    // then turned back into a BlockPos through AsBlockPos in the particle call
                    // below.
                    Vec3d particlePosition = RayTraceDestinationSelectedBlockPosition(eplayer, Range).ToVec3d();
                    int particleColorR = 120;
                    int particleColorG = 120;
                    int particleColorB = 120;
                    int particleColorA = 220;
                        
                    // The target block position and the fixed grey colour values (120/120/120 at
                    // alpha 220, then 155/155/155 at 35) go to the shared particle helper.
                    TrySpawnParticlesBlockPosSelectionSphere(eplayer,10,false, particlePosition.AsBlockPos, particleColorR, particleColorG, particleColorB, particleColorA, 155, 155, 155, 35, 0.75f);
                }                       
            }

            return false; // continue
        }


        /// <summary>
        /// Does its work only for player casters, and only the server side changes the world or
        /// charges mana.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
        

            if (byEntity is EntityPlayer eplayer)
            {           
                // This is null when the ray finds no block within Range.
                BlockPos summonPosition = RayTraceDestinationSelectedBlockPosition(eplayer, Range);// spellhelper ray trace and summon here

                // sound for confirming spell success
    
                if (eplayer.World.Side.IsServer()) eplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, eplayer.Pos.X, eplayer.Pos.Y, eplayer.Pos.Z, null, 1f, 16, .5f); // for final sound for now to know spell cast success


                // here spell effect elsewise

                BlockPos sourceblock = summonPosition;
                // The null check keeps GetBlock from being called with a null position. A missing
                // target leaves the block null, and the server then takes the failure branch
                // below.
                Block getsourceblock = summonPosition == null ? null : eplayer.World.BlockAccessor.GetBlock(summonPosition);
 
                if (eplayer.World.Side.IsServer()) // Server logic
                {

                    // Block id 0 is air in Vintage Story, so any solid or occupied target is
                    // turned away.
                    if ((getsourceblock != null) && (getsourceblock.Id == 0))
                    {
                        this.PlayerMessageGeneric(eplayer, "msg-world-startspelleffect-summonvoidvault1");

                        // The vault block is looked up by its asset code. The lookup gives null
                        // when that code is not registered.
                        Block theblockaftersummon = eplayer.World.GetBlock(new AssetLocation("dravolor:spellsummonvoidvault-unstable"));
                        // Id is an int, so comparing it with null through ?. only checks that the
                        // block lookup returned something.
                        if (theblockaftersummon?.Id != null) // result null if not found so no exception can occur
                        {
                            // After setting the block, the block and its block entity at the same
                            // position are marked dirty so the change is sent out to clients.
                            eplayer.World.BlockAccessor.SetBlock(theblockaftersummon.Id, new BlockPos(sourceblock.X, sourceblock.Y, sourceblock.Z));
                            eplayer.World.BlockAccessor.MarkBlockDirty(new BlockPos(sourceblock.X, sourceblock.Y, sourceblock.Z));
                            eplayer.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(sourceblock.X, sourceblock.Y, sourceblock.Z));
                        }

                        // Mana is charged whenever the target was air, even if the block lookup
                        // above returned null.
                        ConsumeManaForSpell(eplayer, Id, isspellscrollIn);   // only consume mana after success
                    }
                    else // if target block position not empty
                    {                
                        // The suffix is passed to the shared failure-message helper, which builds
                        // the full message key.
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetlocationisntempty");        
                    }

                }

            }
        }


        /// <summary>
        /// Returning true lets the cast be cancelled at any time without any cleanup.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }



        /// <summary>
        /// Builds a new EntityPos one block above the entity, pushed out horizontally along yaw
        /// plus a half turn. The sine goes to X and the cosine to Z. For example, yaw 0 and offset
        /// 2 give cos(π/2)=0 and sin(π/2)=1, so the result is X+2, Y+1, Z+0, with the entity's own
        /// yaw, pitch and roll.
        /// </summary>
        public EntityPos HorizontalAheadCopy(Entity entity, double offset)
        {
            float xoff = GameMath.Cos(entity.Pos.Yaw + GameMath.PIHALF);
            float zoff = GameMath.Sin(entity.Pos.Yaw + GameMath.PIHALF);

            return new EntityPos(
                entity.Pos.X + zoff * offset, entity.Pos.Y + 1.0, entity.Pos.Z + xoff * offset,
                entity.Pos.Yaw,
                entity.Pos.Pitch,
                entity.Pos.Roll
            );
        }


    }
}
