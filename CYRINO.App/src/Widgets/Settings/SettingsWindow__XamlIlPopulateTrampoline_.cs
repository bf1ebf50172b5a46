/*
 * Builds the license and subscription block of the settings window as a tree of Avalonia controls
 * and returns its root panel. Every binding names a property or command on the data context with
 * no explicit source, so nothing resolves until the panel sits under a data context that has those
 * members. Controls are appended in display order, so the vertical stack reads top to bottom as
 * created. Two flags drive most of the layout: IsBusy shows a progress bar and locks the key box,
 * and IsConfirmingDeactivation swaps the manage row for a confirmation section.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace CYRINO.App.Widgets.Settings {
    public partial class SettingsWindow : CYRINO.App.Controls.AppWindow {
        private partial class XamlClosure_7 {
            /// <summary>
            /// Each call creates a fresh, unshared control tree; the only link between the returned
            /// panel and its data is the named bindings, so renaming a view-model member silently
            /// breaks the matching binding here.
            /// </summary>
            public static object Build_12(IServiceProvider e) {
                var setting = new StackPanel();
                setting.Classes.Add("setting");
                // These two bindings on the root hide or disable the whole block, children
                // included, whatever their own bindings say.
                setting.Bind(Visual.IsVisibleProperty, new Binding("IsVisible"));
                setting.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));

                var title = new TextBlock();
                title.Bind(TextBlock.TextProperty, new Binding("Title"));
                title.FontWeight = FontWeight.SemiBold;
                setting.Children.Add(title);

                var licenseState = new TextBlock();
                licenseState.FontWeight = FontWeight.SemiBold;
                // The paired class bindings use a path and its negation, so when IsLicensed is a
                // bool exactly one class applies: true gives positive, false gives negative.
                licenseState.BindClass("positive", new Binding("IsLicensed"), null);
                licenseState.BindClass("negative", new Binding("!IsLicensed"), null);
                licenseState.Bind(TextBlock.TextProperty, new Binding("LicenseState"));
                setting.Children.Add(licenseState);

                var summary = new TextBlock();
                summary.Classes.Add("settingHelp");
                summary.Bind(TextBlock.TextProperty, new Binding("LicenseSummary"));
                setting.Children.Add(summary);

                var notice = new TextBlock();
                notice.Classes.Add("settingHelp");
                // Notice text is always styled as help, and gains the negative class only while
                // NoticeIsError is true.
                notice.BindClass("negative", new Binding("NoticeIsError"), null);
                // An empty or null Notice hides the block entirely rather than leaving a blank
                // line in the stack.
                notice.Bind(Visual.IsVisibleProperty, new Binding("Notice") { Converter = StringConverters.IsNotNullOrEmpty });
                notice.Bind(TextBlock.TextProperty, new Binding("Notice"));
                setting.Children.Add(notice);

                var details = new TextBlock();
                details.Classes.Add("secondary");
                details.Classes.Add("settingHelp");
                details.Bind(Visual.IsVisibleProperty, new Binding("Details") { Converter = StringConverters.IsNotNullOrEmpty });
                details.Bind(TextBlock.TextProperty, new Binding("Details"));
                setting.Children.Add(details);

                var keyEntry = new StackPanel();
                keyEntry.Spacing = 4d;
                keyEntry.Margin = new Thickness(0, 4, 0, 0);
                // Hiding this panel hides the key box, Activate button and Buy link together,
                // since all three live in its nested row.
                keyEntry.Bind(Visual.IsVisibleProperty, new Binding("ShowKeyEntry"));
                setting.Children.Add(keyEntry);

                var keyRow = new StackPanel();
                keyRow.Orientation = Orientation.Horizontal;
                keyRow.Spacing = 8d;
                keyEntry.Children.Add(keyRow);

                var key = new TextBox();
                key.Width = 320d;
                key.PlaceholderText = "LW-XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX";
                // The maximum length comes from the data context, so longer input is cut off at
                // typing time rather than rejected later.
                key.Bind(TextBox.MaxLengthProperty, new Binding("KeyMaxLength"));
                key.Bind(TextBox.TextProperty, new Binding("LicenseKey"));
                // Only the key box is locked while busy; the Activate button's enabled state comes
                // from its command's ability to execute.
                key.Bind(InputElement.IsEnabledProperty, new Binding("!IsBusy"));
                keyRow.Children.Add(key);

                var activate = new Button();
                activate.Content = "Activate";
                activate.Bind(Button.CommandProperty, new Binding("ActivateCommand"));
                keyRow.Children.Add(activate);

                var buy = new HyperlinkButton();
                buy.VerticalAlignment = VerticalAlignment.Center;
                buy.Content = "Buy subscription";
                buy.Bind(HyperlinkButton.NavigateUriProperty, new Binding("CheckoutUri"));
                ToolTip.SetTip(buy, "Opens the subscription's checkout in the browser; the key comes by email");
                keyRow.Children.Add(buy);

                var manageRow = new StackPanel();
                manageRow.Orientation = Orientation.Horizontal;
                manageRow.Spacing = 8d;
                manageRow.Margin = new Thickness(0, 4, 0, 0);
                // This row and the confirmation section below bind to the same flag, one negated,
                // so exactly one of them shows at a time.
                manageRow.Bind(Visual.IsVisibleProperty, new Binding("!IsConfirmingDeactivation"));
                setting.Children.Add(manageRow);

                var manage = new HyperlinkButton();
                manage.VerticalAlignment = VerticalAlignment.Center;
                manage.Content = "Manage subscription";
                manage.Bind(HyperlinkButton.NavigateUriProperty, new Binding("PortalUri"));
                ToolTip.SetTip(manage, "Polar's customer portal: billing, cancelling, the computers using the key");
                manageRow.Children.Add(manage);

                var refresh = new Button();
                refresh.Content = "Check now";
                refresh.Bind(Button.CommandProperty, new Binding("RefreshCommand"));
                // Check now and Deactivate need an active activation, while the Manage link stays
                // visible whenever the row does.
                refresh.Bind(Visual.IsVisibleProperty, new Binding("IsActivated"));
                manageRow.Children.Add(refresh);

                var deactivate = new Button();
                deactivate.Content = "Deactivate this machine";
                deactivate.Bind(Button.CommandProperty, new Binding("DeactivateCommand"));
                deactivate.Bind(Visual.IsVisibleProperty, new Binding("IsActivated"));
                manageRow.Children.Add(deactivate);

                var deactivateSection = new StackPanel();
                deactivateSection.Spacing = 6d;
                deactivateSection.Margin = new Thickness(0, 4, 0, 0);
                deactivateSection.Bind(Visual.IsVisibleProperty, new Binding("IsConfirmingDeactivation"));
                setting.Children.Add(deactivateSection);

                var deactivateHelp = new TextBlock();
                deactivateHelp.Classes.Add("settingHelp");
                // Fixed explanatory text, shown only inside the confirmation section.
                deactivateHelp.Text = "Frees this computer's activation so the key can be used on another one. The app keeps running now; when it starts again on this computer it activates your account's license here again.";
                deactivateSection.Children.Add(deactivateHelp);

                var confirmRow = new StackPanel();
                confirmRow.Orientation = Orientation.Horizontal;
                confirmRow.Spacing = 8d;
                deactivateSection.Children.Add(confirmRow);

                var cancel = new Button();
                cancel.Content = "Cancel";
                // Cancel and Deactivate are the only ways out of the confirmation state; both are
                // commands on the data context, which is expected to clear
                // IsConfirmingDeactivation.
                cancel.Bind(Button.CommandProperty, new Binding("CancelDeactivateCommand"));
                confirmRow.Children.Add(cancel);

                var confirm = new Button();
                // The accent class marks Deactivate as the primary action in the confirmation row.
                confirm.Classes.Add("accent");
                confirm.Content = "Deactivate";
                confirm.Bind(Button.CommandProperty, new Binding("ConfirmDeactivateCommand"));
                confirmRow.Children.Add(confirm);

                var progress = new ProgressBar();
                progress.Width = 320d;
                progress.HorizontalAlignment = HorizontalAlignment.Left;
                // Indeterminate because no progress value is bound; the bar only signals that work
                // is in progress.
                progress.IsIndeterminate = true;
                progress.Bind(Visual.IsVisibleProperty, new Binding("IsBusy"));
                setting.Children.Add(progress);

                var error = new TextBlock();
                error.Classes.Add("negative");
                error.Classes.Add("settingHelp");
                // The error line is always styled negative and is hidden whenever Error is null or
                // empty.
                error.Bind(Visual.IsVisibleProperty, new Binding("Error") { Converter = StringConverters.IsNotNullOrEmpty });
                error.Bind(TextBlock.TextProperty, new Binding("Error"));
                setting.Children.Add(error);

                var statusText = new TextBlock();
                statusText.Classes.Add("secondary");
                statusText.Classes.Add("settingHelp");
                statusText.Bind(TextBlock.TextProperty, new Binding("Status"));
                // Unlike the other optional lines, status visibility comes from a separate
                // HasStatus flag, so Status text can be set yet stay hidden.
                statusText.Bind(Visual.IsVisibleProperty, new Binding("HasStatus"));
                setting.Children.Add(statusText);

                // The caller receives the root panel with all descendants already attached.
                return setting;
            }
        }
    }
}
