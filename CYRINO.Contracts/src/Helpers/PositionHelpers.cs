using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CYRINO.Contracts.Dtos.Positions;

namespace CYRINO.Contracts.Helpers;

public static class PositionHelpers
{
    public static string GetInstrumentId(PositionDto position)
    {
        // An unresolved contract falls back to its numeric id, or an empty string when there is
        // none.
        if (!ContractHelpers.IsResolved(position.Contract))
            return position.ContractId > 0 ? position.ContractId.ToString(CultureInfo.InvariantCulture) : string.Empty;
        
        return ContractHelpers.GetInstrumentId(position.Contract);
    }
    
    /// <summary>
    /// Account, instrument and position id are joined with '|', so the same instrument in two
    /// accounts gives two keys.
    /// </summary>
    public static string GetKey(this PositionDto position)
    {
        return $"{position.Account}|{GetInstrumentId(position)}|{position.PositionId}";
    }
    
    public static string DescribeId(PositionDto position)
    {
        if (string.IsNullOrEmpty(position.PositionId))
            return string.Empty;
        
        if (position.Quantity > 0)
            return $"#{position.PositionId} long";
        
        return position.Quantity < 0 ? $"#{position.PositionId} short" : $"#{position.PositionId}";
    }
    
    /// <summary>
    /// An empty instrument id matches nothing, including positions whose own instrument id is
    /// empty.
    /// </summary>
    public static bool IsOfInstrument(PositionDto position, string instrumentId)
    {
        return instrumentId.Length > 0 && GetInstrumentId(position) == instrumentId;
    }
    
    /// <summary>
    /// Signed total of the open units of a set of positions — more than one account may hold the same instrument and they
    /// do not net away each other, so the answer is the SUM and not the first one found. Positive is a long, negative
    /// a short and nought is none at all.
    /// </summary>
    public static decimal GetNetQuantity(IEnumerable<PositionDto> positions)
    {
        return positions.Sum(x => x.Quantity);
    }
}
