namespace IBKR.Net;

/// <summary>A live news provider (<c>reqNewsProviders</c>).</summary>
/// <param name="Code">The provider code.</param>
/// <param name="Name">The provider name.</param>
public sealed record NewsProvider(string Code, string Name);
