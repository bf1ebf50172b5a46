/*
 * Describes one file under a relative path, with optional inline Content or a CopyFrom source,
 * plus first-run and keep-existing flags.
 */
namespace CYRINO.Contracts.Entities;

public class IndicatorWorkspaceFileEntity
{
    public string RelativePath { get; set; } = string.Empty;
    public string? Content { get; set; }
    public string? CopyFrom { get; set; }
    public bool FirstRunOnly { get; set; }
    public bool KeepExisting { get; set; }
}
