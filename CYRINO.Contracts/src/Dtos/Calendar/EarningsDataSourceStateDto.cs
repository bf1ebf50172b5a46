/*
 * Whether one earnings data source is enabled, together with its name.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Calendar;

public class EarningsDataSourceStateDto
{
    public EarningsDataSource Source { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsEnabled { get; set; }
}
