// Replaces the outside genetics library Genelib: a genome of autosomal loci, two alleles at each.
using System.Collections.Generic;
using System.Linq;

namespace Genelib
{
    public class Genome
    {
        private readonly Dictionary<string, string[]> autosomal;

        /// <param name="autosomal">locus name → its two alleles</param>
        public Genome(IDictionary<string, string[]> autosomal)
        {
            this.autosomal = new Dictionary<string, string[]>(autosomal);
        }

        /// <summary>Both alleles at the locus are the given one.</summary>
        public bool Homozygous(string locus, string allele)
            => autosomal.TryGetValue(locus, out var pair) && pair.Length > 0 && pair.All(a => a == allele);

        /// <summary>At least one allele at the locus is the given one.</summary>
        public bool HasAutosomal(string locus, string allele)
            => autosomal.TryGetValue(locus, out var pair) && pair.Contains(allele);
    }
}
