/*
 * Shows a title button that turns into an editable ticker box, driven by the DataContext's
 * TickerTitleEditor. Picking, entering or cancelling in the box clears it and forwards to the
 * editor. On focus loss, the edit ends only if no drop-down or control part still holds focus;
 * CommitOnLostFocus then chooses commit or cancel.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;

namespace CYRINO.App.Controls;

public partial class TickerTitle : UserControl
{
    public TickerTitle()
    {
        InitializeComponent();
        // With no editor, an empty suggestion list is returned.
        TickerBox.Suggest = (text, ct) =>
            Editor?.GetSuggestionsAsync(text, ct) ?? Task.FromResult(Enumerable.Empty<object>());
        TickerBox.Picked += item => Finish(e => e.Pick(item.Contract));
        TickerBox.Entered += text => Finish(e => e.CommitAsync(text));
        TickerBox.Cancelled += () => Finish(e => e.Cancel());
        TitleButton.Click += (_, _) => BeginEdit();
        RecentButton.Click += (_, _) => TickerBox.IsDropDownOpen = !TickerBox.IsDropDownOpen;
        // Posted so focus has settled on its new target before EndEditIfUnfocused checks it.
        TickerBox.LostFocus += (_, _) => Dispatcher.UIThread.Post(EndEditIfUnfocused);
    }

    public bool CommitOnLostFocus { get; init; }

    TickerTitleEditor? Editor => (DataContext as ITickerTitled)?.TickerEditor;

    void BeginEdit()
    {
        var editor = Editor;
        if (editor is null) return;
        var recents = editor.GetRecentSuggestions();
        TickerBox.Reset(recents);
        editor.Begin();
        // Deferred to Loaded priority so the box exists in layout before it is focused; the
        // drop-down opens only when there are recent entries.
        Dispatcher.UIThread.Post(() =>
        {
            TickerBox.FocusBox();
            TickerBox.IsDropDownOpen = recents.Count > 0;
        }, DispatcherPriority.Loaded);
    }

    void Finish(Action<TickerTitleEditor> action)
    {
        TickerBox.Reset(null);
        if (Editor is { } editor) action(editor);
    }

    void EndEditIfUnfocused()
    {
        var editor = Editor;
        if (editor is not { IsEditing: true }) return;
        if (TickerBox.IsDropDownOpen || RecentButton.IsFocused || TickerBox.HasFocus) return;
        var text = TickerBox.Text;
        if (CommitOnLostFocus)
            Finish(e => e.CommitAsync(text));
        else
            Finish(e => e.Cancel());
    }
}
