/*
 * One tagged value of an account; Value stays a string, so callers must parse it.
 */
namespace CYRINO.Contracts.Dtos.Account;

public class AccountValueDto
{
    public string Account { get; set; } = string.Empty;
    public string Tag { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string Currency { get; set; } = string.Empty;
}
