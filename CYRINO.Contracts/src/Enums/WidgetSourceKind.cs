/*
 * Kinds of widget source: broker, provider or integration.
 */
namespace CYRINO.Contracts.Enums;

public enum WidgetSourceKind
{
    Broker,
    Provider,
    Integration,
}
