using System.Globalization;
using System.Net.Sockets;

namespace CYRINO.Ctrader.Transport;

/// <summary>Plain TCP to one set host:port, whichever Open API host the client names.</summary>
public sealed class TcpStreamFactory(string endpointHost, int endpointPort) : ICtraderStreamFactory
{
    public const string EndpointVariable = "LT_CTRADER_ENDPOINT";

    /// <summary>The endpoint in <see cref="EndpointVariable"/> ("127.0.0.1:5035") when set, else TLS to the Open API hosts.</summary>
    public static ICtraderStreamFactory FromEnvironment(Func<string, string?> getVariable)
    {
        string? endpoint = getVariable(EndpointVariable);
        if (string.IsNullOrWhiteSpace(endpoint))
        {
            return new TlsStreamFactory();
        }

        int colon = endpoint.LastIndexOf(':');
        return new TcpStreamFactory(endpoint[..colon], int.Parse(endpoint[(colon + 1)..], CultureInfo.InvariantCulture));
    }

    public async Task<Stream> ConnectAsync(string host, int port, CancellationToken cancellationToken)
    {
        var tcp = new TcpClient { NoDelay = true };
        try
        {
            await tcp.ConnectAsync(endpointHost, endpointPort, cancellationToken);
            return tcp.GetStream();
        }
        catch
        {
            tcp.Dispose();
            throw;
        }
    }
}
