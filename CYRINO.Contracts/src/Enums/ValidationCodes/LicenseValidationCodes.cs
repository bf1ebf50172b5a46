/*
 * Lists the license and account validation codes LVC_001 through LVC_017 (values 0 to 16), plus
 * AccountCheckNotAnswered. After them come aliases for seven of the codes. Each alias repeats its
 * code's text, so the message is the same whichever name a lookup by value returns.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum LicenseValidationCodes
{
    [DrabeTiaValidationMessage("Enter your license key.")]
    LVC_001,
    [DrabeTiaValidationMessage("A license key is at most {0} characters long.")]
    LVC_002,
    [DrabeTiaValidationMessage("That license key wasn't found. Check it against the email from Polar or the customer portal, and paste it whole.")]
    LVC_003,
    [DrabeTiaValidationMessage("This license key is already active on as many computers as your subscription allows. Deactivate one in the customer portal (Manage subscription), then try again.")]
    LVC_004,
    [DrabeTiaValidationMessage("This license key can't be activated: {0} Renew the subscription or contact support.")]
    LVC_005,
    [DrabeTiaValidationMessage("Polar refused the license key: {0}")]
    LVC_006,
    /// <summary>
    /// {0} is filled with the reason the server couldn't be reached; LVC_013 uses the same form for
    /// deactivation.
    /// </summary>
    [DrabeTiaValidationMessage("Couldn't reach the license server ({0}). Check the internet connection and try again.")]
    LVC_007,
    [DrabeTiaValidationMessage("Your subscription has ended, so the license key was revoked. Renew it to keep using Limitless Workstation.")]
    LVC_008,
    [DrabeTiaValidationMessage("This license key was disabled. Contact support.")]
    LVC_009,
    /// <summary>
    /// LVC_008 through LVC_010 each name one way a key stops working: the subscription ended, the
    /// key was disabled, or this computer was deactivated.
    /// </summary>
    [DrabeTiaValidationMessage("This computer's license is no longer valid: the subscription ended or this computer was deactivated in the customer portal. Enter a key to activate it again.")]
    LVC_010,
    /// <summary>
    /// {0} is the number of days with no successful check.
    /// </summary>
    [DrabeTiaValidationMessage("The license couldn't be checked for {0} days (no connection to the license server). Connect to the internet to go on.")]
    LVC_011,
    [DrabeTiaValidationMessage("Licensing isn't set up in this build (no Polar organization id). Contact support.")]
    LVC_012,
    [DrabeTiaValidationMessage("Couldn't reach the license server to deactivate this computer ({0}). Try again, or deactivate it in the customer portal.")]
    LVC_013,
    /// <summary>
    /// LVC_014 is for a fixed-term key that has already ended; LVC_015 below warns ahead of time
    /// and takes the end date as {0}.
    /// </summary>
    [DrabeTiaValidationMessage("This license key's term has ended. A fixed-term key can't be extended or renewed: buy a subscription and enter its key to keep using Limitless Workstation.")]
    LVC_014,
    [DrabeTiaValidationMessage("This license key expires on {0}. A fixed-term key can't be extended: buy a subscription and enter its key to keep using Limitless Workstation after that.")]
    LVC_015,
    /// <summary>
    /// {0} is filled with the account the search was made for.
    /// </summary>
    [DrabeTiaValidationMessage("No Limitless Workstation license was found for {0}. Buy one, or enter a license key you already have.")]
    LVC_016,
    [DrabeTiaValidationMessage("You were logged out of your Limitless Workstation account. The app keeps working until you close it; log in again on the next start.")]
    LVC_017,

    /// <summary>
    /// Has no initializer, so it follows LVC_017 (16) and is 17. Putting it before the aliases
    /// keeps that value clear of the LVC_ codes; inserting a code above it would change its value.
    /// </summary>
    [DrabeTiaValidationMessage("The account server didn't answer the license check. Check the internet connection and try again.")]
    AccountCheckNotAnswered,
    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("You were logged out of your Limitless Workstation account. The app keeps working until you close it; log in again on the next start.")]
    SessionEndFailed = LVC_017,
    /// <summary>
    /// KeyEmpty is LVC_001, which is 0, the enum's default value.
    /// </summary>
    [DrabeTiaValidationMessage("Enter your license key.")]
    KeyEmpty = LVC_001,
    [DrabeTiaValidationMessage("A license key is at most {0} characters long.")]
    KeyTooLong = LVC_002,
    [DrabeTiaValidationMessage("Licensing isn't set up in this build (no Polar organization id). Contact support.")]
    ActivationServerNotConfigured = LVC_012,
    [DrabeTiaValidationMessage("No Limitless Workstation license was found for {0}. Buy one, or enter a license key you already have.")]
    AccountHasNoLicense = LVC_016,
    /// <summary>
    /// NotValidated equals LVC_007 (value 6), the code for a server that couldn't be reached.
    /// </summary>
    [DrabeTiaValidationMessage("Couldn't reach the license server ({0}). Check the internet connection and try again.")]
    NotValidated = LVC_007,
    /// <summary>
    /// An unvalued member added after this alias would become 13, the value of LVC_014.
    /// </summary>
    [DrabeTiaValidationMessage("Couldn't reach the license server to deactivate this computer ({0}). Try again, or deactivate it in the customer portal.")]
    NotDeactivated = LVC_013,
}
