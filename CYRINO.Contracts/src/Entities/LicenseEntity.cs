/*
 * Holds one license activation: the key, activation id and label, the activation, last-validation
 * and last-check times, the last outcome and error, expiry, state, beta flag and account details.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class LicenseEntity
{
    public string Key { get; set; } = string.Empty;
    public string ActivationId { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public DateTimeOffset? ActivatedAt { get; set; }
    public DateTimeOffset? LastValidatedAt { get; set; }
    public DateTimeOffset? LastCheckedAt { get; set; }
    public LicenseCheckOutcome? LastOutcome { get; set; }
    public string? LastError { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
    public LicenseState State { get; set; }
    public bool IsBeta { get; set; }
    public string? LicenseKeyId { get; set; }
    public string? AccountUsername { get; set; }
}
