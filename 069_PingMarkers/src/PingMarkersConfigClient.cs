/// <summary>
/// Client settings loaded from and written back to a JSON file; the renderer copies its display
/// values once when built, while cooldown, ping reach, colour and entity-sticking are read on each
/// use.
/// </summary>
public class PingMarkersConfigClient
{
	public float MaxRenderDistanceMeters = 10000.0f;
	
	public float MaxPingDistanceMeters = 100.0f;
	
	public float CooldownSeconds = 1.0f;
	
	public bool ShowDistance = true;
	
	public int DistanceTextDigits;
	
	public bool ShowPlayerName = true;
	
	public bool ShowPingedTargetName;
	
	public bool ShowPingedTargetType;
	
	public bool ColorByEyeColor = true;
	
	public string CustomPingColorHex = "#ffffff";
	
	public bool StickToEntities = true;
}
