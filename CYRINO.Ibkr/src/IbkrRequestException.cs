using System.Globalization;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;

namespace CYRINO.Ibkr;

/// <summary>An IB error on a request, sorted into the broker-neutral kind callers branch on; ErrorCode is IB's code.</summary>
public class IbkrRequestException(int code, string message, Exception inner)
    : BrokerRequestException(GetKind(code), message, code.ToString(CultureInfo.InvariantCulture), inner)
{
    public int Code { get; } = code;

    private static BrokerErrorKind GetKind(int code) => code switch
    {
        200 => BrokerErrorKind.UnknownInstrument,
        354 or 10089 or 10090 or 10091 or 10092 or 10197 => BrokerErrorKind.NotSubscribed,
        101 => BrokerErrorKind.NoFreeLine,
        309 => BrokerErrorKind.LimitReached,
        100 or 162 or 420 => BrokerErrorKind.RateLimited,
        201 or 10278 => BrokerErrorKind.Rejected,
        _ => BrokerErrorKind.Unknown,
    };
}
