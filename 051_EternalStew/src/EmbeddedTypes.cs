/*
 * Static debug switches, all off by default, plus the meal visual layouts and the stew lifecycle
 * states.
 */
namespace EternalStew
{
	public static class EsDebugFlags
	{
		public static bool LogDebug = false;
		public static bool LogChunkRetention = false;
		public static bool ShowDebugHud = false;
	}
	public enum EsMealVisualLayout
	{
		None,
		VegetableStew,
		MeatyStew,
		Soup,
		Porridge,
		ScrambledEggs,
		Rot
	}
	public enum EsStewState
	{
		Empty,
		Raw,
		Simmering,
		Cooked,
		KeptWarm,
		Cooling
	}
}
