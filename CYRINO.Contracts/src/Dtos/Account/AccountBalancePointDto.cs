namespace CYRINO.Contracts.Dtos.Account;

// One point on the recorded NetLiquidation curve.
public class AccountBalancePointDto
{
    /// <summary>
    /// The instant the balance was recorded; readers rely on the list being oldest first.
    /// </summary>
    public DateTimeOffset Time { get; set; }
    public decimal Balance { get; set; }
}
