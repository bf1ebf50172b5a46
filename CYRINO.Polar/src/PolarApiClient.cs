using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Http;
using CYRINO.Contracts.Interfaces.IApiClients;

using Microsoft.Extensions.Logging;

namespace CYRINO.Polar;

/// <summary>
/// Polar.sh customer portal — license-keys client. These endpoints are designed for client-side use:
/// authentication is the <c>organization_id</c> field in the request body, no API key.
/// <br/>
/// The status code and raw body of each response are returned in a
/// <see cref="LicenseApiResponseDto"/>.
/// </summary>
public sealed class PolarApiClient : ILicenseApiClient
{
	/// <summary>
	/// Web defaults give camel-case names; null properties are left out of the body rather than
	/// sent as JSON null.
	/// </summary>
	private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
	{
		DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
	};

	private readonly HttpClient _http;
	private readonly string _organizationId;

	/// <param name="http">
	/// An <see cref="HttpClient"/> — use <see cref="CreateHttpClient"/> for a configured one
	/// (it brands outbound requests as <c>LimitlessWorkstation/&lt;assembly version&gt;</c>).
	/// </param>
	/// <param name="organizationId">The org GUID the keys belong to.</param>
	public PolarApiClient(HttpClient http, string organizationId)
	{
		_http = http;
		_organizationId = organizationId;
	}

	/// <param name="http"><inheritdoc cref="PolarApiClient(HttpClient, string)" path="/param[@name='http']" /></param>
	public PolarApiClient(HttpClient http) : this(http, "POLAR_ORGANIZATION_ID") { }

	/// <summary>
	/// Creates an <see cref="HttpClient"/> for the Polar portal (the license-keys base address,
	/// JSON <c>Accept</c>, the shared timeout, a <c>LimitlessWorkstation/&lt;version&gt;</c>
	/// <c>User-Agent</c>) on top of <paramref name="handler"/> wrapped in
	/// <see cref="LoggingHttpHandler"/>, which receives <paramref name="logger"/>.
	/// </summary>
	public static HttpClient CreateHttpClient(HttpMessageHandler? handler = null, ILogger? logger = null)
	{
		// Logging wraps the supplied handler, so a test handler still sees logged traffic. Never sent
		// on to LT_SERVICES_URL: no setting may answer the licence check.
		HttpClient http = new(LoggingHttpHandler.Wrap(handler ?? new SocketsHttpHandler(), logger, false))
		{
			// The trailing slash matters: relative paths like "activate" are appended to it,
			// whereas without it the last segment "license-keys" would be replaced.
			BaseAddress = new Uri("https://api.polar.sh/v1/customer-portal/license-keys/"),
			Timeout = LicenseConstants.HttpTimeout,
		};
		string version = typeof(PolarApiClient).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
		http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("LimitlessWorkstation", version));
		http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		return http;
	}

	/// <inheritdoc />
	public bool IsConfigured => LicenseHelpers.IsConfigured(_organizationId);

	/// <inheritdoc />
	public Task<LicenseApiResponseDto> ActivateAsync(LicenseKeyRequestDto request, CancellationToken cancellationToken = default) => PostAsync("activate", request, cancellationToken);

	/// <inheritdoc />
	public Task<LicenseApiResponseDto> ValidateAsync(LicenseKeyRequestDto request, CancellationToken cancellationToken = default) => PostAsync("validate", request, cancellationToken);

	/// <inheritdoc />
	public Task<LicenseApiResponseDto> DeactivateAsync(LicenseKeyRequestDto request, CancellationToken cancellationToken = default) => PostAsync("deactivate", request, cancellationToken);

	private async Task<LicenseApiResponseDto> PostAsync(string path, LicenseKeyRequestDto request, CancellationToken cancellationToken)
	{
		// Overwrites whatever the caller set, so every request carries this client's organization
		// id; the passed DTO is mutated, not copied.
		request.OrganizationId = _organizationId;
		try
		{
			using StringContent content = new(JsonSerializer.Serialize(request, JsonOptions), Encoding.UTF8, "application/json");
			using HttpResponseMessage response = await _http.PostAsync(path, content, cancellationToken);
			// Non-success status codes are not thrown; the code and raw body are handed back for
			// the caller to interpret.
			LicenseApiResponseDto dto = new()
			{
				StatusCode = (int)response.StatusCode,
				Body = await response.Content.ReadAsStringAsync(cancellationToken),
			};
			return dto;
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			// Only a cancellation the caller did not request lands here, which is how HttpClient
			// reports its own Timeout expiring; a caller's cancellation still propagates as an
			// exception.
			return new LicenseApiResponseDto { IsTimedOut = true };
		}
		catch (HttpRequestException e)
		{
			// Network and protocol failures become an Error message instead of an exception;
			// StatusCode stays at its default.
			return new LicenseApiResponseDto { Error = e.Message };
		}
	}
}
