using System.Globalization;
using System.Net;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Fundamentals;
using CYRINO.Contracts.Http;
using CYRINO.Contracts.Interfaces.IApiClients;
using Microsoft.Extensions.Logging;

namespace CYRINO.Sec;

/// <summary>SEC EDGAR XBRL client with SEC-compliant identification and throttling.</summary>
public sealed class SecApiClient : ISecApiClient
{
    private readonly HttpClient _http;
    private readonly TimeProvider _timeProvider;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private DateTimeOffset _lastRequest = DateTimeOffset.MinValue;

    /// <summary>Initializes a new instance of the <see cref="SecApiClient"/> class.</summary>
    /// <param name="http">The HTTP client.</param>
    /// <param name="timeProvider">The time provider.</param>
    public SecApiClient(HttpClient http, TimeProvider timeProvider)
    {
        _http = http;
        _timeProvider = timeProvider;
    }

    /// <summary>Creates an HttpClient with SEC-compliant user agent.</summary>
    /// <param name="handler">Optional HTTP message handler.</param>
    /// <param name="logger">Optional logger.</param>
    /// <returns>An HttpClient configured for SEC API calls.</returns>
    public static HttpClient CreateHttpClient(HttpMessageHandler? handler = null, ILogger? logger = null)
    {
        // The default handler accepts compressed responses and decompresses them. A handler passed
        // in by the caller is used as is.
        HttpClient client = new(LoggingHttpHandler.Wrap(handler ?? new SocketsHttpHandler { AutomaticDecompression = DecompressionMethods.All }, logger))
        {
            Timeout = SecConstants.HttpTimeout,
        };
        string version = typeof(SecApiClient).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        // The service expects identification through the User-Agent header.
        // TryAddWithoutValidation stores the value as given, without header parsing.
        _ = client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", $"EdgarWorkstation/{version} office@workstation.example");
        return client;
    }

    /// <summary>Gets CIK numbers by ticker.</summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A dictionary of ticker to CIK mappings.</returns>
    public async Task<IReadOnlyDictionary<string, int>> GetTickerCiksAsync(CancellationToken cancellationToken = default)
    {
        string? json = await GetStringAsync("https://www.sec.gov/files/company_tickers.json", cancellationToken);
        // The ticker map is required input, so a 404 is raised as an exception instead of
        // returning null. The status code is kept on the exception.
        return json is null ? throw new HttpRequestException("SEC company tickers not found.", null, HttpStatusCode.NotFound) : SecJsonParser.ParseCompanyTickers(json);
    }

    /// <summary>Gets shares outstanding facts for a CIK.</summary>
    /// <param name="cik">The CIK number.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Shares outstanding facts.</returns>
    public async Task<IReadOnlyList<SecFactDto>?> GetSharesOutstandingFactsAsync(int cik, CancellationToken cancellationToken = default)
    {
        string? json = await GetStringAsync(GetUrl("https://data.sec.gov/api/xbrl/companyconcept/CIK{0}/dei/EntityCommonStockSharesOutstanding.json", cik), cancellationToken);
        return json is null ? null : SecJsonParser.ParseConcept(json);
    }

    /// <summary>Gets all company share facts for a CIK.</summary>
    /// <param name="cik">The CIK number.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>All company share facts.</returns>
    public async Task<IReadOnlyList<SecFactDto>?> GetCompanyShareFactsAsync(int cik, CancellationToken cancellationToken = default)
    {
        string? json = await GetStringAsync(GetUrl("https://data.sec.gov/api/xbrl/companyfacts/CIK{0}.json", cik), cancellationToken);
        return json is null ? null : SecJsonParser.ParseCompanyShareFacts(json);
    }

    /// <summary>Gets financial facts for a CIK.</summary>
    /// <param name="cik">The CIK number.</param>
    /// <param name="concepts">The concepts to retrieve.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Financial facts.</returns>
    public async Task<SecCompanyFactsDto?> GetCompanyFinancialFactsAsync(int cik, IReadOnlyCollection<string> concepts, CancellationToken cancellationToken = default)
    {
        string? json = await GetStringAsync(GetUrl("https://data.sec.gov/api/xbrl/companyfacts/CIK{0}.json", cik), cancellationToken);
        return json is null ? null : SecJsonParser.ParseCompanyFinancialFacts(json, concepts);
    }

    /// <summary>Gets latest filing shares for a CIK.</summary>
    /// <param name="cik">The CIK number.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Share facts from the latest filing.</returns>
    public async Task<IReadOnlyList<SecFactDto>?> GetLatestFilingShareFactsAsync(int cik, CancellationToken cancellationToken = default)
    {
        string? json = await GetStringAsync(GetUrl("https://data.sec.gov/submissions/CIK{0}.json", cik), cancellationToken);
        // A missing submissions document and a filing list with none of the wanted forms both end
        // in null.
        SecFilingRef? filing = json is null ? null : SecJsonParser.ParseLatestInlineFiling(json, SecConstants.SharesOutstandingForms);
        if (filing is null)
        {
            return null;
        }

        // Archive paths use the accession number without dashes, so "0000320193-24-000123" becomes
        // "000032019324000123".
        string accession = filing.AccessionNumber.Replace("-", string.Empty, StringComparison.Ordinal);
        // The XBRL instance is named after the primary document with "_htm.xml" in place of its
        // extension. For example, "aapl-20240928.htm" leads to "aapl-20240928_htm.xml".
        string path = Path.GetFileNameWithoutExtension(filing.PrimaryDocument);
        string xbrl = string.Format(CultureInfo.InvariantCulture, "https://www.sec.gov/Archives/edgar/data/{0}/{1}/{2}_htm.xml", cik, accession, path);
        string? body = await GetStringAsync(xbrl, cancellationToken);
        return body is null ? null : SecXbrlParser.ParseCoverPageShares(body, filing.Form, filing.Filed);
    }

    /// <summary>Gets current filings for a form type.</summary>
    /// <param name="form">The form type.</param>
    /// <param name="start">The start index.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Current filings.</returns>
    public async Task<IReadOnlyList<SecCurrentFilingDto>?> GetCurrentFilingsAsync(string form, int start, CancellationToken cancellationToken = default)
    {
        // The form is escaped because it is placed in a query string. The feed is requested in
        // Atom format, 100 entries per page, with start as the offset.
        string url = string.Format(CultureInfo.InvariantCulture, "https://www.sec.gov/cgi-bin/browse-edgar?action=getcurrent&type={0}&company=&dateb=&owner=include&start={1}&count=100&output=atom", Uri.EscapeDataString(form), start);
        string? atom = await GetStringAsync(url, cancellationToken);
        // For this method a 404 yields an empty list rather than null, unlike the fact lookups.
        return atom is null ? Array.Empty<SecCurrentFilingDto>() : SecAtomParser.ParseCurrentFilings(atom);
    }

    /// <summary>Gets URL from format and CIK.</summary>
    /// <param name="format">The format string.</param>
    /// <param name="cik">The CIK number.</param>
    /// <returns>The formatted URL.</returns>
    private static string GetUrl(string format, int cik)
        => string.Format(CultureInfo.InvariantCulture, format, cik.ToString("D10", CultureInfo.InvariantCulture));

    /// <summary>Gets string response with rate limiting.</summary>
    /// <param name="url">The URL to fetch.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response string.</returns>
    private async Task<string?> GetStringAsync(string url, CancellationToken cancellationToken)
    {
        // One request at a time across every method of this client. Later callers queue here, so
        // the spacing below holds under concurrent use. Cancelling while queued throws before the
        // gate is held, and the finally block is not reached.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Spacing is measured from when the previous request started, not when it finished. A
            // first call sees MinValue here, so the delay is negative and no wait happens.
            TimeSpan delay = _lastRequest + SecConstants.RequestSpacing - _timeProvider.GetUtcNow();
            if (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay, _timeProvider, cancellationToken);
            }

            // The timestamp is taken before the request is sent. A slow or failed response still
            // counts toward spacing, and a thrown error still leaves the next caller waiting out
            // the interval.
            _lastRequest = _timeProvider.GetUtcNow();
            using HttpResponseMessage response = await _http.GetAsync(url, cancellationToken);
            // A 404 becomes null so callers can treat absent data as empty. Any other non-success
            // status throws from EnsureSuccessStatusCode.
            if (response.StatusCode is HttpStatusCode.NotFound)
            {
                return null;
            }

            _ = response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync(cancellationToken);
        }
        finally
        {
            // The gate is released even when the delay, the request or the read throws, so one
            // failure cannot block later calls.
            _ = _gate.Release();
        }
    }
}
