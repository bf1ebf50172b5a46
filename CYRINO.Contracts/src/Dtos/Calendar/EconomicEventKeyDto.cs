namespace CYRINO.Contracts.Dtos.Calendar;

// (Country, Name) identification of an economic event, for things that bridge events and the
// releases the per-event history is stored under.
public record EconomicEventKeyDto(string Country, string Name);
