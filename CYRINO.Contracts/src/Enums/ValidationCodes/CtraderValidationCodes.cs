/*
 * Lists the cTrader sign-in and account validation codes CTVC_001 through CTVC_007 (values 0 to
 * 6), then aliases that equal them. Every code has at least one alias, and CTVC_003 has two.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum CtraderValidationCodes
{
    /// <summary>
    /// The text names a settings path for the user to follow, so it has to change if that path
    /// changes.
    /// </summary>
    [DrabeTiaValidationMessage("cTrader sign-in isn't available in this build. To sign in anyway, enter your own Open API app in Settings → Connection → cTrader → Use your own Open API app.")]
    CTVC_001,
    [DrabeTiaValidationMessage("Not signed in to cTrader. Sign in with cTrader first.")]
    CTVC_002,
    [DrabeTiaValidationMessage("Choose a cTrader account.")]
    CTVC_003,
    [DrabeTiaValidationMessage("The cTrader sign-in wasn't finished in time. Try again.")]
    CTVC_004,
    /// <summary>
    /// {0} is filled with the text the sign-in refusal gave.
    /// </summary>
    [DrabeTiaValidationMessage("cTrader refused the sign-in: {0}")]
    CTVC_005,
    /// <summary>
    /// Both values or neither: the text rules out a client id without a secret, and a secret
    /// without a client id.
    /// </summary>
    [DrabeTiaValidationMessage("Enter both the client id and the client secret of your Open API app, or clear both.")]
    CTVC_006,
    /// <summary>
    /// {0} and {1} are the lowest and highest redirect ports allowed.
    /// </summary>
    [DrabeTiaValidationMessage("The redirect port must be between {0} and {1}.")]
    CTVC_007,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Choose a cTrader account.")]
    AccountIdRequired = CTVC_003,
    [DrabeTiaValidationMessage("Enter both the client id and the client secret of your Open API app, or clear both.")]
    ClientCredentialsIncomplete = CTVC_006,
    [DrabeTiaValidationMessage("The redirect port must be between {0} and {1}.")]
    RedirectPortOutOfRange = CTVC_007,
    [DrabeTiaValidationMessage("The cTrader sign-in wasn't finished in time. Try again.")]
    SignInTimedOut = CTVC_004,
    [DrabeTiaValidationMessage("cTrader refused the sign-in: {0}")]
    SignInFailed = CTVC_005,
    /// <summary>
    /// AccountNotSelected and AccountIdRequired are both 2, the value of CTVC_003.
    /// </summary>
    [DrabeTiaValidationMessage("Choose a cTrader account.")]
    AccountNotSelected = CTVC_003,
    [DrabeTiaValidationMessage("cTrader sign-in isn't available in this build. To sign in anyway, enter your own Open API app in Settings → Connection → cTrader → Use your own Open API app.")]
    AppNotConfigured = CTVC_001,
    /// <summary>
    /// An unvalued member added after NotSignedIn would become CTVC_002 + 1, the value of CTVC_003.
    /// </summary>
    [DrabeTiaValidationMessage("Not signed in to cTrader. Sign in with cTrader first.")]
    NotSignedIn = CTVC_002,
}
