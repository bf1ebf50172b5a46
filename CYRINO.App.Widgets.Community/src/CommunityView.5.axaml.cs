/*
 * Code-behind for a community widget that forwards button clicks to the CommunityViewModel held in
 * DataContext. Each handler first checks that DataContext is that view model and, for row buttons,
 * that the button's own DataContext is the row item (CommunityListItem, CommunityMember or
 * TagAdminRow); if either check fails, the click is ignored. The create form's tag checkboxes keep
 * each tag id in TabIndex: RebuildCreateFormTags writes it and OnCreateClick reads it back. PIN
 * entry for create and join must parse as an unsigned integer, or nothing is sent.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CYRINO.App.Widgets.Community.ViewModels;

namespace CYRINO.App.Widgets.Community;

public partial class CommunityView : UserControl
{
    public CommunityView() => InitializeComponent();

    /// <summary>The create-community form's tag checkboxes keyed by tag id.</summary>
    private void RebuildCreateFormTags(CommunityViewModel viewModel)
    {
        // Clearing first means repeated rebuilds replace the checkboxes instead of appending
        // duplicates.
        this.CreateTags.Children.Clear();
        foreach (var tag in viewModel.Tags)
            this.CreateTags.Children.Add(new CheckBox { Content = tag.Name, TabIndex = (int)tag.Id });
    }

    private async void OnRefreshClick(object? sender, RoutedEventArgs e)
    {
        // force: true is passed so a manual refresh is not skipped by whatever caching the view
        // model applies to non-forced refreshes.
        if (this.DataContext is CommunityViewModel viewModel)
            await viewModel.RefreshAsync(force: true);
    }

    private async void OnCreateClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is not CommunityViewModel viewModel)
            return;

        // Stays null for public communities, so no PIN is sent.
        uint? password = null;
        if (viewModel.CreateIsPrivate)
        {
            // A non-numeric or negative PIN such as "12a" or "-5" fails uint parsing, and the
            // click ends silently without creating anything.
            if (!uint.TryParse(viewModel.CreatePassword, out var pin))
                return;
            password = pin;
        }

        // Empty or non-numeric text becomes 0, which the clamp below then raises to MinPlayerCap.
        var maybeCap = int.TryParse(this.CreateCapText.Text, out var parsedCap) ? parsedCap : 0;
        // Keeps the cap in range: a typed value above MaxPlayerCap is sent as MaxPlayerCap.
        var cap = Math.Clamp(maybeCap, CommunityViewModel.MinPlayerCap, CommunityViewModel.MaxPlayerCap);
        // Only boxes whose IsChecked is exactly true count; unchecked or indeterminate (null)
        // boxes are left out.
        var tagIds = this.CreateTags.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (uint)c.TabIndex).ToList();
        // A null name becomes an empty string, but the description is passed as-is and may be
        // null.
        var createTask = viewModel.CreateAsync(
            this.CreateName.Text ?? string.Empty,
            this.CreateDescription.Text,
            viewModel.CreateIsPrivate,
            password,
            cap,
            viewModel.CreateAllowsInvites,
            viewModel.CreateNsfw,
            tagIds);
        // CreateAsync can return null, and then there is nothing to await.
        if (createTask is not null)
            await createTask;
    }

    private async void OnJoinClick(object? sender, RoutedEventArgs e)
    {
        // The button's DataContext is the community row it was templated for, which identifies the
        // target.
        if (this.DataContext is not CommunityViewModel viewModel || (sender as Button)?.DataContext is not CommunityListItem community)
            return;

        uint? password = null;
        // A PIN is read only while the view model is prompting for one; otherwise the join goes
        // ahead with a null password.
        if (viewModel.IsJoinPrompting)
        {
            if (!uint.TryParse(viewModel.JoinPassword, out var pin))
                return;
            password = pin;
        }

        await viewModel.JoinAsync(community, password);
    }

    private async void OnConfirmAdminClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel)
            await viewModel.ConfirmAdminAsync();
    }

    private async void OnCancelJoinClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel)
            await viewModel.CancelJoinAsync();
    }

    private async void OnLeaveClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel && (sender as Button)?.DataContext is CommunityListItem community)
            await viewModel.LeaveAsync(community);
    }

    private async void OnDeleteClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel && (sender as Button)?.DataContext is CommunityListItem community)
            await viewModel.DeleteAsync(community);
    }

    private async void OnFlagClick(object? sender, RoutedEventArgs e)
    {
        // Sends the opposite of the row's current flag, so each click toggles it.
        if (this.DataContext is CommunityViewModel viewModel && (sender as Button)?.DataContext is CommunityListItem community)
            await viewModel.SetFlaggedAsync(community, !community.IsFlagged);
    }

    private async void OnPinClick(object? sender, RoutedEventArgs e)
    {
        // Going private needs a PIN from TryGetPin; if it yields none, the visibility is left
        // unchanged.
        if (this.DataContext is not CommunityViewModel viewModel
            || (sender as Button)?.DataContext is not CommunityListItem community
            || !viewModel.TryGetPin(community, out var pin))
            return;
        await viewModel.SetVisibilityAsync(community, privateVisibility: true, pin);
    }

    private async void OnPublicClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel && (sender as Button)?.DataContext is CommunityListItem community)
            await viewModel.SetVisibilityAsync(community, privateVisibility: false);
    }

    /// <summary>Deletes the tag of the clicked registry row.</summary>
    private async void OnDeleteTagClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is not CommunityViewModel viewModel || (sender as Button)?.DataContext is not TagAdminRow row)
            return;

        // The tag is removed by the row's Id.
        await viewModel.DeleteTagRegistryEntryAsync(row.Id);
    }

    private void OnManageClick(object? sender, RoutedEventArgs e)
    {
        // Opening the manage panel is synchronous, so nothing is awaited.
        if (this.DataContext is CommunityViewModel viewModel && (sender as Button)?.DataContext is CommunityListItem community)
            viewModel.OpenManage(community);
    }

    private void OnCloseManageClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel)
            viewModel.CloseManage();
    }

    private async void OnRefreshManageClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel)
            await viewModel.RefreshManageAsync();
    }

    private async void OnMuteMemberClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is not CommunityViewModel viewModel || (sender as Button)?.DataContext is not CommunityMember member)
            return;
        // Mute and unmute share MuteMemberAsync and differ only in the muted flag.
        await viewModel.MuteMemberAsync(member, muted: true);
    }

    private async void OnUnmuteMemberClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is not CommunityViewModel viewModel || (sender as Button)?.DataContext is not CommunityMember member)
            return;
        await viewModel.MuteMemberAsync(member, muted: false);
    }

    private async void OnRemoveMemberClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is not CommunityViewModel viewModel || (sender as Button)?.DataContext is not CommunityMember member)
            return;
        // The member comes from the clicked row in the manage member list.
        await viewModel.RemoveMemberAsync(member);
    }

    private void OnOpenConfigClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel)
            viewModel.OpenConfig();
    }

    private void OnCloseConfigClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel)
            viewModel.CloseConfig();
    }

    private async void OnRefreshAuditClick(object? sender, RoutedEventArgs e)
    {
        // Reloads the audit entries without opening or closing the audit panel.
        if (this.DataContext is CommunityViewModel viewModel)
            await viewModel.RefreshAuditAsync();
    }

    private void OnOpenAuditClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel)
            viewModel.OpenAudit();
    }

    private void OnCloseAuditClick(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is CommunityViewModel viewModel)
            viewModel.CloseAudit();
    }
}
