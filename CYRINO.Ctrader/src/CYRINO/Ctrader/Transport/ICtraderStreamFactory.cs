namespace CYRINO.Ctrader.Transport;

/// <summary>Opens the byte stream one cTrader connection runs over.</summary>
public interface ICtraderStreamFactory
{
    Task<Stream> ConnectAsync(string host, int port, CancellationToken cancellationToken);
}
