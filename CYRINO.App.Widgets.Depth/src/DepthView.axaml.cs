/*
 * Keeps the depth ladder scrolled so the spread line sits mid-viewport, re-centring when the
 * scroll viewer resizes or the bound view model raises BookStarted.
 */
using System;
using Avalonia.Controls;

namespace CYRINO.App.Widgets.Depth;

public partial class DepthView : UserControl
{
    private DepthViewModel? _viewModel;

    public DepthView()
    {
        InitializeComponent();
        LadderScroll.SizeChanged += (_, _) => CenterSpread();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Detach from the previous model first, so a replaced model no longer scrolls this view.
        if (_viewModel is not null) _viewModel.BookStarted -= CenterSpread;
        _viewModel = DataContext as DepthViewModel;
        if (_viewModel is not null) _viewModel.BookStarted += CenterSpread;
    }

    /// <summary>Centres the spread line in the ladder's viewport.</summary>
    private void CenterSpread()
    {
        var centerY = SpreadLine.Bounds.Top + SpreadLine.Bounds.Height / 2;
        // Offset clamps at zero, e.g. centerY 100 in a 400-high viewport gives -100, so 0.
        LadderScroll.Offset = new Avalonia.Vector(LadderScroll.Offset.X,
            Math.Max(0, centerY - LadderScroll.Viewport.Height / 2));
    }
}
