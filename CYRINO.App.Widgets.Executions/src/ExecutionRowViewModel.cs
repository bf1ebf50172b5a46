/*
 * Immutable record pairing an execution DTO with its time text, compared by value.
 */
using CYRINO.Contracts.Dtos.Executions;

namespace CYRINO.App.Widgets.Executions;

public sealed record ExecutionRowViewModel(
    ExecutionDto Execution,
    string TimeText);
