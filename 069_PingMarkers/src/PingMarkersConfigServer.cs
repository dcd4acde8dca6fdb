/// <summary>
/// Server settings; EnableGlobalPings lets players outside any group broadcast pings to every
/// connected client.
/// </summary>
public class PingMarkersConfigServer
{
	public bool EnableGlobalPings = false;
}
