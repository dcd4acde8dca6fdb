// Replaces the outside genetics library Genelib: the entity behavior that carries a genome and hands it to the interpreters.
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Genelib
{
    /// <summary>
    /// Reads from the entity type's attributes "interpreters" (names registered with GenomeType) and "genome"
    /// (locus → two alleles), and once the entity is initialized hands itself, genome included, to each interpreter.
    /// </summary>
    public class EntityBehaviorGenetics : EntityBehavior
    {
        public Genome Genome { get; set; }
        private string[] interpreters = new string[0];

        public EntityBehaviorGenetics(Entity entity) : base(entity) { }

        public override string PropertyName() => "genelib.genetics";

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            interpreters = attributes?["interpreters"].AsStringArray() ?? new string[0];
            var genome = attributes?["genome"].AsObject<Dictionary<string, string[]>>();
            if (Genome == null && genome != null) Genome = new Genome(genome);
        }

        public override void AfterInitialized(bool onFirstSpawn) => Interpret();

        public void Interpret()
        {
            if (Genome == null) return;
            foreach (var name in interpreters) GenomeType.GetInterpreter(name)?.Interpret(this);
        }
    }
}
