using CYRINO.Contracts.Dtos.Settings;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Rules for the layout's named workspace windows shared by desktop and UWP.
/// </summary>
public static class WorkspaceWindowHelpers
{
	/// <summary>A fresh persisted identity for a workspace window.</summary>
	public static string NewId() => Guid.NewGuid().ToString("N");

	/// <summary>
	/// Smallest "Window N", starting at 2, not already taken, case-insensitively, by
	/// the given names.
	/// </summary>
	public static string GetNewName(IEnumerable<string> existing)
	{
		// Case-insensitive, so "window 2" already blocks "Window 2".
		var taken = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
		var number = 2;
		// Terminates because the taken set is finite and numbers keep rising.
		while (true)
		{
			const string NEW_WINDOW_NAME_PREFIX = "Window";
			var candidate = $"{NEW_WINDOW_NAME_PREFIX} {number}";
			if (!taken.Contains(candidate)) return candidate;
			number++;
		}
	}

	/// <summary>
	/// Creates an empty non-main workspace window with a fresh identity and default geometry.
	/// </summary>
	public static WorkspaceWindowDto CreateEmpty(IEnumerable<string> existingNames) => new()
	{
		Id = NewId(),
		Name = GetNewName(existingNames),
		LeftWidth = 441,
		RightWidth = 635,
		BottomHeight = 240,
		Width = 1280,
		Height = 800,
	};

	/// <summary>
	/// Close confirmation copy. For the main window it names the window that takes its
	/// place as the main window.
	/// </summary>
	public static string GetCloseDetail(bool isMain, string nextWindowName, int windowCount)
	{
		var detail = isMain
			? $"Close this window closes its views and widgets; {nextWindowName} takes its place as the main window."
			: "Close this window closes its views and widgets.";

		// The count is inserted as given; the caller decides whether it includes the window being
		// closed.
		return $"{detail} Close application keeps all {windowCount} windows for the next start.";
	}

	/// <summary>
	/// Normalizes window identities, blank names, undersized geometry, and each window's widgets.
	/// </summary>
	public static void Normalize(LayoutDto layout)
	{
		// The shared widget list is cleaned on its own, so ids are deduplicated there separately
		// from each window's list.
		layout.Widgets = WorkspaceHelpers.Normalize(layout.Widgets);
		var ids = new HashSet<string>();
		var names = new List<string>();

		foreach (var window in layout.Windows)
		{
			// A missing or repeated id gets a fresh guid; the first window holding an id keeps it.
			if (string.IsNullOrEmpty(window.Id) || !ids.Add(window.Id))
			{
				ids.Add(window.Id = NewId());
			}

			window.Name = string.IsNullOrWhiteSpace(window.Name)
				? GetNewName([.. names, .. layout.Windows.Select(x => x.Name)])
				: window.Name.Trim();

			names.Add(window.Name);

			// Undersized geometry falls back to the same 1280 by 800 that CreateEmpty uses.
			if (window.Width < 720) window.Width = 1280;
			if (window.Height < 420) window.Height = 800;

			window.Widgets = WorkspaceHelpers.Normalize(window.Widgets);
		}
	}
}
