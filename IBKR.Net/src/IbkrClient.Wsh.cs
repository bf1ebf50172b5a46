using IBKR.Net.Protocol;

namespace IBKR.Net;

public sealed partial class IbkrClient
{
    /// <summary>The account's IB Wall Street Horizon calendar, as the JSON object TWS answers.</summary>
    public Task<string> GetWshMetaDataAsync(CancellationToken cancellationToken = default) =>
        RequestWshAsync(
            id => new RequestBuilder("100").Add(id),
            id => new RequestBuilder("101").Add(id),
            "104", cancellationToken);

    /// <summary>
    /// The calendar entries that <paramref name="request"/> selects, as the JSON object TWS
    /// answers.
    /// </summary>
    public Task<string> GetWshEventDataAsync(
        WshEventDataRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        return RequestWshAsync(
            id => new RequestBuilder("102").Add(id)
                .Add(request.ConId is { } conId ? conId : int.MaxValue)
                .Add(request.Filter)
                .Add(request.FillWatchlist)
                .Add(request.FillPortfolio)
                .Add(request.FillCompetitors)
                .Add(FormatWshDate(request.StartDate))
                .Add(FormatWshDate(request.EndDate))
                .Add(request.TotalLimit is { } limit ? limit : int.MaxValue),
            id => new RequestBuilder("103").Add(id),
            "105", cancellationToken);
    }
}
