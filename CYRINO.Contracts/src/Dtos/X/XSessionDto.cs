/*
 * Holds an X session's auth token and ct0, each empty by default.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.X;

public class XSessionDto
{
    public string AuthToken { get; set; } = string.Empty;
    public string Ct0 { get; set; } = string.Empty;
}
