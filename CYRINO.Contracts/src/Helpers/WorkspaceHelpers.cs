using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Dtos.Settings;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Canonical rules for the widget workspace: where each tool docks by default, which
/// widget a returning window focuses, and how defaults are named. Platform-independent
/// so desktop and UWP cannot drift apart.
/// </summary>
public static class WorkspaceHelpers
{
	/// <summary>The dock a tool uses when it is opened without saved placement.</summary>
	public static WidgetDock GetDefaultDock(WorkspaceTool tool) => tool switch
	{
		WorkspaceTool.Watchlist
			or WorkspaceTool.Positions
			or WorkspaceTool.Orders
			or WorkspaceTool.Executions => WidgetDock.Left,

		WorkspaceTool.Account
			or WorkspaceTool.Messages
			or WorkspaceTool.OrderTicket
			or WorkspaceTool.Depth
			or WorkspaceTool.Notes
			or WorkspaceTool.Calendar
			or WorkspaceTool.Overview
			or WorkspaceTool.FearGreed
			or WorkspaceTool.PropRules
			or WorkspaceTool.Community => WidgetDock.Right,

		WorkspaceTool.News => WidgetDock.Bottom,
		_ => WidgetDock.Center,
	};

	/// <summary>
	/// Tools that can coexist as several open windows. The chart is the only open-many
	/// tool: each instance owns its symbol, contract, timeframe, type and range.
	/// Re-running a singleton tool focuses its existing window instead.
	/// </summary>
	public static bool HotkeySpawns(WorkspaceTool tool)
		=> tool == WorkspaceTool.Chart;

	/// <summary>
	/// How far a pointer must travel from a widget's press point before the gesture
	/// becomes a drag (undock or dock-side move) rather than a click. Owning this here
	/// gives desktop and UWP one dead zone instead of each shell's arbitrary number.
	/// </summary>
	public static bool IsBeyondDragThreshold(double deltaX, double deltaY)
		=> System.Math.Abs(deltaX) >= 6 || System.Math.Abs(deltaY) >= 6;

	/// <summary>
	/// The center widget an app reopens focused. Restores the last one saved when it is
	/// still present; otherwise falls back to the first center widget. Returning no id
	/// means every center widget is closed, which is how the next window opens empty.
	/// </summary>
	public static string? GetFocusReturnId(string? lastCenterId, IEnumerable<string> centerIds)
	{
		// Materialized once so the sequence is enumerated a single time for both the membership
		// test and the fallback; an empty list yields null.
		var ids = centerIds.ToList();
		return lastCenterId != null && ids.Contains(lastCenterId) ? lastCenterId : ids.FirstOrDefault();
	}

	/// <summary>The placement id for a tool's first/only instance.</summary>
	public static string GetDefaultId(WorkspaceTool tool) => tool.ToString();

	/// <summary>
	/// Picks an id not already taken: the preferred one when it is free, otherwise the
	/// same id with a short unique suffix. Keeps re-opening a closed tool on its saved
	/// id while letting a genuinely new instance of an open-many tool coexist.
	/// </summary>
	public static string GetFreeId(string id, IReadOnlyCollection<string> taken)
	{
		// The preferred id wins whenever free, so a reopened tool keeps its saved placement.
		if (!taken.Contains(id)) return id;

		// Eight hex characters can collide, so candidates are redrawn until one is not in the
		// taken set.
		string candidate;
		do
		{
			// The 32-character "N" guid is cut so the result is the id, a dash and 8 hex
			// characters: for "Chart" that is 5 + 9 = 14 characters, e.g. "Chart-1a2b3c4d".
			candidate = $"{id}-{Guid.NewGuid():N}"[..(id.Length + 9)];
		}
		while (taken.Contains(candidate));

		return candidate;
	}

	/// <summary>
	/// Fresh-install layout: a demo chart in the center, Watchlist on the left, and
	/// Account, Messages, Option Chain, and Order Ticket in the right dock, with Account
	/// and Messages pinned.
	/// </summary>
	public static List<WidgetPlacementEntity> GetDefaultPlacements()
	{
		// Ids come from the tool names, so each default entry is distinct and survives Normalize
		// unchanged.
		WidgetPlacementEntity[] defaults =
		[
			new()
			{
				Id = GetDefaultId(WorkspaceTool.Chart),
				Tool = WorkspaceTool.Chart,
				Dock = WidgetDock.Center,
				ChartTimeframe = ChartTimeframe.FiveMinutes,
				ChartContract = ContractHelpers.GetStarterChartContract()
			},
			new()
			{
				Id = GetDefaultId(WorkspaceTool.Watchlist),
				Tool = WorkspaceTool.Watchlist,
				Dock = WidgetDock.Left,
				IsPinned = false,
				SideWidth = 441,
			},
			CreateRightPlacement(WorkspaceTool.Account, true),
			CreateRightPlacement(WorkspaceTool.Messages, true),
			CreateRightPlacement(WorkspaceTool.OptionChain, false, 1100),
			CreateRightPlacement(WorkspaceTool.OrderTicket, false),
		];

		// Copied into a new list so callers get a mutable collection they can add to or reorder.
		return [.. defaults];
	}

	/// <summary>
	/// Right-dock defaults share width 407 unless overridden, as for the option chain at 1100.
	/// </summary>
	private static WidgetPlacementEntity CreateRightPlacement(WorkspaceTool tool, bool isPinned, double sideWidth = 407) => new()
	{
		Id = GetDefaultId(tool),
		Tool = tool,
		Dock = WidgetDock.Right,
		IsPinned = isPinned,
		SideWidth = sideWidth,
	};

	/// <summary>
	/// Drop placements that name an unknown tool or dock and those whose id is already
	/// used; a blank id is replaced by the tool's default id.
	/// </summary>
	public static List<WidgetPlacementDto> Normalize(IEnumerable<WidgetPlacementDto> placements)
	{
		var normalized = new List<WidgetPlacementDto>();

		foreach (var placement in placements)
		{
			// Checked before the id fallback, because the default id is derived from the tool and
			// an undefined value would produce a meaningless id.
			if (!Enum.IsDefined(placement.Tool) || !Enum.IsDefined(placement.Dock))
			{
				continue;
			}

			if (string.IsNullOrWhiteSpace(placement.Id))
			{
				// This mutates the incoming object, so the caller's instance also gets the default
				// id.
				placement.Id = GetDefaultId(placement.Tool);
			}

			// First occurrence wins; later entries with the same id are dropped, not renamed. This
			// is a linear scan, so cost grows quadratically with the list length.
			if (normalized.Any(x => x.Id == placement.Id))
			{
				continue;
			}

			normalized.Add(placement);
		}

		return normalized;
	}
}
