/*
 * Builds a fixed four-step checklist that walks the user through a one-time manual setup in a
 * broker's web portal. Create returns a new GuideSettingViewModel holding numbered steps. Each
 * step has instruction text and an array of label and value pairs to enter. Steps 1 to 3 also
 * carry a link built from the two shared constants. The last step has no link because it points to
 * fields in this app.
 */
namespace CYRINO.App.Widgets.Settings;

/// <summary>
/// The one-time Interactive Brokers Client Portal setup, shown as a checklist in the Flex history
/// import panel. Not persisted: it is the same text for every user and every save.
/// Queries cannot be created or edited through the Flex Web Service, so this is manual by Client
/// Portal's design; the labels and values below are the exact field options on those forms.
/// </summary>
public static class FlexSetupGuide
{
    /// <summary>
    /// Steps 1 to 3 all use this caption, so their links read the same.
    /// </summary>
    private const string OpenFlexQueries = "Open Flex Queries in Client Portal";

    /// <summary>
    /// Steps 1 to 3 all open this address, including step 3, whose text explains where to click
    /// because that panel cannot be linked directly.
    /// </summary>
    private const string ClientPortalUrl = "https://www.interactivebrokers.com/sso/resolver?action=RM_FLEX_QUERIES";

    /// <summary>
    /// Nothing is cached, so each call builds a new object graph with steps numbered 1 to 4. Labels
    /// are not unique keys: "Section" repeats across several rows of step 1, and the rows appear in
    /// the order listed. Steps 3 and 4 pass empty arrays rather than null. The keywords string
    /// supplies search terms for finding this panel.
    /// </summary>
    public static GuideSettingViewModel Create() => new(
        "Set up once in Client Portal",
        new[]
        {
            new GuideStepViewModel(1,
                "Create an Activity Flex Query: Flex Queries page → Activity Flex Query → +. Click each of these sections; a field list opens where you pick the options shown and Select All, then Save it. Set the options below under Delivery and General Configuration, then Continue. Save, and copy the Query ID shown next to it in the list.",
                new GuideValueViewModel[]
                {
                    new("Query name", "Limitless Workstation activity"),
                    new("Section", "Account Information"),
                    new("Section", "Net Asset Value (NAV) in Base"),
                    new("Section (option Deposits & Withdrawals, level Detail)", "Cash Transactions"),
                    new("Section (option Execution)", "Trades"),
                    new("Section (optional, transfers between accounts)", "Transfers"),
                    new("Format", "XML"),
                    new("Period", "Last 365 Calendar Days"),
                    new("Date Format", "yyyyMMdd"),
                    new("Time Format", "HHmmss"),
                    new("Date/Time Separator", "; (semi-colon)"),
                    new("Display Account Alias in Place of Account ID", "No"),
                    new("Include Offsetting Trade/Cancel Pairs?", "No"),
                    new("Breakout by Day?", "No"),
                },
                LinkText: OpenFlexQueries,
                Url: ClientPortalUrl),
            new GuideStepViewModel(2,
                "Optional, for today's trades: Trade Confirmation Flex Query → +, section Trade Confirmations (option Executions, Select All fields), with the same date / time options. Save and copy its Query ID.",
                new GuideValueViewModel[]
                {
                    new("Query name", "Limitless Workstation today"),
                    new("Section", "Trade Confirmations"),
                    new("Format", "XML"),
                    new("Period", "Today"),
                },
                LinkText: OpenFlexQueries,
                Url: ClientPortalUrl),
            new GuideStepViewModel(3,
                "Turn on the Flex Web Service: on the Flex Queries page click the gear next to Flex Web Service Configuration, switch it on, Generate a New Token with the longest expiry and no IP address, and copy the token. (IB has no direct link to this panel.)",
                Array.Empty<GuideValueViewModel>(),
                LinkText: OpenFlexQueries,
                Url: ClientPortalUrl),
            new GuideStepViewModel(4,
                "Paste the token and the query IDs below (a pasted query URL or \"Query ID: 123456\" works too) and click Save & import now.",
                Array.Empty<GuideValueViewModel>()),
        },
        keywords: "flex history import ib client portal activity statement trade confirmation token setup checklist");
}
