/*
 * Names each result of the in-app update path and attaches the user-facing text through the
 * message attribute, with {0} for a folder, system, file, time or download location. UVC_001 to
 * UVC_010 take values 0 to 9 and UpdateMacOsManualUpdate follows as 10. The final block adds alias
 * names that reuse those values and texts.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

public enum UpdateValidationCodes // UVC - Update Validation Codes
{
    [DrabeTiaValidationMessage("This copy is built from source: update it with git pull and rebuild.")]
    UVC_001,
    [DrabeTiaValidationMessage("Installing updates from the app works on Linux and Windows release builds: download it from the release page.")]
    UVC_002,
    [DrabeTiaValidationMessage("Can't write to the app folder {0}: download the update from the release page.")]
    UVC_003,
    [DrabeTiaValidationMessage("The release has no download for this system ({0}).")]
    UVC_004,
    [DrabeTiaValidationMessage("The download doesn't match the release's checksum: try again.")]
    UVC_005,
    [DrabeTiaValidationMessage("The download doesn't contain {0}.")]
    UVC_006,
    /// <summary>
    /// {0} carries the time after which checking resumes.
    /// </summary>
    [DrabeTiaValidationMessage("The update server's request limit is used up: checking again after {0}.")]
    UVC_007,

    // The .deb paths pick by how it was installed: a matching apt source means updating through
    // apt; without one, the message points at the releases page, where the new .deb and the apt
    // setup wait.
    [DrabeTiaValidationMessage("Installed with your package manager: update with sudo apt update && sudo apt upgrade.")]
    UVC_008,
    /// <summary>
    /// UVC_008 and UVC_009 split .deb installs by whether the package source is set up; {0} in
    /// UVC_009 and UVC_010 is the place the new download is found.
    /// </summary>
    [DrabeTiaValidationMessage("Installed from a .deb without the Limitless Workstation apt repository: download the new .deb from {0}, or add the repository there to update with apt.")]
    UVC_009,
    [DrabeTiaValidationMessage("A portable copy updates by hand: download the new .zip from {0}, or install with the setup there to get updates in the app.")]
    UVC_010,

    /// <summary>
    /// The only member with neither a numbered name nor an alias; it is 10 only because it follows
    /// UVC_010, so a member inserted before it moves its value.
    /// </summary>
    [DrabeTiaValidationMessage("On macOS the app updates by hand: download the new version from {0}.")]
    UpdateMacOsManualUpdate,
    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("The download doesn't match the release's checksum: try again.")]
    UpdateDigestMismatch = UVC_005,
    /// <summary>
    /// Each alias repeats its numbered code's text word for word, so a text edit goes in both
    /// places; two names on one value also means Enum.ToString may return either.
    /// </summary>
    [DrabeTiaValidationMessage("The download doesn't contain {0}.")]
    UpdateMissingExecutable = UVC_006,
    [DrabeTiaValidationMessage("This copy is built from source: update it with git pull and rebuild.")]
    UpdateDevVersion = UVC_001,
    [DrabeTiaValidationMessage("Installed with your package manager: update with sudo apt update && sudo apt upgrade.")]
    UpdateDistributionNoReleasePackage = UVC_008,
    [DrabeTiaValidationMessage("Installed from a .deb without the Limitless Workstation apt repository: download the new .deb from {0}, or add the repository there to update with apt.")]
    UpdateDistributionNotConfigured = UVC_009,
    [DrabeTiaValidationMessage("Installing updates from the app works on Linux and Windows release builds: download it from the release page.")]
    UpdatePlatformUnsupported = UVC_002,
    [DrabeTiaValidationMessage("Can't write to the app folder {0}: download the update from the release page.")]
    UpdateNotWritable = UVC_003,
    [DrabeTiaValidationMessage("The update server's request limit is used up: checking again after {0}.")]
    UpdateRateLimited = UVC_007,
    [DrabeTiaValidationMessage("The release has no download for this system ({0}).")]
    NoInstallerAsset = UVC_004,
}
