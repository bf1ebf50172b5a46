using Avalonia.Markup.Xaml;
using CYRINO.App.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Widgets.PriceAlerts;

public partial class PriceAlertPopupWindow : AppWindow
{
   public PriceAlertPopupWindow()
   {
      InitializeComponent();
   }

   // Opens a fresh popup window for the alerts that fired.
   public static PriceAlertPopupWindow Open()
   {
      // Each call resolves its own view model, so every window keeps separate alerts.
      PriceAlertPopupViewModel viewModel = Program.Services.GetRequiredService<PriceAlertPopupViewModel>();

      PriceAlertPopupWindow window = new PriceAlertPopupWindow
      {
         DataContext = viewModel
      };

      // Any way the window goes away, the alarm is dismissed.
      window.Closing += (_, _) => viewModel.DismissAllCommand.Execute(null);
      // Closed fires after Closing, so the dismiss-all command still has a live view model;
      // disposing earlier would run the command on a disposed object.
      window.Closed += (_, _) => viewModel.Dispose();

      window.Show();

      return window;
   }
}
