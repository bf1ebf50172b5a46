namespace CYRINO.Contracts.Enums;

public enum LayoutStyle
{
    Classic,
    Flush,
}
