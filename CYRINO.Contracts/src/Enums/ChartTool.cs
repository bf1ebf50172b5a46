/*
 * Chart tools; Alert is the single member and the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum ChartTool
{
    Alert,
}
