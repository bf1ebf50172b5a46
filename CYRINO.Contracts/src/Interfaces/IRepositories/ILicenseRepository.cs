/*
 * Contract to get, save and delete the single licence entity.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface ILicenseRepository
{
    LicenseEntity Get();
    void Save(LicenseEntity license);
    void Delete();
}
