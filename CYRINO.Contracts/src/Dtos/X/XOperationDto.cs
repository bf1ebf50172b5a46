namespace CYRINO.Contracts.Dtos.X;

/// <summary>
/// A GraphQL operation as x.com ships it: the hashed queryId the endpoint demands, and the variables its operation declares
/// that the client provides.
/// </summary>
public class XOperationDto
{
    public string Name { get; init; } = string.Empty;
    public string QueryId { get; init; } = string.Empty;

    /// <summary>
    /// Empty, never null, when the operation declares no client-provided variables.
    /// </summary>
    public IReadOnlyList<string> ProvidedVariables { get; init; } = Array.Empty<string>();
}
