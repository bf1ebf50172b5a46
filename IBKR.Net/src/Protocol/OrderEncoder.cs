namespace IBKR.Net.Protocol;

/// <summary>
/// placeOrder / cancelOrder at server version 178. Fields the Order record does not hold go out
/// unset; bracketed numbers are field positions.
/// </summary>
public static class OrderEncoder
{
    public static string[] PlaceOrder(int orderId, Contract contract, Order order) =>
        new RequestBuilder("3").Add(orderId)
            .AddContract(contract)                          // [2..13]
            .Add("").Add("")                                // [14] secIdType, secId
            .Add(order.Action)                              // [16]
            .Add(order.Quantity)
            .Add(order.OrderType)
            .Add(order.LimitPrice)
            .Add(order.AuxPrice)                            // [20]
            .Add(order.TimeInForce)
            .Add("")                                        // ocaGroup
            .Add(order.Account)
            .Add("").Add(0).Add("")                         // [24] openClose, origin, orderRef
            .Add(true)                                      // [27] transmit
            .Add(0)                                         // parentId
            .Add(false).Add(false).Add(0).Add(0)            // [29] blockOrder, sweepToFill, displaySize, triggerMethod
            .Add(order.OutsideRegularHours)                 // [33]
            .Add(false)                                     // hidden
            .Add("")                                        // [35] sharesAllocation
            .Add(0).Add("").Add("")                         // discretionaryAmt, goodAfterTime, goodTillDate
            .Add("").Add("").Add("")                        // [39] faGroup, faMethod, faPercentage
            .Add("")                                        // [42] modelCode
            .Add(0).Add("").Add(-1)                         // shortSaleSlot, designatedLocation, exemptCode
            .Add(0).Add("").Add("")                         // [46] ocaType, rule80A, settlingFirm
            .Add(false).Add("").Add("")                     // allOrNone, minQty, percentOffset
            .Add(false).Add(false).Add("")                  // [52] eTradeOnly, firmQuoteOnly, nbboPriceCap
            .Add(0).Add("").Add("").Add("")                 // [55] auctionStrategy, startingPrice, stockRefPrice, delta
            .Add("").Add("")                                // stockRangeLower, stockRangeUpper
            .Add(false)                                     // [61] overridePercentageConstraints
            .Add("").Add("").Add("").Add("")                // volatility, volatilityType, deltaNeutralOrderType, deltaNeutralAuxPrice
            .Add(false).Add("")                             // [66] continuousUpdate, referencePriceType
            .Add("").Add("")                                // trailStopPrice, trailingPercent
            .Add("").Add("").Add("")                        // [70] scaleInitLevelSize, scaleSubsLevelSize, scalePriceIncrement
            .Add("").Add("").Add("")                        // scaleTable, activeStartTime, activeStopTime
            .Add("")                                        // [76] hedgeType
            .Add(false)                                     // optOutSmartRouting
            .Add("").Add("")                                // clearingAccount, clearingIntent
            .Add(false)                                     // [80] notHeld
            .Add(false)                                     // deltaNeutralContract
            .Add("").Add("")                                // algoStrategy, algoId
            .Add(false)                                     // [84] whatIf
            .Add("")                                        // miscOptions
            .Add(false)                                     // solicited
            .Add(false).Add(false)                          // randomizeSize, randomizePrice
            .Add(0)                                         // [89] conditions
            .Add("").Add("").Add("").Add("").Add("").Add("").Add(0) // [90] adjusted order fields
            .Add("")                                        // [97] extOperator
            .Add("").Add("")                                // softDollarTier name, value
            .Add(order.CashQuantity)                        // [100]
            .Add("").Add("").Add("").Add("")                // mifid2 decision maker/algo, execution trader/algo
            .Add(false).Add(false).Add(false)               // [105] dontUseAutoPriceForHedge, isOmsContainer, discretionaryUpToLimitPrice
            .Add("").Add("").Add("")                        // [108] usePriceMgmtAlgo, duration, postToAts
            .Add(false)                                     // autoCancelParent
            .Add("").Add("")                                // [112] advancedErrorOverride, manualOrderTime
            .Build();

    public static string[] CancelOrder(int orderId) => ["4", "1", orderId.ToString(System.Globalization.CultureInfo.InvariantCulture), ""];
}
