namespace CYRINO.Sec;

/// <summary>List-level reference to one filing — everything cover-page retrieval needs, without reloading the submissions index.</summary>
public sealed record SecFilingRef(string AccessionNumber, string PrimaryDocument, string Form, DateOnly Filed);
