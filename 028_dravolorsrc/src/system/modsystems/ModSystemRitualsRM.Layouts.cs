/*
 * Declares the block layouts for each ritual as static dictionaries on the mod system. Each entry
 * maps a part name to a RitualPatternPartRM, built from an array of Vec3i offsets and one block
 * code string. Every offset has y = 0 and none is (0, 0, 0), so each layout lies flat on the level
 * of the central block and leaves that block free. The fields are plain data, set up once during
 * static initialization, and no method here reads them. Most layouts mirror in both x and z, and
 * each code string fixes a prefix and leaves later segments as *.
 */
using dravolor.src.system.rituals;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.modsystems
{
    public partial class ModSystemRitualsRM : ModSystem
    {
        /// <summary>
        /// Ritual of Decay puts vanilla lit torches beside the center and hay on the (±2, ±2)
        /// corners. It adds 24 runes: pairs at distance 2 and 3 flanking each torch arm, plus the
        /// (±2, ±3) and (±3, ±2) cells, for a 7×7 footprint. A key repeated inside any of these
        /// collection initializers makes Add throw while the static fields are being built.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfDecay = new()
        {
            {"hayblocks", new(new Vec3i[] { new(2, 0, 2), new(-2, 0, 2), new(2, 0, -2), new(-2, 0, -2) }, "game:hay-normal-*")},
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) }, "game:torch-basic-lit-*")},
            {"runes", new(new Vec3i[] { new(1, 0, 2), new(1, 0, 3), new(-1, 0, 2), new(-1, 0, 3), new(1, 0, -2), new(1, 0, -3), new(-1, 0, -2), new(-1, 0, -3),
                new(-2, 0, 1), new(-3, 0, 1), new(-2, 0, -1), new(-3, 0, -1), new(2, 0, 1), new(3, 0, 1), new(2, 0, -1), new(3, 0, -1),
                new(2, 0, 3), new(2, 0, -3), new(-2, 0, 3), new(-2, 0, -3), new(3, 0, 2), new(3, 0, -2), new(-3, 0, 2), new(-3, 0, -2)},
                "dravolor:magicruneblock-*")}
        };

        /// <summary>
        /// World Essence keeps the vanilla torch cross and the sixteen arm runes of Decay, the (±1,
        /// ±2), (±1, ±3), (±2, ±1) and (±3, ±1) cells. It has no hay and no corner runes, and lists
        /// the runes before the torches.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfWorldEssence = new()
        {
            {"runes", new(new Vec3i[] { new(-1, 0, -2), new(-1, 0, -3), new(1, 0, -2), new(1, 0, -3), new(-1, 0, 2), new(-1, 0, 3), new(1, 0, 2), new(1, 0, 3),
                new(-2, 0, -1), new(-2, 0, 1), new(-3, 0, -1), new(-3, 0, 1), new(2, 0, -1), new(2, 0, 1), new(3, 0, -1), new(3, 0, 1)},
                "dravolor:magicruneblock-*")},
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) }, "game:torch-basic-lit-*")}
        };

        /// <summary>
        /// Purification uses neutral mana torches, whose code leaves two trailing segments open,
        /// and inert mage candles on the (±2, ±2) corners. Its 24 runes keep Decay's sixteen arm
        /// cells and add (0, ±3), (±3, 0) and the diagonal neighbours (±1, ±1).
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfPurification = new()
        {
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(1, 0, 2), new(1, 0, 3), new(-1, 0, 2), new(-1, 0, 3), new(1, 0, -2), new(1, 0, -3), new(-1, 0, -2), new(-1, 0, -3),
                new(-2, 0, 1), new(-3, 0, 1), new(-2, 0, -1), new(-3, 0, -1), new(2, 0, 1), new(3, 0, 1), new(2, 0, -1), new(3, 0, -1),
                new(0, 0, 3), new(0, 0, -3), new(3, 0, 0), new(-3, 0, 0), new(1, 0, 1), new(1, 0, -1), new(-1, 0, 1), new(-1, 0, -1)},
                "dravolor:magicruneblock-*") },
            {"magecandles", new(new Vec3i[] { new(2, 0, 2), new(2, 0, -2), new(-2, 0, 2), new(-2, 0, -2) }, 
                "dravolor:magecandle-ritual-inert-*")}

        };

        /// <summary>
        /// Corruption is compact: neutral mana torches beside the center and eight runes on the
        /// diagonals at distances 1 and 2, such as (1, 0, 1) and (2, 0, 2), all inside a 5×5
        /// square.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfCorruption = new()
        {
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(1, 0, 1), new(-1, 0, 1), new(1, 0, -1), new(-1, 0, -1), new(2, 0, 2), new(-2, 0, 2), new(2, 0, -2), new(-2, 0, -2)},
                "dravolor:magicruneblock-*") }

        };

        /// <summary>
        /// Has no torch part. Two rows of five runes run at z = 3 and z = -3 from x = -2 to 2, with
        /// candles at (±1, ±2) just inside them. The East–West layout below is this one with x and
        /// z swapped, so (1, 0, 3) here becomes (3, 0, 1) there.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfCorruptionNorthSouth = new()
        {
            {"runes", new(new Vec3i[] { new(0, 0, 3), new(1, 0, 3), new(2, 0, 3), new(-1, 0, 3), new(-2, 0, 3),
                new(0, 0, -3), new(1, 0, -3), new(2, 0, -3), new(-1, 0, -3), new(-2, 0, -3) },
                "dravolor:magicruneblock-*")},
            {"magecandles", new(new Vec3i[] { new(1, 0, 2), new(-1, 0, 2), new(1, 0, -2), new(-1, 0, -2) },
                "dravolor:magecandle-ritual-inert-*")}
        };

        /// <summary>
        /// Rune columns run at x = ±3 from z = -2 to 2, with candles at (±2, ±1). The two layouts
        /// stay rotations of each other only if an edit to one is repeated in the other with x and
        /// z swapped.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfCorruptionEastWest = new()
        {
            {"runes", new(new Vec3i[] { new(3, 0, 0), new(3, 0, 1), new(3, 0, 2), new(3, 0, -1), new(3, 0, -2),
                new(-3, 0, 0), new(-3, 0, 1), new(-3, 0, 2), new(-3, 0, -1), new(-3, 0, -2) },
                "dravolor:magicruneblock-*")},
            {"magecandles", new(new Vec3i[] { new(2, 0, 1), new(2, 0, -1), new(-2, 0, 1), new(-2, 0, -1) },
                "dravolor:magecandle-ritual-inert-*")}
        };

        /// <summary>
        /// Creation, Destruction and Balance share one shape: a cross of four mana torches at
        /// distance 1 and eight runes, with no other parts. Creation needs light mana torches and
        /// puts runes on the knight-move cells (±1, ±2) and (±2, ±1).
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfCreation1 = new()
        {
            {"manatorches", new(new Vec3i[] { new(1, 0, 0), new(-1, 0, 0), new(0, 0, 1), new(0, 0, -1) },  "dravolor:manatorch-light-*-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, -2), new(1, 0, -2), new(-1, 0, 2), new(1, 0, 2), new(-2, 0, -1), new(-2, 0, 1),
                new(2, 0, -1), new(2, 0, 1)},
                "dravolor:magicruneblock-*") }
        };

        /// <summary>
        /// Destruction needs dark mana torches. Its runes sit on the diagonals at (±1, ±1) and (±2,
        /// ±2), the same cells as Corruption's runes, so the two differ only in torch kind and in
        /// the key name.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfDestruction1 = new()
        {
            {"manatorches", new(new Vec3i[] { new(1, 0, 0), new(-1, 0, 0), new(0, 0, 1), new(0, 0, -1) },  "dravolor:manatorch-dark-*-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, -1), new(-2, 0, -2), new(-1, 0, 1), new(-2, 0, 2), new(1, 0, 1),
                new(2, 0, 2), new(1, 0, -1), new(2, 0, -2)},
                "dravolor:magicruneblock-*") }
        };

        /// <summary>
        /// Balance needs neutral mana torches. Its runes sit on (±2, 0), (0, ±2) and (±1, ±1), so
        /// each outer rune lies straight behind a torch, for example the torch at (1, 0, 0) and the
        /// rune at (2, 0, 0).
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfBalance1 = new()
        {
            {"manatorches", new(new Vec3i[] { new(1, 0, 0), new(-1, 0, 0), new(0, 0, 1), new(0, 0, -1) },  "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(-2, 0, 0), new(2, 0, 0), new(0, 0, -2), new(0, 0, 2), new(-1, 0, -1), new(-1, 0, 1),
                new(1, 0, -1), new(1, 0, 1) },
                "dravolor:magicruneblock-*") }
        };

        /// <summary>
        /// Runic Power tier 1 has neutral mana torches, sixteen runes reaching out to distance 3,
        /// and eight candles at (±3, ±1) and (±1, ±3) that flank the runes at (±3, 0) and (0, ±3).
        /// Tiers 2 and 3 repeat these three parts unchanged, so they stay nested only if any change
        /// here is copied into both.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfRunicPower1 = new()
        {
            {"manatorches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, -2), new(1, 0, -2), new(-1, 0, 2), new(1, 0, 2), new(-2, 0, -1), new(-2, 0, 1),
                new(-2, 0, -2), new(-2, 0, 2), new(2, 0, -1), new(2, 0, 1), new(2, 0, -2), new(2, 0, 2), new(3, 0, 0), new(0, 0, 3), new(-3, 0, 0), new(0, 0, -3) },
                "dravolor:magicruneblock-*") },
            {"magecandles", new(new Vec3i[] { new(3, 0, 1), new(3, 0, -1), new(-3, 0, 1), new(-3, 0, -1), new(1, 0, 3),
                new(-1, 0, 3), new(1, 0, -3), new(-1, 0, -3) },  "dravolor:magecandle-ritual-inert-*")}
        };

        /// <summary>
        /// Tier 2 is tier 1 plus eight mana torches on (±2, ±3) and (±3, ±2), split into a light
        /// half and a dark half. The unsuffixed pair and the -south pair hold the same offsets,
        /// with light on the +z side; -north swaps them, -east puts light on +x and -west puts it
        /// on -x. Every pair covers the same eight cells with opposite kinds. So (2, 0, 3) needs
        /// light under south or east and dark under north or west, and one build meets only some
        /// pairs.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfRunicPower2 = new()
        {
            {"manatorches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, -2), new(1, 0, -2), new(-1, 0, 2), new(1, 0, 2), new(-2, 0, -1), new(-2, 0, 1),
                new(-2, 0, -2), new(-2, 0, 2), new(2, 0, -1), new(2, 0, 1), new(2, 0, -2), new(2, 0, 2), new(3, 0, 0), new(0, 0, 3), new(-3, 0, 0), new(0, 0, -3) },
                "dravolor:magicruneblock-*") },
            {"magecandles", new(new Vec3i[] { new(3, 0, 1), new(3, 0, -1), new(-3, 0, 1), new(-3, 0, -1), new(1, 0, 3),
                new(-1, 0, 3), new(1, 0, -3), new(-1, 0, -3) },  "dravolor:magecandle-ritual-inert-*")},
            {"lightmanatorches", new(new Vec3i[] { new(2, 0, 3), new(-2, 0, 3), new(3, 0, 2), new(-3, 0, 2) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches", new(new Vec3i[] { new(2, 0, -3), new(-2, 0, -3), new(3, 0, -2), new(-3, 0, -2) },
                "dravolor:manatorch-dark-*-*")},
            {"lightmanatorches-north", new(new Vec3i[] { new(2, 0, -3), new(-2, 0, -3), new(3, 0, -2), new(-3, 0, -2) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches-north", new(new Vec3i[] { new(2, 0, 3), new(-2, 0, 3), new(3, 0, 2), new(-3, 0, 2) },
                "dravolor:manatorch-dark-*-*")},
            {"lightmanatorches-south", new(new Vec3i[] { new(2, 0, 3), new(-2, 0, 3), new(3, 0, 2), new(-3, 0, 2) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches-south", new(new Vec3i[] { new(2, 0, -3), new(-2, 0, -3), new(3, 0, -2), new(-3, 0, -2) },
                "dravolor:manatorch-dark-*-*")},
            {"lightmanatorches-east", new(new Vec3i[] { new(3, 0, 2), new(3, 0, -2), new(2, 0, 3), new(2, 0, -3) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches-east", new(new Vec3i[] { new(-3, 0, 2), new(-3, 0, -2), new(-2, 0, 3), new(-2, 0, -3) },
                "dravolor:manatorch-dark-*-*")},
            {"lightmanatorches-west", new(new Vec3i[] { new(-3, 0, 2), new(-3, 0, -2), new(-2, 0, 3), new(-2, 0, -3) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches-west", new(new Vec3i[] { new(3, 0, 2), new(3, 0, -2), new(2, 0, 3), new(2, 0, -3) },
                "dravolor:manatorch-dark-*-*")},
        };

        /// <summary>
        /// Tier 3 is all of tier 2 plus more blocks, widening the footprint to 9×9: twelve extra
        /// runes at (±3, ±3), (±4, ±2) and (±2, ±4), large rust crystals at (±4, ±1) and (±1, ±4),
        /// and inert artifacts at (±4, 0) and (0, ±4). The artifact code places * inside a segment,
        /// right after magicstationancient. Its directional light and dark entries copy tier 2's
        /// exactly.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfRunicPower3 = new()
        {
            {"manatorches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, -2), new(1, 0, -2), new(-1, 0, 2), new(1, 0, 2), new(-2, 0, -1), new(-2, 0, 1),
                new(-2, 0, -2), new(-2, 0, 2), new(2, 0, -1), new(2, 0, 1), new(2, 0, -2), new(2, 0, 2), new(3, 0, 0), new(0, 0, 3), new(-3, 0, 0), new(0, 0, -3),
                new(3, 0, 3), new(4, 0, 2), new(2, 0, 4), new(-3, 0, 3), new(-4, 0, 2), new(-2, 0, 4), new(3, 0, -3), new(4, 0, -2), new(2, 0, -4), new(-3, 0, -3), new(-4, 0, -2), new(-2, 0, -4) },
                "dravolor:magicruneblock-*") },
            {"magecandles", new(new Vec3i[] { new(3, 0, 1), new(3, 0, -1), new(-3, 0, 1), new(-3, 0, -1), new(1, 0, 3),
                new(-1, 0, 3), new(1, 0, -3), new(-1, 0, -3) },  "dravolor:magecandle-ritual-inert-*")},
            {"lightmanatorches", new(new Vec3i[] { new(2, 0, 3), new(-2, 0, 3), new(3, 0, 2), new(-3, 0, 2) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches", new(new Vec3i[] { new(2, 0, -3), new(-2, 0, -3), new(3, 0, -2), new(-3, 0, -2) },
                "dravolor:manatorch-dark-*-*")},
            {"largerustcrystals", new(new Vec3i[] { new(4, 0, 1), new(4, 0, -1), new(-4, 0, 1), new(-4, 0, -1), new(1, 0, 4),
                new(-1, 0, 4), new(1, 0, -4), new(-1, 0, -4) },  "dravolor:elementalcrystals-rust-large-*")},
            {"inertartifacts", new(new Vec3i[] { new(4, 0, 0), new(-4, 0, 0), new(0, 0, 4), new(0, 0, -4) },
                "dravolor:magicstationancient*-inert-*")},
            {"lightmanatorches-north", new(new Vec3i[] { new(2, 0, -3), new(-2, 0, -3), new(3, 0, -2), new(-3, 0, -2) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches-north", new(new Vec3i[] { new(2, 0, 3), new(-2, 0, 3), new(3, 0, 2), new(-3, 0, 2) },
                "dravolor:manatorch-dark-*-*")},
            {"lightmanatorches-south", new(new Vec3i[] { new(2, 0, 3), new(-2, 0, 3), new(3, 0, 2), new(-3, 0, 2) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches-south", new(new Vec3i[] { new(2, 0, -3), new(-2, 0, -3), new(3, 0, -2), new(-3, 0, -2) },
                "dravolor:manatorch-dark-*-*")},
            {"lightmanatorches-east", new(new Vec3i[] { new(3, 0, 2), new(3, 0, -2), new(2, 0, 3), new(2, 0, -3) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches-east", new(new Vec3i[] { new(-3, 0, 2), new(-3, 0, -2), new(-2, 0, 3), new(-2, 0, -3) },
                "dravolor:manatorch-dark-*-*")},
            {"lightmanatorches-west", new(new Vec3i[] { new(-3, 0, 2), new(-3, 0, -2), new(-2, 0, 3), new(-2, 0, -3) },
                "dravolor:manatorch-light-*-*")},
            {"darkmanatorches-west", new(new Vec3i[] { new(3, 0, 2), new(3, 0, -2), new(2, 0, 3), new(2, 0, -3) },
                "dravolor:manatorch-dark-*-*")},
        };

        /// <summary>
        /// The Rust uses light mana torches under the key torches. Its sixteen runes form a diamond
        /// of (1, 0, 2), (2, 0, 1), (2, 0, 3) and (3, 0, 2) around each (±2, ±2) corner, which
        /// stays empty. Candles sit on (0, ±3) and (±3, 0).
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfTheRust1 = new()
        {
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-light-*-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, -2), new(-1, 0, 2), new(-2, 0, -1), new(-2, 0, 1), new(-2, 0, -3), new(-2, 0, 3), new(-3, 0, -2), new(-3, 0, 2),
                new(1,0,-2), new(1,0,2),  new(2,0,-1), new(2,0,1), new(2,0,-3), new(2,0,3), new(3,0,-2), new(3,0,2)},  "dravolor:magicruneblock-*") },
            {"magecandles", new(new Vec3i[] { new(0, 0, 3), new(0, 0, -3), new(3, 0, 0), new(-3, 0, 0) },  "dravolor:magecandle-ritual-inert-*")}
        };

        /// <summary>
        /// Pyrolysis uses dark mana torches. Its runes run along each diagonal through (1, 0, 1)
        /// and (2, 0, 2), then fork to (3, 0, 2) and (2, 0, 3). Candles sit at the (±3, ±3) tips,
        /// so each quarter is Destruction's two runes plus two more and a candle.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfPyrolysis1 = new()
        {
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-dark-*-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, -1), new(-2, 0, -2), new(-3, 0, -2), new(-2, 0, -3), new(-1, 0, 1), new(-2, 0, 2), new(-3, 0, 2), new(-2, 0, 3),
                new(1,0,-1), new(2,0,-2), new(3,0,-2), new(2,0,-3), new(1,0,1), new(2,0,2), new(3,0,2), new(2,0,3)},  "dravolor:magicruneblock-*") },
            {"magecandles", new(new Vec3i[] { new(3, 0, 3), new(3, 0, -3), new(-3, 0, 3), new(-3, 0, -3) },  "dravolor:magecandle-ritual-inert-*")}
        };

        /// <summary>
        /// Orebringer has neutral mana torches and candles lined up behind each torch at distances
        /// 2 and 3, such as (2, 0, 0) and (3, 0, 0), with runes capping the lines at (±4, 0) and
        /// (0, ±4). Its other runes flank those lines, for example (1, 0, 3), (1, 0, 4), (3, 0, 1)
        /// and (4, 0, 1), and fill the (±2, ±2) corners.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfOrebringer1 = new()
        {
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(0, 0, 4), new(0, 0, -4), new(4, 0, 0), new(-4, 0, 0), new(-1, 0, -3), new(-1, 0, 3), new(-1, 0, -4), new(-1, 0, 4),
                new(-2, 0, -2), new(-2, 0, 2), new(-3, 0, -1), new(-3, 0, 1), new(-4, 0, -1), new(-4, 0, 1), new(1, 0, -3), new(1, 0, 3), new(1, 0, -4), new(1, 0, 4),
                new(2, 0, -2), new(2, 0, 2), new(3, 0, -1), new(3, 0, 1), new(4, 0, -1), new(4, 0, 1)},  "dravolor:magicruneblock-*") },
            {"magecandles", new(new Vec3i[] { new(3, 0, 0), new(-3, 0, 0), new(0, 0, 3), new(0, 0, -3),
                new(2, 0, 0), new(-2, 0, 0), new(0, 0, 2), new(0, 0, -2)},  "dravolor:magecandle-ritual-inert-*")}
        };

        /// <summary>
        /// Warding uses dark mana torches and 32 runes in four mirrored groups of eight. The +x +z
        /// group is an L along x = 4 and z = 4 from 2 to 4, plus (2, 0, 2), (2, 0, 1) and (1, 0,
        /// 2). Candles sit at (±4, 0), (0, ±4) and (±3, ±3), and large rust crystals at (±3, 0) and
        /// (0, ±3), just inside the axis candles.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfWarding1 = new()
        {
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-dark-*-*")},
            {"runes", new(new Vec3i[] { new(4, 0, 4), new(4, 0, 3), new(4, 0, 2), new(3, 0, 4), new(2, 0, 4), new(2, 0, 2), new(2, 0, 1), new(1, 0, 2),
                new(4, 0, -4), new(4, 0, -3), new(4, 0, -2), new(3, 0, -4), new(2, 0, -4), new(2, 0, -2), new(2, 0, -1), new(1, 0, -2),
                new(-4, 0, 4), new(-4, 0, 3), new(-4, 0, 2), new(-3, 0, 4), new(-2, 0, 4), new(-2, 0, 2), new(-2, 0, 1), new(-1, 0, 2),
                new(-4, 0, -4), new(-4, 0, -3), new(-4, 0, -2), new(-3, 0, -4), new(-2, 0, -4), new(-2, 0, -2), new(-2, 0, -1), new(-1, 0, -2)},
                "dravolor:magicruneblock-*")},
            {"magecandles", new(new Vec3i[] { new(4, 0, 0), new(-4, 0, 0), new(0, 0, 4), new(0, 0, -4), new(3, 0, 3), new(3, 0, -3), new(-3, 0, 3), new(-3, 0, -3) },
                "dravolor:magecandle-ritual-inert-*")},
            {"largerustcrystals", new(new Vec3i[] { new(3, 0, 0), new(-3, 0, 0), new(0, 0, 3), new(0, 0, -3) },
                "dravolor:elementalcrystals-rust-large-*")}
        };

        /// <summary>
        /// Grace uses light mana torches and the same eight candle cells as Warding. In each
        /// quarter, its runes run from (4, 0, 1) to (1, 0, 4) through (3, 0, 1), (3, 0, 2), (2, 0,
        /// 1), (2, 0, 3), (1, 0, 2) and (1, 0, 3). The large rust crystals fill the (±2, ±2) cells
        /// that this band leaves open.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfGrace1 = new()
        {
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-light-*-*")},
            {"runes", new(new Vec3i[] { new(4, 0, 1), new(3, 0, 1), new(3, 0, 2), new(2, 0, 1), new(2, 0, 3), new(1, 0, 2),
                new(1, 0, 3), new(1, 0, 4), new(-4, 0, 1), new(-3, 0, 1), new(-3, 0, 2), new(-2, 0, 1), new(-2, 0, 3), new(-1, 0, 2),
                new(-1, 0, 3), new(-1, 0, 4),  new(4, 0, -1), new(3, 0, -1), new(3, 0, -2), new(2, 0, -1), new(2, 0, -3), new(1, 0, -2),
                new(1, 0, -3), new(1, 0, -4), new(-4, 0, -1), new(-3, 0, -1), new(-3, 0, -2), new(-2, 0, -1), new(-2, 0, -3), new(-1, 0, -2),
                new(-1, 0, -3), new(-1, 0, -4)},  "dravolor:magicruneblock-*") },
            {"magecandles", new(new Vec3i[] { new(4, 0, 0), new(-4, 0, 0), new(0, 0, 4), new(0, 0, -4), new(3, 0, 3), new(3, 0, -3), new(-3, 0, 3), new(-3, 0, -3) },
                "dravolor:magecandle-ritual-inert-*")},
            {"largerustcrystals", new(new Vec3i[] { new(2, 0, 2), new(-2, 0, 2), new(2, 0, -2), new(-2, 0, -2) },
                "dravolor:elementalcrystals-rust-large-*")}
        };

        /// <summary>
        /// Resonance uses neutral mana torches and Warding's candle cells. Its eight large rust
        /// crystals take the cells of both Warding's and Grace's crystals. Its 32 runes wrap each
        /// (±3, ±3) candle on three sides, for example (3, 0, 4), (4, 0, 3) and (3, 0, 2), and line
        /// the outer rows next to the (0, ±3) and (±3, 0) crystals.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfResonance1 = new()
        {
            {"torches", new(new Vec3i[] { new(0, 0, 1), new(0, 0, -1), new(1, 0, 0), new(-1, 0, 0) },  "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(1, 0, 3), new(-1, 0, 3), new(2, 0, 3), new(-2, 0, 3), new(2, 0, 4), new(-2, 0, 4), new(3, 0, 4),
                new(-3, 0, 4), new(4, 0, 3), new(-4, 0, 3), new(3, 0, 2), new(4, 0, 2), new(-3, 0, 2), new(-4, 0, 2), new(3, 0, 1), new(-3, 0, 1),
                new(1, 0, -3), new(-1, 0, -3), new(2, 0, -3), new(-2, 0, -3), new(2, 0, -4), new(-2, 0, -4), new(3, 0, -4),
                new(-3, 0, -4), new(4, 0, -3), new(-4, 0, -3), new(3, 0, -2), new(4, 0, -2), new(-3, 0, -2), new(-4, 0, -2), new(3, 0, -1), new(-3, 0, -1)},
                "dravolor:magicruneblock-*")},
            {"magecandles", new(new Vec3i[] { new(4, 0, 0), new(-4, 0, 0), new(0, 0, 4), new(0, 0, -4), new(3, 0, 3), new(3, 0, -3), new(-3, 0, 3), new(-3, 0, -3) },
                "dravolor:magecandle-ritual-inert-*")},
            {"largerustcrystals", new(new Vec3i[] { new(2, 0, 2), new(-2, 0, 2), new(2, 0, -2), new(-2, 0, -2), new(3, 0, 0), new(-3, 0, 0), new(0, 0, 3), new(0, 0, -3) },
                "dravolor:elementalcrystals-rust-large-*")}
        };

        /// <summary>
        /// Elemental Infusion has no torches. Runes fill all eight neighbours of the center,
        /// crystals take (±1, ±2) and (±2, ±1), and candles take the (±2, ±2) corners, leaving (±2,
        /// 0) and (0, ±2) unclaimed. Its crystal code leaves everything after elementalcrystals-
        /// open, where the other layouts spell out rust-large.
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfElementalInfusion = new()
        {
            {"crystals", new(new Vec3i[] { new(1, 0, 2), new(2, 0, 1), new(1, 0, -2), new(2, 0, -1), new(-1, 0, 2), new(-2, 0, 1), new(-1, 0, -2), new(-2, 0, -1) },
                "dravolor:elementalcrystals-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, 0), new(1, 0, 0), new(0, 0, -1), new(0, 0, 1), new(1, 0, 1), new(-1, 0, 1), new(1, 0, -1), new(-1, 0, -1) },
                "dravolor:magicruneblock-*")},
            {"magecandles", new(new Vec3i[] { new(2, 0, 2), new(2, 0, -2), new(-2, 0, 2), new(-2, 0, -2) },
                "dravolor:magecandle-ritual-inert-*")}
        };

        /// <summary>
        /// Binding puts its eight neutral mana torches far out, at (±4, ±2) and (±2, ±4). Its 28
        /// runes are the four diagonal neighbours plus an outer ring, such as (4, 0, 0), (4, 0,
        /// ±1), (3, 0, ±2), (2, 0, ±2), (2, 0, ±3) and (1, 0, 4). Candles take (±3, 0) and (0, ±3),
        /// and the part keyed crystals asks for large rust crystals at (±3, ±3).
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfBinding = new()
        {
            {"torches", new(new Vec3i[] { new(4, 0, 2), new(4, 0, -2), new(-4, 0, 2), new(-4, 0, -2), new(2, 0, 4), new(2, 0, -4), new(-2, 0, 4), new(-2, 0, -4) },
                "dravolor:manatorch-neutral-*-*")},
            {"runes", new(new Vec3i[] { new(1, 0, 1), new(1, 0, -1), new(-1, 0, 1), new(-1, 0, -1), new(4, 0, 0), new(4, 0, 1), new(4, 0, -1), new(3, 0, 2), new(3, 0, -2),
                new(2, 0, 2), new(2, 0, -2), new(2, 0, 3), new(2, 0, -3), new(1, 0, 4), new(1, 0, -4), new(-4, 0, 0), new(-4, 0, 1), new(-4, 0, -1), new(-3, 0, 2), new(-3, 0, -2),
                new(-2, 0, 2), new(-2, 0, -2), new(-2, 0, 3), new(-2, 0, -3), new(-1, 0, 4), new(-1, 0, -4), new(0, 0, 4), new(0, 0, -4)},
                "dravolor:magicruneblock-*")},
            {"magecandles", new(new Vec3i[] { new(3, 0, 0), new(-3, 0, 0), new(0, 0, 3), new(0, 0, -3)},
                "dravolor:magecandle-ritual-inert-*")},
            {"crystals", new(new Vec3i[] { new(3, 0, 3), new(3, 0, -3), new(-3, 0, 3), new(-3, 0, -3) },
                "dravolor:elementalcrystals-rust-large-*")}
        };

        /// <summary>
        /// Stormsong is the smallest layout, twelve blocks inside a 5×5 square. Large rust crystals
        /// sit on the diagonal neighbours and runes on the orthogonal neighbours. Each candle sits
        /// two cells out, behind a rune, such as (2, 0, 0) behind (1, 0, 0).
        /// </summary>
        public static Dictionary<string, RitualPatternPartRM> PatternForRitualOfStormsong1 = new()
        {
            {"crystals", new(new Vec3i[] { new(1, 0, 1), new(1, 0, -1), new(-1, 0, 1), new(-1, 0, -1) },
                "dravolor:elementalcrystals-rust-large-*")},
            {"runes", new(new Vec3i[] { new(-1, 0, 0), new(1, 0, 0), new(0, 0, -1), new(0, 0, 1) }, "dravolor:magicruneblock-*")},
            {"magecandles", new(new Vec3i[] { new(-2, 0, 0), new(2, 0, 0), new(0, 0, -2), new(0, 0, 2) },
                "dravolor:magecandle-ritual-inert-*")}
        };
    }
}
