/*
 * News modes: Linked, Search or All; Linked is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum NewsMode
{
    Linked,
    Search,
    All,
}
