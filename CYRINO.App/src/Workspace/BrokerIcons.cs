using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

/// <summary>
/// Maps a candle source's broker to the icon geometry shown on its source pill.
/// </summary>
public static class BrokerIcons
{
	public static string GetResourceKey(BrokerKind broker)
	{
		// Every broker other than the cTrader desktop one falls back to the IBKR icon, so a new
		// broker kind shows that icon until it gets its own key.
		return broker == BrokerKind.CTrader ? "SourceCtraderIcon" : "SourceIbkrIcon";
	}

	public static Geometry? Get(BrokerKind broker)
	{
		object? resource = null;
		// Null when there is no running application or the key is missing, so a pill simply shows
		// no icon.
		if (Application.Current?.TryGetResource(GetResourceKey(broker), null, out resource) != true)
		{
			return null;
		}

		return resource as Geometry;
	}

	public static readonly IValueConverter ToIcon = new FuncValueConverter<BrokerKind, Geometry?>(Get);
}
