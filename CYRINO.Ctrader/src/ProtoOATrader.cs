#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
///  Deal status
/// </summary>
internal enum ProtoOADealStatus {
  /// <summary>
  /// Deal is filled and is sent to liquidity provider
  /// </summary>
  [pbr::OriginalName("FILLED")] Filled = 2,
  /// <summary>
  /// Deal is partially filled and is on the terminal liquidity provider's state
  /// </summary>
  [pbr::OriginalName("PARTIALLY_FILLED")] PartiallyFilled = 3,
  /// <summary>
  /// Deal is rejected by the terminal liquidity provider
  /// </summary>
  [pbr::OriginalName("REJECTED")] Rejected = 4,
  /// <summary>
  /// Deal is rejected by the broker’s Risk Manger, SL or TP wrong price
  /// </summary>
  [pbr::OriginalName("INTERNALLY_REJECTED")] InternallyRejected = 5,
  /// <summary>
  /// Deal is failed due to other reason
  /// </summary>
  [pbr::OriginalName("ERROR")] Error = 6,
  /// <summary>
  /// Deal has missed state on the bridge (not sent to bridge) due to current account drawdown is too high
  /// </summary>
  [pbr::OriginalName("MISSED")] Missed = 7,
}

/// <summary>
///  OA error codes
/// </summary>
internal enum ProtoOAErrorCode {
  /// <summary>
  /// The numbers are the protocol's wire values and must stay as listed. No member is zero, so
  /// default(ProtoOAErrorCode) is not any named code.
  /// </summary>
  [pbr::OriginalName("OA_AUTH_TOKEN_EXPIRED")] OaAuthTokenExpired = 1,
  [pbr::OriginalName("ACCOUNT_NOT_AUTHORIZED")] AccountNotAuthorized = 2,
  /// <summary>
  /// The numbering is not contiguous: 13 is absent, and in the 101–137 run so are 111 and 116.
  /// </summary>
  [pbr::OriginalName("RET_NO_SUCH_LOGIN")] RetNoSuchLogin = 12,
  [pbr::OriginalName("ALREADY_LOGGED_IN")] AlreadyLoggedIn = 14,
  [pbr::OriginalName("RET_ACCOUNT_DISABLED")] RetAccountDisabled = 64,
  [pbr::OriginalName("CH_CLIENT_AUTH_FAILURE")] ChClientAuthFailure = 101,
  [pbr::OriginalName("CH_CLIENT_NOT_AUTHENTICATED")] ChClientNotAuthenticated = 102,
  [pbr::OriginalName("CH_CLIENT_ALREADY_AUTHENTICATED")] ChClientAlreadyAuthenticated = 103,
  [pbr::OriginalName("CH_ACCESS_TOKEN_INVALID")] ChAccessTokenInvalid = 104,
  [pbr::OriginalName("CH_SERVER_NOT_REACHABLE")] ChServerNotReachable = 105,
  [pbr::OriginalName("CH_CTID_TRADER_ACCOUNT_NOT_FOUND")] ChCtidTraderAccountNotFound = 106,
  [pbr::OriginalName("CH_OA_CLIENT_NOT_FOUND")] ChOaClientNotFound = 107,
  [pbr::OriginalName("REQUEST_FREQUENCY_EXCEEDED")] RequestFrequencyExceeded = 108,
  [pbr::OriginalName("SERVER_IS_UNDER_MAINTENANCE")] ServerIsUnderMaintenance = 109,
  [pbr::OriginalName("CHANNEL_IS_BLOCKED")] ChannelIsBlocked = 110,
  /// <summary>
  /// Values 67–69, and 35 further down, are declared among the 100s. Declaration order therefore is
  /// not numeric order, and Enum.GetValues returns them sorted by value.
  /// </summary>
  [pbr::OriginalName("CONNECTIONS_LIMIT_EXCEEDED")] ConnectionsLimitExceeded = 67,
  [pbr::OriginalName("WORSE_GSL_NOT_ALLOWED")] WorseGslNotAllowed = 68,
  [pbr::OriginalName("SYMBOL_HAS_HOLIDAY")] SymbolHasHoliday = 69,
  [pbr::OriginalName("NOT_SUBSCRIBED_TO_SPOTS")] NotSubscribedToSpots = 112,
  [pbr::OriginalName("ALREADY_SUBSCRIBED")] AlreadySubscribed = 113,
  [pbr::OriginalName("SYMBOL_NOT_FOUND")] SymbolNotFound = 114,
  [pbr::OriginalName("UNKNOWN_SYMBOL")] UnknownSymbol = 115,
  [pbr::OriginalName("INCORRECT_BOUNDARIES")] IncorrectBoundaries = 35,
  [pbr::OriginalName("NO_QUOTES")] NoQuotes = 117,
  [pbr::OriginalName("NOT_ENOUGH_MONEY")] NotEnoughMoney = 118,
  [pbr::OriginalName("MAX_EXPOSURE_REACHED")] MaxExposureReached = 119,
  [pbr::OriginalName("POSITION_NOT_FOUND")] PositionNotFound = 120,
  [pbr::OriginalName("ORDER_NOT_FOUND")] OrderNotFound = 121,
  [pbr::OriginalName("POSITION_NOT_OPEN")] PositionNotOpen = 122,
  [pbr::OriginalName("POSITION_LOCKED")] PositionLocked = 123,
  [pbr::OriginalName("TOO_MANY_POSITIONS")] TooManyPositions = 124,
  [pbr::OriginalName("TRADING_BAD_VOLUME")] TradingBadVolume = 125,
  [pbr::OriginalName("TRADING_BAD_STOPS")] TradingBadStops = 126,
  [pbr::OriginalName("TRADING_BAD_PRICES")] TradingBadPrices = 127,
  [pbr::OriginalName("TRADING_BAD_STAKE")] TradingBadStake = 128,
  [pbr::OriginalName("PROTECTION_IS_TOO_CLOSE_TO_MARKET")] ProtectionIsTooCloseToMarket = 129,
  [pbr::OriginalName("TRADING_BAD_EXPIRATION_DATE")] TradingBadExpirationDate = 130,
  [pbr::OriginalName("PENDING_EXECUTION")] PendingExecution = 131,
  [pbr::OriginalName("TRADING_DISABLED")] TradingDisabled = 132,
  [pbr::OriginalName("TRADING_NOT_ALLOWED")] TradingNotAllowed = 133,
  [pbr::OriginalName("UNABLE_TO_CANCEL_ORDER")] UnableToCancelOrder = 134,
  [pbr::OriginalName("UNABLE_TO_AMEND_ORDER")] UnableToAmendOrder = 135,
  [pbr::OriginalName("SHORT_SELLING_NOT_ALLOWED")] ShortSellingNotAllowed = 136,
  [pbr::OriginalName("NOT_SUBSCRIBED_TO_PNL")] NotSubscribedToPnl = 137,
}
#endregion

#endregion Designer generated code
