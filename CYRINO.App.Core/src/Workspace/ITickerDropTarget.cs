/*
 * Receives a contract dropped onto the implementer; the parameter is declared non-nullable.
 */
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.App.Workspace;

public interface ITickerDropTarget
{
    void DropContract(ContractDto contract);
}
