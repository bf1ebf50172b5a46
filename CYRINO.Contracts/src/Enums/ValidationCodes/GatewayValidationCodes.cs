/*
 * Lists the gateway launch validation codes and their aliases. The number after GVC_ is not the
 * value: the members have no initializer, so GVC_007 is 0, GVC_008 is 1, and so on up to GVC_023,
 * which is 8. Gaps in the suffixes leave no gaps in the values. Every code has one alias.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum GatewayValidationCodes
{
    [DrabeTiaValidationMessage("Gateway folder is required.")]
    GVC_007,

    [DrabeTiaValidationMessage("Paths can be at most {0} characters long.")]
    GVC_008,

    [DrabeTiaValidationMessage("Gateway version must be the major version digits, e.g. 1037 for 10.37.")]
    GVC_009,

    [DrabeTiaValidationMessage("IB Gateway is already running. Stop it first.")]
    GVC_011,

    /// <summary>
    /// The ports 4001 and 4002 are written into the text itself; only the minutes are passed as
    /// {0}.
    /// </summary>
    [DrabeTiaValidationMessage("IB Gateway did not open the API port within {0} minutes. In Gateway, Configure → Settings → API → Settings must keep the socket port at 4001 (live) or 4002 (paper).")]
    GVC_014,

    [DrabeTiaValidationMessage("IB Gateway exited unexpectedly (code {0}).")]
    GVC_017,

    [DrabeTiaValidationMessage("No IB Gateway install in {0} — expected an ibgateway/<version> folder inside it.")]
    GVC_019,

    /// <summary>
    /// {1} comes before {0} in the text. Arguments are matched by index, not by where they appear,
    /// so the folder still goes first and the {1} value second.
    /// </summary>
    [DrabeTiaValidationMessage("No IB Gateway {1} launcher found in {0}. Use Locate or Browse… to pick the install.")]
    GVC_022,

    [DrabeTiaValidationMessage("IB Gateway closed with code {0} before the login finished.")]
    GVC_023,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Gateway folder is required.")]
    GatewayPathRequired = GVC_007,
    [DrabeTiaValidationMessage("Paths can be at most {0} characters long.")]
    GatewayPathTooLong = GVC_008,
    [DrabeTiaValidationMessage("Gateway version must be the major version digits, e.g. 1037 for 10.37.")]
    GatewayVersionInvalid = GVC_009,
    [DrabeTiaValidationMessage("IB Gateway exited unexpectedly (code {0}).")]
    ExitedAfterLogin = GVC_017,
    [DrabeTiaValidationMessage("IB Gateway is already running. Stop it first.")]
    AlreadyRunning = GVC_011,
    /// <summary>
    /// NoInstallFound equals GVC_022 (value 7) and NotGatewayFolder equals GVC_019 (value 6); they
    /// are separate codes.
    /// </summary>
    [DrabeTiaValidationMessage("No IB Gateway {1} launcher found in {0}. Use Locate or Browse… to pick the install.")]
    NoInstallFound = GVC_022,
    [DrabeTiaValidationMessage("IB Gateway did not open the API port within {0} minutes. In Gateway, Configure → Settings → API → Settings must keep the socket port at 4001 (live) or 4002 (paper).")]
    NoLogin = GVC_014,
    [DrabeTiaValidationMessage("IB Gateway closed with code {0} before the login finished.")]
    ExitedBeforeLogin = GVC_023,
    /// <summary>
    /// An unvalued member added after this line would become 7, the value of GVC_022.
    /// </summary>
    [DrabeTiaValidationMessage("No IB Gateway install in {0} — expected an ibgateway/<version> folder inside it.")]
    NotGatewayFolder = GVC_019,
}
