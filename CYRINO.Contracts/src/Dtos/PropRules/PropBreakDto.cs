namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// A maintenance window as absolute instants.
/// </summary>
public class PropBreakDto
{
    /// <summary>When the break starts.</summary>
    public DateTimeOffset Start { get; set; }

    /// <summary>When trading resumes.</summary>
    public DateTimeOffset End { get; set; }

    /// <summary>Length of the break.</summary>
    public TimeSpan Length => End - Start;
}
