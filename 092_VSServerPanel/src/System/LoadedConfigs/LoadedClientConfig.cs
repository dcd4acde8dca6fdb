/*
 * Client settings saved locally; ShowOnLoad defaults to opening the panel.
 */
namespace VSServerPanel.System.LoadedConfigs;

public class LoadedClientConfig
{
    public bool ShowOnLoad { get; set; } = true;
}
