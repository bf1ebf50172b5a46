/*
 * Builds readable text for cash movements at three levels: the kind's label, the label with a
 * signed amount, and a full line that adds currency, any foreign amount and a description.
 * Calendar tooltips use the full form and chart readouts the short one.
 */
using System.Globalization;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.AccountPerformance;

public static class CashMovementText
{
    public static string Label(CashMovementKind kind)
    {
        // Kinds without a listed label fall back to the enum member name.
        return kind switch
        {
            CashMovementKind.Deposit => "Deposit",
            CashMovementKind.Withdrawal => "Withdrawal",
            CashMovementKind.TransferIn => "Transfer in",
            CashMovementKind.TransferOut => "Transfer out",
            _ => kind.ToString()
        };
    }

    public static string Short(CashMovementDto movement)
    {
        return $"{Label(movement.Kind)} {Signed(movement.Amount)}";
    }

    public static string Full(CashMovementDto movement, string baseCurrency)
    {
        // TrimEnd removes the trailing space when baseCurrency is empty, which is
        // CalendarDayViewModel's default.
        var amount = $"{Short(movement)} {baseCurrency}".TrimEnd();
        // The foreign amount is added only when the movement has a currency that differs from the
        // base, ignoring case, e.g. "Deposit +1,000.00 USD (+920.00 EUR)".
        if (movement.Currency.Length > 0 &&
            !movement.Currency.Equals(baseCurrency, StringComparison.OrdinalIgnoreCase))
        {
            amount += $" ({Signed(movement.AmountInCurrency)} {movement.Currency})";
        }

        return movement.Description.Length > 0 ? amount + " — " + movement.Description : amount;
    }

    private static string Signed(double value)
    {
        return value.ToString("+#,0.00;-#,0.00;0.00", CultureInfo.CurrentCulture);
    }
}
