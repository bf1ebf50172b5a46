/*
 * Avalonia user control whose parameterless constructor reads the designer-preview state and
 * passes it to component initialization through a private constructor.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace CYRINO.App.Widgets.OrderTicket;

public partial class OrderTicketView : UserControl
{
  public OrderTicketView()
    : this(WidgetDesignerPreview.IsActive)
  {
  }

  private OrderTicketView(bool isDesignerPreview)
  {
    InitializeComponent(isDesignerPreview);
  }
}
