namespace CYRINO.Tests.IbkrNet;

/// <summary>Runs the IB Gateway stand-in (built with the tests) on a free loopback port.</summary>
public sealed class IbGatewayFixture : IDisposable
{
    private readonly StubProcess _stub = new("IbGateway");

    public int Port => _stub.Port;

    public void Dispose() => _stub.Dispose();
}
