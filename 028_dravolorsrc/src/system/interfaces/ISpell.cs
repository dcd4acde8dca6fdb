/*
 * Declares the contract each spell implements: fixed identity text, tunable casting numbers and
 * flags, particle and sound references, and four callbacks. The callbacks follow a held cast from
 * its start, through repeated steps, to a stop or a cancel. Each callback receives the item slot,
 * the caster and the block or entity selection. Each also takes the same three prism booleans in
 * its parameter list.
 */
using dravolor.src.system.enums;
using System;
using System.ComponentModel.Design;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.interfaces
{
    public interface ISpell
    {
        //properties
        public string Id { get; } // Spellname
        public string Name { get; } // Common name
        public string Description { get; }

        public int Tier { get; set; } //Spell effects tier
        public string Acquired { get; set; } //Spell learning -levelup ; scroll
        public string Element {  get; set; }
        public string EssenceType { get; set; } // Source - celestial, revealed, umbral 
        public string School { get; set; } // Spell category
        public int ManaCost { get; set; }
        public float CastTime { get; set; } // in seconds
        public float Duration { get; set; } // in seconds
        public float Damage { get; set; } //applies to buffs, dots, hit percetages
        public float Stats {  get; set; } // applies to buffs, dots
        public float Effect { get; set; } // general purpose multiplier
        public float Range { get; set; }
        public bool EffectsOtherClosePlayers { get; set; }
        public bool MoveWhileCasting { get; set; }
        public bool CanUseAttributeModifiers { get; set; }
        public bool HasElementalVariants { get; set; }
        public EnumBuffType BuffType { get; set; }
        public EnumBuffDurationType BuffDurationType { get; set; }
        // particle effects
        public string RunParticlesCasting { get; set; }
        public string RunParticlesComplete { get; set; }
        public string RunParticlesEffect { get; set; }
        // sounds
        public AssetLocation SoundAssetLocationSpellCastingSuccessful { get; set; }
        // help contributing to spell research
        public bool ResearchableBySpellforge { get; set; }


        //Spell Methods
        void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);
        /// <summary>
        /// OnCastStep receives secondsUsed, the time the cast has been held so far, and returns a
        /// bool, so an implementation can compare it with CastTime. OnCastStart instead reports
        /// through its ref EnumHandHandling argument.
        /// </summary>
        bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);
        /// <summary>
        /// OnCastStop is the only stage that receives a leftover duration and an infinite flag.
        /// applyAsInfiniteIn defaults to false; the default comes from the declared type, so
        /// callers holding an ISpell get false when they omit it.
        /// </summary>
        void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false);
        /// <summary>
        /// OnCastCancel additionally receives the game's EnumItemUseCancelReason, so an
        /// implementation can respond to why the cast was interrupted, and it returns a bool to its
        /// caller.
        /// </summary>
        bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);
    }
}
