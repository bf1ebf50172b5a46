/*
 * Names each result of connecting, following and reading X accounts, with the user-facing text
 * attached through the message attribute. XVC_001 to XVC_007 are input checks with values 0 to 6.
 * XVC_101 to XVC_111 are X's answers and, counted on from there, run 7 to 17, not 101 to 111. The
 * closing block adds alias names, two of them on XVC_106.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

// One code per distinct input problem; the same checks run again in the API, so a plugged-in
// shell can't bypass them (see each code).

public enum XValidationCodes // XVC - X Validation Codes
{
    [DrabeTiaValidationMessage("Paste the auth_token cookie of your X session.")]
    XVC_001, // blank input: the connect didn't start
    /// <summary>
    /// {0} carries the expected length; the text also restricts the cookie to digits and the
    /// letters a to f.
    /// </summary>
    [DrabeTiaValidationMessage("That isn't an auth_token cookie: it is {0} letters and digits (0–9, a–f), copied from x.com's cookies.")]
    XVC_002,
    /// <summary>
    /// The handle may be typed bare, with a leading @, or as its x.com link; {0} is the maximum
    /// length.
    /// </summary>
    [DrabeTiaValidationMessage("Type an X handle: 1 to {0} letters, digits or _ (\"@handle\" or its x.com link works too).")]
    XVC_003,
    [DrabeTiaValidationMessage("@{0} is already in the list.")]
    XVC_004,
    /// <summary>
    /// The cap on followed accounts exists to keep polling within X's rate limit.
    /// </summary>
    [DrabeTiaValidationMessage("At most {0} X accounts can be followed (polling has to stay within X's rate limit).")]
    XVC_005,
    [DrabeTiaValidationMessage("Connect X first (Settings › Widgets › News › X accounts).")]
    XVC_006,
    [DrabeTiaValidationMessage("That isn't a ct0 cookie (letters and digits only).")]
    XVC_007,

    // X's verdicts: the tokens are the signed-in user's, so when they stop working the
    // connection is gone, not hiccupping. Reading never blocks what else the app does.
    [DrabeTiaValidationMessage("X isn't connected. Connect it in Settings › Widgets › News › X accounts to read the accounts you follow here.")]
    XVC_101,
    [DrabeTiaValidationMessage("X refused the session: it was logged out or expired. Connect X again in Settings › Widgets › News › X accounts.")]
    XVC_102,
    [DrabeTiaValidationMessage("X locked or suspended the signed-in account. Unlock it on x.com, then connect X again.")]
    XVC_103,
    /// <summary>
    /// {0} is when reading resumes.
    /// </summary>
    [DrabeTiaValidationMessage("X's rate limit is used up; reading resumes at {0}.")]
    XVC_104,
    [DrabeTiaValidationMessage("@{0} doesn't exist on X (renamed, deleted or suspended).")]
    XVC_105,
    [DrabeTiaValidationMessage("X doesn't show @{0}'s posts to the signed-in account (protected, or withheld).")]
    XVC_106,
    /// <summary>
    /// Separate from XVC_110: this one reports an HTTP status in {0} after the query ids were read
    /// again, while XVC_110 carries the detail of an answer that couldn't be read.
    /// </summary>
    [DrabeTiaValidationMessage("X changed its web API and the app's requests no longer fit (HTTP {0}), even with query ids read again from x.com. Reading X waits for an app update.")]
    XVC_107,
    [DrabeTiaValidationMessage("X can't be reached: {0}")]
    XVC_108,
    [DrabeTiaValidationMessage("X refused the request (HTTP {0}): {1}")]
    XVC_109,
    [DrabeTiaValidationMessage("X sent an answer the app can't read: {0}")]
    XVC_110,
    /// <summary>
    /// Used when X's answer for an auth_token carries no ct0 cookie, which pairs with XVC_007's
    /// check on a pasted ct0.
    /// </summary>
    [DrabeTiaValidationMessage("X gave no ct0 cookie for that auth_token; it is probably logged out. Log in again and copy a fresh auth_token.")]
    XVC_111,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("X isn't connected. Connect it in Settings › Widgets › News › X accounts to read the accounts you follow here.")]
    NotAuthenticated = XVC_101,
    [DrabeTiaValidationMessage("@{0} is already in the list.")]
    HandleAlreadyAdded = XVC_004,
    [DrabeTiaValidationMessage("At most {0} X accounts can be followed (polling has to stay within X's rate limit).")]
    TooManyAccounts = XVC_005,
    [DrabeTiaValidationMessage("Connect X first (Settings › Widgets › News › X accounts).")]
    NoAuthTokenForAccount = XVC_006,
    /// <summary>
    /// AccountIsProtected and XSensitiveProfile both equal XVC_106, so that value has three names
    /// and Enum.ToString may return any of them.
    /// </summary>
    [DrabeTiaValidationMessage("X doesn't show @{0}'s posts to the signed-in account (protected, or withheld).")]
    AccountIsProtected = XVC_106,
    [DrabeTiaValidationMessage("X sent an answer the app can't read: {0}")]
    XApiChanged = XVC_110,
    [DrabeTiaValidationMessage("@{0} doesn't exist on X (renamed, deleted or suspended).")]
    XUserUnavailable = XVC_105,
    [DrabeTiaValidationMessage("X doesn't show @{0}'s posts to the signed-in account (protected, or withheld).")]
    XSensitiveProfile = XVC_106,
}
