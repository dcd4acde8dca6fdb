/*
 * Checks whether the blocks placed around a central position match the layout a given ritual
 * needs, and at start-up sets up shared spellcasting modifiers, blast damage defaults and client
 * particles. Each ritual's layout is a static dictionary that maps a part name, such as runes,
 * torches or magecandles, to a list of offsets from the centre. Every offset has a Y of 0, so each
 * check only looks at the layer of the centre block. A public check method reads one dictionary,
 * adds each offset to the position it is given, and tests the block found there either by its
 * class or by substrings of its code path. Every check refuses to run off the server, and it
 * returns true only when every part of the layout passes. Start must run before
 * SpellcastingModifiersRM is used, because Start is where that object is created.
 */
using System.Collections.Generic;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.lightsource;
using dravolor.src.common.particle;
using dravolor.src.system.rituals;
using dravolor.src.system.spells;

namespace dravolor.src.system.modsystems;


public partial class ModSystemRitualsRM : ModSystem
{
    // used for all sides
    private ICoreAPI? api;

    // client loaded without server so this is null for client
    private ICoreClientAPI? capi;
    /// <summary>
    /// Assigned in StartServerSide, so it is non-null only in the server-side instance and only
    /// after that hook has run.
    /// </summary>
    private ICoreServerAPI? sapi;

    /// <summary>
    /// The rift mod system instance.
    /// </summary>
    protected ModSystemRifts? RiftSys;

    /// <summary>
    /// The SpellcastingModifierSystemRM instance for the game instance.
    /// </summary>
    public SpellcastingModifierSystemRM SpellcastingModifiersRM;

    /// <summary>
    /// Positions charged for the next alteration or transmutation pulse. A pulse clears the
    /// mark of every position it passes (the Remove methods tell whether one was there).
    /// </summary>
    public HashSet<BlockPos> AlterChargedOrePositions = new HashSet<BlockPos>();
    public HashSet<BlockPos> TransmutationChargedOrePositions = new HashSet<BlockPos>();

    public bool RemoveAlterChargedOrePos(BlockPos pos) => AlterChargedOrePositions.Remove(pos);

    public bool RemoveTransmutationChargedOrePos(BlockPos pos) => TransmutationChargedOrePositions.Remove(pos);

    /// <summary>
    /// The base amount of damage done to blocks inside the area of effect, works like TNT.
    /// </summary>
    public double BlastRadiusDamageBlock { get; set; }

    /// <summary>
    /// The base amount of damage done to entities inside the area of effect, works like TNT.
    /// </summary>
    public double BlastRadiusDamageEntity { get; set; }

    /// <summary>
    /// The server-side weather system instance.
    /// </summary>
    protected WeatherSystemServer? wsysServer;

    /// <summary>
    /// Built together with the mod system on both sides. InitEntityParticles is called only from
    /// StartClientSide, so the particle setup happens on the client alone.
    /// </summary>
    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    // These larger layouts stay out of the build (see the README): the ones built are ModSystemRitualsRM.Layouts.cs's.
#if RITUALSRM_LARGE_LAYOUTS
    /// <summary>
    /// Layout for RunPatternCheckForRitualOfDecay. Runes must fill the runes offsets, lit basic
    /// torches or upright large lanterns the torches offsets, and hay the hayblocks offsets.
    /// Offsets are relative to the position passed in: a centre at (100, 60, 200) with offset (-8,
    /// 0, 4) tests (92, 60, 204). The rune offsets run from -8 to 8 on both X and Z, so the layout
    /// covers a 17 by 17 square. A position listed twice is simply tested twice.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfDecay = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  new ( 0,   0,  -3 ), new ( -1,   0,  -2 ), new ( -2,   0,  -1 ), new ( -3,   0,   0 ), new ( -2,   0,   1 ), new ( -1,   0,   2 ), new (  0,   0,   3 ), new (  1, 0,   2 ), new (  2,   0,   1 ), new (  3,   0,   0 ), new (  2,   0,  -1 ), new (  1,   0,  -2 ),
       
                  // First Circle - x Axis
                  new (-4,   0,   0 ), new (-3,   0,  -1 ), new (-3,   0,   1 ), new (-1,   0,  -3 ), new (-1,   0,   3 ), new ( 4,   0,   0 ), new ( 3,   0,  -1 ), new ( 3,   0,   1 ), new ( 1,   0,  -3 ), new ( 1,   0,   3 ), new (  3,  0,  -2 ), new (  3,   0,   2 ),
       
                  // First Circle - z Axis
                  new (-1,   0,  -2 ), new (-2,   0,  -3 ), new (-3,   0,  -3 ), new (-4,   0,  -3 ), new (-3,   0,   3 ), new (-2,   0,   3 ), new (-1,   0,   2 ), new ( 2,  0,  -3 ), new ( 2,   0,   3 ), new ( 1,   0,  -2 ), new ( 4,   0,   3 ), new ( 3,   0,   3 ), 
                  
                  // First Circle - Bridge
                  new (-4,   0,   2 ), new (-3,   0,   2 ), new ( 3,   0,  -3 ), new ( 4,   0,  -3 ), new (-2,   0,  -2 ), new (-3,   0,  -1 ), new (-3,   0,   0 ), new ( 1,   0,   2 ), new ( 2,   0,   2 ), new ( 2,   0,  -2 ),
       
                  // Outer Portion
       
                  // 1st Quad
                  new ( -6,  0,   0 ), new ( -4,  0,   3 ), new ( -4,  0,   4 ), new ( -5,  0,   4 ), new ( -6,  0,   4 ), new ( -7,  0,   4 ), new ( -8,  0,   4 ), new ( -8,  0,   1 ), new ( -8,  0,  -1 ), new ( -8,  0,  -4 ), new ( -7,  0,  -4 ), new ( -6,  0,  -4 ), new ( -5,  0,  -4 ), new ( -4,  0,  -4 ), new ( -4,  0,  -3 ), new ( -4,  0,  -2 ), new ( -5,  0,  -1 ), new ( -5,  0,   1 ), new ( -6,  0,   2 ), new ( -7,  0,   3 ), new ( -8,  0,   3 ),
       
                  // 2nd Quad
                  new (  0, 0,   6 ), new (  3, 0,   4 ), new (  4, 0,   4 ), new (  4, 0,   5 ), new (  4, 0,   6 ), new (  4, 0,   7 ), new (  4, 0,   8 ), new (  1, 0,   8 ), new ( -1, 0,   8 ), new ( -4, 0,   8 ), new ( -4, 0,   7 ), new ( -4, 0,   6 ), new ( -4, 0,   5 ), new ( -4, 0,   4 ), new ( -3, 0,   4 ), new ( -2, 0,   4 ), new ( -1, 0,   5 ), new (  1, 0,   5 ), new (  2, 0,   6 ), new (  3, 0,   7 ), new (  3, 0,   8 ),
       
                  // 3rd Quad
                  new (  6, 0,   0 ), new (  4, 0,  -3 ), new (  4, 0,  -4 ), new (  5, 0,  -4 ), new (  6, 0,  -4 ), new (  7, 0,  -4 ), new (  8, 0,  -4 ), new (  8, 0,  -1 ), new (  8, 0,   1 ), new (  8, 0,   4 ), new (  7, 0,   4 ), new (  6, 0,   4 ), new (  5, 0,   4 ), new (  4, 0,   4 ), new (  4, 0,   3 ), new (  4, 0,   2 ), new (  5, 0,   1 ), new (  5, 0,  -1 ), new (  6, 0,  -2 ), new (  7, 0,  -3 ), new (  8, 0,  -3 ),
                  
                  // 4th Quad
                  new (  0, 0,  -6 ), new ( -3, 0,  -4 ), new ( -4, 0,  -4 ), new ( -4, 0,  -5 ), new ( -4, 0,  -6 ), new ( -4, 0,  -7 ), new ( -4, 0,  -8 ), new ( -1, 0,  -8 ), new (  1, 0,  -8 ), new (  4, 0,  -8 ), new (  4, 0,  -7 ), new (  4, 0,  -6 ), new (  4, 0,  -5 ), new (  4, 0,  -4 ), new (  3, 0,  -4 ), new (  2, 0,  -4 ), new (  1, 0,  -5 ), new ( -1, 0,  -5 ), new ( -2, 0,  -6 ), new ( -3, 0,  -7 ), new ( -3, 0,  -8 ),
             }
        },
        ["torches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Corners
                  new ( 6,  0,  6 ), new ( -6,  0,  -6 ), new ( 6,  0,  -6 ), new ( -6,  0,  6 ),
                  
                  // Sides
                  new ( -7,  0,  0 ), new ( 7,  0,   0 ), new ( 0,  0,  -7 ), new ( 0,  0,   7 ),
             }
        },
        ["hayblocks"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Corners
                  new ( -3,  0,  -3 ), new ( 3,  0,  -3 ), new ( -3,  0,  3 ), new ( 3,  0,  3 ),
                  
                  // Sides
                  new ( 0,  0,  -4 ), new ( -3,  0,  0 ), new ( 0,  0,  4 ), new ( 3,  0,  0 ),
             }
        },
    };

    /// <summary>
    /// Layout for RunPatternCheckForRitualOfWorldEssence. Its rune offsets also reach ±8 on both
    /// axes. The torch list holds four offsets at distance 5 along the axes plus three per
    /// quadrant, and every one of them is tested with the same basic torch or large lantern rule
    /// that Decay uses.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfWorldEssence = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Outer Layer
                  new ( -1,  0,  8 ), new ( 0,  0,  7 ), new ( -4,  0,  7 ), new ( 3,  0, 5 ), new ( -5, 0, 5 ),
                  new ( -7,  0,  4 ), new ( -6, 0,  2 ), new ( -8,  0,  0 ), new ( -6, 0, -2 ), new ( -7,  0, -4 ), 
                  new ( -5,  0,  -5 ), new ( 3,  0, -5 ), new ( -4,  0,  -7 ), new ( 0,  0, -7 ), new ( -1,  0, -8 ),
                  new ( 1,  0, -8 ), new ( 4,  0, -7 ), new ( 5,  0, -3 ), new ( 7, 0, -4 ), new ( 8,  0, -1 ), new ( 6, 0, -2 ), 
                  new ( 8,  0,  1 ), new ( 7,  0, 4 ), new ( 5, 0, 5 ), new ( 4,  0, 7 ), new ( 1,  0, 8 ),
                  
                  // Inner Layer
                  new ( 0,  0,  3 ), new ( -3,  0, 3 ), new ( -4,  0, 0 ), new ( -3,  0, -3 ), new ( 0,  0, -3 ), 
                  new ( 3,  0, -2 ), new ( 3,  0, 0 ), new ( 3, 0, 2 ),
             }
        },
        ["torches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Fill
                  new ( 0,  0,  5 ), new ( -5,  0, 0 ), new ( 0,  0, -5 ), new ( 5, 0, 0 ),
                  
                  // 1st Quad
                  new ( -7,  0,  0 ), new ( -6, 0,  3 ), new ( -6,  0,  1 ),
                  
                  // 2nd Quad
                  new (  0, 0,   7 ), new (  2, 0,   6 ), new (  1, 0,   5 ), 
                  
                  // 3rd Quad
                  new (  7, 0,   0 ), new (  6, 0,   -2 ), new (  6, 0,  -1 ), 
                  
                  // 4th Quad
                  new (  0, 0,  -7 ), new ( -2, 0,  -6 ), new ( -1, 0,  -5 ), 
             }
        },
    };

    /// <summary>
    /// Layout for RunPatternCheckForRitualOfPurification. Despite the key name, the torches offsets
    /// (the four corners at ±6, 0, ±6) are tested for non-inert neutral mana torches, not basic
    /// torches. The magecandles offsets must each hold a BlockMageCandleRM.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfPurification = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Corners
                  new ( -3,  0,  3 ), new ( -3,  0,  -3 ), new ( 3, 0,  -3 ), new ( 3, 0,  3 ),

                  // Sides
                  new ( -1,  0,  -3 ), new ( -1,  0,  3 ), new ( 1, 0,  -3 ), new ( 1, 0,  3 ),

                  // Circle Patterns
                  new ( -2,  0,  1 ), new ( -3,  0,  0 ), new ( -2, 0,  -1 ), new ( 2, 0,  1 ), new ( 3, 0,  0 ), new ( 2, 0,  -1 ),
             }
        },
        ["torches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Corners
                  new ( 6,  0,  6 ), new ( -6,  0,  -6 ), new ( 6,  0,  -6 ), new ( -6,  0,  6 ),
             }
        },
        ["magecandles"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Center
                  new ( 0,  0,  1 ), new ( -1,  0,  0 ), new ( 0,  0,  -1 ), 
                  
                  // Circle Outer
                  new ( 7,  0,  0 ), new ( 0,  0,  -7 ), new ( -7,  0,  0 ), new ( 0,  0,  7 ), 
                  
                  // Outer Layer
                  new ( -5, 0, 5 ), new ( -7, 0, 3 ), new ( -7, 0, -3 ), new ( -5, 0, -5 ),
                  new ( 5, 0, -5 ), new ( 7, 0, -3 ), new ( 7, 0, 3 ), new ( 5, 0, 5 ),
             }
        },
    };

    /// <summary>
    /// Shared Corruption layout. RunPatternCheckForRitualOfCorruption reads only its runes and
    /// torches entries directly, and takes its candle list and second rune list from whichever
    /// direction table it chooses at run time. The direction-suffixed mana torch entries are mirror
    /// images: the north and south pairs differ only in the sign of Z, and the east and west pairs
    /// only in the sign of X.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfCorruption = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Inner
                  new ( -1,  0,  0 ), new ( 1,  0, 0 ),  
                  
                  // Circle Outer
                  new ( 0,  0,  1 ), new ( 1,  0,  1 ), new ( -1,  0,  1 ), new ( -4,  0,  1 ), new ( -7,  0,  1 ), 
                  new ( 2,  0,  1 ), new ( 5,  0,  1 ), new ( 7,  0,  1 ), new ( -3,  0,  2 ), new ( -5,  0,  2 ), 
                  new ( 4,  0,  2 ), new ( 6,  0,  2 ), new ( -2,  0,  3 ), new ( -6,  0,  3 ), new ( 3,  0,  3 ), 
                  new ( 1,  0,  4 ), new ( 5,  0,  4 ), new ( -1,  0,  5 ), new ( -5,  0,  5 ), new ( 4,  0,  5 ), 
                  new ( -2,  0,  6 ), new ( 2,  0,  6 ), new ( 0,  0,  7 ), new ( -6,  0,  6 ), new ( 6,  0,  6 ),
             }
        },
        ["torches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
                  // Circle Corners
                  new ( 5,  0,  5 ), new ( -5,  0,  5 ),
             }
        },
        
        // North/South Variant
        ["magecandles"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
                   
                  // Circle Outer
                  new ( 7,  0,  0 ), new ( 6,  0,  3 ), new ( 6,  0,  1 ),  
                  
                  // Outer Layer
                  new ( -5, 0, 5 ), new ( -7, 0, 3 ), new ( -7, 0, 1 ), new ( -6, 0,  0 ), new ( -7, 0,  -1 ),  new ( -7, 0, -3 ), new ( -5, 0, -5 ),
                  new ( 5, 0, -5 ), new ( 7, 0, -3 ), new ( 7, 0, -1 ), new ( 7, 0,  1 ), new ( 7, 0, 3 ), new ( 5, 0, 5 ),
             }
        },
        ["lightmanatorches-north"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( 2,  0,  6 ), 
                  
                  // Outer Layer
                  new ( -4, 0, 6 ),
             }
        },
        ["darkmanatorches-north"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -2,  0,  6 ), 
                  
                  // Outer Layer
                  new ( 4, 0, 6 ),
             }
        },
        ["darkmanatorches-south"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -2,  0,  -6 ), 
                  
                  // Outer Layer
                  new ( 4, 0, -6 ),
             }
        },
        ["lightmanatorches-south"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( 2,  0,  -6 ), 
                  
                  // Outer Layer
                  new ( -4, 0, -6 ),
             }
        },
        
        // East/West Variant
        ["magecandles-eastwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
                  
                  // Circle Outer
                  new ( 0,  0,  7 ), new ( 1,  0,  6 ), new ( 3 ,  0,  6 ),  
                  
                  // Outer Layer
                  new ( -1, 0, 7 ), new ( -3, 0, 7 ), new ( -5, 0, 5 ), new ( -7, 0, 3 ), new ( -7, 0, 1 ), new ( -7, 0,  -1 ),  new ( -7, 0, -3 ), new ( -5, 0, -5 ),
                  new ( 1, 0, -7 ), new ( 3, 0, -7 ), new ( 5, 0, -5 ), new ( 7, 0, -3 ), new ( 7, 0, -1 ), new ( 7, 0,  1 ), new ( 7, 0, 3 ), new ( 5, 0, 5 ),
             }
        },
        ["lightmanatorches-east"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( 6,  0, 2 ), 
                  
                  // Outer Layer
                  new ( 6, 0, -4 ),
             }
        },
        ["darkmanatorches-east"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( 6,  0, -2 ), 
                  
                  // Outer Layer
                  new ( 6, 0, 4 ),
             }
        },
        ["darkmanatorches-west"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -6,  0, -2 ), 
                  
                  // Outer Layer
                  new ( -6, 0, 4 ),
             }
        },
        ["lightmanatorches-west"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -6,  0,  2 ), 
                  
                  // Outer Layer
                  new ( -6, 0, -4 ),
             }
        },
    };

    /// <summary>
    /// Direction table that RunPatternCheckForRitualOfCorruption uses whenever the centre block's
    /// last code part is anything other than east or west. The check indexes it with the
    /// magecandles and runes keys, so both keys must exist in it or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfCorruptionNorthSouth;

    /// <summary>
    /// Chosen instead of the north-south table only when the centre block's last code part is
    /// exactly east or west. The check needs the same magecandles and runes keys here.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfCorruptionEastWest;

    /// <summary>
    /// Nine rune offsets around the centre, plus two mana torch offsets at (-5, 0, 5) and (5, 0,
    /// 5). RunPatternCheckForRitualOfCreation1 requires those torches to be non-inert light mana
    /// torches.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfCreation1 = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1,  0,  0 ), new ( -4,  0, -3 ), new ( -1, 0,  3 ), new ( 1, 0, 0 ), new ( 4, 0, -3 ), new ( 4, 0, 0 ), new ( 4, 0, 3 ), new ( 1, 0,  3 ),   new ( -1, 0, 3 ),
             }
        },
        ["manatorches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -5,  0,  5 ), new ( 5, 0, 5 ), 
             }
        },
    };

    /// <summary>
    /// The same rune area as Creation1 without the (4, 0, 0) rune. It requires dark mana torches at
    /// all four corners, (±5, 0, ±5).
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfDestruction1 = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1,  0,  0 ), new ( -4,  0, -3 ), new ( -1, 0,  3 ), new ( 1, 0, 0 ), new ( 4, 0, -3 ), new ( 4, 0, 3 ), new ( 1, 0,  3 ),   new ( -1, 0, 3 ), 
             }
        },
        ["manatorches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -5,  0,  5 ), new ( 5, 0, 5 ), new ( -5, 0, -5 ), new ( 5, 0, -5 ),
             }
        },
        
    };

    /// <summary>
    /// Shares its first six rune offsets with Destruction1, but its back row is (2, 0, 3), (0, 0,
    /// 3) and (-2, 0, 3). Its four corner mana torches are checked as neutral.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfBalance1 = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1,  0,  0 ), new ( -4,  0, -3 ), new ( -1, 0,  3 ), new ( 1, 0, 0 ), new ( 4, 0, -3 ), new ( 4, 0, 3 ), new ( 2, 0,  3 ),   new ( 0, 0, 3 ), new ( -2, 0,  3 ), 
             }
        },
        ["manatorches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -5,  0,  5 ), new ( 5, 0, 5 ), new ( -5, 0, -5 ), new ( 5, 0, -5 ),
             }
        },
        
    };

    /// <summary>
    /// Fourteen rune offsets, including (0, 0, 0), so the block at the centre position itself must
    /// be a rune. It also has four corner mana torches that must be neutral and nine candle
    /// offsets, all of which RunPatternCheckForRitualOfRunicPower1 tests.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfRunicPower1 = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( 0,  0,  0 ), new ( -1,  0, 1 ), new ( 1,  0, 1 ), new ( -2,  0, 2 ), new ( 2,  0, 2 ),  
                  new ( 0,  0,  3 ), new ( 1,  0, 3 ), new ( -1,  0, 3 ), new ( 2,  0, 4 ), new ( -2,  0, 4 ), 
                  new ( 4,  0,  4 ), new ( -4,  0, 4 ), new ( 3,  0, 5 ), new ( -3,  0, 5 ), 
             }
        },
        ["manatorches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -5,  0,  5 ), new ( 5, 0, 5 ), new ( -5, 0, -5 ), new ( 5, 0, -5 ),
             }
        },
        ["magecandles"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1, 0, 0 ),  new ( 1, 0, 0 ), new ( 2, 0, 2 ),  
                  new ( 1, 0, 3 ), new ( -1, 0, 3 ), new ( 2, 0, 4 ), new ( -2, 0, 4 ), 
                  new ( 3, 0, 5 ), new ( -3, 0, 5 ), 
             }
        },
    };

    /// <summary>
    /// Besides runes, corner torches and candles, this table holds light and dark mana torch lists
    /// under keys with a compass suffix. Only the northwest, northeast, southeast and southwest
    /// suffixes exist here, and RunPatternCheckForRitualOfRunicPower2 picks one pair of lists
    /// through its centerblockIn argument.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfRunicPower2 = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( 0,  0,  0 ), new ( -1,  0, 1 ), new ( 1,  0, 1 ), new ( 1,  0, 5 ), 
                  new ( 0,  0,  4 ), new ( -1,  0, 5 ), 
             }
        },
        ["manatorches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -5,  0,  5 ), new ( 5, 0, 5 ), new ( -5, 0, -5 ), new ( 5, 0, -5 ),
             }
        },
        ["lightmanatorches-northwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 3,  0,  3 ), new ( 2, 0, 2 ), new ( -2, 0, 4 ), new ( -3,  0, 5 ),
             }
        },
        ["darkmanatorches-northwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 2,  0,  4 ), new ( -2, 0, 2 ), new ( 3, 0, 5 ), new ( -3,  0, 3 ), 
             }
        },
        ["lightmanatorches-northeast"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 2,  0,  4 ), new ( -2, 0, 2 ), new ( 3, 0, 5 ), new ( -3,  0, 3 ), 
             }
        },
        ["darkmanatorches-northeast"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( -2,  0,  4 ), new ( 2, 0, 2 ), new ( -3, 0, 5 ), new ( 3,  0, 3 ), 
             }
        },
        ["lightmanatorches-southeast"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 2,  0,  -4 ), new ( -2, 0, -2 ), new ( 3, 0, -5 ), new ( -3,  0, -3 ), 
             }
        },
        ["darkmanatorches-southeast"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( -2,  0,  -4 ), new ( 2, 0, -2 ), new ( -3, 0, -5 ), new ( 3,  0, -3 ), 
             }
        },
        ["lightmanatorches-southwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 2,  0,  -4 ), new ( -2, 0, -2 ), new ( 3, 0, -5 ), new ( -3,  0, -3 ), 
             }
        },
        ["darkmanatorches-southwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( -2,  0,  -4 ), new ( 2, 0, -2 ), new ( -3, 0, -5 ), new ( 3,  0, -3 ), 
             }
        },
        ["magecandles"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1, 0, 0 ),  new ( 1, 0, 0 ), new ( 2, 0, 2 ),  
                  new ( 1, 0, 3 ), new ( -1, 0, 3 ),  
                  new ( 3, 0, 5 ), new ( -3, 0, 5 ), 
             }
        },
    };

    /// <summary>
    /// Largest of the runic tables. It holds nineteen rune offsets, neutral corner mana torches,
    /// and three light plus three dark mana torch offsets for each diagonal suffix. It also holds
    /// seven candles, eight large rust crystal offsets (X of ±5 or Z of 5), and four inert ancient
    /// station offsets at (±5, 0, ±5). RunPatternCheckForRitualOfRunicPower3 tests every one of
    /// these entries.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfRunicPower3 = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( -1,  0,  -2 ), new ( -3, 0, -3 ), new ( -2, 0, -4 ), new ( 0, 0, -5 ), 
                  new ( 2,  0,  -4 ), new ( 3, 0, -3 ), new ( 1, 0, -2 ),

                  new ( -3, 0, 0 ), new ( -5, 0, -2 ), new ( -5, 0, -4 ), 
                  new ( -3,  0,  -6 ), new ( -1, 0, -6 ), new ( 1, 0, -6 ), 
                  new ( 3,  0,  -6 ), new ( 5, 0, -4 ), new ( 5, 0, -2 ), 
                  new ( 3,  0,  0 ),

                  new ( 1,  0,  0 ), new ( -1, 0, 0 )
             }
        },
        ["manatorches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -5,  0,  5 ), new ( 5, 0, 5 ), new ( -5, 0, -5 ), new ( 5, 0, -5 ),
             }
        },
        ["lightmanatorches-northwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 4,  0,  -3 ), new ( -4, 0, 3 ), new ( 3, 0, -4 ), 
             }
        },
        ["darkmanatorches-northwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 4,  0,  3 ), new ( -4, 0, -3 ), new ( 3, 0, 4 ), 
             }
        },
        ["lightmanatorches-northeast"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 4,  0,  3 ), new ( -4, 0, -3 ), new ( 3, 0, 4 ), 
             }
        },
        ["darkmanatorches-northeast"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( -4,  0,  3 ), new ( 4, 0, -3 ), new ( -3, 0, 4 ), 
             }
        },
        ["lightmanatorches-southeast"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 4,  0,  -3 ), new ( -4, 0,  3 ), new ( 3, 0, -4 ), 
             }
        },
        ["darkmanatorches-southeast"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( -4,  0,  -3 ), new ( 4, 0,  3 ), new ( -3, 0, -4 ), 
             }
        },
        ["lightmanatorches-southwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( 4,  0,  -3 ), new ( -4, 0,  3 ), new ( 3, 0, -4 ),
             }
        },
        ["darkmanatorches-southwest"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( -4,  0,  -3 ), new ( 4, 0,  3 ), new ( -3, 0, -4 ), 
             }
        },
        ["magecandles"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1, 0, 0 ),  new ( 1, 0, 0 ), new ( 2, 0, 2 ),  
                  new ( 1, 0, 3 ), new ( -1, 0, 3 ),  
                  new ( 3, 0, 5 ), new ( -3, 0, 5 ), 
             }
        },
        ["largerustcrystals"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern

                  new ( -5,  0,  -1 ), new ( -5, 0, -3 ), 
                  new ( 5,  0,  -1 ), new ( 5, 0,  -3 ), 
                  new ( -1,  0,  5 ), new ( -3, 0, 5 ), 
                  new ( 1,  0,  5 ), new ( 3, 0, 5 ), 
             }
        },
        ["inertartifacts"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Circle Outer
                  new ( -5,  0,  5 ), new ( 5, 0, 5 ), new ( -5, 0, -5 ), new ( 5, 0, -5 ),
             }
        },
        
    };

    /// <summary>
    /// Sixteen rune offsets with Z from -3 to 0, three torch offsets, and two candles at (±1, 0,
    /// -2). RunPatternCheckForRitualOfTheRust1 tests the torch offsets for non-inert light mana
    /// torches, not basic torches.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfTheRust1 = new()
    {
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1,  0,  0 ), new ( -3,  0, 0 ), new ( 1, 0, 0 ), new ( 3,  0, 0 ), new ( 0, 0, -2 ), 
                  new ( -2,  0,  -2 ), new ( 2, 0, -2 ), new ( -1, 0, -3 ), new ( 1,  0, -3 ), 
                  new ( 0, 0, -3 ), new ( -4,  0, -2 ), new ( -3,  0, -3 ), new ( -2, 0, -3 ), 
                  new ( 2, 0, -3 ), new ( 3,  0, -3 ), new ( 4,  0, -2 )
             }
        },
        ["torches"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -2,  0,  0 ), new ( 2, 0, 0 ), new ( 0, 0, -3 )
             }
        },
        ["magecandles"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1,  0,  -2 ), new ( 1,  0, -2 )
             }
        },
    };

    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfPyrolysis1;

    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfOrebringer1;

    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfWarding1;

    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfGrace1;

    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfResonance1;

    /// <summary>
    /// Eight crystal offsets: the diagonals at (±2, 0, ±2) and the four points at distance 3 along
    /// the axes. It also has five runes, including the centre, and four candle offsets on the same
    /// diagonals. RunCheckForWorldMagicTypeElementalInfusion is the only reader of this table.
    /// </summary>
    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfElementalInfusion = new()
    {
        ["crystals"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -2,  0,  -2 ), new ( -2,  0, 2 ), new ( 2, 0, -2 ), new ( 2,  0, 2 ),
                  new ( 0,  0,  -3 ), new ( -3,  0, 0 ), new ( 0, 0, 3 ), new ( 3, 0, 0 ), 
             }
        },
        ["runes"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -1,  0,  1 ), new ( 1, 0, 1 ), new ( -1, 0, -1 ), new ( 1,  0, -1 ),  
                  new ( 0,  0,  0 ),
             }
        },
        ["magecandles"] = new RitualPatternPartRM
        {
             Positions = new List<Vec3i>
             {
                  // "x , y, z"
       
                  // Bottom Level
       
                  // Symbol Pattern
                  new ( -2,  0,  -2 ), new ( -2,  0, 2 ), new ( 2, 0, -2 ), new ( 2,  0, 2 ),  
             }
        },
    };

    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfBinding;

    private static readonly Dictionary<string, RitualPatternPartRM> PatternForRitualOfStormsong1;
#endif

    /// <summary>
    /// Sets both blast damage values to 5 as soon as the object is built, before any Start hook
    /// runs. Their public setters let other code change them afterwards.
    /// </summary>
    public ModSystemRitualsRM()
    {
        BlastRadiusDamageBlock = 5;
        BlastRadiusDamageEntity = 5;
    }


    /// <summary>
    /// Returning true for every side makes the game load this system on both client and server.
    /// Start relies on that to set up both halves.
    /// </summary>
    public override bool ShouldLoad(EnumAppSide forSide)
    {
        return true;
    }

    /// <summary>
    /// Runs on both sides, before the side-specific start hooks. It stores the API, looks up the
    /// rift system, and creates the modifier system, so SpellcastingModifiersRM is null until this
    /// method has run.
    /// </summary>
    public override void Start(ICoreAPI api)
    {
        this.api = api;
        RiftSys = this.api.ModLoader.GetModSystem<ModSystemRifts>(true);
        // A new instance is created per side and exposed through the public field, so every caller
        // on that side shares this one object.
        SpellcastingModifiersRM = new SpellcastingModifierSystemRM();

        // The server weather system is looked up only here, so on a client wsysServer stays null.
        if (this.api.World.Side.IsServer())
        {
            wsysServer = this.api.ModLoader.GetModSystem<WeatherSystemServer>(true);
        }
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        this.capi = api;

        // Client-only particle setup. The server never calls InitEntityParticles, even though it
        // builds the ParticleSystem object as well.
        ParticleSystem.InitEntityParticles();
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        base.StartServerSide(api);
        this.sapi = api;
    }

    /// <summary>
    /// Check the area for runes, torches, and hay blocks for the Ritual of Decay pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfDecay(IWorldAccessor worldIn, BlockPos posIn)
    {
        // Pattern checks count only on the server. A client call or a null centre returns false
        // without reading any block, so a caller cannot tell the wrong side apart from a missing
        // pattern.
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        // One flag per part. Each starts true, so a part with an empty offset list passes, and a
        // flag turns false only at the first mismatching block of its part.
        bool result = true;
        bool result2 = true;
        bool result3 = true;

        //Check Runes
        foreach (var pos in PatternForRitualOfDecay["runes"].Positions)
        {
            // The world position is the centre plus the offset: centre (100, 60, 200) and offset
            // (0, 0, -3) give (100, 60, 197).
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // Runes are tested by class alone. Any BlockMagicRuneRM or subclass counts, whichever
            // rune variant it is.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                // Stopping at the first miss skips the rest of this part only. The later parts
                // still run, because the flags are combined only at the end.
                break;
            }
        }
        //Check Torches
        foreach (var pos in PatternForRitualOfDecay["torches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Substring test on the code path: a path containing either torch-basic-lit- or
            // lantern-large-up passes. Because of the trailing dash in the first text, whatever
            // follows it in the path is not checked.
            if (!block.Code.Path.Contains("torch-basic-lit-") && !block.Code.Path.Contains("lantern-large-up"))
            {
                result2 = false;
                break;
            }
        }
        //Check Hay Blocks
        foreach (var pos in PatternForRitualOfDecay["hayblocks"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Only hay whose path includes hay-normal- qualifies. string.Contains compares
            // ordinally and is case-sensitive.
            if (!block.Code.Path.Contains("hay-normal-"))
            {
                result3 = false;
                break;
            }
        }
        // All three parts must pass. With runes and torches correct but one hay block wrong, the
        // result is true && true && false, which is false.
        return result && result2 && result3;
    }

    /// <summary>
    /// Check the area for runes and torches for the Ritual of World Essence pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfWorldEssence(IWorldAccessor worldIn, BlockPos posIn)
    {
        // Same server-only and null guard as the other checks; it returns false before any block
        // is read.
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        // World Essence has only two parts, runes and torches, so it tracks two flags.
        bool result = true;
        bool result2 = true;

        //Check Runes
        foreach (var pos in PatternForRitualOfWorldEssence["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // Any BlockMagicRuneRM counts here. The layout does not care which rune is placed at
            // which offset.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }
        //Check Torches
        foreach (var pos in PatternForRitualOfWorldEssence["torches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Accepts the same two torch kinds as Decay. A single offset holding some other block,
            // such as a mana torch, fails the whole torch part.
            if (!block.Code.Path.Contains("torch-basic-lit-") && !block.Code.Path.Contains("lantern-large-up"))
            {
                result2 = false;
                break;
            }
        }
        // True only when every rune offset and every torch offset matched.
        return result && result2;
    }

    /// <summary>
    /// Check the area for runes, torches, and candles for the Ritual of Purification pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfPurification(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        bool result3 = true;

        //Check Runes
        foreach (var pos in PatternForRitualOfPurification["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }
        //Check Torches
        foreach (var pos in PatternForRitualOfPurification["torches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Neutral mana torch rule: the path must contain manatorch-neutral- and must not
            // contain -inert-. A neutral torch with -inert- in its path passes the first test but
            // fails the second, so it still fails.
            if (!block.Code.Path.Contains("manatorch-neutral-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }
        //Check Candles
        foreach (var pos in PatternForRitualOfPurification["magecandles"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            
            // Candles are tested by class, so any BlockMageCandleRM passes at each candle offset.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMageCandleRM)
            {
                result3 = false;
                break;
            }
        }
        // Runes, neutral mana torches and candles must all be present for Purification to pass.
        return result && result2 && result3;
    }

    /// <summary>
    /// Check the area for runes, torches, and candles for the Ritual of Corruption pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfCorruption(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        bool result3 = true;

        // The last dash-separated part of the centre block's code is read before any loop runs.
        // Only the exact strings east and west change the direction table used below. North, south
        // or any other ending keeps the north-south table.
        string blockCheck = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();

        //Check Runes
        foreach (var pos in PatternForRitualOfCorruption["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // First rune pass, over the shared Corruption table. Its flag is reused by the
            // direction-specific rune pass further down.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }

        //Check Torches
        foreach (var pos in PatternForRitualOfCorruption["torches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // The shared torch offsets at (±5, 0, 5) use the neutral mana torch rule, whatever the
            // altar's facing.
            if (!block.Code.Path.Contains("manatorch-neutral-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }

        // Defaults to the north-south table. The equality tests below are case-sensitive, so an
        // ending such as East would not switch the table.
        Dictionary<string, RitualPatternPartRM> dictionaryAccess = PatternForRitualOfCorruptionNorthSouth;

        if (blockCheck.Equals("east") || blockCheck.Equals("west"))
        {
            dictionaryAccess = PatternForRitualOfCorruptionEastWest;
        }

        //Check Candles
        foreach (var pos in dictionaryAccess["magecandles"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            
            // The candle offsets come from the chosen direction table, so the candle layout
            // depends on the centre block's facing.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMageCandleRM)
            {
                result3 = false;
                break;
            }
        }

        //Check Runes based on the altar's facing
        
        foreach (var pos in dictionaryAccess["runes"].Positions)
        {
            // Second rune pass, which reuses the result flag. It can only clear that flag, so the
            // rune part passes only when both the shared runes and the facing-specific runes are
            // all present.
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }

        // Three flags cover four loops, because both rune passes share result.
        return result && result2 && result3;
    }


    /// <summary>
    /// Check the area for runes and manatorches for the Ritual of Creation pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfCreation1(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        
        //Check Runes
        foreach (var pos in PatternForRitualOfCreation1["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // Nine rune offsets. (-1, 0, 3) is listed twice, so it is simply tested twice.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }

        //Check ManaTorch
        foreach (var pos in PatternForRitualOfCreation1["manatorches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Light mana torch rule: manatorch-light- must be in the path and -inert- must not. A
            // neutral or dark mana torch at (±5, 0, 5) fails.
            if (!block.Code.Path.Contains("manatorch-light-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }
        // True only when all nine rune offsets and both light torches match.
        return result && result2;
    }
    
    /// <summary>
    /// Check the area for runes and manatorches for the Ritual of Destruction pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfDestruction1(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        
        //Check Runes
        foreach (var pos in PatternForRitualOfDestruction1["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }

        //Check ManaTorch
        foreach (var pos in PatternForRitualOfDestruction1["manatorches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Dark mana torch rule: manatorch-dark- must be present and -inert- absent, at each of
            // the four corners.
            if (!block.Code.Path.Contains("manatorch-dark-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }
        // Both the rune part and the dark torch part must pass for Destruction.
        return result && result2;
    }

    /// <summary>
    /// Check the area for runes and manatorches for the Ritual of Balance pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfBalance1(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        
        //Check Runes
        foreach (var pos in PatternForRitualOfBalance1["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }

        //Check ManaTorch
        foreach (var pos in PatternForRitualOfBalance1["manatorches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Balance uses the neutral rule at the same four corners where Destruction requires
            // dark torches. The torch type is what tells the two rituals apart at the corners.
            if (!block.Code.Path.Contains("manatorch-neutral-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }
        // True only with all nine Balance runes and four non-inert neutral corner torches.
        return result && result2;
    }

    /// <summary>
    /// Check the area for runes, manatorches and candles for the Ritual of Runic Power pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfRunicPower1(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        bool result3 = true;

        //Check Runes
        foreach (var pos in PatternForRitualOfRunicPower1["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // The rune list includes (0, 0, 0), so the block at posIn itself must be a
            // BlockMagicRuneRM for this part to pass.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }

        //Check ManaTorch
        foreach (var pos in PatternForRitualOfRunicPower1["manatorches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Neutral mana torch rule at the four (±5, 0, ±5) corners.
            if (!block.Code.Path.Contains("manatorch-neutral-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }
        //Check Candles
        foreach (var pos in PatternForRitualOfRunicPower1["magecandles"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            
            // Nine candle offsets, each of which must hold a BlockMageCandleRM.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMageCandleRM)
            {
                result3 = false;
                break;
            }
        }
        // Runes, corner torches and candles must all match for the first Runic Power tier.
        return result && result2 && result3;
    }
    
    /// <summary>
    /// Check the area for runes, manatorches and candles for the Ritual of Runic Power pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfRunicPower2(IWorldAccessor worldIn, BlockPos posIn, string centerblockIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        bool result3 = true;
        bool result4 = true;
        bool result5 = true;
        
        // The two lookup keys are built from the caller's string. For example, centerblockIn
        // northeast gives lightmanatorches-northeast and darkmanatorches-northeast. The table has
        // such keys only for northwest, northeast, southeast and southwest. Any other value makes
        // the indexer throw KeyNotFoundException at the light torch loop, after the rune and
        // neutral torch parts have already been read.
        string blockCheck = "lightmanatorches-" + centerblockIn;
        string blockCheck2 = "darkmanatorches-" + centerblockIn;

        //Check Runes
        foreach (var pos in PatternForRitualOfRunicPower2["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // Six rune offsets, including (0, 0, 0), so the centre block must itself be a rune.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }

        //Check ManaTorch
        foreach (var pos in PatternForRitualOfRunicPower2["manatorches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // The four corner torches are checked as neutral, separately from the facing-specific
            // light and dark torches.
            if (!block.Code.Path.Contains("manatorch-neutral-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }

        //Check ManaTorch Light
        foreach (var pos in PatternForRitualOfRunicPower2[blockCheck].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Light mana torch rule applied to the offsets chosen by centerblockIn.
            if (!block.Code.Path.Contains("manatorch-light-") || block.Code.Path.Contains("-inert-"))
            {
                result3 = false;
                break;
            }
        }
        
        //Check ManaTorch Dark
        foreach (var pos in PatternForRitualOfRunicPower2[blockCheck2].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Dark mana torch rule applied to the offsets under the matching dark key.
            if (!block.Code.Path.Contains("manatorch-dark-") || block.Code.Path.Contains("-inert-"))
            {
                result4 = false;
                break;
            }
        }
        
        //Check Candles
        foreach (var pos in PatternForRitualOfRunicPower2["magecandles"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            
            // Seven candle offsets, tested by class.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMageCandleRM)
            {
                result5 = false;
                break;
            }
        }
        
        // All five parts must pass; one wrong block in any part makes the whole check false.
        return result && result2 && result3 && result4 && result5;
    }
    
    /// <summary>
    /// Check the area for runes, manatorches, candles, crystals and artifacts for the Ritual of Runic Power pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfRunicPower3(IWorldAccessor worldIn, BlockPos posIn, string centerblockIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        bool result3 = true;
        bool result4 = true;
        bool result5 = true;
        bool result6 = true;
        bool result7 = true;
        
        // Same key scheme as RunicPower2, resolved against this method's own table. Only the four
        // diagonal suffixes exist there, and any other value throws KeyNotFoundException when the
        // light torch list is indexed.
        string blockCheck = "lightmanatorches-" + centerblockIn;
        string blockCheck2 = "darkmanatorches-" + centerblockIn;

        //Check Runes
        foreach (var pos in PatternForRitualOfRunicPower3["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // Nineteen rune offsets, ending with (1, 0, 0) and (-1, 0, 0) beside the centre.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }

        //Check ManaTorch
        foreach (var pos in PatternForRitualOfRunicPower3["manatorches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            if (!block.Code.Path.Contains("manatorch-neutral-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }

        //Check ManaTorch Light
        foreach (var pos in PatternForRitualOfRunicPower3[blockCheck].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Light mana torch rule on the three offsets for the chosen suffix.
            if (!block.Code.Path.Contains("manatorch-light-") || block.Code.Path.Contains("-inert-"))
            {
                result3 = false;
                break;
            }
        }
        
        //Check ManaTorch Dark
        foreach (var pos in PatternForRitualOfRunicPower3[blockCheck2].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Dark mana torch rule on the three offsets under the matching dark key.
            if (!block.Code.Path.Contains("manatorch-dark-") || block.Code.Path.Contains("-inert-"))
            {
                result4 = false;
                break;
            }
        }
        
        //Check Candles
        foreach (var pos in PatternForRitualOfRunicPower3["magecandles"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMageCandleRM)
            {
                result5 = false;
                break;
            }
        }
        
        //Check Large Rust Crystals
        foreach (var pos in PatternForRitualOfRunicPower3["largerustcrystals"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Crystals are matched by the path text elementalcrystals-rust-large-, not by
            // BlockElementalCrystalRM type. A crystal whose path lacks that text fails.
            if (!block.Code.Path.Contains("elementalcrystals-rust-large-"))
            {
                result6 = false;
                break;
            }
        }
        
        //Check Inert Artifacts
        foreach (var pos in PatternForRitualOfRunicPower3["inertartifacts"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // Opposite of the torch rule: the path must contain magicstationancient and must also
            // contain -inert-. A path missing either text fails.
            if (!block.Code.Path.Contains("magicstationancient") || !block.Code.Path.Contains("-inert-"))
            {
                result7 = false;
                break;
            }
        }
        
        // Seven parts joined by AND: runes, neutral corner torches, light and dark diagonal
        // torches, candles, large rust crystals and inert stations.
        return result && result2 && result3 && result4 && result5 && result6 && result7;
    }

    /// <summary>
    /// Check the area for crystals, runes and candles for the Ritual of Elemental Infusion pattern.
    /// </summary>
    public bool RunCheckForWorldMagicTypeElementalInfusion(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        bool result3 = true;

        //Check Crystals
        foreach (var pos in PatternForRitualOfElementalInfusion["crystals"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // Crystals are checked by class, so any BlockElementalCrystalRM passes whatever its
            // element or size. The RunicPower3 check instead requires the large rust variant by
            // path.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockElementalCrystalRM)
            {
                result = false;
                break;
            }
        }
        //Check Runes
        foreach (var pos in PatternForRitualOfElementalInfusion["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // Five rune offsets: the four diagonals at (±1, 0, ±1) and the centre itself.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result2 = false;
                break;
            }
        }
        //Check Candles
        foreach (var pos in PatternForRitualOfElementalInfusion["magecandles"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            
            // Four candle offsets on the (±2, 0, ±2) diagonals.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMageCandleRM)
            {
                result3 = false;
                break;
            }
        }
        
        // The crystal, rune and candle parts must all pass.
        return result && result2 && result3;
    }

    
    /// <summary>
    /// Check the area for runes, torches and candles for the Ritual of the Rust pattern.
    /// </summary>
    public bool RunPatternCheckForRitualOfTheRust1(IWorldAccessor worldIn, BlockPos posIn)
    {
        if (worldIn.Api.Side != EnumAppSide.Server || posIn == null)
        {
            return false;
        }

        bool result = true;
        bool result2 = true;
        bool result3 = true;

        //Check Runes
        foreach (var pos in PatternForRitualOfTheRust1["runes"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);

            // Sixteen rune offsets, all with Z between -3 and 0, so every rune lies on the
            // centre's row or behind it along negative Z.
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMagicRuneRM)
            {
                result = false;
                break;
            }
        }
        //Check Torches
        foreach (var pos in PatternForRitualOfTheRust1["torches"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            Block block = worldIn.BlockAccessor.GetBlock(blockPos);

            // The torches key is tested with the light mana torch rule. A basic torch or a lantern
            // at (-2, 0, 0), (2, 0, 0) or (0, 0, -3) fails.
            if (!block.Code.Path.Contains("manatorch-light-") || block.Code.Path.Contains("-inert-"))
            {
                result2 = false;
                break;
            }
        }
        //Check Candles
        foreach (var pos in PatternForRitualOfTheRust1["magecandles"].Positions)
        {
            BlockPos blockPos = posIn.AddCopy(pos.X, pos.Y, pos.Z);
            
            if (worldIn.BlockAccessor.GetBlock(blockPos) is not BlockMageCandleRM)
            {
                // Only two candle offsets, (±1, 0, -2), each of which must be a BlockMageCandleRM.
                result3 = false;
                break;
            }
        }
        // Runes, light mana torches and candles must all be in place for the Rust check to pass.
        return result && result2 && result3;
    }
}
