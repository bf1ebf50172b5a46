namespace CYRINO.Ibkr;

/// <summary>The app's order ids are longs; IB's are ints.</summary>
public static class IbkrOrderIds
{
    public static int ToIb(long orderId) =>
        orderId is >= int.MinValue and <= int.MaxValue ? (int)orderId : throw new ArgumentOutOfRangeException(nameof(orderId), orderId, "Not an IB order id.");
}
