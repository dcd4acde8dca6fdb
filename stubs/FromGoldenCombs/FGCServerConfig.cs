// Replaces the outside plug-in FromGoldenCombs: its server settings, of which only the Langstroth harvest time is read.
namespace FromGoldenCombs.Util.Config
{
    public class FGCServerConfig
    {
        public static FGCServerConfig Current { get; set; } = new FGCServerConfig();

        /// <summary>Days until a Langstroth hive can be harvested, counted in 30-day months.</summary>
        public float LangstrothDaysToHarvestIn30DayMonths = 7;
    }
}
