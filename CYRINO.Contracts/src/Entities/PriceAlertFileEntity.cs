/*
 * Holds the list of price alerts, which starts empty rather than null.
 */
namespace CYRINO.Contracts.Entities;

public class PriceAlertFileEntity
{
    public List<PriceAlertEntity> Alerts { get; set; } = [];
}
