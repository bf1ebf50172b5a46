/*
 * Contract for three sounds, fill, news and alarm, each played without arguments.
 */
namespace CYRINO.Contracts.Interfaces.IProcesses;

public interface ISoundPlayer
{
    void PlayFill();
    void PlayNews();
    void PlayAlarm();
}
