/*
 * Holds one order record as a protocol buffer message and converts it to and from the binary wire
 * format. The record has 21 presence-tracked scalar fields, one string, two nested messages and
 * one repeated list of messages. Scalar presence is kept as bits in _hasBits0, string presence as
 * a non-null backing field, and nested-message presence as a non-null reference. The Has
 * properties, GetHashCode, the writer, the size count and the merge all test presence these ways,
 * while Equals compares values through the getters. Parsing runs from MergeFrom(CodedInputStream)
 * into InternalMergeFrom, which assigns through the public setters so the presence bits turn on.
 * Writing runs from WriteTo into InternalWriteTo, whose byte count must agree with CalculateSize,
 * and tags with no matching case travel in _unknownFields and are written after the known fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
/// A sealed message class whose debugger display calls ToString, so a debugger shows the diagnostic
/// JSON form of the order. It implements IBufferMessage as well as the generic message interface,
/// so the library can call its context-based InternalWriteTo and InternalMergeFrom directly.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOAOrder : pb::IMessage<ProtoOAOrder>
    , pb::IBufferMessage
{
  /// <summary>
  /// One shared parser for the whole type. Its factory makes a fresh empty instance for each parse,
  /// so parsed messages never share state.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOAOrder> _parser = new pb::MessageParser<ProtoOAOrder>(() => new ProtoOAOrder());
  /// <summary>
  /// Stays null until a tag with no case is read or merged in. Null means there is nothing extra to
  /// write, size, hash or compare.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Holds one presence bit per scalar field, from 1 for OrderId doubling up to 1048576 for
  /// StopTriggerMethod, which is the 21st bit. The string, the nested messages and the list do not
  /// use it.
  /// </summary>
  private int _hasBits0;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<ProtoOAOrder> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Returns entry 10 of the message-type list in the OpenApiModelMessagesReflection descriptor.
    // That index has to match this message's place in the list, or reflection-based code such as
    // the JSON formatter would describe the wrong fields.
    get { return global::CYRINO.Ctrader.OpenApiModelMessagesReflection.Descriptor.MessageTypes[10]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    // Explicit interface member that returns the same static descriptor, so code that holds only
    // an IMessage reaches the same metadata.
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAOrder() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAOrder(ProtoOAOrder other) : this() {
    // Copies the presence bits together with every backing field, including values hidden behind a
    // cleared bit. The copy therefore reports the same Has results and getter values as the
    // source.
    _hasBits0 = other._hasBits0;
    orderId_ = other.orderId_;
    // The nested message is cloned rather than shared, so editing the copy's TradeData leaves the
    // source untouched. A null reference stays null, and the field stays absent.
    tradeData_ = other.tradeData_ != null ? other.tradeData_.Clone() : null;
    orderType_ = other.orderType_;
    orderStatus_ = other.orderStatus_;
    expirationTimestamp_ = other.expirationTimestamp_;
    executionPrice_ = other.executionPrice_;
    executedVolume_ = other.executedVolume_;
    utcLastUpdateTimestamp_ = other.utcLastUpdateTimestamp_;
    baseSlippagePrice_ = other.baseSlippagePrice_;
    slippageInPoints_ = other.slippageInPoints_;
    closingOrder_ = other.closingOrder_;
    limitPrice_ = other.limitPrice_;
    stopPrice_ = other.stopPrice_;
    stopLoss_ = other.stopLoss_;
    takeProfit_ = other.takeProfit_;
    clientOrderId_ = other.clientOrderId_;
    timeInForce_ = other.timeInForce_;
    positionId_ = other.positionId_;
    relativeStopLoss_ = other.relativeStopLoss_;
    relativeTakeProfit_ = other.relativeTakeProfit_;
    isStopOut_ = other.isStopOut_;
    trailingStopLoss_ = other.trailingStopLoss_;
    stopTriggerMethod_ = other.stopTriggerMethod_;
    // No null test is needed, because advancedTakeProfit_ is readonly and created with the object.
    // Clone gives the copy a list object of its own.
    advancedTakeProfit_ = other.advancedTakeProfit_.Clone();
    breakEvenProtection_ = other.breakEvenProtection_ != null ? other.breakEvenProtection_.Clone() : null;
    // Gives the copy its own set of carried-over unknown fields, so merging more into either
    // message does not affect the other.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAOrder Clone() {
    // Delegates to the copy constructor, so every field, bit and unknown field is carried over.
    return new ProtoOAOrder(this);
  }

  /// <summary>Field number for the "orderId" field.</summary>
  public const int OrderIdFieldNumber = 1;
  /// <summary>
  /// The value OrderId reports while bit 1 is clear, either before any set or after ClearOrderId.
  /// </summary>
  private readonly static long OrderIdDefaultValue = 0L;

  private long orderId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long OrderId {
    // Setting OrderId to 5 and then calling ClearOrderId leaves orderId_ holding 5 but clears bit
    // 1. This getter then returns 0 from OrderIdDefaultValue, and HasOrderId is false.
    get { if ((_hasBits0 & 1) != 0) { return orderId_; } else { return OrderIdDefaultValue; } }
    set {
      // The setter always marks the field present, even for the default 0. An explicitly assigned
      // 0 is therefore written to the wire and reported by HasOrderId.
      _hasBits0 |= 1;
      orderId_ = value;
    }
  }
  /// <summary>Gets whether the "orderId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasOrderId {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "orderId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearOrderId() {
    // Only the bit is cleared. The stale value in orderId_ stays, but it is no longer returned,
    // hashed or written.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "tradeData" field.</summary>
  public const int TradeDataFieldNumber = 2;
  /// <summary>
  /// Presence of TradeData is a non-null reference. There is no Has or Clear member, so assigning
  /// null is how the field is dropped.
  /// </summary>
  private global::CYRINO.Ctrader.ProtoOATradeData tradeData_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::CYRINO.Ctrader.ProtoOATradeData TradeData {
    get { return tradeData_; }
    set {
      // Stores the reference as given, with no copy and no null check, so the caller and this
      // message share one nested object.
      tradeData_ = value;
    }
  }

  /// <summary>Field number for the "orderType" field.</summary>
  public const int OrderTypeFieldNumber = 3;
  /// <summary>
  /// An unset orderType reads as ProtoOAOrderType.Market, not as whatever value orderType_ holds.
  /// </summary>
  private readonly static global::CYRINO.Ctrader.ProtoOAOrderType OrderTypeDefaultValue = global::CYRINO.Ctrader.ProtoOAOrderType.Market;

  private global::CYRINO.Ctrader.ProtoOAOrderType orderType_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::CYRINO.Ctrader.ProtoOAOrderType OrderType {
    // Uses the same bit pattern as OrderId, on bit 2: the getter falls back to the default when
    // the bit is clear, and the setter turns the bit on.
    get { if ((_hasBits0 & 2) != 0) { return orderType_; } else { return OrderTypeDefaultValue; } }
    set {
      _hasBits0 |= 2;
      orderType_ = value;
    }
  }
  /// <summary>Gets whether the "orderType" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasOrderType {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "orderType" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearOrderType() {
    _hasBits0 &= ~2;
  }

  /// <summary>Field number for the "orderStatus" field.</summary>
  public const int OrderStatusFieldNumber = 4;
  /// <summary>
  /// An unset orderStatus reads as OrderStatusAccepted.
  /// </summary>
  private readonly static global::CYRINO.Ctrader.ProtoOAOrderStatus OrderStatusDefaultValue = global::CYRINO.Ctrader.ProtoOAOrderStatus.OrderStatusAccepted;

  private global::CYRINO.Ctrader.ProtoOAOrderStatus orderStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::CYRINO.Ctrader.ProtoOAOrderStatus OrderStatus {
    // Bit 4 tracks presence. Clearing it restores OrderStatusAccepted as the reported value.
    get { if ((_hasBits0 & 4) != 0) { return orderStatus_; } else { return OrderStatusDefaultValue; } }
    set {
      _hasBits0 |= 4;
      orderStatus_ = value;
    }
  }
  /// <summary>Gets whether the "orderStatus" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasOrderStatus {
    get { return (_hasBits0 & 4) != 0; }
  }
  /// <summary>Clears the value of the "orderStatus" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearOrderStatus() {
    _hasBits0 &= ~4;
  }

  /// <summary>Field number for the "expirationTimestamp" field.</summary>
  public const int ExpirationTimestampFieldNumber = 6;
  /// <summary>
  /// Field number 6 directly follows 4. A tag for field 5 has no case in InternalMergeFrom, so it
  /// is kept in _unknownFields.
  /// </summary>
  private readonly static long ExpirationTimestampDefaultValue = 0L;

  private long expirationTimestamp_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long ExpirationTimestamp {
    // Bit 8 tracks presence, and the default is 0.
    get { if ((_hasBits0 & 8) != 0) { return expirationTimestamp_; } else { return ExpirationTimestampDefaultValue; } }
    set {
      _hasBits0 |= 8;
      expirationTimestamp_ = value;
    }
  }
  /// <summary>Gets whether the "expirationTimestamp" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasExpirationTimestamp {
    get { return (_hasBits0 & 8) != 0; }
  }
  /// <summary>Clears the value of the "expirationTimestamp" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearExpirationTimestamp() {
    _hasBits0 &= ~8;
  }

  /// <summary>Field number for the "executionPrice" field.</summary>
  public const int ExecutionPriceFieldNumber = 7;
  /// <summary>
  /// Doubles default to 0D. HasExecutionPrice, not the value, tells an explicit 0 apart from an
  /// unset field.
  /// </summary>
  private readonly static double ExecutionPriceDefaultValue = 0D;

  private double executionPrice_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public double ExecutionPrice {
    // Bit 16 tracks presence of ExecutionPrice.
    get { if ((_hasBits0 & 16) != 0) { return executionPrice_; } else { return ExecutionPriceDefaultValue; } }
    set {
      _hasBits0 |= 16;
      executionPrice_ = value;
    }
  }
  /// <summary>Gets whether the "executionPrice" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasExecutionPrice {
    get { return (_hasBits0 & 16) != 0; }
  }
  /// <summary>Clears the value of the "executionPrice" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearExecutionPrice() {
    _hasBits0 &= ~16;
  }

  /// <summary>Field number for the "executedVolume" field.</summary>
  public const int ExecutedVolumeFieldNumber = 8;
  private readonly static long ExecutedVolumeDefaultValue = 0L;

  private long executedVolume_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long ExecutedVolume {
    // Bit 32 tracks presence of ExecutedVolume.
    get { if ((_hasBits0 & 32) != 0) { return executedVolume_; } else { return ExecutedVolumeDefaultValue; } }
    set {
      _hasBits0 |= 32;
      executedVolume_ = value;
    }
  }
  /// <summary>Gets whether the "executedVolume" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasExecutedVolume {
    get { return (_hasBits0 & 32) != 0; }
  }
  /// <summary>Clears the value of the "executedVolume" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearExecutedVolume() {
    _hasBits0 &= ~32;
  }

  /// <summary>Field number for the "utcLastUpdateTimestamp" field.</summary>
  public const int UtcLastUpdateTimestampFieldNumber = 9;
  private readonly static long UtcLastUpdateTimestampDefaultValue = 0L;

  private long utcLastUpdateTimestamp_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long UtcLastUpdateTimestamp {
    // Bit 64 tracks presence. The value is a plain long, and no conversion happens here.
    get { if ((_hasBits0 & 64) != 0) { return utcLastUpdateTimestamp_; } else { return UtcLastUpdateTimestampDefaultValue; } }
    set {
      _hasBits0 |= 64;
      utcLastUpdateTimestamp_ = value;
    }
  }
  /// <summary>Gets whether the "utcLastUpdateTimestamp" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasUtcLastUpdateTimestamp {
    get { return (_hasBits0 & 64) != 0; }
  }
  /// <summary>Clears the value of the "utcLastUpdateTimestamp" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearUtcLastUpdateTimestamp() {
    _hasBits0 &= ~64;
  }

  /// <summary>Field number for the "baseSlippagePrice" field.</summary>
  public const int BaseSlippagePriceFieldNumber = 10;
  private readonly static double BaseSlippagePriceDefaultValue = 0D;

  private double baseSlippagePrice_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public double BaseSlippagePrice {
    // Bit 128 tracks presence of BaseSlippagePrice.
    get { if ((_hasBits0 & 128) != 0) { return baseSlippagePrice_; } else { return BaseSlippagePriceDefaultValue; } }
    set {
      _hasBits0 |= 128;
      baseSlippagePrice_ = value;
    }
  }
  /// <summary>Gets whether the "baseSlippagePrice" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasBaseSlippagePrice {
    get { return (_hasBits0 & 128) != 0; }
  }
  /// <summary>Clears the value of the "baseSlippagePrice" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearBaseSlippagePrice() {
    _hasBits0 &= ~128;
  }

  /// <summary>Field number for the "slippageInPoints" field.</summary>
  public const int SlippageInPointsFieldNumber = 11;
  private readonly static long SlippageInPointsDefaultValue = 0L;

  private long slippageInPoints_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long SlippageInPoints {
    // Bit 256 tracks presence of SlippageInPoints.
    get { if ((_hasBits0 & 256) != 0) { return slippageInPoints_; } else { return SlippageInPointsDefaultValue; } }
    set {
      _hasBits0 |= 256;
      slippageInPoints_ = value;
    }
  }
  /// <summary>Gets whether the "slippageInPoints" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasSlippageInPoints {
    get { return (_hasBits0 & 256) != 0; }
  }
  /// <summary>Clears the value of the "slippageInPoints" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearSlippageInPoints() {
    _hasBits0 &= ~256;
  }

  /// <summary>Field number for the "closingOrder" field.</summary>
  public const int ClosingOrderFieldNumber = 12;
  private readonly static bool ClosingOrderDefaultValue = false;

  private bool closingOrder_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool ClosingOrder {
    // Bit 512 tracks presence. ClosingOrder set to false with HasClosingOrder true differs from
    // unset, and only the set case is written to the wire.
    get { if ((_hasBits0 & 512) != 0) { return closingOrder_; } else { return ClosingOrderDefaultValue; } }
    set {
      _hasBits0 |= 512;
      closingOrder_ = value;
    }
  }
  /// <summary>Gets whether the "closingOrder" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasClosingOrder {
    get { return (_hasBits0 & 512) != 0; }
  }
  /// <summary>Clears the value of the "closingOrder" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearClosingOrder() {
    _hasBits0 &= ~512;
  }

  /// <summary>Field number for the "limitPrice" field.</summary>
  public const int LimitPriceFieldNumber = 13;
  private readonly static double LimitPriceDefaultValue = 0D;

  private double limitPrice_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public double LimitPrice {
    // Bit 1024 tracks presence of LimitPrice.
    get { if ((_hasBits0 & 1024) != 0) { return limitPrice_; } else { return LimitPriceDefaultValue; } }
    set {
      _hasBits0 |= 1024;
      limitPrice_ = value;
    }
  }
  /// <summary>Gets whether the "limitPrice" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasLimitPrice {
    get { return (_hasBits0 & 1024) != 0; }
  }
  /// <summary>Clears the value of the "limitPrice" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearLimitPrice() {
    _hasBits0 &= ~1024;
  }

  /// <summary>Field number for the "stopPrice" field.</summary>
  public const int StopPriceFieldNumber = 14;
  private readonly static double StopPriceDefaultValue = 0D;

  private double stopPrice_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public double StopPrice {
    // Bit 2048 tracks presence of StopPrice.
    get { if ((_hasBits0 & 2048) != 0) { return stopPrice_; } else { return StopPriceDefaultValue; } }
    set {
      _hasBits0 |= 2048;
      stopPrice_ = value;
    }
  }
  /// <summary>Gets whether the "stopPrice" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasStopPrice {
    get { return (_hasBits0 & 2048) != 0; }
  }
  /// <summary>Clears the value of the "stopPrice" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearStopPrice() {
    _hasBits0 &= ~2048;
  }

  /// <summary>Field number for the "stopLoss" field.</summary>
  public const int StopLossFieldNumber = 15;
  private readonly static double StopLossDefaultValue = 0D;

  private double stopLoss_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public double StopLoss {
    // Bit 4096 tracks presence of StopLoss.
    get { if ((_hasBits0 & 4096) != 0) { return stopLoss_; } else { return StopLossDefaultValue; } }
    set {
      _hasBits0 |= 4096;
      stopLoss_ = value;
    }
  }
  /// <summary>Gets whether the "stopLoss" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasStopLoss {
    get { return (_hasBits0 & 4096) != 0; }
  }
  /// <summary>Clears the value of the "stopLoss" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearStopLoss() {
    _hasBits0 &= ~4096;
  }

  /// <summary>Field number for the "takeProfit" field.</summary>
  public const int TakeProfitFieldNumber = 16;
  private readonly static double TakeProfitDefaultValue = 0D;

  private double takeProfit_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public double TakeProfit {
    // Bit 8192 tracks presence of TakeProfit, the first field whose wire tag needs two bytes.
    get { if ((_hasBits0 & 8192) != 0) { return takeProfit_; } else { return TakeProfitDefaultValue; } }
    set {
      _hasBits0 |= 8192;
      takeProfit_ = value;
    }
  }
  /// <summary>Gets whether the "takeProfit" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasTakeProfit {
    get { return (_hasBits0 & 8192) != 0; }
  }
  /// <summary>Clears the value of the "takeProfit" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearTakeProfit() {
    _hasBits0 &= ~8192;
  }

  /// <summary>Field number for the "clientOrderId" field.</summary>
  public const int ClientOrderIdFieldNumber = 17;
  /// <summary>
  /// The getter returns this empty string while the field is unset.
  /// </summary>
  private readonly static string ClientOrderIdDefaultValue = "";

  /// <summary>
  /// Unlike the other scalars, ClientOrderId's presence is its backing field being non-null, so it
  /// takes no bit in _hasBits0.
  /// </summary>
  private string clientOrderId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ClientOrderId {
    // Returns "" while unset, so the getter never yields null. Use HasClientOrderId to tell an
    // unset field from an empty one.
    get { return clientOrderId_ ?? ClientOrderIdDefaultValue; }
    set {
      // CheckNotNull throws ArgumentNullException for null, so null cannot be used to clear the
      // field; ClearClientOrderId does that. An empty string set here counts as present and is
      // written.
      clientOrderId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "clientOrderId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasClientOrderId {
    get { return clientOrderId_ != null; }
  }
  /// <summary>Clears the value of the "clientOrderId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearClientOrderId() {
    // Setting the field back to null is what makes HasClientOrderId false and stops it being
    // written.
    clientOrderId_ = null;
  }

  /// <summary>Field number for the "timeInForce" field.</summary>
  public const int TimeInForceFieldNumber = 18;
  /// <summary>
  /// An unset timeInForce reads as ImmediateOrCancel.
  /// </summary>
  private readonly static global::CYRINO.Ctrader.ProtoOATimeInForce TimeInForceDefaultValue = global::CYRINO.Ctrader.ProtoOATimeInForce.ImmediateOrCancel;

  private global::CYRINO.Ctrader.ProtoOATimeInForce timeInForce_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::CYRINO.Ctrader.ProtoOATimeInForce TimeInForce {
    // Bit 16384 tracks presence of TimeInForce.
    get { if ((_hasBits0 & 16384) != 0) { return timeInForce_; } else { return TimeInForceDefaultValue; } }
    set {
      _hasBits0 |= 16384;
      timeInForce_ = value;
    }
  }
  /// <summary>Gets whether the "timeInForce" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasTimeInForce {
    get { return (_hasBits0 & 16384) != 0; }
  }
  /// <summary>Clears the value of the "timeInForce" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearTimeInForce() {
    _hasBits0 &= ~16384;
  }

  /// <summary>Field number for the "positionId" field.</summary>
  public const int PositionIdFieldNumber = 19;
  private readonly static long PositionIdDefaultValue = 0L;

  private long positionId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long PositionId {
    // Bit 32768 tracks presence of PositionId, and the default is 0.
    get { if ((_hasBits0 & 32768) != 0) { return positionId_; } else { return PositionIdDefaultValue; } }
    set {
      _hasBits0 |= 32768;
      positionId_ = value;
    }
  }
  /// <summary>Gets whether the "positionId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasPositionId {
    get { return (_hasBits0 & 32768) != 0; }
  }
  /// <summary>Clears the value of the "positionId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearPositionId() {
    _hasBits0 &= ~32768;
  }

  /// <summary>Field number for the "relativeStopLoss" field.</summary>
  public const int RelativeStopLossFieldNumber = 20;
  private readonly static long RelativeStopLossDefaultValue = 0L;

  private long relativeStopLoss_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long RelativeStopLoss {
    // Bit 65536 tracks presence of RelativeStopLoss.
    get { if ((_hasBits0 & 65536) != 0) { return relativeStopLoss_; } else { return RelativeStopLossDefaultValue; } }
    set {
      _hasBits0 |= 65536;
      relativeStopLoss_ = value;
    }
  }
  /// <summary>Gets whether the "relativeStopLoss" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasRelativeStopLoss {
    get { return (_hasBits0 & 65536) != 0; }
  }
  /// <summary>Clears the value of the "relativeStopLoss" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearRelativeStopLoss() {
    _hasBits0 &= ~65536;
  }

  /// <summary>Field number for the "relativeTakeProfit" field.</summary>
  public const int RelativeTakeProfitFieldNumber = 21;
  private readonly static long RelativeTakeProfitDefaultValue = 0L;

  private long relativeTakeProfit_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long RelativeTakeProfit {
    // Bit 131072 tracks presence of RelativeTakeProfit.
    get { if ((_hasBits0 & 131072) != 0) { return relativeTakeProfit_; } else { return RelativeTakeProfitDefaultValue; } }
    set {
      _hasBits0 |= 131072;
      relativeTakeProfit_ = value;
    }
  }
  /// <summary>Gets whether the "relativeTakeProfit" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasRelativeTakeProfit {
    get { return (_hasBits0 & 131072) != 0; }
  }
  /// <summary>Clears the value of the "relativeTakeProfit" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearRelativeTakeProfit() {
    _hasBits0 &= ~131072;
  }

  /// <summary>Field number for the "isStopOut" field.</summary>
  public const int IsStopOutFieldNumber = 22;
  private readonly static bool IsStopOutDefaultValue = false;

  private bool isStopOut_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool IsStopOut {
    // Bit 262144 tracks presence of IsStopOut.
    get { if ((_hasBits0 & 262144) != 0) { return isStopOut_; } else { return IsStopOutDefaultValue; } }
    set {
      _hasBits0 |= 262144;
      isStopOut_ = value;
    }
  }
  /// <summary>Gets whether the "isStopOut" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasIsStopOut {
    get { return (_hasBits0 & 262144) != 0; }
  }
  /// <summary>Clears the value of the "isStopOut" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearIsStopOut() {
    _hasBits0 &= ~262144;
  }

  /// <summary>Field number for the "trailingStopLoss" field.</summary>
  public const int TrailingStopLossFieldNumber = 23;
  private readonly static bool TrailingStopLossDefaultValue = false;

  private bool trailingStopLoss_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool TrailingStopLoss {
    // Bit 524288 tracks presence of TrailingStopLoss.
    get { if ((_hasBits0 & 524288) != 0) { return trailingStopLoss_; } else { return TrailingStopLossDefaultValue; } }
    set {
      _hasBits0 |= 524288;
      trailingStopLoss_ = value;
    }
  }
  /// <summary>Gets whether the "trailingStopLoss" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasTrailingStopLoss {
    get { return (_hasBits0 & 524288) != 0; }
  }
  /// <summary>Clears the value of the "trailingStopLoss" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearTrailingStopLoss() {
    _hasBits0 &= ~524288;
  }

  /// <summary>Field number for the "stopTriggerMethod" field.</summary>
  public const int StopTriggerMethodFieldNumber = 24;
  /// <summary>
  /// An unset stopTriggerMethod reads as ProtoOAOrderTriggerMethod.Trade.
  /// </summary>
  private readonly static global::CYRINO.Ctrader.ProtoOAOrderTriggerMethod StopTriggerMethodDefaultValue = global::CYRINO.Ctrader.ProtoOAOrderTriggerMethod.Trade;

  private global::CYRINO.Ctrader.ProtoOAOrderTriggerMethod stopTriggerMethod_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::CYRINO.Ctrader.ProtoOAOrderTriggerMethod StopTriggerMethod {
    // Bit 1048576 is 2 to the power 20, the highest bit this message uses.
    get { if ((_hasBits0 & 1048576) != 0) { return stopTriggerMethod_; } else { return StopTriggerMethodDefaultValue; } }
    set {
      _hasBits0 |= 1048576;
      stopTriggerMethod_ = value;
    }
  }
  /// <summary>Gets whether the "stopTriggerMethod" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasStopTriggerMethod {
    get { return (_hasBits0 & 1048576) != 0; }
  }
  /// <summary>Clears the value of the "stopTriggerMethod" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearStopTriggerMethod() {
    _hasBits0 &= ~1048576;
  }

  /// <summary>Field number for the "advancedTakeProfit" field.</summary>
  public const int AdvancedTakeProfitFieldNumber = 25;
  /// <summary>
  /// The element codec is built with tag 202, which is field 25 times 8 plus wire type 2 for
  /// length-delimited data: 25*8+2 = 202. The writer, the size count and the reader all share it,
  /// so they frame each element the same way.
  /// </summary>
  private static readonly pb::FieldCodec<global::CYRINO.Ctrader.ProtoOAv1AdvancedTakeProfit> _repeated_advancedTakeProfit_codec
      = pb::FieldCodec.ForMessage(202, global::CYRINO.Ctrader.ProtoOAv1AdvancedTakeProfit.Parser);
  /// <summary>
  /// Readonly and created with the object, so the list is never null. An empty list means the field
  /// is absent.
  /// </summary>
  private readonly pbc::RepeatedField<global::CYRINO.Ctrader.ProtoOAv1AdvancedTakeProfit> advancedTakeProfit_ = new pbc::RepeatedField<global::CYRINO.Ctrader.ProtoOAv1AdvancedTakeProfit>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<global::CYRINO.Ctrader.ProtoOAv1AdvancedTakeProfit> AdvancedTakeProfit {
    // There is no setter, so the list object is never replaced. Callers add, remove or clear
    // entries through the returned list.
    get { return advancedTakeProfit_; }
  }

  /// <summary>Field number for the "breakEvenProtection" field.</summary>
  public const int BreakEvenProtectionFieldNumber = 26;
  /// <summary>
  /// Presence of BreakEvenProtection is a non-null reference, as with TradeData.
  /// </summary>
  private global::CYRINO.Ctrader.ProtoOAv1BreakEvenProtection breakEvenProtection_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::CYRINO.Ctrader.ProtoOAv1BreakEvenProtection BreakEvenProtection {
    get { return breakEvenProtection_; }
    set {
      // Stores the reference as given, so the caller and this message share the nested object.
      breakEvenProtection_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // The as cast turns an argument of any other type into null, and the typed overload answers
    // null with false.
    return Equals(other as ProtoOAOrder);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ProtoOAOrder other) {
    // A null argument is never equal to an existing message.
    if (ReferenceEquals(other, null)) {
      return false;
    }
    // Comparing an instance with itself skips the field-by-field checks.
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Values are compared through the getters, so an unset field and a field explicitly set to its
    // default compare equal here.
    if (OrderId != other.OrderId) return false;
    // object.Equals treats two null nested messages as equal and exactly one null as unequal, then
    // defers to the nested message's own Equals.
    if (!object.Equals(TradeData, other.TradeData)) return false;
    if (OrderType != other.OrderType) return false;
    if (OrderStatus != other.OrderStatus) return false;
    if (ExpirationTimestamp != other.ExpirationTimestamp) return false;
    // Doubles are compared by bit pattern, so NaN equals NaN when the bits match, while 0.0 and
    // -0.0 are unequal.
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ExecutionPrice, other.ExecutionPrice)) return false;
    if (ExecutedVolume != other.ExecutedVolume) return false;
    if (UtcLastUpdateTimestamp != other.UtcLastUpdateTimestamp) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(BaseSlippagePrice, other.BaseSlippagePrice)) return false;
    if (SlippageInPoints != other.SlippageInPoints) return false;
    if (ClosingOrder != other.ClosingOrder) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(LimitPrice, other.LimitPrice)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(StopPrice, other.StopPrice)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(StopLoss, other.StopLoss)) return false;
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(TakeProfit, other.TakeProfit)) return false;
    // An unset ClientOrderId reads as "" on both sides, so unset and empty compare equal. The ==
    // operator compares strings ordinally.
    if (ClientOrderId != other.ClientOrderId) return false;
    if (TimeInForce != other.TimeInForce) return false;
    if (PositionId != other.PositionId) return false;
    if (RelativeStopLoss != other.RelativeStopLoss) return false;
    if (RelativeTakeProfit != other.RelativeTakeProfit) return false;
    if (IsStopOut != other.IsStopOut) return false;
    if (TrailingStopLoss != other.TrailingStopLoss) return false;
    if (StopTriggerMethod != other.StopTriggerMethod) return false;
    // The lists must hold the same count of entries, with equal entries in the same order.
    if(!advancedTakeProfit_.Equals(other.advancedTakeProfit_)) return false;
    if (!object.Equals(BreakEvenProtection, other.BreakEvenProtection)) return false;
    // Unknown fields take part in equality, so two messages parsed from different extra tags
    // differ.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts from 1 and XORs in the hash of each present field only, so unset fields contribute
    // nothing. Because XOR is order-independent, the order of these lines does not change the
    // result.
    int hash = 1;
    if (HasOrderId) hash ^= OrderId.GetHashCode();
    // Nested messages count only when non-null, matching their presence rule.
    if (tradeData_ != null) hash ^= TradeData.GetHashCode();
    if (HasOrderType) hash ^= OrderType.GetHashCode();
    if (HasOrderStatus) hash ^= OrderStatus.GetHashCode();
    if (HasExpirationTimestamp) hash ^= ExpirationTimestamp.GetHashCode();
    // Doubles are hashed with the same bitwise comparer that Equals uses, so NaN values with
    // identical bits hash alike.
    if (HasExecutionPrice) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ExecutionPrice);
    if (HasExecutedVolume) hash ^= ExecutedVolume.GetHashCode();
    if (HasUtcLastUpdateTimestamp) hash ^= UtcLastUpdateTimestamp.GetHashCode();
    if (HasBaseSlippagePrice) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(BaseSlippagePrice);
    if (HasSlippageInPoints) hash ^= SlippageInPoints.GetHashCode();
    if (HasClosingOrder) hash ^= ClosingOrder.GetHashCode();
    if (HasLimitPrice) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(LimitPrice);
    if (HasStopPrice) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(StopPrice);
    if (HasStopLoss) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(StopLoss);
    if (HasTakeProfit) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(TakeProfit);
    // HasClientOrderId guarantees a non-null string here.
    if (HasClientOrderId) hash ^= ClientOrderId.GetHashCode();
    if (HasTimeInForce) hash ^= TimeInForce.GetHashCode();
    if (HasPositionId) hash ^= PositionId.GetHashCode();
    if (HasRelativeStopLoss) hash ^= RelativeStopLoss.GetHashCode();
    if (HasRelativeTakeProfit) hash ^= RelativeTakeProfit.GetHashCode();
    if (HasIsStopOut) hash ^= IsStopOut.GetHashCode();
    if (HasTrailingStopLoss) hash ^= TrailingStopLoss.GetHashCode();
    if (HasStopTriggerMethod) hash ^= StopTriggerMethod.GetHashCode();
    // The list is hashed whether it is empty or not.
    hash ^= advancedTakeProfit_.GetHashCode();
    if (breakEvenProtection_ != null) hash ^= BreakEvenProtection.GetHashCode();
    // Unknown fields are hashed only when some have been collected.
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Renders the message as JSON for diagnostics. This is also what the debugger display shows.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Hands the message to the library's raw writer, which calls InternalWriteTo with a write
    // context over the stream.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Writes each present field in ascending field-number order as a tag and then its value. A tag
    // is the field number times 8 plus the wire type, so OrderId as field 1 with varint type 0
    // gives tag 8.
    if (HasOrderId) {
      output.WriteRawTag(8);
      output.WriteInt64(OrderId);
    }
    if (tradeData_ != null) {
      // 18 = field 2 * 8 + wire type 2. WriteMessage puts the nested message's byte length before
      // its bytes.
      output.WriteRawTag(18);
      output.WriteMessage(TradeData);
    }
    if (HasOrderType) {
      output.WriteRawTag(24);
      // Enums are written as their integer value, as a varint after tag 24 = 3*8.
      output.WriteEnum((int) OrderType);
    }
    if (HasOrderStatus) {
      output.WriteRawTag(32);
      output.WriteEnum((int) OrderStatus);
    }
    if (HasExpirationTimestamp) {
      // 48 = field 6 * 8 + wire type 0.
      output.WriteRawTag(48);
      output.WriteInt64(ExpirationTimestamp);
    }
    if (HasExecutionPrice) {
      // 57 = field 7 * 8 + wire type 1, the wire type for a fixed eight-byte double.
      output.WriteRawTag(57);
      output.WriteDouble(ExecutionPrice);
    }
    if (HasExecutedVolume) {
      output.WriteRawTag(64);
      output.WriteInt64(ExecutedVolume);
    }
    if (HasUtcLastUpdateTimestamp) {
      output.WriteRawTag(72);
      output.WriteInt64(UtcLastUpdateTimestamp);
    }
    if (HasBaseSlippagePrice) {
      output.WriteRawTag(81);
      output.WriteDouble(BaseSlippagePrice);
    }
    if (HasSlippageInPoints) {
      output.WriteRawTag(88);
      output.WriteInt64(SlippageInPoints);
    }
    if (HasClosingOrder) {
      // Tag 96 = 12*8, followed by one byte for the bool.
      output.WriteRawTag(96);
      output.WriteBool(ClosingOrder);
    }
    if (HasLimitPrice) {
      output.WriteRawTag(105);
      output.WriteDouble(LimitPrice);
    }
    if (HasStopPrice) {
      output.WriteRawTag(113);
      output.WriteDouble(StopPrice);
    }
    if (HasStopLoss) {
      // 121 = field 15 * 8 + 1, the largest tag here that still fits in one varint byte.
      output.WriteRawTag(121);
      output.WriteDouble(StopLoss);
    }
    if (HasTakeProfit) {
      // Tags of 128 and above need two varint bytes. Field 16 as a double gives 16*8+1 = 129,
      // encoded as low seven bits 1 with the continuation bit set (129) and then 1.
      output.WriteRawTag(129, 1);
      output.WriteDouble(TakeProfit);
    }
    if (HasClientOrderId) {
      // 138 = field 17 * 8 + wire type 2. WriteString writes the UTF-8 byte length and then the
      // bytes.
      output.WriteRawTag(138, 1);
      output.WriteString(ClientOrderId);
    }
    if (HasTimeInForce) {
      output.WriteRawTag(144, 1);
      output.WriteEnum((int) TimeInForce);
    }
    if (HasPositionId) {
      output.WriteRawTag(152, 1);
      output.WriteInt64(PositionId);
    }
    if (HasRelativeStopLoss) {
      output.WriteRawTag(160, 1);
      output.WriteInt64(RelativeStopLoss);
    }
    if (HasRelativeTakeProfit) {
      output.WriteRawTag(168, 1);
      output.WriteInt64(RelativeTakeProfit);
    }
    if (HasIsStopOut) {
      output.WriteRawTag(176, 1);
      output.WriteBool(IsStopOut);
    }
    if (HasTrailingStopLoss) {
      output.WriteRawTag(184, 1);
      output.WriteBool(TrailingStopLoss);
    }
    if (HasStopTriggerMethod) {
      output.WriteRawTag(192, 1);
      output.WriteEnum((int) StopTriggerMethod);
    }
    // Writes every list element, each preceded by tag 202 from the shared codec. An empty list
    // writes nothing.
    advancedTakeProfit_.WriteTo(ref output, _repeated_advancedTakeProfit_codec);
    if (breakEvenProtection_ != null) {
      // 210 = field 26 * 8 + 2. As a varint, 210 mod 128 = 82 plus the continuation bit 128 gives
      // the first byte 210, and 210 / 128 = 1 gives the second.
      output.WriteRawTag(210, 1);
      output.WriteMessage(BreakEvenProtection);
    }
    if (_unknownFields != null) {
      // Unknown fields are written after all known fields, so re-serialising a parsed message
      // keeps them.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Must count exactly the bytes InternalWriteTo emits, field by field under the same presence
    // tests. If a field were added to one and not the other, length prefixes written from this
    // count would not match the bytes that follow.
    int size = 0;
    if (HasOrderId) {
      // One byte for tag 8 plus the varint length of the value. A negative long always takes ten
      // bytes as a varint.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(OrderId);
    }
    if (tradeData_ != null) {
      // One tag byte plus ComputeMessageSize, which covers both the length prefix and the nested
      // message's own size.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TradeData);
    }
    if (HasOrderType) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) OrderType);
    }
    if (HasOrderStatus) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) OrderStatus);
    }
    if (HasExpirationTimestamp) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(ExpirationTimestamp);
    }
    if (HasExecutionPrice) {
      // One tag byte (57) plus a fixed eight bytes for any double value, zero included.
      size += 1 + 8;
    }
    if (HasExecutedVolume) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(ExecutedVolume);
    }
    if (HasUtcLastUpdateTimestamp) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(UtcLastUpdateTimestamp);
    }
    if (HasBaseSlippagePrice) {
      size += 1 + 8;
    }
    if (HasSlippageInPoints) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SlippageInPoints);
    }
    if (HasClosingOrder) {
      // Tag byte 96 plus one byte for the bool value.
      size += 1 + 1;
    }
    if (HasLimitPrice) {
      size += 1 + 8;
    }
    if (HasStopPrice) {
      size += 1 + 8;
    }
    if (HasStopLoss) {
      size += 1 + 8;
    }
    if (HasTakeProfit) {
      // Needs two tag bytes from field 16 on, because 129 no longer fits in one varint byte. The
      // double still takes a fixed eight bytes.
      size += 2 + 8;
    }
    if (HasClientOrderId) {
      // ComputeStringSize counts the length prefix plus the UTF-8 byte count, which can exceed the
      // character count for non-ASCII text.
      size += 2 + pb::CodedOutputStream.ComputeStringSize(ClientOrderId);
    }
    if (HasTimeInForce) {
      size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) TimeInForce);
    }
    if (HasPositionId) {
      size += 2 + pb::CodedOutputStream.ComputeInt64Size(PositionId);
    }
    if (HasRelativeStopLoss) {
      size += 2 + pb::CodedOutputStream.ComputeInt64Size(RelativeStopLoss);
    }
    if (HasRelativeTakeProfit) {
      size += 2 + pb::CodedOutputStream.ComputeInt64Size(RelativeTakeProfit);
    }
    if (HasIsStopOut) {
      // Two tag bytes (176, 1) plus one byte for the bool.
      size += 2 + 1;
    }
    if (HasTrailingStopLoss) {
      size += 2 + 1;
    }
    if (HasStopTriggerMethod) {
      size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) StopTriggerMethod);
    }
    // The codec counts each element's tag, length prefix and body, so an empty list adds 0.
    size += advancedTakeProfit_.CalculateSize(_repeated_advancedTakeProfit_codec);
    if (breakEvenProtection_ != null) {
      // Two tag bytes for 210 plus the prefixed size of the nested message.
      size += 2 + pb::CodedOutputStream.ComputeMessageSize(BreakEvenProtection);
    }
    if (_unknownFields != null) {
      // Unknown fields add their stored size only when present.
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ProtoOAOrder other) {
    // A null source is ignored, and this message is left unchanged.
    if (other == null) {
      return;
    }
    if (other.HasOrderId) {
      // Only fields set in other overwrite values here. If this message has OrderId 7 and other
      // leaves it unset, OrderId stays 7; if other set it to 0, it becomes 0 and is marked
      // present.
      OrderId = other.OrderId;
    }
    if (other.tradeData_ != null) {
      // The nested message is merged field by field into the existing instance, or into a new one,
      // rather than replaced, so fields set only on this side survive.
      if (tradeData_ == null) {
        TradeData = new global::CYRINO.Ctrader.ProtoOATradeData();
      }
      TradeData.MergeFrom(other.TradeData);
    }
    if (other.HasOrderType) {
      OrderType = other.OrderType;
    }
    if (other.HasOrderStatus) {
      OrderStatus = other.OrderStatus;
    }
    if (other.HasExpirationTimestamp) {
      ExpirationTimestamp = other.ExpirationTimestamp;
    }
    if (other.HasExecutionPrice) {
      ExecutionPrice = other.ExecutionPrice;
    }
    if (other.HasExecutedVolume) {
      ExecutedVolume = other.ExecutedVolume;
    }
    if (other.HasUtcLastUpdateTimestamp) {
      UtcLastUpdateTimestamp = other.UtcLastUpdateTimestamp;
    }
    if (other.HasBaseSlippagePrice) {
      BaseSlippagePrice = other.BaseSlippagePrice;
    }
    if (other.HasSlippageInPoints) {
      SlippageInPoints = other.SlippageInPoints;
    }
    if (other.HasClosingOrder) {
      ClosingOrder = other.ClosingOrder;
    }
    if (other.HasLimitPrice) {
      LimitPrice = other.LimitPrice;
    }
    if (other.HasStopPrice) {
      StopPrice = other.StopPrice;
    }
    if (other.HasStopLoss) {
      StopLoss = other.StopLoss;
    }
    if (other.HasTakeProfit) {
      TakeProfit = other.TakeProfit;
    }
    if (other.HasClientOrderId) {
      // Copied only when present in other, so an unset source never blanks out a string set here.
      ClientOrderId = other.ClientOrderId;
    }
    if (other.HasTimeInForce) {
      TimeInForce = other.TimeInForce;
    }
    if (other.HasPositionId) {
      PositionId = other.PositionId;
    }
    if (other.HasRelativeStopLoss) {
      RelativeStopLoss = other.RelativeStopLoss;
    }
    if (other.HasRelativeTakeProfit) {
      RelativeTakeProfit = other.RelativeTakeProfit;
    }
    if (other.HasIsStopOut) {
      IsStopOut = other.IsStopOut;
    }
    if (other.HasTrailingStopLoss) {
      TrailingStopLoss = other.TrailingStopLoss;
    }
    if (other.HasStopTriggerMethod) {
      StopTriggerMethod = other.StopTriggerMethod;
    }
    // Entries from other are appended after this message's own entries and never replace them, so
    // merging the same source twice doubles them.
    advancedTakeProfit_.Add(other.advancedTakeProfit_);
    if (other.breakEvenProtection_ != null) {
      if (breakEvenProtection_ == null) {
        // A new instance is created only when this side has none, then merged into like TradeData.
        BreakEvenProtection = new global::CYRINO.Ctrader.ProtoOAv1BreakEvenProtection();
      }
      BreakEvenProtection.MergeFrom(other.BreakEvenProtection);
    }
    // Carries over other's unknown fields as well, creating the set here if it was null.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Parses by way of InternalMergeFrom. Existing values are merged into, not reset first, so
    // parse into a fresh instance to get only the input's contents.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      // The wire type sits in the low three bits of the tag, and 4 marks the end of a group, so
      // parsing of this message stops there.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Tags with no case are kept whole in _unknownFields, including field 5 and any known
            // field arriving with a different wire type. Writing the message out again therefore
            // keeps them.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
          // Assigns through the setter so bit 1 turns on. If tag 8 appears again, the later value
          // replaces the earlier one.
          OrderId = input.ReadInt64();
          break;
        }
          case 18: {
          // A repeated tag 18 merges into the same TradeData instead of replacing it.
          if (tradeData_ == null) {
            TradeData = new global::CYRINO.Ctrader.ProtoOATradeData();
          }
          input.ReadMessage(TradeData);
          break;
        }
          case 24: {
          // The cast keeps whatever integer was read, even one that has no named ProtoOAOrderType
          // member.
          OrderType = (global::CYRINO.Ctrader.ProtoOAOrderType) input.ReadEnum();
          break;
        }
          case 32: {
          OrderStatus = (global::CYRINO.Ctrader.ProtoOAOrderStatus) input.ReadEnum();
          break;
        }
          case 48: {
          ExpirationTimestamp = input.ReadInt64();
          break;
        }
          case 57: {
          // Wire type 1 means exactly eight bytes are read for the double.
          ExecutionPrice = input.ReadDouble();
          break;
        }
          case 64: {
          ExecutedVolume = input.ReadInt64();
          break;
        }
          case 72: {
          UtcLastUpdateTimestamp = input.ReadInt64();
          break;
        }
          case 81: {
          BaseSlippagePrice = input.ReadDouble();
          break;
        }
          case 88: {
          SlippageInPoints = input.ReadInt64();
          break;
        }
          case 96: {
          ClosingOrder = input.ReadBool();
          break;
        }
          case 105: {
          LimitPrice = input.ReadDouble();
          break;
        }
          case 113: {
          StopPrice = input.ReadDouble();
          break;
        }
          case 121: {
          StopLoss = input.ReadDouble();
          break;
        }
          case 129: {
          // ReadTag turns the two bytes 129, 1 back into the single value 129, so the case matches
          // the decoded number, not the first byte.
          TakeProfit = input.ReadDouble();
          break;
        }
          case 138: {
          // ReadString decodes the length-prefixed UTF-8 bytes, and the setter marks the field
          // present even when the string is empty.
          ClientOrderId = input.ReadString();
          break;
        }
          case 144: {
          TimeInForce = (global::CYRINO.Ctrader.ProtoOATimeInForce) input.ReadEnum();
          break;
        }
          case 152: {
          PositionId = input.ReadInt64();
          break;
        }
          case 160: {
          RelativeStopLoss = input.ReadInt64();
          break;
        }
          case 168: {
          RelativeTakeProfit = input.ReadInt64();
          break;
        }
          case 176: {
          IsStopOut = input.ReadBool();
          break;
        }
          case 184: {
          TrailingStopLoss = input.ReadBool();
          break;
        }
          case 192: {
          StopTriggerMethod = (global::CYRINO.Ctrader.ProtoOAOrderTriggerMethod) input.ReadEnum();
          break;
        }
          case 202: {
          // Reads this element and, while the next tag is also 202, each following one, appending
          // all of them to the list.
          advancedTakeProfit_.AddEntriesFrom(ref input, _repeated_advancedTakeProfit_codec);
          break;
        }
          case 210: {
          // As with TradeData, a repeated tag 210 merges into the existing nested message.
          if (breakEvenProtection_ == null) {
            BreakEvenProtection = new global::CYRINO.Ctrader.ProtoOAv1BreakEvenProtection();
          }
          input.ReadMessage(BreakEvenProtection);
          break;
        }
      }
    }
  }
}

#endregion


#endregion Designer generated code
