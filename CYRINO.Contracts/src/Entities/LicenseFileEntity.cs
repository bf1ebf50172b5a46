/*
 * Mirrors LicenseEntity member for member, except that the plain Key is replaced by a
 * KeyProtection string and a KeyData string, so this form never holds the key under a property
 * named Key.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class LicenseFileEntity
{
    public string KeyProtection { get; set; } = string.Empty;
    public string KeyData { get; set; } = string.Empty;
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
    public string? AccountUsername { get; set; }
    public string? LicenseKeyId { get; set; }
}
