/*
 * Moves the casting player's respawn point to where they stand, with a use count taken from Stats.
 * While the cast is held, OnCastStep traces to a selected block within Range and draws a preview
 * sphere there. OnCastStop rebuilds the particlesHeld settings and, on the client, plays a sound
 * and a particle puff at the player. It then writes the spawn point on the server, sends a
 * spell-effect packet, shows a message, draws a completion sphere at the targeted block if there
 * is one, and spends mana. The spawn point is set whether or not a block is targeted.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class BindAffinity1 : SpellBase
    {
        /// <summary>
        /// Particle settings created anew in OnCastStop and then adjusted by SpawnParticles;
        /// SpawnParticles relies on OnCastStop having set this first.
        /// </summary>
        public SimpleParticleProperties particlesHeld;

        /// <summary>
        /// Fixed tier, essence and school, with cost, cast time, Stats and Range read from the
        /// spell config; the sound path uses the lowercased school name.
        /// </summary>
        public BindAffinity1() : base(ESpellNames.bindaffinity1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.BINDAFFINITY1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BINDAFFINITY1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.BINDAFFINITY1_BASE_STATS;
            Range = DravoLor.configSpell.BINDAFFINITY1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //===========================================
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Draws the block preview sphere on each step and returns false on every path.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer;
                entityplayer = (EntityPlayer)byEntity;
                // The trace runs twice, once to test for a hit and once to take the position.
                if (RayTraceDestinationSelectedBlockPosition(entityplayer, Range) != null)
                {
                    Vec3d raytracedestination = RayTraceDestinationSelectedBlockPosition(entityplayer, Range).ToVec3d();

                    //run particle expanding sphere
                    int addparticles = 20;
                    int particlesquantity = 250;
                    int particlesr = 180;
                    int particlesg = 220;
                    TrySpawnParticlesBlockPosSelectionSphere(entityplayer, 10, false, raytracedestination.AsBlockPos, addparticles, particlesquantity, particlesr, particlesg, 115, 15, 15, 35, 0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                // Rebuilt on every cast, so adjustments from an earlier cast's SpawnParticles call
                // do not carry over.
                particlesHeld = new SimpleParticleProperties(1f, 1f, ColorUtil.ToRgba(50, 220, 220, 220), new Vec3d(), new Vec3d(), new Vec3f(-0.1f, -0.1f, -0.1f), new Vec3f(0.1f, 0.1f, 0.1f), 1.5f, 0f, 0.5f, 0.75f, EnumParticleModel.Cube);
                particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6F);
                particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);
                particlesHeld.addLifeLength = 0.5f;
                particlesHeld.RandomVelocityChange = true;

                // Client only: portal sound plus a particle puff at the player's position.
                if (byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(new AssetLocation("sounds/effect/portal.ogg"), byEntity, null, false, 32f, 1f);

                    particlesHeld.MinSize = 0.25f;
                    particlesHeld.MaxSize = 0.5f;
                    particlesHeld.MinQuantity = 300f;
                    Vec3d pos = entityplayer.Pos.XYZ;
                    // final is true, so SpawnParticles never skips this call.
                    SpawnParticles(byEntity.World, pos, true);
                }

                if (byEntity.World.Side == EnumAppSide.Server && byEntity is EntityPlayer)
                {
                    // The server player is looked up by UID so its spawn position can be written.
                    IServerPlayer player = (byEntity as EntityPlayer).World.PlayerByUid((byEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                    // Stats is truncated, so a Stats of 3.9 gives 3 remaining uses.
                    int newUses = (int)Stats;

                    // The caster's integer block coordinates plus the current yaw and pitch become
                    // the new spawn.
                    player.SetSpawnPosition(new PlayerSpawnPos
                    {
                        x = byEntity.Pos.XYZInt.X,
                        y = byEntity.Pos.XYZInt.Y,
                        z = byEntity.Pos.XYZInt.Z,
                        yaw = byEntity.Pos.Yaw,
                        pitch = byEntity.Pos.Pitch,
                        RemainingUses = newUses
                    });
                }

                // Sent on whichever side runs this code, with no side check.
                RMHelpers.SendPacketSpellEffectEntityPos(byEntity.World, byEntity.Pos, byEntity.EntityId, 3f, ESpellNames.bindaffinity1.ToString(), entityplayer.PlayerUID);

                PlayerMessageGeneric(byEntity as EntityPlayer, "msg-world-startspelleffect-bindaffinity1");

                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f, 1f);
                }

                //run particle expanding sphere
                if (RayTraceDestinationSelectedBlockPosition(entityplayer, Range) != null)
                {
                    Vec3d raytracedestination = RayTraceDestinationSelectedBlockPosition(entityplayer, Range).ToVec3d();

                    //run particle expanding sphere
                    int addparticles = 20;
                    int particlesquantity = 250;
                    int particlesr = 180;
                    int particlesg = 220;
                    // The completion sphere appears only when a block is targeted; the spawn point
                    // above is set either way.
                    TrySpawnParticlesBlockPosCompletionSphere(entityplayer, 100, true, raytracedestination, addparticles, particlesquantity, particlesr, particlesg, 155, 25, 155, 35, 0.75f);
                }

                // Mana is spent on every player cast, with or without a target.
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for any cancel reason.
            return true;
        }

        private void SpawnParticles(IWorldAccessor world, Vec3d pos, bool final)
        {
            // Non-final calls spawn only when the roll is above 0.8, about one call in five; final
            // calls always spawn.
            if (!final && world.Rand.NextDouble() <= 0.8)
                return;

            // Hue ranges 110..124 and the value named sat 100..149, since Random.Next excludes its
            // upper bound.
            int hue = 110 + world.Rand.Next(15);
            int sat = 100 + world.Rand.Next(50);

            particlesHeld.MinPos = pos;
            particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, 180, sat));
            particlesHeld.MinSize = 0.2f;
            particlesHeld.ParticleModel = EnumParticleModel.Quad;
            particlesHeld.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150f);

            // This second colour, with alpha 150, replaces the one set above and is the one the
            // spawn uses.
            particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, 180, sat, 150));

            world.SpawnParticles(particlesHeld);
        }

    }
}
