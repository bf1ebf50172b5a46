/*
 * Gets and saves a single settings entity; the default Read applies the given selector to the
 * result of a fresh Get call.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface ISettingsRepository
{
    SettingsEntity Get();
    void Save(SettingsEntity settings);

    T Read<T>(Func<SettingsEntity, T> read) => read(Get());
}
