/*
 * Registers the calendar tool with the workspace: fixed metadata (category, multiple sources,
 * title, vector icon path, the V focus key), the view-model type, and a factory that builds a new
 * CalendarView on each call.
 */
using Avalonia.Input;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;
using Avalonia.Controls;
using System;

namespace CYRINO.App.Widgets.Calendar;

public class CalendarWidget : IWidgetDefinition
{
   public WorkspaceTool Tool => WorkspaceTool.Calendar;

   public WidgetCategory Category => WidgetCategory.Mixed;

   public WidgetSourceMode SourceMode => WidgetSourceMode.Multiple;

   public string Title => "Calendar";

   public string Icon => "M7,2H9V4H15V2H17V4H19A2,2 0 0,1 21,6V20A2,2 0 0,1 19,22H5A2,2 0 0,1 3,20V6A2,2 0 0,1 5,4H7Z M5,9V20H19V9Z M7,11H10V14H7Z M14,11H17V14H14Z M7,16H10V19H7Z";

   public Key? FocusKey => Key.V;

   public Type ViewModelType => typeof(CalendarViewModel);

   public Control? CreateView()
   {
      return new CalendarView();
   }

   /// <summary>
   /// Returns null, so this widget supplies no title control of its own.
   /// </summary>
   public Control? CreateTitle()
   {
      return null;
   }
}
