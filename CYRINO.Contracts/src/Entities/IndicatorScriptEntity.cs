/*
 * An indicator script's source text with its file name, path and last modified time as a DateTime
 * without offset.
 */
namespace CYRINO.Contracts.Entities;

public class IndicatorScriptEntity
{
    public string FileName { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public DateTime ModifiedAt { get; set; }
}
