using System.Globalization;
using CYRINO.Contracts.Dtos.Account;

namespace CYRINO.Ctrader.DtoMappings;

/// <summary>
/// Margin is kept per position and summed, so one position's update never needs the others.
/// </summary>
public sealed class CtraderAccountState(string account, string currency)
{
    private readonly Dictionary<long, decimal> _usedMargin = new();
    private readonly HashSet<long> _open = new();
    private bool _positionsRead;

    public string Account { get; } = account;
    public string Currency { get; } = currency;
    public decimal Balance { get; set; }

    /// <summary>
    /// Null while unknown. Assuming zero instead would turn "we do not know" into
    /// "we know the P&amp;L is flat".
    /// </summary>
    public decimal? UnrealizedPnl { get; set; }

    /// <summary>
    /// Positions with no or non-positive margin have no entry and so add nothing.
    /// </summary>
    public decimal UsedMargin => _usedMargin.Values.Sum();

    /// <summary>
    /// The unrealised P&amp;L, or zero once positions have been read and none is open.
    /// </summary>
    public decimal? KnownUnrealizedPnl =>
        UnrealizedPnl ?? (_positionsRead && _open.Count == 0 ? 0m : null);

    /// <summary>
    /// The balance plus the known unrealised P&amp;L; null while that is unknown.
    /// </summary>
    public decimal? Equity => KnownUnrealizedPnl is decimal pnl
        ? Balance + pnl
        : null;

    public void SetUsedMargin(long positionId, decimal? margin)
    {
        // A null, zero or negative margin removes the entry rather than storing it.
        if (margin is > 0) _usedMargin[positionId] = margin.Value;
        else _usedMargin.Remove(positionId);
    }

    public void SetPositions(IEnumerable<(long PositionId, decimal? Margin)> positions)
    {
        // A full position list replaces all earlier state. Any position missing from it counts as
        // closed.
        _usedMargin.Clear();
        _open.Clear();
        foreach ((long positionId, decimal? margin) in positions)
        {
            _open.Add(positionId);
            SetUsedMargin(positionId, margin);
        }

        // Only after this can an empty open set mean flat and yield a zero unrealised P&L.
        _positionsRead = true;
    }

    public void SetOpen(long positionId, bool open)
    {
        if (open) _open.Add(positionId);
        else _open.Remove(positionId);
    }

    /// <summary>
    /// Emits only what is known. A figure that cannot be computed is omitted rather than
    /// given a made-up value.
    /// </summary>
    public IReadOnlyList<AccountValueDto> GetValues()
    {
        var values = new List<AccountValueDto>();
        if (Equity is decimal equity)
        {
            // For example, balance 1000, P&L -50 and margin 200 give equity 950 and 750 available.
            // The same figure is reported as excess liquidity.
            decimal available = equity - UsedMargin;
            values.Add(Value("NetLiquidation", equity));
            values.Add(Value("TotalCashValue", Balance));
            values.Add(Value("AvailableFunds", available));
            values.Add(Value("ExcessLiquidity", available));
        }
        else
        {
            // Without equity the balance is still reported.
            values.Add(Value("TotalCashValue", Balance));
        }

        // Margin is reported even without equity, since it comes from positions alone. Initial and
        // maintenance requirements use the same figure.
        values.Add(Value("InitMarginReq", UsedMargin));
        values.Add(Value("MaintMarginReq", UsedMargin));
        return values;
    }

    public CtraderAccountSnapshot Snapshot() => new(GetValues(),
        _open.ToDictionary(x => x, x => new CtraderPositionState(_usedMargin.TryGetValue(x, out var margin) ? margin : null)));

    public AccountPnlDto GetPnl() => new()
    {
        UnrealizedPnl = KnownUnrealizedPnl is decimal pnl ? (double)pnl : null
    };

    /// <summary>
    /// Up to eight decimals without trailing zeros, in invariant culture. For example, 1250.50
    /// becomes "1250.5".
    /// </summary>
    private AccountValueDto Value(string tag, decimal value) => new()
    {
        Account = Account,
        Tag = tag,
        Value = value.ToString("0.########", CultureInfo.InvariantCulture),
        Currency = Currency
    };
}
