namespace CYRINO.Contracts.Constants;

public static class BrowserConstants
{
    /// <summary>
    /// With 200 ms focus polls, a five-second search makes at most 25 checks.
    /// </summary>
    public static readonly TimeSpan FocusSearchTimeout = TimeSpan.FromSeconds(5);
    public static readonly TimeSpan LocationPollInterval = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan FocusPollInterval = TimeSpan.FromMilliseconds(200);

    /// <summary>The first 12 bytes of every browser profile's data store id.</summary>
    public static ReadOnlySpan<byte> DataStoreIdPrefix =>
        new byte[] { 0x4C, 0x57, 0x42, 0x72, 0x6F, 0x77, 0x73, 0x65, 0x72, 0x00, 0x00, 0x01 };
}
