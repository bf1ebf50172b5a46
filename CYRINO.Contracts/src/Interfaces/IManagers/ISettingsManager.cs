/*
 * Contract for stored settings: app-wide settings, Flex settings, layout, selected account, hiding
 * of sensitive values, UI scale, chart economic events and order-ticket settings. Most areas pair
 * a Get method with a Save method that takes a request or a value; calendar source and earnings
 * data source have only Save. Layouts can also be exported to a string and imported from a
 * request. Three events carry the new app, Flex and order-ticket settings; no other area has an
 * event.
 */
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Requests.Flex;
using CYRINO.Contracts.Requests.Settings;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface ISettingsManager
{
    event Action<AppSettingsDto>? AppSettingsChanged;
    event Action<FlexSettingsDto>? FlexSettingsChanged;
    event Action<OrderTicketSettingsDto>? OrderTicketSettingsChanged;
    AppSettingsDto GetAppSettings();
    void SaveAppSettings(SaveAppSettingsRequest request);
    void SaveCalendarSource(SaveCalendarSourceRequest request);
    void SaveEarningsDataSource(SaveEarningsDataSourceRequest request);
    FlexSettingsDto GetFlexSettings();
    void SaveFlexSettings(SaveFlexSettingsRequest request);
    LayoutDto GetLayout();
    void SaveLayout(LayoutDto layout);
    string ExportLayout();
    LayoutDto ImportLayout(ImportLayoutRequest request);
    string? GetSelectedAccount();
    void SaveSelectedAccount(string? account);
    bool GetHideSensitiveValues();
    void SaveHideSensitiveValues(bool hide);
    int GetUiScalePercent();
    void SaveUiScale(SaveUiScaleRequest request);
    IReadOnlyDictionary<EconomicEventKeyDto, bool> GetChartEconomicEvents();
    void SaveChartEconomicEvent(SaveChartEconomicEventRequest request);
    OrderTicketSettingsDto GetOrderTicketSettings();
    void SaveOrderTicketSettings(SaveOrderTicketSettingsRequest request);
}
