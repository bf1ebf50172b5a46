/*
 * Builds the visual tab for one view in code, binding each piece by path to the tab's inherited
 * data context, so the view object supplies its name, selection, rename state and commands. The
 * tab's context menu, name editor and close button pass user actions either to bound commands or
 * to this class's event handlers.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace CYRINO.App.Workspace;

public partial class WorkspaceView : UserControl
{
   /// <summary>
   /// Builds the tab of a view with its context menu, name editor and close button.
   /// </summary>
   Border BuildViewTab()
   {
      var tab = new Border();
      AutomationProperties.SetAutomationId(tab, "Workspace.ViewTab");
      tab.Classes.Add("viewTab");
      // Adds or removes the "selected" style class whenever IsSelected changes on the data
      // context.
      tab.BindClass("selected", new Binding("IsSelected"), null!);
      tab.AttachedToVisualTree += OnViewTabAttached;

      var menu = new ContextMenu();
      tab.ContextMenu = menu;
      menu.Opening += OnViewTabMenuOpening;

      var duplicate = new MenuItem { Header = "Duplicate" };
      menu.Items.Add(duplicate);
      duplicate.Bind(MenuItem.CommandProperty, new Binding("DuplicateCommand"));

      menu.Items.Add(new Separator());

      var moveLeft = new MenuItem { Header = "Move left" };
      menu.Items.Add(moveLeft);
      moveLeft.Bind(MenuItem.CommandProperty, new Binding("MoveLeftCommand"));
      // Binding IsEnabled greys the item out, rather than hiding it, when the view cannot move
      // that way.
      moveLeft.Bind(InputElement.IsEnabledProperty, new Binding("CanMoveLeft"));

      var moveRight = new MenuItem { Header = "Move right" };
      menu.Items.Add(moveRight);
      moveRight.Bind(MenuItem.CommandProperty, new Binding("MoveRightCommand"));
      moveRight.Bind(InputElement.IsEnabledProperty, new Binding("CanMoveRight"));

      // No command is bound here, and the item is shown only while CanMoveOut is true.
      var moveToWindow = new MenuItem();
      menu.Items.Add(moveToWindow);
      moveToWindow.Classes.Add("moveToWindow");
      moveToWindow.Header = "Move to window";
      moveToWindow.Bind(Visual.IsVisibleProperty, new Binding("CanMoveOut"));

      var detach = new MenuItem { Header = "Detach to new window" };
      menu.Items.Add(detach);
      detach.Bind(MenuItem.CommandProperty, new Binding("DetachCommand"));
      detach.Bind(Visual.IsVisibleProperty, new Binding("CanMoveOut"));

      // Both name controls sit in column 0 and the close button in column 1, and each Auto column
      // sizes to its content.
      var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };
      tab.Child = grid;

      var nameText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
      grid.Children.Add(nameText);
      nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
      // The "!" negates the bound value, so this text and the editor below swap visibility as
      // IsRenaming flips, and only one of them shows at a time.
      nameText.Bind(Visual.IsVisibleProperty, new Binding("!IsRenaming"));

      var nameBox = new TextBox();
      grid.Children.Add(nameBox);
      nameBox.Classes.Add("viewName");
      nameBox.Bind(TextBox.TextProperty, new Binding("RenameText"));
      // MaxLength limits how many characters the user can type into the editor.
      nameBox.Bind(TextBox.MaxLengthProperty, new Binding("NameMaxLength"));
      nameBox.Bind(Visual.IsVisibleProperty, new Binding("IsRenaming"));
      nameBox.PropertyChanged += OnViewNameBoxPropertyChanged;
      nameBox.KeyDown += OnViewNameBoxKeyDown;
      nameBox.LostFocus += OnViewNameBoxLostFocus;

      var close = new Button();
      grid.Children.Add(close);
      Grid.SetColumn(close, 1);
      AutomationProperties.SetAutomationId(close, "Workspace.ViewClose");
      close.Classes.Add("frameAction");
      close.Classes.Add("close");
      close.Classes.Add("viewClose");
      close.Click += OnViewCloseClick;
      ToolTip.SetTip(close, "Close the view and its widgets");
      close.Bind(Visual.IsVisibleProperty, new Binding("CanClose"));

      var closeIcon = new PathIcon();
      close.Content = closeIcon;
      // If the resource is missing or is not a Geometry, the icon is left without data.
      if (this.TryFindResource("FrameCloseIcon", out var closeIconData))
         closeIcon.Data = closeIconData as Geometry;

      return tab;
   }
}
