using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Helpers for beta usage accounting.
/// </summary>
public static class BetaUsageHelpers
{
    /// <summary>
    /// Whether the started app runs under a licensed beta license with a license key id.
    /// </summary>
    public static bool IsActive(LicenseStatusDto status, bool isStarted)
        => isStarted && status.IsLicensed && status.IsBeta && !string.IsNullOrWhiteSpace(status.LicenseKeyId);

    /// <summary>
    /// The start of the hour that the timestamp belongs to, in UTC.
    /// </summary>
    public static DateTimeOffset GetHourStart(DateTimeOffset time)
    {
        // Converting to UTC first makes hours from different offsets fall on the same start, e.g.
        // 10:30+02:00 gives 08:00 UTC.
        var utc = time.UtcDateTime;
        return new DateTimeOffset(utc.Year, utc.Month, utc.Day, utc.Hour, 0, 0, TimeSpan.Zero);
    }

    /// <summary>
    /// Whether the security type is in <see cref="BetaUsageConstants.FuturesOrOptionsTypes"/>.
    /// </summary>
    public static bool IsFuturesOrOptions(string securityType)
        => securityType != null
           && BetaUsageConstants.FuturesOrOptionsTypes.Contains(securityType.Trim(), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the position id of the execution. Empty if it can't be determined.
    /// </summary>
    public static string GetPositionId(ExecutionDto execution)
    {
        // The instrument id takes priority; the symbol-based id is only a fallback when no
        // contract id is known.
        var contractId = ContractHelpers.GetInstrumentId(execution.Broker, execution.ConId, execution.InstrumentKey);
        if (contractId.Length > 0) return contractId;

        var symbol = string.IsNullOrWhiteSpace(execution.LocalSymbol) ? execution.Symbol : execution.LocalSymbol;
        // The security type prefix keeps equal symbols of different types apart, e.g. a stock and
        // an option on the same symbol.
        return string.IsNullOrWhiteSpace(symbol) ? string.Empty : execution.SecurityType.Trim() + ":" + symbol.Trim();
    }

    /// <summary>
    /// Marks the hour that contains the time as running.
    /// </summary>
    /// <returns>True, if the hour was added.</returns>
    public static bool MarkRunning(List<BetaUsageHourEntity> hours, string licenseKeyId, DateTimeOffset now)
    {
        var start = BetaUsageHelpers.GetHourStart(now);
        if (hours.Any(x => x.PeriodStart == start && x.LicenseKeyId == licenseKeyId)) return false;

        hours.Add(new BetaUsageHourEntity { PeriodStart = start, LicenseKeyId = licenseKeyId });
        return true;
    }

    /// <summary>
    /// Adds the positions of the executions to the running hours of the license key.
    /// </summary>
    /// <returns>True, if anything changed.</returns>
    public static bool AddExecutions(List<BetaUsageHourEntity> hours, string licenseKeyId,
        IEnumerable<ExecutionDto> executions)
    {
        bool changed = false;
        foreach (var execution in executions)
        {
            if (execution.Time is not { } time) continue;
            var positionId = BetaUsageHelpers.GetPositionId(execution);
            if (positionId.Length == 0) continue;

            var start = BetaUsageHelpers.GetHourStart(time);
            var hour = hours.FirstOrDefault(x => x.PeriodStart == start && x.LicenseKeyId == licenseKeyId);
            // Executions are only counted for hours that were marked running; executions outside
            // those hours are skipped.
            if (hour == null || hour.Positions.Contains(positionId)) continue;

            hour.Positions.Add(positionId);
            // A futures or options position is counted in both sets, so its count is always part
            // of the total count.
            if (BetaUsageHelpers.IsFuturesOrOptions(execution.SecurityType))
                hour.FuturesOrOptionsPositions.Add(positionId);
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// Removes the hours that are older than <see cref="BetaUsageConstants.MaxAge"/>.
    /// </summary>
    /// <returns>The number of removed hours.</returns>
    public static int Prune(List<BetaUsageHourEntity> hours, DateTimeOffset now) =>
        hours.RemoveAll(x => x.PeriodStart < now - BetaUsageConstants.MaxAge);

    /// <summary>
    /// Whether the hour was sent with its current position counts.
    /// </summary>
    public static bool IsSent(BetaUsageHourEntity hour) =>
        hour.SentPositions == hour.Positions.Count && hour.SentFuturesOrOptionsPositions == hour.FuturesOrOptionsPositions.Count;

    /// <summary>
    /// The hours that are complete and not yet sent with their current position counts, oldest first.
    /// </summary>
    public static List<BetaUsageHourEntity> GetDue(IEnumerable<BetaUsageHourEntity> hours, DateTimeOffset now) => hours
        .Where(x => x.PeriodStart + BetaUsageConstants.Period + BetaUsageConstants.SendDelay <= now && !IsSent(x))
        .OrderBy(x => x.PeriodStart).ToList();

    /// <summary>
    /// Converts an hour to a report.
    /// </summary>
    public static BetaUsageReportDto ToReport(BetaUsageHourEntity hour) => new()
    {
        LicenseKeyId = hour.LicenseKeyId,
        PeriodStart = hour.PeriodStart.UtcDateTime,
        PeriodEnd = (hour.PeriodStart + BetaUsageConstants.Period).UtcDateTime,
        Positions = hour.Positions.Count,
        FuturesOrOptionsPositions = hour.FuturesOrOptionsPositions.Count,
    };

    /// <summary>
    /// Parses a report response.
    /// </summary>
    public static BetaUsageReportResultDto ParseReport(SiteApiResponseDto response) => response.StatusCode switch
    {
        >= 200 and < 300 => new BetaUsageReportResultDto { IsStored = true },
        400 => new BetaUsageReportResultDto { IsRejected = true, Error = AppAccountHelpers.GetServerError(response) },
        429 => new BetaUsageReportResultDto
        {
            RetryAfter = response.RetryAfter ?? AppAccountConstants.DefaultRetryAfter,
            Error = AppAccountHelpers.GetServerError(response)
        },
        _ => new BetaUsageReportResultDto
            { IsUnreachable = AppAccountHelpers.IsUnreachable(response), Error = AppAccountHelpers.GetServerError(response) }
    };
}
