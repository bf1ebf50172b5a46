using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Requests.Flex;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// Broker-independent IBKR Flex Web Service client. Knows the
/// SendRequest → Statement.GetRequest choreography and the Flex error codes.
/// </summary>
public interface IFlexApiClient
{
    /// <summary>
    /// Fetches a statement: issues the request, polls while the statement is being generated,
    /// returns the parsed response.
    /// </summary>
    Task<FlexStatementDto> GetStatementAsync(FlexStatementRequest request, CancellationToken cancellationToken = default);
}
