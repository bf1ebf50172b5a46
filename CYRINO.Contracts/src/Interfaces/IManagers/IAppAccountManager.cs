using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Requests.AppAccount;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Owns the app account (sign-in + its access token) on the manager layer.
/// The caller renders its own sign-in fields, calls <see cref="LogInAsync"/>, and
/// changes the UI once the result says the session is good.
/// </summary>
public interface IAppAccountManager
{
    /// <summary>The signed-in username (stored locally, empty when none).</summary>
    string GetUsername();
    /// <summary>True once the stored session can no longer be used.</summary>
    bool IsSessionEnded { get; }
    /// <summary>Raised when the stored session ends; <see cref="IsSessionEnded"/> then reports it.</summary>
    event Action? SessionEnded;

    /// <summary>Authenticates the user and stores the result.</summary>
    Task<AccountLogInResultDto> LogInAsync(AccountLogInRequest request, CancellationToken cancellationToken = default);

    /// <summary>Invalidates the stored access token server-side and forgets it.</summary>
    Task LogOutAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the stored access token, minting a new one when none is stored, it is too old,
    /// or it is <paramref name="rejectedAccessToken"/>.
    /// </summary>
    Task<AccountAccessTokenDto> GetAccessTokenAsync(string? rejectedAccessToken = null, CancellationToken cancellationToken = default);

    /// <summary>True when the server answers at all.</summary>
    Task<bool> IsReachableAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// First step of a sign-up: asks the server to send a verification code for the
    /// address; finished by <see cref="CompleteRegistrationAsync"/>.
    /// </summary>
    Task<AccountRegistrationResultDto> StartRegistrationAsync(CreateAccountRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Second step: verifies the emailed code, saves the account, and returns the logged-in session like
    /// <see cref="LogInAsync"/>.
    /// </summary>
    Task<AccountLogInResultDto> CompleteRegistrationAsync(VerifyAccountRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The account's license list.
    /// </summary>
    Task<AccountLicensesResultDto> GetLicensesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks a license key against the account.
    /// </summary>
    Task<AccountKeyCheckResultDto> CheckLicenseKeyAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Beta usage self-report.
    /// </summary>
    Task<BetaUsageReportResultDto> ReportBetaUsageAsync(BetaUsageReportDto report, CancellationToken cancellationToken = default);
}
