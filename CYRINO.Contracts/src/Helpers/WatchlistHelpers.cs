using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Watchlists;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IRepositories;

namespace CYRINO.Contracts.Helpers;

/// <summary>Shared watchlist behavior.</summary>
public static class WatchlistHelpers
{
	/// <summary>Make sure at least one watchlist exists and that the active one is valid. Migrates the legacy flat list into a watchlist named "Main". Does not save; the caller owns persistence.</summary>
	/// <returns>True if the settings were changed.</returns>
	public static bool EnsureWatchlists(SettingsEntity settings)
	{
		bool dirty = false;

		if (settings.Watchlists.Count == 0)
		{
			// Items copies the legacy flat list, so clearing it below leaves the migrated rows
			// intact.
			settings.Watchlists.Add(new WatchlistEntity { Name = "Main", Items = settings.Watchlist.ToList() });
			dirty = true;
		}

		// Runs after the migration step so the legacy rows are never lost; clearing also means a
		// second call changes nothing.
		if (settings.Watchlist.Count > 0)
		{
			settings.Watchlist.Clear();
			dirty = true;
		}

		// Watchlists is never empty at this point, so index 0 exists; an unknown or default active
		// id falls back to the first list.
		if (!settings.Watchlists.Any(x => x.Id == settings.ActiveWatchlistId))
		{
			settings.ActiveWatchlistId = settings.Watchlists[0].Id;
			dirty = true;
		}

		return dirty;
	}

	/// <summary>First run: the US starter watchlist.</summary>
	public static SettingsEntity CreateFirstRunSettings()
	{
		return new SettingsEntity
		{
			Layout = new LayoutEntity { Widgets = [] },
			Onboarding = OnboardingHelpers.CreateFirstRun(),
			Watchlists = [new WatchlistEntity { Name = "US", Items = ContractHelpers.GetStarterContracts() }],
		};
	}

	/// <summary>Load settings, repairing the watchlist state if needed, and save when it changed.</summary>
	public static SettingsEntity LoadSettings(ISettingsRepository settingsRepository)
	{
		SettingsEntity settings = settingsRepository.Get();
		if (EnsureWatchlists(settings))
		{
			settingsRepository.Save(settings);
		}
		return settings;
	}

	/// <summary>The active watchlist. Assumes EnsureWatchlists was called.</summary>
	public static WatchlistEntity GetActive(SettingsEntity settings)
	{
		// First throws when the active id matches no watchlist, so EnsureWatchlists must run
		// beforehand.
		return settings.Watchlists.First(x => x.Id == settings.ActiveWatchlistId);
	}

	public static WatchlistEntity? Find(SettingsEntity settings, string id)
	{
		// Null when no watchlist has the id.
		return settings.Watchlists.FirstOrDefault(x => x.Id == id);
	}

	/// <summary>A missing or unknown watchlist id falls back to the active one.</summary>
	public static string ResolveShownId(string? id, string activeId, IEnumerable<WatchlistDto> watchlists)
	{
		if (id == null || !watchlists.Any(x => x.Id == id))
		{
			return activeId;
		}

		return id;
	}

	/// <summary>Whether the rows are the same listings in the same order.</summary>
	public static bool IsSameItems(IEnumerable<ContractDto> left, IEnumerable<ContractDto> right)
	{
		List<ContractDto> leftItems = left.ToList();
		List<ContractDto> rightItems = right.ToList();
		if (leftItems.Count != rightItems.Count)
		{
			return false;
		}

		// Zip pairs rows by position, so the same listings in a different order compare unequal.
		return leftItems.Zip(rightItems).All(x => ContractHelpers.IsSameListing(x.First, x.Second));
	}

	public static bool IsPinOf(this WatchlistPinEntity pin, ContractDto contract)
	{
		return IsListing(pin.Broker, pin.ConId, pin.InstrumentKey, pin.Exchange, contract);
	}

	/// <summary>The stored form of a pin.</summary>
	public static WatchlistPinEntity CreatePin(ContractDto contract)
	{
		return new WatchlistPinEntity
		{
			Broker = contract.Broker,
			InstrumentKey = GetSavedKey(contract),
			ConId = contract.ConId,
			Exchange = contract.Exchange,
		};
	}

	public static bool IsCellOf(this WatchlistCellEntity cell, ContractDto contract)
	{
		return IsListing(cell.Broker, cell.ConId, cell.InstrumentKey, cell.Exchange, contract);
	}

	/// <summary>The stored form of a cell.</summary>
	public static WatchlistCellEntity CreateCell(ContractDto contract, string value)
	{
		return new WatchlistCellEntity
		{
			Broker = contract.Broker,
			InstrumentKey = GetSavedKey(contract),
			ConId = contract.ConId,
			Exchange = contract.Exchange,
			Value = value,
		};
	}

	public static string GetCellValue(WatchlistColumnDto column, ContractDto contract)
	{
		// A listing with no cell reads as an empty string, never null.
		return column.Cells.FirstOrDefault(x => IsListing(x.Broker, x.ConId, x.InstrumentKey, x.Exchange, contract))?.Value ?? string.Empty;
	}

	/// <summary>Whether a saved listing refers to the contract. Exchange participates in matching regardless of broker.</summary>
	private static bool IsListing(BrokerKind broker, int conId, string? instrumentKey, string? exchange, ContractDto contract)
	{
		// Instrument ids come from the same helper on both sides, so a pin saved with a null key
		// still matches when the helper derives the same id from the broker and conId.
		return broker == contract.Broker
			&& ContractHelpers.GetInstrumentId(broker, conId, instrumentKey) == ContractHelpers.GetInstrumentId(contract)
			&& string.Equals(exchange, contract.Exchange, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>Null when the contract has no broker or no instrument key.</summary>
	private static string? GetSavedKey(ContractDto contract)
	{
		// Empty keys are stored as null, so a saved item never holds an empty key.
		if (contract.Broker != BrokerKind.None && !string.IsNullOrEmpty(contract.InstrumentKey))
		{
			return contract.InstrumentKey;
		}

		return null;
	}

	/// <summary>Whether the columns have the same ids and names, in the same order.</summary>
	public static bool IsSameColumns(IReadOnlyList<WatchlistColumnDto> left, IReadOnlyList<(string Id, string Name)> right)
	{
		if (left.Count != right.Count)
		{
			return false;
		}

		return left.Zip(right).All(x => x.First.Id == x.Second.Id && x.First.Name == x.Second.Name);
	}

	public static string? GetColumnNameError(string name)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			return ValidationCodes.WatchlistValidationCodes.WVC_009.GetValidationMessage();
		}

		// The limit applies to the trimmed name, so surrounding spaces don't count towards the 32
		// characters.
		if (name.Trim().Length > 32)
		{
			return ValidationCodes.WatchlistValidationCodes.WVC_010.GetValidationMessage(32);
		}

		return null;
	}

	public static string? GetCellValueError(string? value)
	{
		// A null value yields a null length, which compares false, so null is accepted.
		if (value?.Trim().Length > 200)
		{
			return ValidationCodes.WatchlistValidationCodes.WVC_014.GetValidationMessage(200);
		}

		return null;
	}

	/// <summary>A column name that isn't in use, regardless of case.</summary>
	public static string GetNewColumnName(IEnumerable<string> existing)
	{
		// Matching ignores case, so "column 1" already in use makes the result "Column 2".
		HashSet<string> names = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
		int number = 1;
		while (true)
		{
			string candidate = $"Column {number}";
			if (!names.Contains(candidate))
			{
				return candidate;
			}
			number++;
		}
	}

	/// <summary>The name, numbered if needed to avoid a duplicate.</summary>
	public static string GetFreeName(string name, IEnumerable<string> existing)
	{
		HashSet<string> names = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
		// The trimmed name is what gets returned, even when it's free.
		name = name.Trim();
		if (!names.Contains(name))
		{
			return name;
		}

		// Numbering starts at 2 so the existing name reads as the first copy, e.g. "Main" becomes
		// "Main (2)".
		int number = 2;
		while (true)
		{
			string suffix = $" ({number})";
			// Keeps the result within 40 characters by cutting the base name: a 40-character name
			// with " (2)" keeps its first 36 characters, trailing spaces trimmed.
			string shortName = name.Length + suffix.Length > 40 ? name[..(40 - suffix.Length)].TrimEnd() : name;
			string candidate = shortName + suffix;
			if (!names.Contains(candidate))
			{
				return candidate;
			}
			number++;
		}
	}

	public static string GetNewName(IEnumerable<string> existing)
	{
		HashSet<string> names = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
		// Starts at 2, the same numbering style as GetFreeName.
		int number = 2;
		while (true)
		{
			string candidate = $"Watchlist {number}";
			if (!names.Contains(candidate))
			{
				return candidate;
			}
			number++;
		}
	}
}
