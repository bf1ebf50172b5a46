/*
 * Turns a dragged item into the contract it represents; the result may be null.
 */
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.App.Workspace;

public interface ITickerDragSource
{
    ContractDto? GetDragContract(object item);
}
