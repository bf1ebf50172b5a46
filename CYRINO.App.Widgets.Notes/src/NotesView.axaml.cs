using Avalonia.Controls;

namespace CYRINO.App.Widgets.Notes;

public partial class NotesView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the control's markup; the view has no code of its own.
    /// </summary>
    public NotesView() => InitializeComponent();
}
