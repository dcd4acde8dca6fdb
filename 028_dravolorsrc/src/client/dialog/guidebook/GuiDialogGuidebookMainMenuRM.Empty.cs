using Vintagestory.API.Client;

namespace dravolor.src.client.dialog.guidebook
{
    public partial class GuiDialogGuidebookMainMenuRM : GuiDialogGeneric
    {
    }
}
