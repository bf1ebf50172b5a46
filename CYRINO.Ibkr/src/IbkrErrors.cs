namespace CYRINO.Ibkr;

/// <summary>IB error codes the client treats by meaning.</summary>
public static class IbkrErrors
{
    /// <summary>A provider without a broad-tape contract: "no security definition has been found".</summary>
    public static readonly IReadOnlySet<int> NoBroadTape = new HashSet<int> { 200 };
}
