/*
 * Shows a CtraderLoginWindow bound to a container-built CtraderLoginViewModel, marks it busy with
 * a message, and checks that the message appears in a visible TextBlock of the window.
 */
using Avalonia.Controls;
using Avalonia.VisualTree;
using CYRINO.App.Widgets.CtraderLogin;
using CYRINO.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.Tests.App;

[Collection(nameof(AppDataCollection))]
public sealed class CtraderLoginWindowTests
{
    [Fact]
    public Task AddressShowsWhileSignInWaits() => AppHost.RunAsync(async () =>
    {
        using var app = new AppHost();
        var vm = app.Host.Services.GetRequiredService<CtraderLoginViewModel>();
        var window = new CtraderLoginWindow { DataContext = vm };
        window.Show();

        vm.IsBusy = true;
        vm.Message = "Open this address in your browser: http://127.0.0.1:5080/consent";

        // Bindings reach the visual tree on the UI thread, so the test polls for up to about 10 s
        // until a TextBlock holds exactly the message before checking that it is visible.
        await AppHost.WaitForAsync(() => window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == vm.Message));
        Assert.True(window.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Text == vm.Message).IsEffectivelyVisible);
        window.Close();
    });
}
