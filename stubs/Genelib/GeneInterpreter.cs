// Replaces the outside genetics library Genelib: what turns an entity's genome into its looks.
namespace Genelib
{
    public interface GeneInterpreter
    {
        string Name { get; }
        void Interpret(EntityBehaviorGenetics genetics);
    }
}
