using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ibkr.DtoMappings.Contracts;

/// <summary>
/// Maps the broker-neutral asset-class filter to IBKR security types and builds the wire-neutral
/// match query for the bridge's contract search.
/// </summary>
public static class IbkrInstrumentMapping
{
    /// <summary>
    /// Maps an asset class to the IBKR security-type code.
    /// </summary>
    /// <param name="assetClass">The asset class to convert.</param>
    /// <returns>The IBKR security-type code.</returns>
    /// <exception cref="ArgumentOutOfRangeException">The asset class is not recognized.</exception>
    public static string ToSecurityType(AssetClass assetClass)
    {
        // Any enum value not listed, including one cast from an integer, throws instead of sending
        // an unknown code.
        return assetClass switch
        {
            AssetClass.Stock => "STK",
            AssetClass.Option => "OPT",
            AssetClass.Future => "FUT",
            AssetClass.Forex => "CASH",
            AssetClass.Index => "IND",
            AssetClass.Crypto => "CRYPTO",
            AssetClass.Cfd => "CFD",
            AssetClass.Commodity => "CMDTY",
            AssetClass.Bond => "BOND",
            AssetClass.Fund => "FUND",
            _ => throw new ArgumentOutOfRangeException(nameof(assetClass), assetClass, null)
        };
    }

    /// <summary>
    /// Returns the security types a search should request for an optional asset-class filter.
    /// </summary>
    /// <param name="assetClass">Optional filter.</param>
    /// <returns>One mapped type, or the supported types when no filter was supplied.</returns>
    public static IReadOnlyList<string> GetSecurityTypes(AssetClass? assetClass)
    {
        // With no filter, the search uses the shared list of supported types. A filter gives
        // exactly one type and throws for an unrecognized class.
        return assetClass == null
            ? MarketDataConstants.SymbolSearchTypes
            : [ToSecurityType(assetClass.Value)];
    }

    /// <summary>
    /// Builds the broker-neutral contract match query the IBKR bridge evaluates — symbol and
    /// security type, with <c>SMART</c> routing for stocks.
    /// </summary>
    /// <param name="text">The user-entered symbol or company text.</param>
    /// <param name="securityType">The IBKR security type.</param>
    /// <returns>The match query.</returns>
    public static ContractDto ToQuery(string text, string securityType)
    {
        // The text is trimmed and upper-cased, so " aapl " becomes "AAPL". Only stocks get SMART
        // routing; every other type leaves the exchange empty for the bridge to match across
        // venues.
        return new ContractDto
        {
            Symbol = text.Trim().ToUpperInvariant(),
            SecurityType = securityType,
            Exchange = securityType == "STK" ? "SMART" : string.Empty
        };
    }
}
