using System.Globalization;
using System.Xml.Linq;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Ibkr.Flex;

/// <summary>
/// Pure parser for the Flex Web Service SendRequest/GetStatement results a statement file is built from.
/// Only attribute access over the tree; details vary by report config and version, which is why single attributes use
/// FlexHelpers's try-forms with defaults. Each section is optional — a partial or failed query just yields empty
/// collections with the Has*Section flags set to false.
/// </summary>
public static class FlexStatementParser
{
	private const string ExecutionLevel = "EXECUTION";

	/// <summary>
	/// Walks every FlexStatement under the root, so one result can merge several accounts. A
	/// missing section leaves its list empty and its Has flag false. The root must exist, otherwise
	/// this throws.
	/// </summary>
	public static FlexStatementDto Parse(XDocument document, TimeZoneInfo zone)
	{
		FlexStatementDto result = new FlexStatementDto();
		XElement root = document.Root!;
		List<string> accounts = new List<string>();
		List<FlexNavDto> nav = [];
		List<FlexCashFlowDto> cashFlows = [];
		List<FlexCashFlowDto> transfers = [];
		List<FlexTradeDto> trades = [];
		List<string> cancelled = [];
		Dictionary<string, DateOnly> accountsOpened = new();
		HashSet<string> seenExecIds = new();
		bool hasNav = false, hasTrades = false, hasCash = false, hasTransfers = false;

		// The Has flags are OR-ed across statements, so a section present in any one account sets
		// its flag for the whole result.
		foreach (XElement stmt in root.Descendants("FlexStatement"))
		{
			string account = Attr(stmt, "accountId");
			if (account.Length > 0 && !accounts.Contains(account))
				accounts.Add(account);

			// The section flag is keyed on EquitySummaryInBase while the rows come from
			// EquitySummaryByReportDateInBase, so the flag can be true with no NAV rows.
			hasNav |= stmt.Descendants("EquitySummaryInBase").Any();
			foreach (XElement row in stmt.Descendants("EquitySummaryByReportDateInBase"))
			{
				FlexNavDto? n = ParseNav(row, account);
				if (n is not null) nav.Add(n);
			}

			hasCash |= stmt.Descendants("CashTransactions").Any();
			foreach (XElement row in stmt.Descendants("CashTransaction"))
			{
				FlexCashFlowDto? flow = ParseCashFlow(row, account, zone);
				if (flow is not null) cashFlows.Add(flow);
			}

			hasTransfers |= stmt.Descendants("Transfers").Any();
			foreach (XElement row in stmt.Descendants("Transfer"))
			{
				FlexCashFlowDto? flow = ParseTransfer(row, account, zone);
				if (flow is not null) transfers.Add(flow);
			}

			// Trades and TradeConfirms are read together; an execution present in both is kept
			// once, by its execution id.
			hasTrades |= stmt.Descendants("Trades").Any() || stmt.Descendants("TradeConfirms").Any();
			foreach (XElement row in stmt.Descendants("Trade").Concat(stmt.Descendants("TradeConfirm")))
			{
				string levelOfDetail = Attr(row, "levelOfDetail");
				if (levelOfDetail.Length > 0 && !levelOfDetail.Equals(ExecutionLevel, StringComparison.OrdinalIgnoreCase))
					continue; // rolled-up rows would double-count the executions
				// A cancel row is never kept as a trade. Only the id it points at is recorded, and
				// a cancel without origTradeID is dropped silently.
				if (Attr(row, "buySell").Contains("Ca.", StringComparison.OrdinalIgnoreCase))
				{
					string orig = Attr(row, "origTradeID");
					if (orig.Length > 0) cancelled.Add(orig);
					continue;
				}
				FlexTradeDto? trade = ParseTrade(row, account, zone);
				if (trade is not null && (string.IsNullOrEmpty(trade.ExecId) || seenExecIds.Add(trade.ExecId))) trades.Add(trade);
			}

			foreach (XElement info in stmt.Descendants("AccountInformation"))
			{
				// When the row has no accountId, the enclosing statement's account is used. A
				// later date for the same account overwrites an earlier one.
				string opened = AttrOr(info, "accountId", account);
				if (opened.Length == 0) continue;
				DateOnly? date = FlexHelpers.ParseDate(Attr(info, "dateOpened"));
				if (date is not null) accountsOpened[opened] = date.Value;
			}
		}

		// Pick up accounts that only appear on the data rows (multi-account reports without AccountInformation).
		foreach (string account in nav.Select(x => x.Account).Concat(trades.Select(x => x.Account)))
			if (account.Length > 0 && !accounts.Contains(account))
				accounts.Add(account);

		result.QueryType = Attr(root, "type");
		result.Accounts = accounts;
		result.Nav = nav;
		result.CashFlows = cashFlows;
		result.Transfers = transfers;
		// Filtering happens after all statements are read, so a cancel can remove a trade even
		// when it comes from another statement. This is a linear Contains per trade.
		result.Trades = trades.Where(x => !cancelled.Contains(x.TradeId)).ToList(); // cancel rows follow their original; drop those too
		result.CancelledTradeIds = cancelled;
		result.AccountsOpened = accountsOpened;
		result.HasNavSection = hasNav;
		result.HasTradesSection = hasTrades;
		result.HasCashTransactionsSection = hasCash;
		result.HasTransfersSection = hasTransfers;
		return result;
	}

	/// <summary>Loads a statement from XML text; null when it isn't XML (an HTML/garbage response).</summary>
	public static XDocument? TryLoad(string xml)
	{
		try { return XDocument.Parse(xml); }
		catch (System.Xml.XmlException) { return null; }
	}

	private static FlexNavDto? ParseNav(XElement row, string statementAccount)
	{
		string account = AttrOr(row, "accountId", statementAccount);
		if (FlexHelpers.ParseDate(Attr(row, "reportDate")) is not { } date) return null;
		if (FlexHelpers.ParseDecimal(Attr(row, "total")) is not { } total) return null;
		return new FlexNavDto
		{
			Account = account,
			Date = date,
			Total = total,
			Currency = Attr(row, "currency"),
		};
	}

	private static FlexCashFlowDto? ParseCashFlow(XElement row, string statementAccount, TimeZoneInfo zone)
	{
		string type = Attr(row, "type");
		if (!type.Contains("Deposit", StringComparison.OrdinalIgnoreCase) &&
			!type.Contains("Withdrawal", StringComparison.OrdinalIgnoreCase))
			return null; // only deposits and withdrawals are NAV movements

		string levelOfDetail = Attr(row, "levelOfDetail");
		if (levelOfDetail.Equals("SUMMARY", StringComparison.OrdinalIgnoreCase) ||
			Attr(row, "currency").Equals("BASE_SUMMARY", StringComparison.OrdinalIgnoreCase))
			return null; // a section-total row duplicates the per-row transactions below
		// The amount stays in the row's currency here. Amount is converted to base with
		// fxRateToBase, which defaults to 1, so 100 at 1.1 gives 110.
		if (FlexHelpers.ParseDouble(Attr(row, "amount")) is not { } rawAmount) return null;
		// Date falls back from reportDate to the dateTime date and then to settleDate. A row with
		// none of these is dropped.
		DateOnly? date = FlexHelpers.ParseDate(Attr(row, "reportDate"))
			?? FlexHelpers.ParseDateTime(Attr(row, "dateTime"), zone).Item1
			?? FlexHelpers.ParseDate(Attr(row, "settleDate"));
		if (date is null) return null;
		string description = Attr(row, "description");
		return new FlexCashFlowDto
		{
			Account = AttrOr(row, "accountId", statementAccount),
			Date = date.Value,
			Amount = rawAmount * (FlexHelpers.ParseDouble(Attr(row, "fxRateToBase")) ?? 1),
			Description = description,
			Kind = FlexHelpers.GetCashTransactionKind(rawAmount, description),
			TransactionId = Attr(row, "transactionID"),
			Currency = Attr(row, "currency"),
			AmountInCurrency = rawAmount,
		};
	}

	private static FlexCashFlowDto? ParseTransfer(XElement row, string statementAccount, TimeZoneInfo zone)
	{
		string levelOfDetail = Attr(row, "levelOfDetail");
		if (levelOfDetail.Equals("SUMMARY", StringComparison.OrdinalIgnoreCase) ||
			Attr(row, "currency").Equals("BASE_SUMMARY", StringComparison.OrdinalIgnoreCase))
			return null; // section-total row duplicates the per-position transfers below

		// Defaults to 1, so a row without a rate is treated as already in base currency.
		double fxRate = FlexHelpers.ParseDouble(Attr(row, "fxRateToBase")) ?? 1;
		bool isCash = Attr(row, "assetCategory").Equals("CASH", StringComparison.OrdinalIgnoreCase);

		// Cash positions arrive as a routed cash amount (cashTransfer) and/or a CASH-represented security move
		// (positionAmount — FX cash on some asset classes); whichever carries it. Compare raw: both are currency-native.
		// Stock transfers carry quantity and value separately: the value is the money, no double counting either.
		double cashTransfer = FlexHelpers.ParseDouble(Attr(row, "cashTransfer")) ?? 0;
		double positionAmount = FlexHelpers.ParseDouble(Attr(row, "positionAmount")) ?? 0;
		double quantity = FlexHelpers.ParseDouble(Attr(row, "quantity")) ?? 0;
		// For cash, the first non-zero of cashTransfer, positionAmount and quantity is taken,
		// never their sum. For securities, both money fields are added.
		double valueRaw = isCash
			? (cashTransfer != 0 ? cashTransfer : (positionAmount != 0 ? positionAmount : quantity))
			: positionAmount + cashTransfer;
		// For securities, positionAmountInBase wins when present. Otherwise positionAmount is
		// converted, e.g. 500 at 0.9 plus cashTransfer 10 at 0.9 gives 459.
		double valueInBase = isCash
			? valueRaw * fxRate
			: (FlexHelpers.ParseDouble(Attr(row, "positionAmountInBase")) ?? positionAmount * fxRate) + cashTransfer * fxRate;
		if (valueInBase == 0 && valueRaw == 0) return null; // empty moves aren't a cash flow

		string direction = Attr(row, "direction");
		// An explicit IN or OUT decides the direction. Otherwise the sign of the base value
		// decides, or the raw value when the base value is 0.
		bool isDeposit = direction.Equals("IN", StringComparison.OrdinalIgnoreCase) ||
			(!direction.Equals("OUT", StringComparison.OrdinalIgnoreCase) && (valueInBase != 0 ? valueInBase : valueRaw) > 0);
		if ((FlexHelpers.ParseDate(Attr(row, "reportDate"))
			?? FlexHelpers.ParseDate(Attr(row, "date"))
			?? FlexHelpers.ParseDateTime(Attr(row, "dateTime"), zone).Item1
			?? FlexHelpers.ParseDate(Attr(row, "settleDate"))) is not { } date)
			return null;

		string type = Attr(row, "type");
		string typeDisplay = type.Equals("INTERNAL", StringComparison.OrdinalIgnoreCase) ? "Internal" : type;
		string otherAccount = Attr(row, "account");
		// Quantity is printed without its sign and with up to four decimals, e.g. "1,234.5 AAPL".
		// Trim covers a missing symbol.
		string what = isCash ? "cash" : $"{Math.Abs(quantity).ToString("#,0.####", CultureInfo.InvariantCulture)} {Attr(row, "symbol")}".Trim();
		string description = $"{(typeDisplay.Length > 0 ? $"{typeDisplay} transfer" : "Transfer")}{(otherAccount.Length > 0 ? $" {(isDeposit ? "from" : "to")} {otherAccount}" : "")}: {what}";
		// The sign is taken from the direction only. Amounts are made absolute first, so a
		// negative OUT value is not flipped back to positive.
		int sign = isDeposit ? 1 : -1;
		return new FlexCashFlowDto
		{
			Account = AttrOr(row, "accountId", statementAccount),
			Date = date,
			Amount = sign * Math.Abs(valueInBase),
			Description = description,
			Kind = isDeposit ? CashMovementKind.TransferIn : CashMovementKind.TransferOut,
			TransactionId = Attr(row, "transactionID"),
			Currency = Attr(row, "currency"),
			AmountInCurrency = sign * Math.Abs(valueRaw),
		};
	}

	private static FlexTradeDto? ParseTrade(XElement row, string statementAccount, TimeZoneInfo zone)
	{
		string buySell = Attr(row, "buySell").ToUpperInvariant();
		if (FlexHelpers.ParseDecimal(Attr(row, "quantity")) is not { } quantityRaw) return null;
		// A zero quantity, or a row with neither tradePrice nor price, is not a trade. tradePrice
		// wins when both are present.
		if (quantityRaw == 0 || FlexHelpers.ParseDouble(AttrOr(row, "tradePrice", Attr(row, "price"))) is not { } price) return null;

		// Some exports report quantity signed instead of buySell; the sign then carries what buySell would.
		if (buySell != "BUY" && buySell != "SELL") buySell = quantityRaw > 0 ? "BUY" : "SELL";

		(DateOnly? dateTime, DateTimeOffset? time) = FlexHelpers.ParseDateTime(Attr(row, "dateTime"), zone);
		return new FlexTradeDto
		{
			Account = AttrOr(row, "accountId", statementAccount),
			TradeId = Attr(row, "tradeID"),
			ExecId = AttrOr(row, "ibExecID", Attr(row, "execID")),
			ConId = int.TryParse(Attr(row, "conid"), out int conId) ? conId : 0,
			Symbol = Attr(row, "symbol"),
			UnderlyingSymbol = Attr(row, "underlyingSymbol"),
			Description = Attr(row, "description"),
			AssetCategory = Attr(row, "assetCategory"),
			Multiplier = FlexHelpers.ParseDouble(Attr(row, "multiplier")) is > 0 and var multiplier ? multiplier : null,
			Side = buySell,
			Quantity = Math.Abs(quantityRaw),
			Price = price,
			Commission = FlexHelpers.ParseDouble(AttrOr(row, "ibCommission", Attr(row, "commission"))) is { } commission
				? Math.Abs(commission) : null,
			CommissionCurrency = AttrOr(row, "ibCommissionCurrency", Attr(row, "commissionCurrency")),
			Currency = Attr(row, "currency"),
			Exchange = Attr(row, "exchange"),
			Time = time,
			TradeDate = FlexHelpers.ParseDate(Attr(row, "tradeDate")) ?? dateTime,
			RealizedPnl = FlexHelpers.ParseDouble(Attr(row, "fifoPnlRealized")),
		};
	}

	/// <summary>
	/// Every read is trimmed, and a missing attribute reads as empty, so callers test Length
	/// instead of null.
	/// </summary>
	private static string Attr(XElement element, string name) => element.Attribute(name)?.Value.Trim() ?? string.Empty;

	private static string AttrOr(XElement element, string name, string fallback)
	{
		string value = Attr(element, name);
		return value.Length > 0 ? value : fallback;
	}
}
