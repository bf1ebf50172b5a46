/*
 * How the app was installed, by package or platform format.
 */
namespace CYRINO.Contracts.Enums;

public enum AppInstallKind
{
    WindowsSetup,
    WindowsPortable,
    AppImage,
    Package,
    Archive,
    MacOS,
}
