/*
 * Sets up a mod system for both client and server: Start fetches the rift system and creates
 * spellcasting modifiers, the weather system is fetched only on the server, and the particle
 * system is built only on the client. Two server-only pattern checks read blocks around a centre
 * and report whether a ritual layout is complete. Both need lit torches or large lanterns on the
 * four orthogonal neighbours and rune blocks along each axis. The decay check adds runes near the
 * corners and hay on the diagonals, so every layout it accepts also passes the world essence
 * check.
 */
using System;
using dravolor.src.common.block;
using dravolor.src.common.particle;
using dravolor.src.system.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {
        /// <summary>
        /// Shared API handle stored in Start and available on both sides.
        /// </summary>
        private ICoreAPI api;
        /// <summary>
        /// Client API handle, set only in StartClientSide, so it stays null in the server-side
        /// instance.
        /// </summary>
        private ICoreClientAPI capi;
        /// <summary>
        /// Server API handle, set only in StartServerSide, so it stays null in the client-side
        /// instance.
        /// </summary>
        private ICoreServerAPI sapi;
        
        /// <summary>
        /// Fetched from the mod loader in Start on both sides.
        /// </summary>
        protected ModSystemRifts RiftSys;
        /// <summary>
        /// Created in Start, so it exists in both the client and the server instance.
        /// </summary>
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;
        /// <summary>
        /// Built only in StartClientSide, so it is null in the server-side instance.
        /// </summary>
        public ParticleSystemRM ParticlesRM;
        
        /// <summary>
        /// Fetched in Start only when the world side is server, so it is null in the client-side
        /// instance.
        /// </summary>
        protected WeatherSystemServer wsysServer;
        /// <summary>
        /// Sets both blast radii to 5.0 before any start method runs. The setters let other code
        /// change them later.
        /// </summary>
        public ModSystemWorldMagic()
        {
            this.BlastRadiusDamageBlock = 5.0;
            this.BlastRadiusDamageEntity = 5.0;
        }
        /// <summary>
        /// Returning true loads this system on both client and server, which the side-specific
        /// start methods below rely on.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide forSide)
        {
            return true;
        }
        
        /// <summary>
        /// Both radii start at 5.0 from the constructor. They are plain auto-properties with no
        /// range checks, so any value a caller sets is kept as is.
        /// </summary>
        public double BlastRadiusDamageBlock { get; set; }
        public double BlastRadiusDamageEntity { get; set; }

        /// <summary>
        /// Runs before the side-specific start methods on each side, so RiftSys and
        /// SpellcastingModifiersRM already exist when those methods run.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            this.api = api;
            RiftSys = this.api.ModLoader.GetModSystem<ModSystemRifts>();
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
            // Only the server instance fetches WeatherSystemServer. The cast to ICoreServerAPI is
            // made only inside this branch, where the side check guarantees the API is the server
            // one.
            if (api.World.Side.IsServer())
            {
                wsysServer = (api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>();
            }
        }
        /// <summary>
        /// Client-only setup. ParticlesRM is created here rather than in Start, so only the client
        /// instance has it.
        /// </summary>
        public override void StartClientSide(ICoreClientAPI api) 
        {
            base.StartClientSide(api);
            this.capi = api;
            // InitEntityParticles is called right after construction, so the particle system is
            // initialised before anything else on the client uses ParticlesRM.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        
        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            // Stores the server API handle; no other server setup happens here beyond what Start
            // already did.
            this.sapi = api;
        }
        
        /// <summary>
        /// Returns true only when all three parts of the decay layout are present at the same Y as
        /// posIn: 24 rune blocks, a lit torch or large lantern on each of the four orthogonal
        /// neighbours, and hay on the four diagonals two blocks out. On the client or with a null
        /// posIn, every flag stays false and the result is false.
        /// </summary>
        public bool RunPatternCheckForRitualOfDecay(IWorldAccessor worldIn, BlockPos posIn)
        {
            // Each flag starts false and is only ever set to true, so a failed test leaves it
            // false.
            var NS_Magic = false;
            var EW_Magic = false;
            var Haystack = false;
            // The layout is read only on the server. A client call returns false without touching
            // the world.
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // Hay cells sit on the diagonals at (±2, 0, ±2). AddCopy returns a new
                    // position, so posIn itself is not moved.
                    var PosHaystackRitualS5 = posIn.AddCopy(2, 0, 2);
                    var PosHaystackRitualS6 = posIn.AddCopy(-2, 0, 2);
                    var PosHaystackRitualS7 = posIn.AddCopy(2, 0, -2);
                    var PosHaystackRitualS8 = posIn.AddCopy(-2, 0, -2);
                    // Torch cells are the four orthogonal neighbours, one block from the centre.
                    var PosLitTorchRitualS3 = posIn.AddCopy(0, 0, 1);
                    var PosLitTorchRitualS4 = posIn.AddCopy(0, 0, -1);
                    var PosLitTorchRitualW6 = posIn.AddCopy(1, 0, 0);
                    var PosLitTorchRitualW7 = posIn.AddCopy(-1, 0, 0);

                    // The rune cells form 24 offsets in X and Z: (±1, ±2), (±1, ±3), (±2, ±1),
                    // (±3, ±1), (±2, ±3) and (±3, ±2). For example, the S6 cell at (1, 0, 3) lies
                    // three blocks along +Z and one along +X.
                    var PosAshesRitualOfDecayS5 = posIn.AddCopy(1, 0, 2);
                    var PosAshesRitualOfDecayS6 = posIn.AddCopy(1, 0, 3);
                    var PosAshesRitualOfDecayS7 = posIn.AddCopy(-1, 0, 2);
                    var PosAshesRitualOfDecayS8 = posIn.AddCopy(-1, 0, 3);

                    var PosAshesRitualOfDecayS1 = posIn.AddCopy(1, 0, -2);
                    var PosAshesRitualOfDecayS2 = posIn.AddCopy(1, 0, -3);
                    var PosAshesRitualOfDecayS3 = posIn.AddCopy(-1, 0, -2);
                    var PosAshesRitualOfDecayS4 = posIn.AddCopy(-1, 0, -3);

                    var PosAshesRitualOfDecayW5 = posIn.AddCopy(-2, 0, 1);
                    var PosAshesRitualOfDecayW8 = posIn.AddCopy(-3, 0, 1);

                    var PosAshesRitualOfDecayW3 = posIn.AddCopy(-2, 0, -1);
                    var PosAshesRitualOfDecayW4 = posIn.AddCopy(-3, 0, -1);

                    var PosAshesRitualOfDecayW1 = posIn.AddCopy(2, 0, 1);
                    var PosAshesRitualOfDecayW2 = posIn.AddCopy(3, 0, 1);

                    var PosAshesRitualOfDecayW7 = posIn.AddCopy(2, 0, -1);
                    var PosAshesRitualOfDecayW6 = posIn.AddCopy(3, 0, -1);

                    // These eight cells, at (±2, ±3) and (±3, ±2), are the runes that the world
                    // essence check does not test.
                    var PosAshesRitualOfDecayS1R = posIn.AddCopy(2, 0, 3);
                    var PosAshesRitualOfDecayS2R = posIn.AddCopy(2, 0, -3);
                    var PosAshesRitualOfDecayS3R = posIn.AddCopy(-2, 0, 3);
                    var PosAshesRitualOfDecayS4R = posIn.AddCopy(-2, 0, -3);

                    var PosAshesRitualOfDecayW1R = posIn.AddCopy(3, 0, 2);
                    var PosAshesRitualOfDecayW2R = posIn.AddCopy(3, 0, -2);
                    var PosAshesRitualOfDecayW3R = posIn.AddCopy(-3, 0, 2);
                    var PosAshesRitualOfDecayW4R = posIn.AddCopy(-3, 0, -2);

                    // The rune test passes only if every cell holds a BlockMagicRuneRM or a
                    // subclass of it. The && chain stops at the first cell that fails, so later
                    // cells are not read.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS5.X,
                        PosAshesRitualOfDecayS5.Y, PosAshesRitualOfDecayS5.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS6.X,
                               PosAshesRitualOfDecayS6.Y, PosAshesRitualOfDecayS6.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS7.X,
                               PosAshesRitualOfDecayS7.Y, PosAshesRitualOfDecayS7.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS8.X,
                               PosAshesRitualOfDecayS8.Y, PosAshesRitualOfDecayS8.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS1.X,
                               PosAshesRitualOfDecayS1.Y, PosAshesRitualOfDecayS1.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS2.X,
                               PosAshesRitualOfDecayS2.Y, PosAshesRitualOfDecayS2.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS3.X,
                               PosAshesRitualOfDecayS3.Y, PosAshesRitualOfDecayS3.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS4.X,
                               PosAshesRitualOfDecayS4.Y, PosAshesRitualOfDecayS4.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW5.X,
                               PosAshesRitualOfDecayW5.Y, PosAshesRitualOfDecayW5.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW8.X,
                               PosAshesRitualOfDecayW8.Y, PosAshesRitualOfDecayW8.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW3.X,
                               PosAshesRitualOfDecayW3.Y, PosAshesRitualOfDecayW3.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW4.X,
                               PosAshesRitualOfDecayW4.Y, PosAshesRitualOfDecayW4.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW1.X,
                               PosAshesRitualOfDecayW1.Y, PosAshesRitualOfDecayW1.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW2.X,
                               PosAshesRitualOfDecayW2.Y, PosAshesRitualOfDecayW2.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW7.X,
                               PosAshesRitualOfDecayW7.Y, PosAshesRitualOfDecayW7.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW6.X,
                               PosAshesRitualOfDecayW6.Y, PosAshesRitualOfDecayW6.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS1R.X,
                               PosAshesRitualOfDecayS1R.Y, PosAshesRitualOfDecayS1R.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS2R.X,
                               PosAshesRitualOfDecayS2R.Y, PosAshesRitualOfDecayS2R.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS3R.X,
                               PosAshesRitualOfDecayS3R.Y, PosAshesRitualOfDecayS3R.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayS4R.X,
                               PosAshesRitualOfDecayS4R.Y, PosAshesRitualOfDecayS4R.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW1R.X,
                               PosAshesRitualOfDecayW1R.Y, PosAshesRitualOfDecayW1R.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW2R.X,
                               PosAshesRitualOfDecayW2R.Y, PosAshesRitualOfDecayW2R.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW3R.X,
                               PosAshesRitualOfDecayW3R.Y, PosAshesRitualOfDecayW3R.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosAshesRitualOfDecayW4R.X,
                               PosAshesRitualOfDecayW4R.Y, PosAshesRitualOfDecayW4R.Z)) is BlockMagicRuneRM
                       )
                    {
                        // Set by the rune test alone. The torch and hay tests below are separate
                        // statements and run whether or not this one passed.
                        NS_Magic = true;
                    }

                    // The torch test nests three ifs. Each cell passes when its block code path
                    // contains the lit basic torch fragment or the large upright lantern fragment,
                    // so any mix of torches and lanterns is accepted. When the first match fails,
                    // the block at that cell is fetched a second time.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitualS3.X,
                           PosLitTorchRitualS3.Y, PosLitTorchRitualS3.Z)).Code.Path.Contains("torch-basic-lit-") 
                           || worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitualS3.X,
                                  PosLitTorchRitualS3.Y, PosLitTorchRitualS3.Z)).Code.Path.Contains("lantern-large-up")) 
                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitualS4.X,
                               PosLitTorchRitualS4.Y, PosLitTorchRitualS4.Z)).Code.Path.Contains("torch-basic-lit-") 
                            || worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitualS4.X,
                                   PosLitTorchRitualS4.Y, PosLitTorchRitualS4.Z)).Code.Path.Contains("lantern-large-up")) 
                            if ((worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitualW6.X,
                                   PosLitTorchRitualW6.Y, PosLitTorchRitualW6.Z)).Code.Path.Contains("torch-basic-lit-") 
                                || worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitualW6.X,
                                       PosLitTorchRitualW6.Y, PosLitTorchRitualW6.Z)).Code.Path.Contains("lantern-large-up"))
                                && (worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitualW7.X,
                                           PosLitTorchRitualW7.Y, PosLitTorchRitualW7.Z)).Code.Path.Contains("torch-basic-lit-") 
                                    || worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitualW7.X,
                                        PosLitTorchRitualW7.Y, PosLitTorchRitualW7.Z)).Code.Path.Contains("lantern-large-up"))) 
                            {
                                // Reached only when all four torch cells match.
                                EW_Magic = true;
                            }

                    // Hay test: all four diagonal cells must have a code path containing the
                    // normal hay fragment. Because Contains matches anywhere in the path, any
                    // block whose path includes that fragment counts.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(PosHaystackRitualS5.X,
                               PosHaystackRitualS5.Y, PosHaystackRitualS5.Z)).Code.Path.Contains("hay-normal-") 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosHaystackRitualS6.X,
                               PosHaystackRitualS6.Y, PosHaystackRitualS6.Z)).Code.Path.Contains("hay-normal-") 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosHaystackRitualS7.X,
                               PosHaystackRitualS7.Y, PosHaystackRitualS7.Z)).Code.Path.Contains("hay-normal-") 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosHaystackRitualS8.X,
                               PosHaystackRitualS8.Y, PosHaystackRitualS8.Z)).Code.Path.Contains("hay-normal-")
                       )
                    {
                        Haystack = true;
                    }
                }
            }
            // All three tests must pass. For example, a full rune ring and four torches with one
            // hay block missing gives true, true, false, and so returns false.
            return NS_Magic && EW_Magic && Haystack;
        }
        /// <summary>
        /// Uses the same centre and torch rule as the decay check, but with only 16 runes and no
        /// hay. Returns false on the client or for a null posIn.
        /// </summary>
        public bool RunPatternCheckForRitualOfWorldEssence(IWorldAccessor worldIn, BlockPos posIn)
        {
            var NS_Magic = false;
            var EW_Magic = false;
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // Torch cells are the four orthogonal neighbours, matching the decay layout.
                    var PosLitTorchRitual1 = posIn.AddCopy(0, 0, 1);
                    var PosLitTorchRitual2 = posIn.AddCopy(0, 0, -1);
                    var PosLitTorchRitual3 = posIn.AddCopy(1, 0, 0);
                    var PosLitTorchRitual4 = posIn.AddCopy(-1, 0, 0);

                    // Rune cells form four arms of two by two: (±1, ±2) and (±1, ±3) along Z, and
                    // (±2, ±1) and (±3, ±1) along X. For example, the first arm covers X -1 and 1
                    // at Z -2 and -3 relative to posIn.
                    var PosTerrvoaOnly1 = posIn.AddCopy(-1, 0, -2);
                    var PosTerrvoaOnly2 = posIn.AddCopy(-1, 0, -3);
                    var PosTerrvoaOnly3 = posIn.AddCopy(1, 0, -2);
                    var PosTerrvoaOnly4 = posIn.AddCopy(1, 0, -3);

                    var PosTerrvoaOnly5 = posIn.AddCopy(-1, 0, 2);
                    var PosTerrvoaOnly6 = posIn.AddCopy(-1, 0, 3);
                    var PosTerrvoaOnly7 = posIn.AddCopy(1, 0, 2);
                    var PosTerrvoaOnly8 = posIn.AddCopy(1, 0, 3);

                    var PosTerrvoaOnly9 = posIn.AddCopy(-2, 0, -1);
                    var PosTerrvoaOnly10 = posIn.AddCopy(-2, 0, 1);
                    var PosTerrvoaOnly11 = posIn.AddCopy(-3, 0, -1);
                    var PosTerrvoaOnly12 = posIn.AddCopy(-3, 0, 1);
                    var PosTerrvoaOnly13 = posIn.AddCopy(2, 0, -1);
                    var PosTerrvoaOnly14 = posIn.AddCopy(2, 0, 1);
                    var PosTerrvoaOnly15 = posIn.AddCopy(3, 0, -1);
                    var PosTerrvoaOnly16 = posIn.AddCopy(3, 0, 1);

                    // Every one of the 16 cells must hold a BlockMagicRuneRM or a subclass. The
                    // chain stops at the first failure.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly1.X,
                               PosTerrvoaOnly1.Y, PosTerrvoaOnly1.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly2.X,
                               PosTerrvoaOnly2.Y, PosTerrvoaOnly2.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly3.X,
                               PosTerrvoaOnly3.Y, PosTerrvoaOnly3.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly4.X,
                               PosTerrvoaOnly4.Y, PosTerrvoaOnly4.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly5.X,
                               PosTerrvoaOnly5.Y, PosTerrvoaOnly5.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly6.X,
                               PosTerrvoaOnly6.Y, PosTerrvoaOnly6.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly7.X,
                                PosTerrvoaOnly7.Y, PosTerrvoaOnly7.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly8.X,
                               PosTerrvoaOnly8.Y, PosTerrvoaOnly8.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly9.X,
                               PosTerrvoaOnly9.Y, PosTerrvoaOnly9.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly10.X,
                               PosTerrvoaOnly10.Y, PosTerrvoaOnly10.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly11.X,
                               PosTerrvoaOnly11.Y, PosTerrvoaOnly11.Z)) is BlockMagicRuneRM 
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly12.X,
                               PosTerrvoaOnly12.Y, PosTerrvoaOnly12.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly13.X,
                               PosTerrvoaOnly13.Y, PosTerrvoaOnly13.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly14.X,
                               PosTerrvoaOnly14.Y, PosTerrvoaOnly14.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly15.X,
                               PosTerrvoaOnly15.Y, PosTerrvoaOnly15.Z)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(PosTerrvoaOnly16.X,
                               PosTerrvoaOnly16.Y, PosTerrvoaOnly16.Z)) is BlockMagicRuneRM
                       )
                    {
                        NS_Magic = true;
                    }

                    // Same nested torch test as the decay check, accepting a lit basic torch or a
                    // large upright lantern in each cell.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitual1.X,
                           PosLitTorchRitual1.Y, PosLitTorchRitual1.Z)).Code.Path.Contains("torch-basic-lit-") 
                           || worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitual1.X,
                                  PosLitTorchRitual1.Y, PosLitTorchRitual1.Z)).Code.Path.Contains("lantern-large-up")) 
                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitual2.X,
                               PosLitTorchRitual2.Y, PosLitTorchRitual2.Z)).Code.Path.Contains("torch-basic-lit-") 
                            || worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitual2.X,
                                   PosLitTorchRitual2.Y, PosLitTorchRitual2.Z)).Code.Path.Contains("lantern-large-up")) 
                            if ((worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitual3.X,
                                   PosLitTorchRitual3.Y, PosLitTorchRitual3.Z)).Code.Path.Contains("torch-basic-lit-") 
                                || worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitual3.X,
                                       PosLitTorchRitual3.Y, PosLitTorchRitual3.Z)).Code.Path.Contains("lantern-large-up"))
                                && (worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitual4.X,
                                           PosLitTorchRitual4.Y, PosLitTorchRitual4.Z)).Code.Path.Contains("torch-basic-lit-") 
                                    || worldIn.BlockAccessor.GetBlock(new BlockPos(PosLitTorchRitual4.X,
                                        PosLitTorchRitual4.Y, PosLitTorchRitual4.Z)).Code.Path.Contains("lantern-large-up"))) 
                            {
                                EW_Magic = true;
                            }
                }
            }
            // Both the rune test and the torch test must pass. Blocks outside these 20 cells,
            // including hay on the diagonals, do not affect the result.
            return NS_Magic && EW_Magic;
        }
    }
}
