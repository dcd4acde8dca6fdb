/*
 * Gives the partial RMHelpers class a public parameterless constructor that performs no setup.
 */
namespace dravolor.src.system;

public partial class RMHelpers
{
    public RMHelpers()
    {
    }
}
