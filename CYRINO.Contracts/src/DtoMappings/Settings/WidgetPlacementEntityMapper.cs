/*
 * Converts a widget-placement DTO back into its stored entity, the reverse of
 * WidgetPlacementDtoMapper. Scalars are copied as they are. The floating screen and the chart and
 * overview contracts are converted only when non-null. Chart indicators go through
 * IndicatorInstanceEntityMapper one by one, and every other list is copied into a new list. Null
 * stays null throughout, so an unset option in the DTO is saved as unset rather than as an empty
 * value.
 */
using System.Linq;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.DtoMappings.Indicators;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

/// <summary>
/// Each member assigned here has a twin in WidgetPlacementDtoMapper. Both initializers must list
/// the same members, or the missing one drops back to its default when a placement is saved and
/// reloaded.
/// </summary>
public class WidgetPlacementEntityMapper : ILSCoreMapper<WidgetPlacementDto, WidgetPlacementEntity> {
    /// <summary>
    /// Only source itself must be non-null. The nested screen, both contracts and every collection
    /// are guarded, so a DTO holding just Id, Tool and Dock still maps, leaving the rest at null or
    /// its copied value.
    /// </summary>
    public WidgetPlacementEntity ToMapped(WidgetPlacementDto source) {
        // New lists come from ToList, so later edits to the entity's lists do not reach the DTO's
        // lists. Chart indicators become new entity objects in the original order; for example,
        // two indicator DTOs give two indicator entities.
        return new WidgetPlacementEntity {
            Id = source.Id,
            Tool = source.Tool,
            Dock = source.Dock,
            FloatX = source.FloatX,
            FloatY = source.FloatY,
            FloatWidth = source.FloatWidth,
            FloatHeight = source.FloatHeight,
            FloatState = source.FloatState,
            FloatScreen = source.FloatScreen is { } fs ? new WindowScreenEntityMapper().ToMapped(fs) : null,
            LinkGroup = source.LinkGroup,
            IsPinned = source.IsPinned,
            SideWidth = source.SideWidth,
            BottomHeight = source.BottomHeight,
            ChartTimeframe = source.ChartTimeframe,
            ChartPeriod = source.ChartPeriod,
            ChartOutsideRegularHours = source.ChartOutsideRegularHours,
            ChartLinked = source.ChartLinked,
            ChartRightMargin = source.ChartRightMargin,
            ChartIndicators = source.ChartIndicators?.Select(new IndicatorInstanceEntityMapper().ToMapped).ToList(),
            ChartVolumeMigrated = source.ChartVolumeMigrated,
            ChartTemplateId = source.ChartTemplateId,
            ChartFollowTemplate = source.ChartFollowTemplate,
            ChartShowToolbox = source.ChartShowToolbox,
            ChartShowEconomicEvents = source.ChartShowEconomicEvents,
            ChartShowPreviousClose = source.ChartShowPreviousClose,
            ChartFilterBadPrints = source.ChartFilterBadPrints,
            ChartBarStyle = source.ChartBarStyle,
            ChartBoxSizeMode = source.ChartBoxSizeMode,
            ChartBoxAtrLength = source.ChartBoxAtrLength,
            ChartBoxSize = source.ChartBoxSize,
            ChartBoxPercent = source.ChartBoxPercent,
            ChartPointFigureReversal = source.ChartPointFigureReversal,
            ChartLineBreakCount = source.ChartLineBreakCount,
            ChartDrawingMode = source.ChartDrawingMode,
            ChartDrawingsLocked = source.ChartDrawingsLocked,
            ChartDrawingsHidden = source.ChartDrawingsHidden,
            ChartDrawingMagnet = source.ChartDrawingMagnet,
            ChartKeepDrawingTool = source.ChartKeepDrawingTool,
            ChartQuickTrade = source.ChartQuickTrade,
            ChartQuickTradeQuantity = source.ChartQuickTradeQuantity,
            Sources = source.Sources?.ToList(),
            NewsMode = source.NewsMode,
            NewsProviders = source.NewsProviders?.ToList(),
            NewsOnlyMatches = source.NewsOnlyMatches,
            NewsFontSize = source.NewsFontSize,
            NewsReaderHidden = source.NewsReaderHidden,
            OptionQuickOrderQuantity = source.OptionQuickOrderQuantity,
            OptionStrikesAroundAtm = source.OptionStrikesAroundAtm,
            OptionHiddenColumns = source.OptionHiddenColumns?.ToList(),
            PerformanceShowCashMovements = source.PerformanceShowCashMovements,
            WatchlistId = source.WatchlistId,
            WatchlistHiddenColumns = source.WatchlistHiddenColumns?.ToList(),
            WatchlistHiddenCustomColumns = source.WatchlistHiddenCustomColumns?.ToList(),
            WatchlistColumnOrder = source.WatchlistColumnOrder?.ToList(),
            WatchlistSortBy = source.WatchlistSortBy,
            WatchlistSortCustomColumnId = source.WatchlistSortCustomColumnId,
            WatchlistSortDescending = source.WatchlistSortDescending,
            NoteId = source.NoteId,
            CalendarRange = source.CalendarRange,
            CalendarFilter = source.CalendarFilter,
            ChartContract = source.ChartContract is { } cc ? new CYRINO.Contracts.DtoMappings.Contracts.ContractEntityMapper().ToMapped(cc) : null,
            OverviewContract = source.OverviewContract is { } oc ? new CYRINO.Contracts.DtoMappings.Contracts.ContractEntityMapper().ToMapped(oc) : null,
            OverviewTab = source.OverviewTab,
            BrowserUrl = source.BrowserUrl,
            BrowserProfile = source.BrowserProfile,
            BrowserFocusSelector = source.BrowserFocusSelector,
            BrowserFocusUrl = source.BrowserFocusUrl,
        };
    }
}
