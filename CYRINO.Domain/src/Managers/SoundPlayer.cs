using System.Diagnostics;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IProcesses;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Plays the notification sounds: the WAV data is written once under the sounds folder and
/// handed to the operating system's player. Never throws; a missing player only logs.
/// </summary>
public class SoundPlayer(ILogger<SoundPlayer> logger) : ISoundPlayer
{
    public void PlayFill() => Play("fill.wav", SoundHelpers.CreateFillChime);

    public void PlayNews() => Play("news.wav", SoundHelpers.CreateNewsChime);

    public void PlayAlarm() => Play("alarm.wav", SoundHelpers.CreateAlarm);

    private void Play(string name, Func<int, byte[]> create)
    {
        try
        {
            string path = Path.Combine(AppPathHelpers.GetSoundsDirectory(), name);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path, create(22050));
            }
            var start = OperatingSystem.IsWindows()
                ? new ProcessStartInfo("powershell", ["-NoProfile", "-Command", $"(New-Object Media.SoundPlayer '{path}').PlaySync()"])
                : OperatingSystem.IsMacOS() ? new ProcessStartInfo("afplay", [path]) : new ProcessStartInfo("aplay", ["-q", path]);
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            Process.Start(start)?.Dispose();
        }
        catch (Exception exception)
        {
            logger.LogDebug("Sound {Name} not played: {Error}", name, exception.Message);
        }
    }
}
