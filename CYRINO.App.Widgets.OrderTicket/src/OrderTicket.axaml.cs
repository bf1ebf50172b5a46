/*
 * Code-behind for an Avalonia user control whose constructor builds its XAML-defined layout.
 */
using Avalonia.Controls;

namespace CYRINO.App.Widgets.OrderTicket
{
	public partial class OrderTicketView : UserControl
	{
		public OrderTicketView()
		{
			InitializeComponent();
		}
	}
}
