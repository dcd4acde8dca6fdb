namespace Watersheds.DebugMaps;

/// <summary>
/// Debug map modes for erosion; modes differ in which side channel they show, applied displacement
/// or recorded intent.
/// </summary>
public enum ErosionDebugMode
{
	/// <summary>Red/Blue/Green mapped height displacement — APPLIED side channel.</summary>
	HeightDisplacement = 0,

	/// <summary>Grayscale ridge/valley map — RECORD side channel (intent).</summary>
	RidgeMap = 1,

	/// <summary>HeightDisplacement as the base layer with RidgeMap blended over it.</summary>
	Combined = 2,
}
