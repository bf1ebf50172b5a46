/*
 * Licensing contract: callers read the status or follow its change event, and drive the license
 * through start, activation, revalidation and deactivation calls.
 */
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Requests.License;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface ILicenseManager
{
    bool IsRequired { get; }

    bool IsStarted { get; }
    LicenseStatusDto Status { get; }
    event Action<LicenseStatusDto> StatusChanged;

    Task<LicenseStartResultDto> StartAsync(CancellationToken cancellationToken = default);
    Task<LicenseActivationResultDto> ActivateAsync(ActivateLicenseRequest request, CancellationToken cancellationToken = default);
    Task<LicenseStatusDto> RevalidateAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other operations, this returns a nullable string rather than a result DTO, so
    /// callers must handle null.
    /// </summary>
    Task<string?> DeactivateAsync(CancellationToken cancellationToken = default);
}
