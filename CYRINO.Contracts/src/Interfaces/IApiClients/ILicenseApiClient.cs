using CYRINO.Contracts.Dtos.License;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// HTTP client for the license server: activate, validate and deactivate. Every call returns a
/// <see cref="LicenseApiResponseDto"/>.
/// </summary>
public interface ILicenseApiClient
{
    /// <summary>
    /// True when a license server URL is configured.
    /// </summary>
    bool IsConfigured { get; }
    /// <summary>
    /// Binds the key to this machine.
    /// </summary>
    Task<LicenseApiResponseDto> ActivateAsync(LicenseKeyRequestDto request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Checks that the key is still valid for this machine.
    /// </summary>
    Task<LicenseApiResponseDto> ValidateAsync(LicenseKeyRequestDto request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Frees the key so it can be activated elsewhere.
    /// </summary>
    Task<LicenseApiResponseDto> DeactivateAsync(LicenseKeyRequestDto request, CancellationToken cancellationToken = default);
}
