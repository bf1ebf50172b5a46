using CYRINO.Contracts.Dtos.News;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Headline alert rules. Matches tests one headline, and OnHeadlines also notifies and records what
/// it has seen.
/// </summary>
public interface INewsAlertManager
{
    /// <summary>
    /// The event is nullable, so an invoker must null-check it.
    /// </summary>
    event Action? RulesChanged;

    /// <summary>
    /// Lets a caller skip matching when there are no rules at all.
    /// </summary>
    bool HasRules { get; }

    /// <summary>
    /// Matches only tests and records nothing, so calling it does not stop OnHeadlines announcing
    /// the same headline.
    /// </summary>
    bool Matches(NewsHeadlineDto headline);

    /// <summary>
    /// Notifies about matching headlines seen for the first time; headlines that were already
    /// in the list — or matched before — are never re-announced. Returns the number notified.
    /// </summary>
    int OnHeadlines(IReadOnlyList<NewsHeadlineDto> headlines);
}
