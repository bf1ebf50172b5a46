/*
 * Builds the user-facing text for the IB Flex import state from a FlexImportStatusDto: a settings
 * summary, a note on today's trades, a banner and a hint for the cash-movements view. Each method
 * checks IsConfigured first and gives set-up wording when it is false. Timestamps go through
 * FormatHelpers.DayTime in the caller's zone, so an import from today shows only its clock time
 * and older ones add the day.
 */
using CYRINO.Contracts.Dtos.Flex;

namespace CYRINO.App.Helpers;

/// <summary>
/// Text plus whether the banner is a warning about a failed import rather than a set-up notice.
/// </summary>
public sealed record FlexBannerState(string Text, bool IsWarning);

public static class FlexStatusHelpers
{
    public static string Describe(FlexImportStatusDto status, TimeZoneInfo zone, DateTimeOffset now)
    {
        if (!status.IsConfigured)
        {
            return "Not set up: enter the token and the Activity query ID.";
        }

        // While an import runs, its Activity text plus an ellipsis replaces the whole summary.
        if (status.Activity is { } activity)
        {
            return $"{activity}…";
        }

        var lines = new List<string>();
        // The history range shows only when both ends are known; the suffix marks a backfill that
        // hasn't finished.
        if (status.CoveredFrom is { } from && status.CoveredTo is { } to)
        {
            lines.Add($"History {Date(from)} – {Date(to)}{(status.BackfillComplete ? "" : " (older years still to come)")}");
        }

        lines.Add(status.LastActivityImport is { } activityImport ? $"daily import {Time(activityImport, zone, now)}" : "no import yet");
        if (status.HasTradeConfirmQuery)
        {
            lines.Add(status.LastTradeConfirmImport is { } tradeImport ? $"today's trades {Time(tradeImport, zone, now)}" : "today's trades not imported yet");
        }

        var settings = string.Join(" · ", lines);
        // A last error goes on a second line, with its time only when LastErrorAt is set, e.g.
        // "daily import 09:15\nLast error (08:00): …".
        return status.LastError is { } error ? $"{settings}\nLast error{(status.LastErrorAt is { } at ? $" ({Time(at, zone, now)})" : "")}: {error}" : settings;
    }

    public static string? DescribeTodayTrades(FlexImportStatusDto status, TimeZoneInfo zone, DateTimeOffset now)
    {
        if (!status.IsConfigured)
        {
            return null;
        }

        if (status.HasTradeConfirmQuery)
        {
            // The delay figure is FlexConstants.TradeConfirmInterval truncated to whole minutes.
            return status.LastTradeConfirmImport is { } importedAt
                ? $"Today's trades via IB Flex, up to ~{(int)CYRINO.Contracts.Constants.FlexConstants.TradeConfirmInterval.TotalMinutes} min delayed (last import {Time(importedAt, zone, now)})."
                : "Today's trades via IB Flex, not imported yet.";
        }

        return "Trades come from IB Flex through yesterday; a Trade Confirmation query (Settings → Connection → Interactive Brokers → Account history) adds today's.";
    }

    /// <summary>
    /// When configured, a banner appears only if ErrorNeedsUser is set and an error text exists;
    /// when unconfigured, the set-up banner shows and is not a warning.
    /// </summary>
    public static FlexBannerState? GetBanner(FlexImportStatusDto status) => status.IsConfigured
        ? status.ErrorNeedsUser && status.LastError is { } error ? new FlexBannerState($"IB Flex import failed: {error}", true) : null
        : new FlexBannerState("History needs IB Flex — set it up once in Settings.", false);

    public static string? GetCashMovementsHint(FlexImportStatusDto status, bool hasMovements)
    {
        if (!status.IsConfigured)
        {
            return "Deposits and transfers come from IB Flex — set it up in Settings.";
        }

        // Both section flags null means the query's sections aren't known yet, so only import
        // progress is reported.
        if (status.HasCashTransactionsSection is null && status.HasTransfersSection is null)
        {
            return hasMovements ? null : status.Activity is null ? "Waiting for the IB Flex import." : "Importing deposits and transfers…";
        }

        var missing = new List<string>();
        // != true counts both false and null as missing once at least one flag is known.
        if (status.HasCashTransactionsSection != true)
        {
            missing.Add("Cash Transactions (option Deposits & Withdrawals)");
        }

        if (status.HasTransfersSection != true)
        {
            missing.Add("Transfers");
        }

        if (missing.Count > 0)
        {
            return $"Add {string.Join(" and ", missing)} to your Activity Flex query in Client Portal, then press F5.";
        }

        // Both sections are present but nothing arrived while an import runs or the backfill is
        // unfinished, so the empty result may not be final.
        if (!hasMovements && (status.Activity is not null || !status.BackfillComplete))
        {
            return "Importing deposits and transfers…";
        }

        return hasMovements ? null : "No deposits, withdrawals or transfers in the imported history.";
    }

    private static string Date(DateOnly date) => date.ToString("d MMM yyyy", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// Today's times show as HH:mm, other days as d MMM HH:mm.
    /// </summary>
    private static string Time(DateTimeOffset time, TimeZoneInfo zone, DateTimeOffset now) => FormatHelpers.DayTime(time, now, zone, "HH:mm", "d MMM HH:mm");
}
