/*
 * Turns a rat's genome into a coat number and stores it on the entity as the watched int
 * "textureIndex". Interpret reads the genome from the genetics behavior. GetPhenotype then walks a
 * decision tree over the albino, agouti, brown, chinchilla and blue genes, and the result is
 * written back.
 */
using Genelib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Rats.Interpreter;

public struct RatPhenotype
{
    /// <summary>
    /// Coat index, copied unchanged into textureIndex; 0 is the albino case.
    /// </summary>
    public int coat;
}

public class RatGenetics : GeneInterpreter
{
    public string Name => "Rat";

    void GeneInterpreter.Interpret(EntityBehaviorGenetics genetics)
    {
        Entity entity = genetics.entity;
        Genome genome = genetics.Genome;

        RatPhenotype phenotype = GetPhenotype(genome);

        // Watched attributes are synced to clients, so the chosen texture index reaches them.
        entity.WatchedAttributes.SetInt("textureIndex", phenotype.coat);
    }

    private static RatPhenotype GetPhenotype(Genome genome)
    {
        RatPhenotype pheno = new RatPhenotype();

        // Albino overrides all so we can skip out early
        if (genome.Homozygous("albino", "albino"))
        {
            pheno.coat = 0;
            return pheno;
        }

        // Color Coat
        bool agouti = genome.HasAutosomal("agouti", "agouti");
        bool brown = genome.Homozygous("brown", "chocolate");
        bool chinchilla = genome.Homozygous("albino", "chinchilla");
        bool blue = genome.Homozygous("blue", "blue");

        // Under agouti, brown only changes the coat when chinchilla is present; for example,
        // agouti, not chinchilla and blue gives 4 whether or not brown is set.
        if (agouti)
        {
            if (chinchilla)
            {
                if (blue)
                {
                    pheno.coat = brown ? 7 : 5;
                }
                else
                {
                    pheno.coat = brown ? 6 : 1;
                }
            }
            else
            {
                pheno.coat = blue ? 4 : 1;
            }
        }
        else
        {
            // Non-agouti branch: for example, not brown, chinchilla and blue gives 9.
            if (brown)
            {
                if (chinchilla)
                {
                    pheno.coat = blue ? 9 : 10;
                }
                else
                {
                    pheno.coat = blue ? 8 : 3;
                }
            }
            else
            {
                if (chinchilla)
                {
                    pheno.coat = blue ? 9 : 8;
                }
                else
                {
                    pheno.coat = blue ? 8 : 2;
                }
            }
        }

        return pheno;
    }
}
