/*
 * Carries an instrument search: the text plus an optional asset class.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Contracts;

public class InstrumentSearchDto
{
    public string Text { get; set; } = string.Empty;
    public AssetClass? AssetClass { get; set; }
}
