/*
 * Carries a verification code, valid only as exactly six digits.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Dtos.AppAccount;

public class AccountVerificationDto
{
    [DrabeTiaRegexValidator(@"^\d{6}$")]
    public string Code { get; set; } = string.Empty;
}
