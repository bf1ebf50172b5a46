/*
 * Lists the community validation codes with their user-facing texts, then alias names that each
 * equal one of the CVC_ codes. CVC_001 through CVC_024 are numbered 0 to 23. Several codes have
 * two aliases, and every alias repeats its code's text word for word. The type is separate from
 * ConnectionValidationCodes, so the shared CVC_ names in the two enums don't clash, even though
 * both start at 0.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum CommunityValidationCodes
{
    [DrabeTiaValidationMessage("Give the community a name.")]
    CVC_001,
    /// <summary>
    /// Takes two arguments in .NET composite-format order: {0} is the lower bound and {1} the
    /// upper.
    /// </summary>
    [DrabeTiaValidationMessage("A community's name has to be {0} to {1} characters long.")]
    CVC_002,
    [DrabeTiaValidationMessage("A description can be at most {0} characters long.")]
    CVC_003,
    [DrabeTiaValidationMessage("Type a message first.")]
    CVC_004,
    [DrabeTiaValidationMessage("A message can be at most {0} characters long.")]
    CVC_005,
    [DrabeTiaValidationMessage("Pick a community first.")]
    CVC_006,
    /// <summary>
    /// Only the upper bound is a placeholder; the lower bound of 1 is fixed in the text.
    /// </summary>
    [DrabeTiaValidationMessage("Ask for 1 to {0} messages at a time.")]
    CVC_007,
    /// <summary>
    /// One code covers both the page number and the page size, so its text has to state both rules.
    /// </summary>
    [DrabeTiaValidationMessage("Ask for page 1 or later, 1 to {0} communities a page.")]
    CVC_008,
    [DrabeTiaValidationMessage("A search can be at most {0} characters long.")]
    CVC_009,
    [DrabeTiaValidationMessage("Couldn't reach TalroZa's community server ({0}). Check the internet connection and try again.")]
    CVC_010,
    [DrabeTiaValidationMessage("TalroZa's community server didn't answer within {0} seconds.")]
    CVC_011,
    /// <summary>
    /// {0} is filled with the text the server gave for the refusal.
    /// </summary>
    [DrabeTiaValidationMessage("The community server refused it: {0}")]
    CVC_012,
    [DrabeTiaValidationMessage("The community server didn't accept your account's session. Try again in a moment.")]
    CVC_013,
    /// <summary>
    /// One code covers every permission refusal, so the text names all the roles instead of the one
    /// that failed.
    /// </summary>
    [DrabeTiaValidationMessage("You can't do that here: only members read and post, only the admin changes or deletes a community, and only Limitless Workstation admins manage tags and pins.")]
    CVC_014,
    [DrabeTiaValidationMessage("That community no longer exists.")]
    CVC_015,
    /// <summary>
    /// CVC_016 needs the wait as {0}; CVC_017 is the same message without a wait.
    /// </summary>
    [DrabeTiaValidationMessage("Too many at once: wait {0} and try again.")]
    CVC_016,
    [DrabeTiaValidationMessage("Too many at once: wait a moment and try again.")]
    CVC_017,
    [DrabeTiaValidationMessage("The community server's answer couldn't be read.")]
    CVC_018,
    /// <summary>
    /// {0} is an error value; the text doesn't say what kind.
    /// </summary>
    [DrabeTiaValidationMessage("The community server couldn't do that right now (error {0}).")]
    CVC_019,
    [DrabeTiaValidationMessage("Log in to your Limitless Workstation account to use communities.")]
    CVC_020,
    [DrabeTiaValidationMessage("Pick a tag for the community.")]
    CVC_021,
    [DrabeTiaValidationMessage("Give the tag a name.")]
    CVC_022,
    [DrabeTiaValidationMessage("A tag's name has to be {0} to {1} characters long.")]
    CVC_023,
    [DrabeTiaValidationMessage("Pick a tag first.")]
    CVC_024,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Pick a tag first.")]
    InvalidTagId = CVC_024,
    [DrabeTiaValidationMessage("Give the tag a name.")]
    EmptyTagName = CVC_022,
    [DrabeTiaValidationMessage("A tag's name has to be {0} to {1} characters long.")]
    TagNameInvalidLength = CVC_023,
    [DrabeTiaValidationMessage("Ask for page 1 or later, 1 to {0} communities a page.")]
    PaginationParametersRange = CVC_008,
    [DrabeTiaValidationMessage("A search can be at most {0} characters long.")]
    SearchMaximumLength = CVC_009,
    [DrabeTiaValidationMessage("Pick a community first.")]
    InvalidCommunityId = CVC_006,
    [DrabeTiaValidationMessage("Ask for 1 to {0} messages at a time.")]
    LimitRange = CVC_007,
    /// <summary>
    /// CommunityIdIsRequired and InvalidCommunityId both equal CVC_006 (value 5), so a switch can't
    /// list both as separate cases.
    /// </summary>
    [DrabeTiaValidationMessage("Pick a community first.")]
    CommunityIdIsRequired = CVC_006,
    [DrabeTiaValidationMessage("Give the community a name.")]
    NameIsRequired = CVC_001,
    /// <summary>
    /// The bounds shown to the user come from the {0} and {1} arguments, not from the numbers in
    /// this alias's name.
    /// </summary>
    [DrabeTiaValidationMessage("A community's name has to be {0} to {1} characters long.")]
    NameMustBeBetween3And50Characters = CVC_002,
    [DrabeTiaValidationMessage("A description can be at most {0} characters long.")]
    DescriptionMustBeLessThan500Characters = CVC_003,
    [DrabeTiaValidationMessage("Pick a tag for the community.")]
    TagIdIsRequired = CVC_021,
    [DrabeTiaValidationMessage("Type a message first.")]
    MessageTextIsRequired = CVC_004,
    /// <summary>
    /// This code's text has only the {0} upper bound, though the alias name mentions two numbers.
    /// </summary>
    [DrabeTiaValidationMessage("A message can be at most {0} characters long.")]
    MessageTextMustBeBetween1And5000Characters = CVC_005,
    /// <summary>
    /// EmptyName is the second alias of CVC_001, next to NameIsRequired.
    /// </summary>
    [DrabeTiaValidationMessage("Give the community a name.")]
    EmptyName = CVC_001,
    [DrabeTiaValidationMessage("A community's name has to be {0} to {1} characters long.")]
    NameInvalidLength = CVC_002,
    [DrabeTiaValidationMessage("A description can be at most {0} characters long.")]
    DescriptionMaximumLength = CVC_003,
    /// <summary>
    /// An unvalued member added after TagRequired would take CVC_021 + 1, which is CVC_022, so new
    /// codes go above the aliases.
    /// </summary>
    [DrabeTiaValidationMessage("Pick a tag for the community.")]
    TagRequired = CVC_021,
}
