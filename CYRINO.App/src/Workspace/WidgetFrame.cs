using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace CYRINO.App.Workspace;

/// <summary>Chrome around one widget in the workspace: a header with the widget's icon and title (or a custom title the
/// widget returned) and its action buttons, with the widget body below it. The frame is dragged by its header.</summary>
public partial class WidgetFrame : UserControl
{
    private readonly DragGesture _drag;

    /// <summary>Creates an empty frame, for XAML.</summary>
    public WidgetFrame()
    {
        InitializeComponent();

        // A fullscreen widget can't be dragged.
        _drag = new DragGesture(Header, RoutingStrategies.Bubble, () => Widget?.IsFullscreen != true);
        _drag.Started += screen => DragStarted?.Invoke(this, screen);
        _drag.Moved += screen => DragMoved?.Invoke(this, screen);
        _drag.Dropped += screen => DragDropped?.Invoke(this, screen);
        _drag.Cancelled += () => DragCancelled?.Invoke(this);

        // Click-anywhere-to-focus: a press on any of the frame, even one a button or row under the pointer already
        // handled, focuses the widget's body - unless something in the frame already holds focus.
        AddHandler(PointerPressedEvent, OnPointerPressedAnywhere, RoutingStrategies.Bubble, handledEventsToo: true);
    }

    public WidgetFrame(WidgetItem widget) : this()
    {
        // Set before the body is created, so the frame's bindings and Widget resolve to this item
        // from the start.
        DataContext = widget;
        AutomationProperties.SetAutomationId(this, "Widget." + widget.Tool);

        Body = WidgetViewFactory.Create(widget);
        // The body must be focusable so a press can move focus to it. Leaving it out of the tab
        // order keeps Tab moving between the controls inside it.
        Body.Focusable = true;
        KeyboardNavigation.SetIsTabStop(Body, false);
        BodyHost.Content = Body;

        if (WidgetViewFactory.CreateTitle(widget) is { } title) TitleHost.Content = title;

        // The source menu: only on a single-source widget.
        if (widget.IsSingleSource)
        {
            FillSourceMenu(widget);
            // The menu is filled at construction and checked again on every opening, because
            // selection, availability and tips can change while it is closed.
            SourceMenu.Opening += (_, _) => CheckCurrentSource(widget);
        }
    }

    /// <summary>The menu behind the title's source button, typed - the Flyout property reads back as a FlyoutBase.</summary>
    private MenuFlyout SourceMenu => (MenuFlyout)SourceMenuButton.Flyout!;

    /// <summary>Fills the menu with one radio item per source the widget offers; picking one selects it on the widget.</summary>
    private void FillSourceMenu(WidgetItem widget)
    {
        SourceMenu.Items.Clear();
        foreach (WidgetSourceItem source in widget.SourceItems)
        {
            MenuItem item = new() { Header = source.Name, Tag = source, ToggleType = MenuItemToggleType.Radio,
                Icon = new PathIcon { Width = 12, Height = 12, Data = source.Icon } };
            item.Click += (_, _) => widget.SelectSource(source.Id);
            SourceMenu.Items.Add(item);
        }
    }

    /// <summary>Shows the menu's selection and availability on every opening; the items are rebuilt first only when the
    /// widget changed its list.</summary>
    private void CheckCurrentSource(WidgetItem widget)
    {
        // Items are compared to the widget's list by their Tag, using the type's own Equals, so a
        // changed, reordered or resized list rebuilds the menu before the checks below run.
        if (!SourceMenu.Items.OfType<MenuItem>().Select(item => item.Tag).OfType<WidgetSourceItem>().SequenceEqual(widget.SourceItems))
            FillSourceMenu(widget);

        foreach (MenuItem item in SourceMenu.Items.OfType<MenuItem>())
            if (item.Tag is WidgetSourceItem source)
            {
                item.IsChecked = source.IsSelected;
                item.Opacity = source.IsAvailable ? 1 : 0.5;
                ToolTip.SetTip(item, source.Tip);
            }
    }

    /// <summary>The widget's body view.</summary>
    public Control Body { get; }

    /// <summary>
    /// Null until a WidgetItem is set as DataContext, as with the parameterless constructor.
    /// </summary>
    public WidgetItem? Widget => DataContext as WidgetItem;

    /// <summary>Clears the DataContext of the widget body and of the title control, which a host does when the frame
    /// leaves the tree.</summary>
    public void Release()
    {
        // Clearing the DataContexts cuts the bindings from these views to the widget. A title
        // control is only cleared when it replaced the default text block.
        if (Body is { } body) body.DataContext = null;

        if (TitleHost.Content is Control title) title.DataContext = null;
    }

    /// <summary>Focuses the body on a press inside the frame, unless something in the frame already holds focus.</summary>
    private void OnPointerPressedAnywhere(object? sender, PointerPressedEventArgs e)
    {
        // If the frame already holds focus (a text box in the body, say), a press leaves it there
        // rather than pulling focus back to the body.
        if (IsKeyboardFocusWithin || Body == null) return;

        // The handler also sees presses that are already handled, so it only acts on presses whose
        // source is this frame or a visual inside it.
        if (e.Source is not Visual source || (source != this && !this.IsVisualAncestorOf(source))) return;

        Body.Focus(NavigationMethod.Pointer);
    }

    /// <summary>Where the header was grabbed, in this frame's coordinates.</summary>
    public Point GrabOffset => Header.TranslatePoint(_drag.GrabOffset, this) ?? _drag.GrabOffset;

    /// <summary>The header drag, in screen coordinates.</summary>
    public event Action<WidgetFrame, PixelPoint>? DragStarted;
    public event Action<WidgetFrame, PixelPoint>? DragMoved;
    public event Action<WidgetFrame, PixelPoint>? DragDropped;
    public event Action<WidgetFrame>? DragCancelled;
}
