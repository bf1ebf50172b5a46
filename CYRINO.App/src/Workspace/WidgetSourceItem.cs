using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

/// <summary>
/// A row in the ⚙ picker's list of sources: the source's icon and name, its
/// availability, and whether it is required or selected.
/// </summary>
public partial class WidgetSourceItem : ObservableObject
{
    public string Id { get; }
    public WidgetSourceKind Kind { get; }

    [ObservableProperty]
    public partial Geometry? Icon { get; private set; }

    [ObservableProperty]
    public partial string Name { get; private set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Tip))]
    public partial bool IsAvailable { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Tip))]
    public partial string? UnavailableReason { get; private set; }

    /// <summary>
    /// The broker behind the source, if any; it selects the source's icon.
    /// </summary>
    public System.Nullable<BrokerKind> Broker { get; private set; }

    /// <summary>
    /// Whether the source is selected; a user change is reported to the owner.
    /// </summary>
    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Tip), nameof(CanToggle))]
    public partial bool IsRequired { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Tip))]
    public partial string? RequiredReason { get; private set; }

    /// <summary>
    /// A required source cannot be toggled.
    /// </summary>
    public bool CanToggle => !IsRequired;

    /// <summary>
    /// The reason an unavailable source is unavailable and, for a required
    /// source, why it is required, one per line; null when there is neither.
    /// </summary>
    public string? Tip
    {
        get
        {
            // Each part appears only when it applies: the unavailable reason when not available,
            // the required reason when required. Empty or null reasons are dropped, so an
            // available, optional source gives null rather than an empty string.
            var text = string.Join(
                Environment.NewLine,
                new[] { IsAvailable ? null : UnavailableReason, IsRequired ? RequiredReason : null }
                    .Where(x => !string.IsNullOrEmpty(x)));

            return text.Length > 0 ? text : null;
        }
    }

    public WidgetSourceItem(WidgetSourceDto source, bool isSelected,
        System.Action<WidgetSourceItem, bool> toggled)
    {
        // Id and Kind are fixed here; Update does not change them even when a later source carries
        // different ones.
        Id = source.Id;
        Kind = source.Kind;
        _toggled = toggled;

        Update(source, isSelected);
    }

    /// <summary>
    /// Refreshes the row in place from the source's current state.
    /// </summary>
    public void Update(WidgetSourceDto source, bool isSelected)
    {
        // Set while properties are written so that assigning IsSelected below is not reported as a
        // user toggle.
        _updating = true;
        try
        {
            Name = source.Name;
            // The icon is resolved once and again only when the broker changes, since the key
            // depends only on Id and Broker.
            if (Icon is null || Broker != source.Broker) // Id and Kind never vary once on
            {
                Broker = source.Broker;
                Icon = WidgetSourceIcons.Get(Id, Broker);
            }
            IsAvailable = source.IsAvailable;
            UnavailableReason = source.UnavailableReason;

            IsRequired = source.IsRequired;
            RequiredReason = source.RequiredReason;

            // Written last, inside the guarded block, so the owner is not called back for a state
            // it supplied itself.
            IsSelected = isSelected;
        }
        finally
        {
            // Cleared in finally so an exception during the update cannot leave user toggles
            // suppressed.
            _updating = false;
        }
    }

    private readonly System.Action<WidgetSourceItem, bool> _toggled;
    private bool _updating;

    /// <summary>
    /// Runs only when the value actually changes, so re-selecting the same state raises nothing.
    /// </summary>
    partial void OnIsSelectedChanged(bool value)
    {
        // Update writes here; only a user toggle is forwarded.
        if (!_updating)
            _toggled(this, value);
    }
}

/// <summary>
/// Resolves a widget source's icon from the application's geometry resources.
/// </summary>
public static class WidgetSourceIcons
{
    /// <summary>
    /// Looks the icon up in the application's resources; null when it is missing.
    /// </summary>
    public static Geometry? Get(string sourceId, BrokerKind? broker = null) =>
        Avalonia.Application.Current?.TryGetResource(GetResourceKey(sourceId, broker), null, out object? value) == true
            ? value as Geometry
            : null;

    /// <summary>
    /// For the "ibkr" source the icon depends on the broker; a null broker falls back to the enum's
    /// default value.
    /// </summary>
    public static string GetResourceKey(string sourceId, BrokerKind? broker = null) =>
        sourceId switch
        {
            "ibkr" => BrokerIcons.GetResourceKey(broker.GetValueOrDefault()),
            "calendar-wsh" => "SourceIbkrIcon",
            "lt" => "SourceFeedsIcon",
            "x" => "SourceXIcon",
            _ => "SourceOtherIcon",
        };
}
