using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.X;

public class XStatusDto
{
    public XConnectionState State { get; set; }
    /// <summary>
    /// Any state other than NotConnected counts as connected.
    /// </summary>
    public bool IsConnected => State != XConnectionState.NotConnected;

    public string? ScreenName { get; set; }
    public string? Message { get; set; }

    public DateTimeOffset? RetryAt { get; set; }
}
