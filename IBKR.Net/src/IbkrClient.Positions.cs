/*
 * Sends one WSH request under a fresh request id and returns the string decoded from the reply
 * with message id replyMessageId. That reply id is also handed to CollectHandler as its end id, so
 * the collected list holds that reply and the method returns its first item. The handler is
 * registered before sending and removed from _requests on every path. If the call is cancelled
 * while the handler is still registered and the connection is up, the matching cancel message is
 * sent before the exception is rethrown.
 */
using IBKR.Net.Client;
using IBKR.Net.Protocol;

namespace IBKR.Net;

public sealed partial class IbkrClient
{
    private async Task<string> RequestWshAsync(
        Func<int, RequestBuilder> request,
        Func<int, RequestBuilder> cancel,
        string replyMessageId,
        CancellationToken cancellationToken)
    {
        var id = NextRequestId();
        var handler = new CollectHandler<string>(
            fields => fields[0] == replyMessageId ? [Decoders.WshData(fields)] : null,
            replyMessageId);
        _requests[id] = handler;

        try
        {
            await _connection.SendAsync(request(id).Build(), cancellationToken).ConfigureAwait(false);
            var answers = await handler.Result.WaitAsync(cancellationToken).ConfigureAwait(false);
            return answers[0];
        }
        catch (OperationCanceledException) when (_requests.ContainsKey(id) && IsConnected)
        {
            await SendQuietlyAsync(cancel(id)).ConfigureAwait(false);
            throw;
        }
        finally
        {
            _requests.TryRemove(id, out _);
        }
    }
}
