/*
 * Converts one stored widget placement into its DTO, carrying the widget's docking, floating
 * geometry and per-tool options. Scalars are copied unchanged. The floating screen and the chart
 * and overview contracts go through their own mappers only when present. Chart indicators are
 * mapped element by element through IndicatorInstanceDtoMapper, and the other lists are copied
 * into new lists. Each optional reference keeps null as null, so members absent from a placement
 * stay absent in the DTO.
 */
using System.Linq;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.DtoMappings.Indicators;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

/// <summary>
/// Mirrors WidgetPlacementEntityMapper member for member. A member added to one mapper but not the
/// other ends up at its default after an entity-to-DTO-to-entity round trip.
/// </summary>
public class WidgetPlacementDtoMapper : ILSCoreMapper<WidgetPlacementEntity, WidgetPlacementDto> {
    /// <summary>
    /// Apart from source itself, nothing here must be non-null: every member that passes through
    /// another mapper or through ToList is guarded by a pattern or a null-conditional test. Sources
    /// null gives null, an empty Sources gives a new empty list, and three chart indicators give
    /// three indicator DTOs in the same order.
    /// </summary>
    public WidgetPlacementDto ToMapped(WidgetPlacementEntity source) {
        // ToList allocates a fresh list each time, so adding to or removing from a DTO list leaves
        // the entity's list untouched. The plain lists carry their elements over as they are,
        // while chart indicators are converted one by one. The two contracts are mapped by
        // separate ContractDtoMapper instances, so each contract is converted on its own.
        return new WidgetPlacementDto {
            Id = source.Id,
            Tool = source.Tool,
            Dock = source.Dock,
            FloatX = source.FloatX,
            FloatY = source.FloatY,
            FloatWidth = source.FloatWidth,
            FloatHeight = source.FloatHeight,
            FloatState = source.FloatState,
            FloatScreen = source.FloatScreen is { } fs ? new WindowScreenDtoMapper().ToMapped(fs) : null,
            LinkGroup = source.LinkGroup,
            IsPinned = source.IsPinned,
            SideWidth = source.SideWidth,
            BottomHeight = source.BottomHeight,
            ChartTimeframe = source.ChartTimeframe,
            ChartPeriod = source.ChartPeriod,
            ChartOutsideRegularHours = source.ChartOutsideRegularHours,
            ChartLinked = source.ChartLinked,
            ChartRightMargin = source.ChartRightMargin,
            ChartIndicators = source.ChartIndicators?.Select(new IndicatorInstanceDtoMapper().ToMapped).ToList(),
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
            ChartContract = source.ChartContract is { } cc ? new CYRINO.Contracts.DtoMappings.Contracts.ContractDtoMapper().ToMapped(cc) : null,
            OverviewContract = source.OverviewContract is { } oc ? new CYRINO.Contracts.DtoMappings.Contracts.ContractDtoMapper().ToMapped(oc) : null,
            OverviewTab = source.OverviewTab,
            BrowserUrl = source.BrowserUrl,
            BrowserProfile = source.BrowserProfile,
            BrowserFocusSelector = source.BrowserFocusSelector,
            BrowserFocusUrl = source.BrowserFocusUrl,
        };
    }
}
