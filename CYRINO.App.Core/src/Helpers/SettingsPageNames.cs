/*
 * Collects settings page names as string constants, so code that selects or compares pages uses
 * one shared spelling for each.
 */
namespace CYRINO.App.Helpers;

public static class SettingsPageNames
{
    public const string Connection = "Connection";
    public const string InteractiveBrokers = "Interactive Brokers";
    public const string AccountHistory = "Account history";
    public const string Ctrader = "cTrader";
    public const string Alerts = "Alerts";
    public const string Calendar = "Calendar";
    public const string News = "News";
    public const string XAccounts = "X accounts";
}
