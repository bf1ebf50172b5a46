/*
 * Builds a two-pane window in code, with a release list on the left (header, column captions,
 * average rows, ListBox), a draggable splitter, and a chart with a ticker box and timeframe picker
 * on the right. Class-based styles right-align figures and bottom-align captions. The chart pane
 * rebinds its DataContext to Chart, so its bindings resolve against that object. The name scope is
 * attached only after every control exists.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using CYRINO.App.Controls;
using CYRINO.App.Widgets.Chart;

namespace CYRINO.App.Widgets.Calendar
{
    public partial class EconomicHistoryWindow : AppWindow
    {
        /// <summary>
        /// Set in InitializeComponent and registered there under the same name, so it is null until
        /// that method runs.
        /// </summary>
        private ListBox RowList;

        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            this.Bind(TitleProperty, new Binding("Title"));
            CanMinimize = false;
            ShowInTaskbar = false;
            Width = 1480;
            Height = 640;
            MinWidth = 1080;
            MinHeight = 360;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("figure"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontFeaturesProperty, TabularFigures()),
                    new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });
            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("caption"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 11d),
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("SecondaryText")),
                }
            });
            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("caption").Class("figure"))
            {
                Setters =
                {
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Bottom),
                }
            });
            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("stat"))
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 62d),
                    new Setter(TextBlock.FontFeaturesProperty, TabularFigures()),
                    new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });
            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("stat").Class("range"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("SecondaryText")),
                }
            });
            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("caption").Class("stat"))
            {
                Setters =
                {
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Bottom),
                }
            });

            var root = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("860,6,*"),
                Margin = new Thickness(16, 10, 16, 12),
            };
            Content = root;

            // Release list
            var listPanel = new DockPanel();
            root.Children.Add(listPanel);

            var header = new StackPanel { Spacing = 4, Margin = new Thickness(0, 0, 0, 10) };
            DockPanel.SetDock(header, Dock.Top);
            listPanel.Children.Add(header);

            var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            header.Children.Add(titleRow);

            var flag = new CountryFlag { VerticalAlignment = VerticalAlignment.Center };
            flag.Bind(CountryFlag.CodeProperty, new Binding("FlagCode"));
            flag.Bind(IsVisibleProperty, new Binding("HasFlag"));
            titleRow.Children.Add(flag);

            var eventName = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            eventName.Bind(TextBlock.TextProperty, new Binding("Name"));
            titleRow.Children.Add(eventName);

            var subtitle = new TextBlock { FontSize = 12 };
            subtitle.Classes.Add("secondary");
            subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
            header.Children.Add(subtitle);

            var statusRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            header.Children.Add(statusRow);

            var progress = new ProgressBar
            {
                Width = 80,
                MinWidth = 0,
                IsIndeterminate = true,
                VerticalAlignment = VerticalAlignment.Center,
            };
            progress.Bind(IsVisibleProperty, new Binding("IsLoading"));
            statusRow.Children.Add(progress);

            var status = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            status.BindClass("secondary", new Binding("!HasError"), null);
            status.BindClass("negative", new Binding("HasError"), null);
            status.Bind(TextBlock.TextProperty, new Binding("StatusText"));
            statusRow.Children.Add(status);

            var columnHeaders = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("130,64,*,*,*,Auto"),
                Margin = new Thickness(6, 0, 18, 4),
            };
            DockPanel.SetDock(columnHeaders, Dock.Top);
            listPanel.Children.Add(columnHeaders);

            columnHeaders.Children.Add(CreateCaption("Date", 0, null));
            columnHeaders.Children.Add(CreateCaption("Time", 1, null));
            columnHeaders.Children.Add(CreateCaption("Actual", 2, "figure"));
            columnHeaders.Children.Add(CreateCaption("Consensus", 3, "figure"));
            columnHeaders.Children.Add(CreateCaption("Previous", 4, "figure"));

            var statCaptions = new StackPanel { Margin = new Thickness(10, 0, 0, 0), Orientation = Orientation.Horizontal };
            Grid.SetColumn(statCaptions, 5);
            columnHeaders.Children.Add(statCaptions);

            statCaptions.Children.Add(CreateStatCaption("Prev day", "The chart's ticker the session before the release's day, close to close"));
            statCaptions.Children.Add(CreateStatCaption("Day", "Its change on the release's day, close to close (to the last price while it trades)"));
            statCaptions.Children.Add(CreateStatCaption("15m chg", "From the price at the release time to 15 minutes later"));
            statCaptions.Children.Add(CreateStatCaption("15m range", "High minus low of the 15 minutes after the release, against the price at the release time"));
            statCaptions.Children.Add(CreateStatCaption("30m chg", "From the price at the release time to 30 minutes later"));
            statCaptions.Children.Add(CreateStatCaption("30m range", "High minus low of the 30 minutes after the release, against the price at the release time"));

            // Averages
            var stats = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("130,64,*,*,*,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                Margin = new Thickness(6, 0, 18, 4),
                Background = Brushes.Transparent,
            };
            DockPanel.SetDock(stats, Dock.Top);
            stats.Bind(IsVisibleProperty, new Binding("HasStats"));
            listPanel.Children.Add(stats);

            var averageLabels = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                Background = Brushes.Transparent,
            };
            Grid.SetRowSpan(averageLabels, 2);
            Grid.SetColumnSpan(averageLabels, 5);
            averageLabels.Bind(ToolTip.TipProperty, new Binding("AverageToolTip"));
            stats.Children.Add(averageLabels);

            averageLabels.Children.Add(new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Avg up",
            });

            var averageDownLabel = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Avg down",
            };
            Grid.SetRow(averageDownLabel, 1);
            averageLabels.Children.Add(averageDownLabel);

            var sample = new TextBlock
            {
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(sample, 1);
            Grid.SetRowSpan(sample, 2);
            sample.Classes.Add("secondary");
            sample.Bind(TextBlock.TextProperty, new Binding("StatsSample") { StringFormat = "over {0}" });
            averageLabels.Children.Add(sample);

            stats.Children.Add(CreateStatRow("AverageUp", 0, "positive", "IsUp"));
            stats.Children.Add(CreateStatRow("AverageDown", 1, "negative", "IsDown"));

            var separator = new Border { Height = 1, Margin = new Thickness(0, 0, 0, 2) };
            DockPanel.SetDock(separator, Dock.Top);
            separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("PanelStroke"));
            listPanel.Children.Add(separator);

            var listMessage = new TextBlock
            {
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
            };
            DockPanel.SetDock(listMessage, Dock.Top);
            listMessage.Classes.Add("secondary");
            listMessage.Bind(TextBlock.TextProperty, new Binding("EmptyText"));
            listMessage.Bind(IsVisibleProperty, new Binding("HasEmptyText"));
            listPanel.Children.Add(listMessage);

            RowList = new ListBox { Name = "RowList" };
            nameScope.Register("RowList", RowList);
            RowList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
            RowList.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedRow"));
            RowList.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(6, 3, 6, 3)),
                    new Setter(Layoutable.MinHeightProperty, 0d),
                }
            });
            RowList.ItemTemplate = new FuncDataTemplate<EconomicHistoryRowViewModel>((_, _) => (Control)HistoryRowTemplate.Build(null));
            listPanel.Children.Add(RowList);

            var splitter = new GridSplitter
            {
                ResizeDirection = GridResizeDirection.Columns,
                Background = Brushes.Transparent,
            };
            Grid.SetColumn(splitter, 1);
            root.Children.Add(splitter);

            // Chart
            var chartPanel = new DockPanel();
            Grid.SetColumn(chartPanel, 2);
            chartPanel.Bind(DataContextProperty, new Binding("Chart"));
            root.Children.Add(chartPanel);

            var toolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = new Thickness(0, 0, 0, 8),
            };
            DockPanel.SetDock(toolbar, Dock.Top);
            chartPanel.Children.Add(toolbar);

            var tickerBox = new TextBox
            {
                Width = 90,
                VerticalAlignment = VerticalAlignment.Center,
                PlaceholderText = "Ticker",
            };
            ToolTip.SetTip(tickerBox, "Ticker to chart (Enter)");
            tickerBox.Bind(TextBox.TextProperty, new Binding("TickerText"));
            var enterBinding = new KeyBinding { Gesture = KeyGesture.Parse("Enter") };
            enterBinding.Bind(KeyBinding.CommandProperty, new Binding("DataContext.ApplyTickerCommand") { Source = tickerBox });
            tickerBox.KeyBindings.Add(enterBinding);
            toolbar.Children.Add(tickerBox);

            var timeframes = new ComboBox { VerticalAlignment = VerticalAlignment.Center };
            timeframes.Bind(ItemsControl.ItemsSourceProperty, new Binding("Timeframes"));
            timeframes.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedTimeframe"));
            toolbar.Children.Add(timeframes);

            var instrumentName = new TextBlock
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            instrumentName.Classes.Add("secondary");
            instrumentName.Bind(TextBlock.TextProperty, new Binding("InstrumentName"));
            toolbar.Children.Add(instrumentName);

            var note = new TextBlock
            {
                FontSize = 11,
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap,
            };
            DockPanel.SetDock(note, Dock.Bottom);
            note.Classes.Add("secondary");
            note.Bind(TextBlock.TextProperty, new Binding("Note"));
            note.Bind(IsVisibleProperty, new Binding("HasNote"));
            chartPanel.Children.Add(note);

            var chartArea = new Grid();
            chartPanel.Children.Add(chartArea);

            var chart = new CandlestickChart { IsIntraday = true };
            chart.Bind(CandlestickChart.BarsProperty, new Binding("Bars"));
            chart.Bind(CandlestickChart.TimeframeProperty, new Binding("Timeframe"));
            chart.Bind(CandlestickChart.TimeZoneProperty, new Binding("DisplayTime.Zone"));
            chart.Bind(CandlestickChart.RegularHoursProperty, new Binding("RegularHours"));
            chart.Bind(CandlestickChart.FitStartProperty, new Binding("FitStart"));
            chart.Bind(CandlestickChart.FitSlotTimesProperty, new Binding("FitSlotTimes"));
            chart.Bind(CandlestickChart.MarkerTimeProperty, new Binding("MarkerTime"));
            chart.Bind(CandlestickChart.MarkerLabelProperty, new Binding("MarkerLabel"));
            chart.Bind(IsVisibleProperty, new Binding("!HasMessage"));
            chartArea.Children.Add(chart);

            var messagePanel = new Border();
            messagePanel.Bind(Border.BackgroundProperty, new DynamicResourceExtension("PanelBackground"));
            messagePanel.Bind(IsVisibleProperty, new Binding("HasMessage"));
            chartArea.Children.Add(messagePanel);

            var message = new TextBlock
            {
                Margin = new Thickness(24),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
            };
            message.Classes.Add("secondary");
            message.Bind(TextBlock.TextProperty, new Binding("Message"));
            messagePanel.Child = message;

            var spinner = new LoadingSpinner { Text = "Loading…" };
            spinner.Bind(IsVisibleProperty, new Binding("IsLoading"));
            chartArea.Children.Add(spinner);

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        private static FontFeatureCollection TabularFigures()
        {
            // The OpenType tnum feature gives every digit the same width, so numbers line up in
            // the right-aligned columns.
            return new FontFeatureCollection { FontFeature.Parse("+tnum") };
        }

        private static TextBlock CreateCaption(string text, int column, string extraClass)
        {
            var caption = new TextBlock { Text = text };
            Grid.SetColumn(caption, column);
            caption.Classes.Add("caption");
            // A null extraClass leaves only "caption". "figure" also right-aligns the caption and,
            // through the combined caption-figure style, aligns it to the bottom.
            if (extraClass != null)
            {
                caption.Classes.Add(extraClass);
            }
            return caption;
        }

        private static TextBlock CreateStatCaption(string text, string tip)
        {
            var caption = new TextBlock { Text = text };
            caption.Classes.Add("caption");
            caption.Classes.Add("stat");
            ToolTip.SetTip(caption, tip);
            return caption;
        }

        private static StackPanel CreateStatRow(string averagePath, int row, string signClass, string signPath)
        {
            var panel = new StackPanel { Margin = new Thickness(10, 0, 0, 0), Orientation = Orientation.Horizontal };
            Grid.SetRow(panel, row);
            Grid.SetColumn(panel, 5);

            // The six cells follow the six stat captions in the same order. For example,
            // "AverageDown" with row 1 yields paths "AverageDown.PriorDay" through
            // "AverageDown.Range30".
            panel.Children.Add(CreateStatCell(averagePath + ".PriorDay", signClass, signPath, false));
            panel.Children.Add(CreateStatCell(averagePath + ".Day", signClass, signPath, false));
            panel.Children.Add(CreateStatCell(averagePath + ".Change15", signClass, signPath, false));
            panel.Children.Add(CreateStatCell(averagePath + ".Range15", signClass, signPath, true));
            panel.Children.Add(CreateStatCell(averagePath + ".Change30", signClass, signPath, false));
            panel.Children.Add(CreateStatCell(averagePath + ".Range30", signClass, signPath, true));
            return panel;
        }

        private static TextBlock CreateStatCell(string path, string signClass, string signPath, bool isRange)
        {
            var cell = new TextBlock { FontWeight = FontWeight.SemiBold };
            cell.Classes.Add("stat");
            if (isRange)
            {
                // Range cells carry no sign class and take the secondary colour from the
                // stat-range style instead.
                cell.Classes.Add("range");
            }
            else
            {
                // For example, "AverageUp.Day.IsUp" switches the "positive" class on.
                cell.BindClass(signClass, new Binding(path + "." + signPath), null);
            }
            cell.Bind(TextBlock.TextProperty, new Binding(path + ".Text"));
            cell.Bind(ToolTip.TipProperty, new Binding(path + ".ToolTip"));
            return cell;
        }
    }
}
