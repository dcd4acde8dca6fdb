using System.Collections.Generic;

namespace DynamicClassesModSystem
{
    /// <summary>
    /// One trait as the trait config files list it: Points is its cost (negative for positive traits, which spend
    /// points) and TypeOrd 1 marks a positive, 0 a negative trait; Attributes are the entity stats it changes.
    /// </summary>
    public class DynamicTraitDef
    {
        public string Code { get; set; } = "";
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public int Points { get; set; }
        public int TypeOrd { get; set; }
        public Dictionary<string, double> Attributes { get; set; } = new Dictionary<string, double>();
        public List<string> IncompatibleWith { get; set; } = new List<string>();
    }

    /// <summary>A titled group of trait codes the dialog lists together; MaxChoices 0 means no limit.</summary>
    public class DynamicTraitGroup
    {
        public string Title { get; set; } = "";
        public List<string> Codes { get; set; } = new List<string>();
        public string Description { get; set; } = "";
        public int MaxChoices { get; set; }
    }
}
