using IBKR.Net.Protocol;

namespace IBKR.Net;

public sealed partial class IbkrClient
{
    /// <summary>
    /// Everything delivered for contracts matching <paramref name="query"/>: one
    /// <see cref="ContractDetails"/> per match, in TWS's order.
    /// </summary>
    public Task<IReadOnlyList<ContractDetails>> GetContractDetailsAsync(
        Contract query,
        CancellationToken cancellationToken = default) =>
        CollectAsync<ContractDetails>(
            id => new RequestBuilder("9").Add(8).Add(id)
                .AddContract(query)
                .Add(false) // includeExpired
                .Add(string.Empty) // secIdType
                .Add(string.Empty) // secId
                .Add(string.Empty), // issuerId
            fields => fields[0] == "10"
                ? [Decoders.ContractData(fields)]
                : null,
            "52",
            cancellationToken);

    /// <summary>
    /// The option exchanges, expirations and strikes for the underlying
    /// <paramref name="underlyingConId"/>.
    /// </summary>
    public Task<IReadOnlyList<OptionChainParameters>> GetOptionChainParametersAsync(
        string underlyingSymbol,
        string underlyingSecurityType,
        int underlyingConId,
        string futuresExchange = "",
        CancellationToken cancellationToken = default) =>
        CollectAsync<OptionChainParameters>(
            id => new RequestBuilder("78").Add(id)
                .Add(underlyingSymbol)
                .Add(futuresExchange)
                .Add(underlyingSecurityType)
                .Add(underlyingConId),
            fields => fields[0] == "75"
                ? [Decoders.SecDefOptParams(fields)]
                : null,
            "76",
            cancellationToken);
}
