/*
 * Ticket types, Bug or Feature; Bug is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum TicketType
{
    Bug,
    Feature,
}
