/*
 * Root of the persisted application settings. Every per-area settings object and every list is
 * created by default, so none of them starts null. It also holds the watchlists with the id of the
 * active one, the active broker and selected account, recent contracts, the sensitive-value
 * toggle, UI scale, chart templates with a default id, economic events, order ticket settings and
 * onboarding state.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class SettingsEntity
{
    public ConnectionSettingsEntity Connection { get; set; } = new();
    public GatewaySettingsEntity Gateway { get; set; } = new();
    public CtraderSettingsEntity CTrader { get; set; } = new();
    public GeneralSettingsEntity General { get; set; } = new();
    public FlexSettingsEntity Flex { get; set; } = new();
    public XSettingsEntity X { get; set; } = new();
    public LayoutEntity Layout { get; set; } = new();
    public List<WatchlistEntity> Watchlists { get; set; } = [];
    /// <summary>
    /// Null when no watchlist id is stored.
    /// </summary>
    public string? ActiveWatchlistId { get; set; }
    public BrokerKind ActiveBroker { get; set; }
    public string? SelectedAccount { get; set; }

    public List<ContractEntity> Watchlist { get; set; } = [];

    public List<ContractEntity> RecentContracts { get; set; } = [];

    public bool HideSensitiveValues { get; set; }

    /// <summary>
    /// A percentage, with 100 meaning unscaled; 125 enlarges by a quarter.
    /// </summary>
    public int UiScalePercent { get; set; } = 100;

    public string? DefaultChartTemplateId { get; set; }
    public List<ChartTemplateEntity> ChartTemplates { get; set; } = [];

    public List<ChartEconomicEventEntity> ChartEconomicEvents { get; set; } = [];

    public OrderTicketSettingsEntity OrderTicket { get; set; } = new();

    public OnboardingEntity Onboarding { get; set; } = new();
}
