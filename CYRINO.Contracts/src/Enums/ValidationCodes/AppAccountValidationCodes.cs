/*
 * Validation codes for sign-up, log-in and session problems, each tagged with its message; {0} is
 * a format placeholder for a value given with the code. The four names after the existing note are
 * aliases that share the values and message texts of Empty, TooLong, EmailAddressIsNotValid and
 * PasswordNotSpecified.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

public enum AppAccountValidationCodes
{
    [DrabeTiaValidationMessage("Enter your email address.")]
    Empty,
    [DrabeTiaValidationMessage("An email address can be at most {0} characters long.")]
    TooLong,
    [DrabeTiaValidationMessage("That isn't an email address.")]
    EmailAddressIsNotValid,
    [DrabeTiaValidationMessage("Enter your password.")]
    PasswordNotSpecified,
    /// <summary>
    /// {0} is the minimum password length, PasswordTooLong's {0} the maximum.
    /// </summary>
    [DrabeTiaValidationMessage("A password needs at least {0} characters.")]
    PasswordTooShort,
    [DrabeTiaValidationMessage("A password can be at most {0} characters long.")]
    PasswordTooLong,
    [DrabeTiaValidationMessage("The sign-up wasn't started: register again to get a new code.")]
    InvalidCode,
    /// <summary>
    /// The text fixes six digits, so keep it in step with the length the code is checked against.
    /// </summary>
    [DrabeTiaValidationMessage("The verification code is the 6 digits from the email.")]
    VerificationCodeInvalid,
    [DrabeTiaValidationMessage("You were logged out of your account. Log in again.")]
    SessionEnded,
    [DrabeTiaValidationMessage("Your session has expired. Log in again.")]
    SessionExpired,
    [DrabeTiaValidationMessage("The email address or the password is wrong.")]
    AVC_005,
    [DrabeTiaValidationMessage("Too many log-in attempts: try again in {0}.")]
    AVC_007,
    /// <summary>
    /// {0} here is a number of seconds, whereas the messages saying "try again in {0}" take a wait
    /// written out as text.
    /// </summary>
    [DrabeTiaValidationMessage("The account server didn't answer within {0} seconds. Try again.")]
    AVC_008,
    [DrabeTiaValidationMessage("Couldn't reach the account server ({0}). Check the internet connection and try again.")]
    AVC_009,
    [DrabeTiaValidationMessage("The account server couldn't do that right now (error {0}): try again later.")]
    AVC_010,
    [DrabeTiaValidationMessage("The account server's answer couldn't be read.")]
    AVC_011,
    [DrabeTiaValidationMessage("Too many requests at once: try again in {0}.")]
    AVC_016,
    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Enter your email address.")]
    EmailNotSpecified = Empty,
    /// <summary>
    /// As an alias TooLong and EmailTooLong are one value, so ToString on it may give either name;
    /// store or compare the number, not the name.
    /// </summary>
    [DrabeTiaValidationMessage("An email address can be at most {0} characters long.")]
    EmailTooLong = TooLong,
    [DrabeTiaValidationMessage("That isn't an email address.")]
    EmailIsNotValid = EmailAddressIsNotValid,
    [DrabeTiaValidationMessage("Enter your password.")]
    PasswordEmpty = PasswordNotSpecified,
}
