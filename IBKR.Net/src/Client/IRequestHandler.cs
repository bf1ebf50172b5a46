namespace IBKR.Net.Client;

/// <summary>Receives the messages routed to one request, and how it ends.</summary>
public interface IRequestHandler
{
    void OnMessage(string[] fields);

    void OnError(Exception error);

    void OnClosed(Exception error);
}
