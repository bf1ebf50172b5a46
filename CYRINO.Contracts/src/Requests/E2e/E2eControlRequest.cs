/*
 * Fields for locating a control (Id, Text, Contains, Scope, Index) and for waiting on a condition,
 * bounded by a Timeout.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.E2e;

public class E2eControlRequest
{
    public string Id { get; set; }
    public string Text { get; set; }
    public string Contains { get; set; }
    public string Scope { get; set; }
    public int Index { get; set; }
    public E2eWaitCondition Until { get; set; }
    /// <summary>
    /// Stays TimeSpan.Zero unless set, because that is TimeSpan's default value.
    /// </summary>
    public TimeSpan Timeout { get; set; }
}
