/*
 * Immutable view models for the earnings board, nested as week, day, session and rows. A week
 * holds its days and uses their count as its column count. A day builds its labels and report
 * total from its sessions when it is constructed. A session keeps its rows and is observable, so
 * it can cut a long list down to the first eight rows and expand it again.
 */
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CYRINO.App.Widgets.Calendar;

public sealed class EarningsBoardWeekViewModel
{
   public EarningsBoardWeekViewModel(string title, bool showsTitle, IReadOnlyList<EarningsBoardDayViewModel> days)
   {
      Title = title;
      ShowsTitle = showsTitle;
      Days = days;
   }

   public string Title { get; }

   public bool ShowsTitle { get; }

   public IReadOnlyList<EarningsBoardDayViewModel> Days { get; }

   public int Columns => Days.Count;
}

public sealed class EarningsBoardDayViewModel
{
   public EarningsBoardDayViewModel(DateOnly date, bool isInRange, bool isToday, bool isPast, string? warning, IReadOnlyList<EarningsBoardSessionViewModel> sessions)
   {
      Date = date;
      // Invariant culture keeps the weekday and day-month labels in English whatever the machine's
      // locale is.
      DayName = date.ToString("ddd", CultureInfo.InvariantCulture);
      DayText = date.ToString("d MMM", CultureInfo.InvariantCulture);
      IsInRange = isInRange;
      IsToday = isToday;
      IsPast = isPast;
      Warning = warning;
      Sessions = sessions;
      // Count is fixed at construction as the total number of rows across all sessions, and it is
      // not recomputed later.
      Count = sessions.Sum(x => x.Rows.Count);
   }

   public DateOnly Date { get; }

   public string DayName { get; }

   public string DayText { get; }

   public bool IsInRange { get; }

   public bool IsToday { get; }

   public bool IsPast { get; }

   public string? Warning { get; }

   public bool HasWarning => Warning is not null;

   public IReadOnlyList<EarningsBoardSessionViewModel> Sessions { get; }

   public int Count { get; }

   /// <summary>
   /// Days outside the range show an empty string; days in range show "None", "1 report" or, with a
   /// Count of 3, "3 reports".
   /// </summary>
   public string CountText
   {
      get
      {
         if (!IsInRange)
            return string.Empty;

         if (Count == 0)
            return "None";

         return $"{Count} report{(Count == 1 ? string.Empty : "s")}";
      }
   }

   /// <summary>
   /// True only for in-range days with no rows, so out-of-range days never count as empty.
   /// </summary>
   public bool IsEmpty => IsInRange && Count == 0;
}

public sealed partial class EarningsBoardSessionViewModel : ObservableObject
{
   /// <summary>
   /// Sessions with more rows than this show only the first eight until they are expanded.
   /// </summary>
   private const int CollapsedLimit = 8;

   public EarningsBoardSessionViewModel(CalendarEventTime time, IReadOnlyList<CalendarEventRowViewModel> rows)
   {
      Time = time;
      Rows = rows;
      Title = CalendarHelpers.GetSessionTitle(time);
   }

   public CalendarEventTime Time { get; }

   public string Title { get; }

   public IReadOnlyList<CalendarEventRowViewModel> Rows { get; }

   public bool IsBeforeOpen => Time == CalendarEventTime.BeforeOpen;

   public bool IsAfterClose => Time == CalendarEventTime.AfterClose;

   public string CountText => Rows.Count.ToString(CultureInfo.InvariantCulture);

   /// <summary>
   /// Changing IsExpanded also raises change notifications for Shown and MoreText, because both are
   /// computed from it.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(Shown))]
   [NotifyPropertyChangedFor(nameof(MoreText))]
   private bool isExpanded;

   /// <summary>
   /// With 12 rows and the session collapsed, Shown is a new array holding the first 8 rows; when
   /// expanded, or with 8 rows or fewer, it is Rows itself.
   /// </summary>
   public IReadOnlyList<CalendarEventRowViewModel> Shown =>
      IsExpanded || !HasMore
         ? Rows
         : Rows.Take(CollapsedLimit).ToArray();

   public bool HasMore => Rows.Count > CollapsedLimit;

   /// <summary>
   /// With 12 rows and the session collapsed this reads "+4 more"; when expanded it reads "Show
   /// fewer".
   /// </summary>
   public string MoreText => IsExpanded ? "Show fewer" : $"+{Rows.Count - CollapsedLimit} more";

   /// <summary>
   /// Exposed as the generated ToggleExpandedCommand; flipping IsExpanded raises the notifications
   /// above.
   /// </summary>
   [RelayCommand]
   private void ToggleExpanded() => IsExpanded = !IsExpanded;
}
