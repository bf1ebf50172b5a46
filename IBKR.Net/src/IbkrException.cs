/*
 * IbkrException builds its message from the code, request ID and text, and also exposes each one
 * as a property. IbkrNotice holds the same three values.
 */
namespace IBKR.Net;

public sealed class IbkrException(int requestId, int code, string message) : System.Exception($"IBKR error {code} for request {requestId}: {message}")
{
    public int RequestId { get; } = requestId;

    public int Code { get; } = code;

    public string ErrorText { get; } = message;
}

public sealed record IbkrNotice(int RequestId, int Code, string Message);
