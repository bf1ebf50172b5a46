/*
 * Keeps a local copy of the per-event show/hide overrides from settings and answers visibility
 * queries from it. On a real change it saves the override, reloads the whole map and raises
 * Changed.
 */
using System;
using System.Collections.Generic;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Settings;

namespace CYRINO.App.Stores;

// The shared per-event chart override map, kept in step with the settings dialog.
public class ChartEconomicEventStore
{
    public event Action? Changed;

    private readonly ISettingsManager _settingsManager;

    private Dictionary<EconomicEventKeyDto, bool> _overrides;

    public ChartEconomicEventStore(ISettingsManager settingsManager)
    {
        _settingsManager = settingsManager;

        _overrides = new(settingsManager.GetChartEconomicEvents());
    }

    public bool IsShown(EconomicEventKeyDto key)
        => ChartEconomicEventHelpers.IsShown(key, _overrides);

    public void SetShown(EconomicEventKeyDto key, bool shown)
    {
        // Nothing is saved and Changed does not fire when the effective visibility already
        // matches.
        if (IsShown(key) == shown)
            return;

        _settingsManager.SaveChartEconomicEvent(new SaveChartEconomicEventRequest
        {
            Country = key.Country,
            Name = key.Name,
            Shown = shown
        });

        // Reloading instead of patching keeps the map equal to what settings stored.
        _overrides = new(_settingsManager.GetChartEconomicEvents());

        Changed?.Invoke();
    }
}
