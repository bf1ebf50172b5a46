/*
 * Opens a TCP connection with Nagle disabled and wraps it in a client TLS stream authenticated
 * against the host name; the returned stream owns the socket. On any failure during connect or
 * handshake, the TCP client is disposed and the exception is rethrown.
 */
using System.IO;
using System.Net.Security;
using System.Net.Sockets;

namespace CYRINO.Ctrader.Transport;

public sealed class TlsStreamFactory : ICtraderStreamFactory
{
    public async Task<Stream> ConnectAsync(string host, int port, CancellationToken cancellationToken)
    {
        var tcp = new TcpClient { NoDelay = true };
        try
        {
            await tcp.ConnectAsync(host, port, cancellationToken);
            var tls = new SslStream(tcp.GetStream(), leaveInnerStreamOpen: false);
            await tls.AuthenticateAsClientAsync(
                new SslClientAuthenticationOptions { TargetHost = host },
                cancellationToken);
            return tls;
        }
        catch
        {
            tcp.Dispose();
            throw;
        }
    }
}
