/*
 * Message severities in rising order: Information, Warning, Error.
 */
namespace CYRINO.Contracts.Enums;

public enum MessageSeverity
{
    Information,
    Warning,
    Error,
}
