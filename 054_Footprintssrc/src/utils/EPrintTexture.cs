using System;

using Vintagestory.API.MathTools;

namespace Footprints.src.utils {
    // Enum to represent different print textures, for ease of usage instead of several variables of strings of numbers
    // IMPORTANT: Identical to index order of PRints.Textures
    public enum EPrintTexture
    {
        // index order must be identical to PRints.Textures
        bear, // 0
        /// <summary>
        /// Each value is used as an index, so values are only appended; inserting or reordering
        /// shifts every later texture.
        /// </summary>
        chicken, // 1
        deer, // 2
        fox, // 3
        elk, // 4
        gazelle, // 5
        goat, // 6
        hare, // 7
        hyena, // 8
        moose, // 9
        pig, // 10
        raccoon, // 11
        sheep, // 12
        wolf, // 13
        /// <summary>
        /// player, playerCustom and playerfox are separate entries; fallback sits between them at
        /// 16 and keeps that position.
        /// </summary>
        player, // 14
        playerCustom, // 15
        fallback, // 16
        horse, // 17
        cat, // 18
        playerfox, // 19
        auroch, // 20
        bird, // 21
        duck, // 22
        hedgehog, // 23
        squirrel, // 24
        yak, // 25
        dragon, // 26
        dasyuridae, // 27
        meiolaniidae, // 28
        bovinae, // 29
        diprotodontidae, // 30
        thylacoleonidae, // 31
        vombatidae, // 32
        elephantidae, // 33
        spheniscidae, // 34
        manidae, // 35
        acanthisittidae, // 36
        aegothelidae, // 37
        anatidae, // 38
        apterygidae, // 39
        aptornithidae, // 40
        dinornithidae, // 41
        emeidae, // 42
        megalapterygidae, // 43
        rallidae, // 44
        /// <summary>
        /// The highest value is 45, so the texture list needs 46 entries in this exact order.
        /// </summary>
        strigopidae, // 45
        /// <summary>No print type set; it draws with the default texture.</summary>
        none, // 46
    }

}
