namespace CYRINO.Contracts.Dtos.AppAccount;

// Outcome of creating a pending registration; Id is set only on success.
public class AccountRegistrationResultDto
{
    public long? RegistrationId { get; set; }
    public string? Error { get; set; }
    /// <summary>
    /// Success is inferred from RegistrationId alone, whatever Error holds.
    /// </summary>
    public bool IsSuccess => RegistrationId != null;
}
