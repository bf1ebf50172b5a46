namespace IBKR.Net.Protocol;

public static class ErrorCodes
{
    /// <summary>Connectivity and farm notices, and data warnings that end no request.</summary>
    public static bool IsInformational(int code) =>
        code is >= 1100 and <= 1102 or >= 2100 and <= 2199 or 10167 or 10090;

    /// <summary>Notices about a placed order that do not end its status stream.</summary>
    public static bool IsOrderNotice(int code) =>
        code is 202 or 399 or 161 or 2109 or 10148 or 10349;
}
