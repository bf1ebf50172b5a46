/*
 * Exposes the contract link an object belongs to, read-only to callers.
 */
using CYRINO.App.Stores;

namespace CYRINO.App.Workspace;

public interface ILinkable
{
    ContractLink Link { get; }
}
