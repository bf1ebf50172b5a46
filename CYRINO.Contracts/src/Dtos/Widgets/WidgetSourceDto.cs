using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Widgets;

public class WidgetSourceDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public WidgetSourceKind Kind { get; set; }
    public BrokerKind? Broker { get; set; }
    /// <summary>
    /// True unless set: a source created without it is never unavailable.
    /// </summary>
    public bool IsAvailable { get; set; } = true;
    public string? UnavailableReason { get; set; }
    public bool IsRequired { get; set; }
    public string? RequiredReason { get; set; }
}
