using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure, CPU-only FIFO contract round-trip matching.
/// </summary>
public static class TradeMatchingHelpers
{
    /// <summary>
    /// Pairs entry and exit executions per account, contract and position in execution order.
    /// Partial, scaled exits are split across the open entry lots.
    /// A position reversal closes the current round-trip and continues
    /// with any remaining quantity in the opposite direction. A commission is applied
    /// proportionally per unit. Round-trip P&amp;L uses the contract multiplier.
    /// </summary>
    public static IReadOnlyList<RoundTripDto> Match(IEnumerable<ExecutionDto> fills)
    {
        var trades = new List<RoundTripDto>();
        // Only round-trips are collected here; legs are not built.
        Run(fills, trades, null);
        // Closed trades come before open ones, each in close time order, with open trades ordered
        // by open time.
        return trades
            .OrderBy(x => !x.IsClosed)
            .ThenBy(x => x.CloseTime ?? x.OpenTime)
            .ThenBy(x => x.OpenTime)
            .ToList();
    }

    /// <summary>
    /// Produces a closed leg for each FIFO-matched entry and exit tranche.
    /// A reversing fill first closes the open position and then opens the opposite one.
    /// </summary>
    public static IReadOnlyList<TradeLegDto> MatchLegs(IEnumerable<ExecutionDto> fills)
    {
        var legs = new List<TradeLegDto>();
        // Only legs are collected here; round-trips are not built.
        Run(fills, null, legs);
        return legs
            .OrderBy(x => x.ExitTime)
            .ThenBy(x => x.EntryTime)
            .ToList();
    }

    private static void Run(
        IEnumerable<ExecutionDto> fills,
        List<RoundTripDto>? trades,
        List<TradeLegDto>? legs)
    {
        // Zero-quantity fills and fills with no known direction are dropped here, so the per-unit
        // commission division below never sees a zero quantity.
        var groups = fills
            .Where(x => x.Shares != 0 && GetDirection(x) != 0)
            .GroupBy(x => (
                Account: x.Account,
                Contract: GetContractKey(x),
                Position: x.PositionId));
        // Each account, contract and position group is matched on its own, so lots never cross
        // groups.
        foreach (var group in groups)
        {
            TradeBuilder? open = null;
            // Fills with no time sort first as the minimum instant, and ExecId breaks ties
            // ordinally so the matching order is repeatable.
            foreach (var fill in group
                         .OrderBy(x => x.Time ?? DateTimeOffset.MinValue)
                         .ThenBy(x => x.ExecId, StringComparer.Ordinal))
            {
                var direction = GetDirection(fill);
                var quantity = Math.Abs(fill.Shares);
                // Commission is shared evenly per unit, so a fill split across a close and a
                // reversal charges each part its share, e.g. 5 units and 2.50 gives 0.50 per unit.
                var perUnit = (fill.Commission ?? 0) / (double)quantity;
                var remaining = quantity;
                while (remaining > 0)
                {
                    // A fill in the open direction, or any fill with nothing open, adds to the
                    // position and is never split.
                    if (open is null || open.Direction == direction)
                    {
                        open ??= new TradeBuilder(fill, direction, legs);
                        open.AddEntry(fill, remaining, perUnit);
                        remaining = 0;
                        continue;
                    }

                    // An opposite fill closes at most the open quantity; any excess loops round
                    // and opens a new round-trip in the fill's direction, e.g. long 2 then sell 5
                    // closes 2 and opens a 3-lot short.
                    var closeQuantity = Math.Min(remaining, open.OpenQuantity);
                    open.AddExit(fill, closeQuantity, perUnit);
                    remaining -= closeQuantity;
                    // The round-trip is emitted the moment it goes flat, so a reversal's remainder
                    // starts a fresh builder.
                    if (open.OpenQuantity == 0)
                    {
                        trades?.Add(open.Build());
                        open = null;
                    }
                }
            }
            // A position still open at the end of the group is emitted unclosed, with no close
            // time.
            if (open is not null)
            {
                trades?.Add(open.Build());
            }
        }
    }

    /// <summary>
    /// Positive for a buy, negative for a sell, zero when neither action nor side is known.
    /// </summary>
    public static int GetDirection(ExecutionDto fill)
    {
        // An explicit action wins; the side string is only a fallback.
        return fill.Action switch
        {
            OrderAction.Buy => 1,
            OrderAction.Sell => -1,
            _ => GetDirection(fill.Side)
        };
    }

    /// <summary>
    /// Execution action for an IBKR fill side, with shorthand side values supported.
    /// Unknown values return null so callers can fall back to the stored action.
    /// </summary>
    public static OrderAction? GetAction(string? side)
    {
        return GetDirection(side) switch
        {
            1 => OrderAction.Buy,
            -1 => OrderAction.Sell,
            _ => null
        };
    }

    /// <param name="side">IBKR fill side.</param>
    /// <returns>Positive for a buy, negative for a sell, zero when unknown.</returns>
    public static int GetDirection(string? side)
    {
        return (side ?? "").Trim().ToUpperInvariant() switch
        {
            "BOT" or "BUY" or "B" => 1,
            "SLD" or "SELL" or "S" => -1,
            _ => 0
        };
    }

    /// <summary>
    /// Instrument grouping key: the instrument identifier when present, otherwise the
    /// security type, local symbol and symbol prefixed by the broker.
    /// </summary>
    public static string GetContractKey(ExecutionDto fill)
    {
        var instrumentId = GetInstrumentId(fill);
        // Fills with no instrument identifier are grouped by security type, local symbol and
        // symbol instead.
        return !string.IsNullOrEmpty(instrumentId)
            ? instrumentId
            : ContractHelpers.WithBrokerPrefix(
                fill.Broker,
                $"{fill.SecurityType}:{fill.LocalSymbol}:{fill.Symbol}");
    }

    /// <summary>
    /// Instrument identity for matching, resolved from the broker, the contract
    /// identifier and the instrument key.
    /// </summary>
    public static string GetInstrumentId(ExecutionDto fill)
    {
        return ContractHelpers.GetInstrumentId(fill.Broker, fill.ConId, fill.InstrumentKey);
    }

    /// <summary>
    /// Accumulates the entries and exits that form one round-trip, scaling P&amp;L by
    /// the contract multiplier. Exits are matched to entry lots FIFO, and
    /// commission is allocated per unit.
    /// </summary>
    private sealed class TradeBuilder
    {
        private ExecutionDto _first;
        private List<TradeLegDto>? _legs;
        private readonly List<(decimal Quantity, double Price, ExecutionDto Fill, double CommissionPerUnit)> _lots = new();
        private readonly double _multiplier;
        private decimal _entryQuantity;
        private double _entryValue;   // value sum = qty * price, for qty-weighted average
        private decimal _exitQuantity;
        private double _exitValue;
        private double _gross;
        private double _commission;
        private DateTimeOffset? _closeTime;

        /// <summary>
        /// A set, so a fill that is both exit and re-entry in a reversal counts once in FillCount.
        /// </summary>
        private readonly HashSet<string> _fills;

        public TradeBuilder(
            ExecutionDto first,
            int direction,
            List<TradeLegDto>? legs)
        {
            _first = first;
            _legs = legs;
            // A missing, zero or negative multiplier counts as 1, so P&L is never zeroed or
            // sign-flipped by it.
            _multiplier = (first.Multiplier is > 0) ? first.Multiplier.Value : 1;
            _fills = new HashSet<string>();

            Direction = direction;
        }

        public int Direction { get; }

        public decimal OpenQuantity { get; private set; }

        public void AddEntry(ExecutionDto fill, decimal quantity, double commissionPerUnit)
        {
            _lots.Add((quantity, fill.Price, fill, commissionPerUnit));
            OpenQuantity += quantity;
            _entryQuantity += quantity;
            _entryValue += (double)quantity * fill.Price;
            _commission += (double)quantity * commissionPerUnit;
            _fills.Add(fill.ExecId);
        }

        public void AddExit(ExecutionDto fill, decimal quantity, double commissionPerUnit)
        {
            var remaining = quantity;
            while (remaining > 0)
            {
                // Exits consume the oldest lot first; the caller caps the quantity at
                // OpenQuantity, so the lot list does not run out.
                var (lotQuantity, entryPrice, entryFill, entryCommissionPerUnit) = _lots[0];
                var closeQuantity = Math.Min(remaining, lotQuantity);
                // Direction flips the sign for shorts, e.g. short 2 at 100 covered at 98 with
                // multiplier 50 gives (98-100)*2*50*-1 = 200.
                var gross = (fill.Price - entryPrice) * (double)closeQuantity * _multiplier * Direction;
                _gross += gross;
                remaining -= closeQuantity;

                // Each matched tranche is one FIFO entry/exit pair.
                _legs?.Add(new TradeLegDto
                {
                    Account = _first.Account,
                    Side = Direction > 0 ? TradeSide.Long : TradeSide.Short,
                    Quantity = closeQuantity,
                    EntryExecId = entryFill.ExecId,
                    EntryTime = entryFill.Time ?? DateTimeOffset.MinValue,
                    EntryPrice = entryPrice,
                    ExitExecId = fill.ExecId,
                    ExitTime = fill.Time ?? DateTimeOffset.MinValue,
                    ExitPrice = fill.Price,
                    GrossPnl = gross,
                    Commission = (double)closeQuantity * (entryCommissionPerUnit + commissionPerUnit)
                });
                // A partly used lot keeps its price and per-unit commission with only its quantity
                // reduced.
                if (closeQuantity < lotQuantity)
                {
                    _lots[0] = (lotQuantity - closeQuantity, entryPrice, entryFill, entryCommissionPerUnit);
                }
                else
                {
                    _lots.RemoveAt(0);
                }
            }

            OpenQuantity -= quantity;
            _exitQuantity += quantity;
            _exitValue += (double)quantity * fill.Price;
            _commission += (double)quantity * commissionPerUnit;
            // The latest exit sets the close time, as exits arrive in time order.
            _closeTime = fill.Time;
            _fills.Add(fill.ExecId);
        }

        public RoundTripDto Build()
        {
            return new RoundTripDto
            {
                Account = _first.Account,
                Symbol = string.IsNullOrWhiteSpace(_first.LocalSymbol) ? _first.Symbol : _first.LocalSymbol,
                SecurityType = _first.SecurityType,
                Side = Direction > 0 ? TradeSide.Long : TradeSide.Short,
                Quantity = _entryQuantity,
                Multiplier = _multiplier,
                EntryPrice = _entryValue / (double)_entryQuantity,
                ExitPrice = _exitQuantity > 0 ? _exitValue / (double)_exitQuantity : null,
                OpenTime = _first.Time ?? DateTimeOffset.MinValue,
                CloseTime = OpenQuantity == 0 ? _closeTime : null,
                IsClosed = OpenQuantity == 0,
                GrossPnl = _gross,
                Commission = _commission,
                FillCount = _fills.Count
            };
        }
    }
}
