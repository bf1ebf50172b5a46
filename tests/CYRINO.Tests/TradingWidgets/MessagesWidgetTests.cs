/*
 * Adds one log entry before the view model exists and one after. It then checks newest-first
 * order, the order of copied text, and that Clear empties both the list and the log.
 */
using CYRINO.App.Stores;
using CYRINO.App.Widgets.Messages;
using CYRINO.Contracts.Enums;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class MessagesWidgetTests
{
    [Fact]
    public Task Notices_show_newest_first_copy_in_display_order_and_clear_empties_the_log() => TradingDesk.OnUiThread(async () =>
    {
        var log = new MessageLogManager(NullLogger<MessageLogManager>.Instance);
        log.Add(MessageSeverity.Information, "Orders", "first");
        var vm = new MessagesViewModel(log, new DisplayTimeStore(new SettingsManager(new MemorySettingsRepository(), null!, NullLogger<SettingsManager>.Instance), TimeProvider.System));
        log.Add(MessageSeverity.Error, "Connection", "second");
        // The second message arrives after construction, so the test waits until it reaches the
        // list.
        await TradingDesk.Until(() => vm.Messages.Count == 2);

        Assert.Equal(["second", "first"], vm.Messages.Select(x => x.Message.Text));
        // Rows are passed oldest first, yet the copy puts second before first, so GetCopyText
        // follows display order rather than the order it is given.
        var copy = vm.GetCopyText([vm.Messages[1], vm.Messages[0]])!;
        Assert.True(copy.IndexOf("second") < copy.IndexOf("first"));

        vm.ClearCommand.Execute(null);
        Assert.Empty(vm.Messages);
        Assert.Empty(log.GetAll());
        vm.Dispose();
    });
}
