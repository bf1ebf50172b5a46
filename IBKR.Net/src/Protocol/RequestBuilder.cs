using System.Globalization;

namespace IBKR.Net.Protocol;

/// <summary>Builds the fields of one outgoing message, starting with its message id.</summary>
public sealed class RequestBuilder(string messageId)
{
    private readonly List<string> _fields = [messageId];

    public RequestBuilder Add(int value) => Add(value.ToString(CultureInfo.InvariantCulture));

    public RequestBuilder Add(string? value)
    {
        _fields.Add(value ?? "");
        return this;
    }

    public RequestBuilder Add(bool value) => Add(value ? "1" : "0");

    /// <summary>Null is sent as an empty (unset) field.</summary>
    public RequestBuilder Add(double? value) => Add(value?.ToString(CultureInfo.InvariantCulture));

    public RequestBuilder Add(decimal value) => Add(value.ToString(CultureInfo.InvariantCulture));

    /// <summary>The 12 contract fields; a missing strike is sent as 0.</summary>
    public RequestBuilder AddContract(Contract contract) =>
        Add(contract.ConId)
            .Add(contract.Symbol)
            .Add(contract.SecurityType)
            .Add(contract.LastTradeDateOrContractMonth)
            .Add(contract.Strike ?? 0d)
            .Add(contract.Right)
            .Add(contract.Multiplier)
            .Add(contract.Exchange)
            .Add(contract.PrimaryExchange)
            .Add(contract.Currency)
            .Add(contract.LocalSymbol)
            .Add(contract.TradingClass);

    public string[] Build() => [.. _fields];
}
