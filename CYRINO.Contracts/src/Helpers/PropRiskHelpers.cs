using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Orders;

namespace CYRINO.Contracts.Helpers
{
	public static class PropRiskHelpers
	{
		/// <summary>
		/// Worst-case loss for a leg with complete data, plus the problem that prevents computing it.
		/// Loss = stop distance * (1 + slippage * slippage multiplier) * units * multiplier * rate (*1.007 for foreign
		/// currency), plus the leg's commission. With no stop: <paramref name="assumedLossWithoutStop"/> plus commission
		/// when given, otherwise NoStopLoss.
		/// </summary>
		public static (decimal, PropLegProblem) GetWorstCaseLoss(PropRiskLegDto leg, decimal slippageFraction, decimal? assumedLossWithoutStop)
		{
			// Non-positive units count as no exposure, so the leg's commission is not charged and
			// a missing stop is not reported as a problem.
			if (leg.Units <= 0m)
				return (0m, PropLegProblem.None);

			decimal commission = leg.Commission;
			// The stop is checked before price, rate and multiplier, so a stop-less leg covered by
			// an assumed loss needs none of those values.
			if (leg.StopLoss is not { } stop)
			{
				if (assumedLossWithoutStop is not { } assumed)
					return (0m, PropLegProblem.NoStopLoss);

				return (assumed + commission, PropLegProblem.None);
			}
			if (leg.FromPrice is not { } reference)
				return (0m, PropLegProblem.NoPrice);

			if (leg.ConversionRate is not { } rate)
				return (0m, PropLegProblem.NoRate);

			if (leg.Multiplier is not { } multiplier)
				return (0m, PropLegProblem.NoMultiplier);

			decimal stopDistance = leg.IsBuy ? reference - stop : stop - reference;
			// A stop on the profit side of the reference gives a negative distance, which is
			// clamped to zero, so only the commission remains. For example, a buy from 1.1000 with
			// its stop at 1.0950 has a distance of 0.0050. With a slippage fraction of 0.1 and a
			// slippage multiplier of 1, that becomes 0.0050 * 1.1 * 100000 units * multiplier 1 *
			// rate 1 = 550.
			decimal loss = Math.Max(0m, stopDistance) * (1m + slippageFraction * leg.SlippageMultiplier) * leg.Units * multiplier * rate;
			if (leg.IsForeignCurrency)
				loss *= 1.007m;

			return (loss + commission, PropLegProblem.None);
		}

		/// <summary>
		/// Equity after subtracting each leg's worst-case loss from <paramref name="equity"/>.
		/// Returns <c>(null, problematicLeg, problem)</c> when some leg lacks data.
		/// </summary>
		public static (decimal? AfterEquity, PropRiskLegDto? NullLeg, PropLegProblem Problem) GetProjectedEquity(decimal equity, IEnumerable<PropRiskLegDto> legs, decimal slippageFraction, decimal? assumedLossWithoutStop)
		{
			decimal after = equity;

			foreach (PropRiskLegDto leg in legs)
			{
				(decimal loss, PropLegProblem problem) = GetWorstCaseLoss(leg, slippageFraction, assumedLossWithoutStop);
				// The first leg with a problem ends the loop and discards the running total. An
				// empty sequence returns the equity unchanged.
				if (problem != PropLegProblem.None)
					return (null, leg, problem);

				after -= loss;
			}

			return (after, null, PropLegProblem.None);
		}

		/// <summary>
		/// Conversion rate turning a pnl-currency amount into the account currency. Same currency (or no pnl currency): 1.
		/// Otherwise looked up via <paramref name="getMid"/>:
		/// rate = mid(PnlCcy + AccountCcy) when positive;
		/// else rate = 1 / mid(AccountCcy + PnlCcy) when positive;
		/// else null (no rate).
		/// </summary>
		public static decimal? GetConversionRate(string pnlCurrency, string accountCurrency, Func<string, decimal?> getMid)
		{
			// An empty PnL currency is treated as already being in the account currency.
			if (string.IsNullOrEmpty(pnlCurrency) ||
				IsSameCurrency(pnlCurrency, accountCurrency))
				return 1m;

			string pnl = pnlCurrency.ToUpperInvariant();
			string accountCcy = accountCurrency.ToUpperInvariant();

			// The direct pair is tried first, and a zero, negative or missing mid falls through to
			// the inverted pair. For a JPY amount in a USD account, JPYUSD is read first;
			// otherwise the rate is 1 / mid(USDJPY), e.g. 1 / 150.
			decimal? preferred = getMid(pnl + accountCcy);
			if (preferred is > 0m)
				return preferred;

			decimal? reciprocal = getMid(accountCcy + pnl);
			if (reciprocal is > 0m)
				return 1m / reciprocal.Value;

			return null;
		}
		/// <summary>
		/// The two currency-pair symbols <see cref="GetConversionRate"/> reads a PnL amount's rate from:
		/// PnlCcy + AccountCcy, then AccountCcy + PnlCcy.
		/// </summary>
		public static IReadOnlyList<string> GetConversionSymbols(string pnlCurrency, string accountCurrency)
		{
			string pnl = pnlCurrency.ToUpperInvariant();
			string accountCcy = accountCurrency.ToUpperInvariant();

			// The order matches the lookup order used by GetConversionRate.
			return new[] { pnl + accountCcy, accountCcy + pnl };
		}
		public static bool IsSameCurrency(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Mid price from a quote.
		///
		///     mid = (bid + ask) / 2, falling back to bid, then ask, then last.
		/// </summary>
		public static decimal? GetMid(QuoteDto? quote)
		{
			decimal? bid = ToDecimal(quote?.Bid);
			decimal? ask = ToDecimal(quote?.Ask);

			// When only one side is positive, that side is used alone.
			if (bid is > 0m && ask is > 0m)
				return (bid.Value + ask.Value) / 2m;

			return (bid is > 0m ? bid : ask is > 0m ? ask : null) ?? ToDecimal(quote?.Last);
		}
		/// <summary>
		/// The price a close of the given side would realize: long positions close at the bid, short positions at the ask.
		/// </summary>
		public static decimal? GetClosingPrice(bool isLong, QuoteDto? quote)
		{
			decimal? side = ToDecimal(isLong ? quote?.Bid : quote?.Ask);

			return side is > 0m ? side.Value : null;
		}
		/// <summary>
		/// Entry price of an account order request: a Market order executes at the opposite quote (Buy at the offer, Sell
		/// at the bid), Limit and StopLimit orders at their limit price, Stop orders at their stop price. The remaining order
		/// types yield no price.
		/// </summary>
		public static decimal? GetEntryPrice(PlaceOrderRequest request, QuoteDto? quote)
		{
			return request.OrderType switch
			{
				OrderType.Market => ToDecimal(request.Action == OrderAction.Buy ? quote?.Ask : quote?.Bid) is > 0m and var price ? price : null,
				OrderType.Limit or OrderType.StopLimit => request.LimitPrice,
				OrderType.Stop => request.StopPrice,

				_ => null
			};
		}
		/// <summary>
		/// The entry price of an existing order with the requested stop/limit overrides applied: stop orders use the
		/// (possibly overridden) stop price, stop-limit/limit orders use the (possibly overridden) limit price falling back
		/// to the stop price.
		/// </summary>
		public static decimal? GetModifiedOrderPrice(ModifyOrderRequest request)
		{
			if (request.Order is not { } order)
				return null;

			decimal? stopPrice = request.StopPrice ?? ToDecimal(order.StopPrice);

			return order.Type switch
			{
				OrderType.Stop => stopPrice,
				OrderType.Limit or OrderType.StopLimit => request.LimitPrice ?? ToDecimal(order.LimitPrice) ?? stopPrice,

				_ => null
			};
		}
		/// <summary>
		/// Entry price of an existing order from its own levels: the stop price for stop orders, otherwise the limit price
		/// with the stop price as fallback.
		/// </summary>
		public static decimal? GetOrderPrice(OpenOrderDto order)
		{
			// Stop orders never fall back to the limit price.
			double? price = order.Type == OrderType.Stop
				? order.StopPrice
				: order.LimitPrice ?? order.StopPrice;

			return ToDecimal(price);
		}
		/// <summary>
		/// Units a new order would open. With hedging (or without a contract): the given quantity as such. Otherwise, when
		/// the order goes against the account's current net position in the instrument (matched by the instrument
		/// identity key), only the part exceeding that position counts.
		/// </summary>
		public static decimal GetOpeningUnits(PlaceOrderRequest request, IEnumerable<Dtos.Positions.PositionDto> positions, bool isHedging)
		{
			decimal units = request.Quantity ?? 0m;
			if (isHedging || request.Contract is not { } contract)
				return units;

			string identity = ContractHelpers.GetInstrumentId(contract);
			// Quantities are signed, so summing them nets long and short positions into one
			// holding.
			decimal holdings = positions
				.Where(x => x.Account == request.Account && PositionHelpers.GetInstrumentId(x) == identity)
				.Sum(x => x.Quantity);

			bool isOpposite = request.Action == OrderAction.Buy
				? holdings < 0m
				: holdings > 0m;

			// Only the part that exceeds the opposite holding opens new exposure. With a holding
			// of -3, a buy of 5 opens 2 units and a buy of 2 opens 0.
			return isOpposite ? Math.Max(0m, units - Math.Abs(holdings)) : units;
		}
		/// <summary>
		/// Per-lot commission for the given number of units: units / lot size * per-lot fee * side count.
		/// No lot size (or a non-positive one) means no commission.
		/// </summary>
		public static decimal GetCommission(decimal units, decimal? lotSize, decimal perLot, int sides)
		{
			// For example, 250000 units with a lot size of 100000, a fee of 3.5 per lot and 2
			// sides give 2.5 * 3.5 * 2 = 17.5.
			return lotSize is > 0m ? units / lotSize.Value * perLot * sides : 0m;
		}
		/// <summary>
		/// Currencies an instrument may need rates for: its own currency, plus the first and last three characters of a
		/// six-letter symbol when the instrument has no currency or the symbol ends with it.
		/// </summary>
		public static IReadOnlySet<string> GetSymbolCurrencies(this ContractDto contract)
		{
			// The comparer ignores case, so a currency that appears both in the contract and in
			// the symbol is stored once.
			HashSet<string> currencies = new(StringComparer.OrdinalIgnoreCase);
			if (!string.IsNullOrEmpty(contract.Currency))
				currencies.Add(contract.Currency.ToUpperInvariant());

			string symbol = contract.Symbol.Trim();
			// For EURUSD with currency USD, the set is {USD, EUR}. A six-letter symbol that does
			// not end with the contract's currency adds nothing.
			if (symbol.Length == 6 &&
				symbol.All(char.IsLetter) &&
				(string.IsNullOrEmpty(contract.Currency) ||
				 symbol.EndsWith(contract.Currency, StringComparison.OrdinalIgnoreCase)))
			{
				currencies.Add(symbol[..3].ToUpperInvariant());
				currencies.Add(symbol[3..].ToUpperInvariant());
			}

			return currencies;
		}
		/// <summary>
		/// Normalizes an instrument symbol: trimmed and upper-cased.
		/// </summary>
		public static string NormalizeSymbol(string symbol)
		{
			return symbol.Trim().ToUpperInvariant();
		}
		/// <summary>
		/// Double into decimal: null stays null, and a non-finite value (NaN, Infinity), which decimal cannot represent,
		/// is treated as "no value".
		/// </summary>
		public static decimal? ToDecimal(double? value)
		{
			return value is { } price && double.IsFinite(price) ? (decimal)price : null;
		}
	}
}
