/*
 * Holds the fields of an amend-order request and converts them to and from the protobuf wire
 * format. Each scalar field has a backing value and one bit in _hasBits0 that records whether it
 * was set. Getters fall back to a per-field default when the bit is clear, and only set fields are
 * sized, written, hashed and taken as merge sources. The repeated advancedTakeProfit list tracks
 * presence by its contents, and the nested breakEvenProtection message tracks it by being
 * non-null. Parsing enters through Parser or MergeFrom(CodedInputStream) and ends in
 * InternalMergeFrom. Writing goes from WriteTo to InternalWriteTo, and CalculateSize gives the
 * byte count of that same output.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
using scb = global::System.CodeDom.Compiler;
namespace CYRINO.Ctrader.Api.Protocol {
  #region Messages

  /// <summary>
  ///  AmendOrder request
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  internal sealed partial class ProtoOAAmendOrderReq : pb::IMessage<ProtoOAAmendOrderReq>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory builds an empty instance; parsing then fills that instance
    /// through the MergeFrom path.
    /// </summary>
    private static readonly pb::MessageParser<ProtoOAAmendOrderReq> _parser = new pb::MessageParser<ProtoOAAmendOrderReq>(() => new ProtoOAAmendOrderReq());
    /// <summary>
    /// Holds fields read from the wire whose tag matches no case in InternalMergeFrom, so they can
    /// be written back out rather than lost. It stays null until the first such field arrives,
    /// which is why every use checks for null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits, one per scalar field: field number n uses bit 1 &lt;&lt; (n - 1). For
    /// example, payloadType (field 1) is bit 1 and stopTriggerMethod (field 15) is 1 &lt;&lt; 14 =
    /// 16384. Fields 16 and 17 have no bit.
    /// </summary>
    private int _hasBits0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOAAmendOrderReq> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Reflection data comes from the shared file descriptor, looked up by this message's
      // position in its list of message types.
      get { return global::CYRINO.Ctrader.Api.Protocol.OpenApiMessagesReflection.Descriptor.MessageTypes[12]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public ProtoOAAmendOrderReq() {
      // Lets another part of the partial class hook into every construction, including the copy
      // constructor, which chains here through this(). If nothing implements it, the call does
      // nothing.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public ProtoOAAmendOrderReq(ProtoOAAmendOrderReq other) : this() {
      // Copies the presence bits along with the backing values, so the copy reports the same HasX
      // results and its getters return the same values as the source.
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      orderId_ = other.orderId_;
      volume_ = other.volume_;
      limitPrice_ = other.limitPrice_;
      stopPrice_ = other.stopPrice_;
      expirationTimestamp_ = other.expirationTimestamp_;
      stopLoss_ = other.stopLoss_;
      takeProfit_ = other.takeProfit_;
      slippageInPoints_ = other.slippageInPoints_;
      relativeStopLoss_ = other.relativeStopLoss_;
      relativeTakeProfit_ = other.relativeTakeProfit_;
      guaranteedStopLoss_ = other.guaranteedStopLoss_;
      trailingStopLoss_ = other.trailingStopLoss_;
      stopTriggerMethod_ = other.stopTriggerMethod_;
      // The list is cloned rather than shared, so adding to or removing from the copy's list
      // leaves the source's list unchanged. A null breakEvenProtection stays null in the copy.
      advancedTakeProfit_ = other.advancedTakeProfit_.Clone();
      breakEvenProtection_ = other.breakEvenProtection_ != null ? other.breakEvenProtection_.Clone() : null;
      // Unknown fields are cloned as well, so re-serializing the copy writes the same unrecognised
      // data as the source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public ProtoOAAmendOrderReq Clone() {
      // Builds a new instance through the copy constructor above; later edits to either object's
      // scalars or list do not show in the other.
      return new ProtoOAAmendOrderReq(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;
    /// <summary>
    /// Returned by PayloadType while bit 1 is clear, so a fresh instance already reports the
    /// amend-order request type without a setter call. That value is still not written to the wire
    /// until it is set explicitly.
    /// </summary>
    private readonly static ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaAmendOrderReq;

    private ProtoOAPayloadType payloadType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType {
      // The backing field is read only when bit 1 is set; otherwise the default is returned,
      // whatever payloadType_ holds after a Clear.
      get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
      set {
        // Any assignment sets the bit, even one equal to the default. So PayloadType =
        // ProtoOaAmendOrderReq makes HasPayloadType true, and InternalWriteTo then emits it.
        _hasBits0 |= 1;
        payloadType_ = value;
      }
    }
    /// <summary>Gets whether the "payloadType" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasPayloadType {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "payloadType" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearPayloadType() {
      // Only drops the presence bit. payloadType_ keeps its old value, but the getter no longer
      // returns it, and the field is skipped when writing, sizing, hashing and acting as a merge
      // source.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "ctidTraderAccountId" field.</summary>
    public const int CtidTraderAccountIdFieldNumber = 2;
    private readonly static long CtidTraderAccountIdDefaultValue = 0L;

    private long ctidTraderAccountId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
      // Bit 2 marks field 2. While it is clear, the account id reads as 0L and is left out of the
      // output.
      get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
      set {
        _hasBits0 |= 2;
        ctidTraderAccountId_ = value;
      }
    }
    /// <summary>Gets whether the "ctidTraderAccountId" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "ctidTraderAccountId" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "orderId" field.</summary>
    public const int OrderIdFieldNumber = 3;
    private readonly static long OrderIdDefaultValue = 0L;

    private long orderId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public long OrderId {
      // Bit 4 marks field 3. An unset order id reads as 0, which only HasOrderId can tell apart
      // from an explicit 0.
      get { if ((_hasBits0 & 4) != 0) { return orderId_; } else { return OrderIdDefaultValue; } }
      set {
        _hasBits0 |= 4;
        orderId_ = value;
      }
    }
    /// <summary>Gets whether the "orderId" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasOrderId {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "orderId" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearOrderId() {
      _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "volume" field.</summary>
    public const int VolumeFieldNumber = 4;
    private readonly static long VolumeDefaultValue = 0L;

    private long volume_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public long Volume {
      get { if ((_hasBits0 & 8) != 0) { return volume_; } else { return VolumeDefaultValue; } }
      set {
        // Setting Volume = 0 still sets bit 8, so a zero volume is written as tag 32 followed by a
        // single zero varint byte, not omitted.
        _hasBits0 |= 8;
        volume_ = value;
      }
    }
    /// <summary>Gets whether the "volume" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasVolume {
      get { return (_hasBits0 & 8) != 0; }
    }
    /// <summary>Clears the value of the "volume" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearVolume() {
      _hasBits0 &= ~8;
    }

    /// <summary>Field number for the "limitPrice" field.</summary>
    public const int LimitPriceFieldNumber = 5;
    private readonly static double LimitPriceDefaultValue = 0D;

    private double limitPrice_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public double LimitPrice {
      // Bit 16 marks field 5. An unset limit price reads as 0D, the same value a caller gets after
      // explicitly setting 0.
      get { if ((_hasBits0 & 16) != 0) { return limitPrice_; } else { return LimitPriceDefaultValue; } }
      set {
        _hasBits0 |= 16;
        limitPrice_ = value;
      }
    }
    /// <summary>Gets whether the "limitPrice" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasLimitPrice {
      get { return (_hasBits0 & 16) != 0; }
    }
    /// <summary>Clears the value of the "limitPrice" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearLimitPrice() {
      _hasBits0 &= ~16;
    }

    /// <summary>Field number for the "stopPrice" field.</summary>
    public const int StopPriceFieldNumber = 6;
    private readonly static double StopPriceDefaultValue = 0D;

    private double stopPrice_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public double StopPrice {
      // Bit 32 marks field 6 and follows the same set, read and clear rules as the other scalar
      // fields.
      get { if ((_hasBits0 & 32) != 0) { return stopPrice_; } else { return StopPriceDefaultValue; } }
      set {
        _hasBits0 |= 32;
        stopPrice_ = value;
      }
    }
    /// <summary>Gets whether the "stopPrice" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasStopPrice {
      get { return (_hasBits0 & 32) != 0; }
    }
    /// <summary>Clears the value of the "stopPrice" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearStopPrice() {
      _hasBits0 &= ~32;
    }

    /// <summary>Field number for the "expirationTimestamp" field.</summary>
    public const int ExpirationTimestampFieldNumber = 7;
    private readonly static long ExpirationTimestampDefaultValue = 0L;

    private long expirationTimestamp_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public long ExpirationTimestamp {
      // Bit 64 marks field 7. The value is kept as a plain long; nothing here interprets its unit
      // or range.
      get { if ((_hasBits0 & 64) != 0) { return expirationTimestamp_; } else { return ExpirationTimestampDefaultValue; } }
      set {
        _hasBits0 |= 64;
        expirationTimestamp_ = value;
      }
    }
    /// <summary>Gets whether the "expirationTimestamp" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasExpirationTimestamp {
      get { return (_hasBits0 & 64) != 0; }
    }
    /// <summary>Clears the value of the "expirationTimestamp" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearExpirationTimestamp() {
      _hasBits0 &= ~64;
    }

    /// <summary>Field number for the "stopLoss" field.</summary>
    public const int StopLossFieldNumber = 8;
    private readonly static double StopLossDefaultValue = 0D;

    private double stopLoss_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public double StopLoss {
      // Bit 128 marks field 8. A set stop loss is always written as a fixed 8-byte double,
      // whatever its value.
      get { if ((_hasBits0 & 128) != 0) { return stopLoss_; } else { return StopLossDefaultValue; } }
      set {
        _hasBits0 |= 128;
        stopLoss_ = value;
      }
    }
    /// <summary>Gets whether the "stopLoss" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasStopLoss {
      get { return (_hasBits0 & 128) != 0; }
    }
    /// <summary>Clears the value of the "stopLoss" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearStopLoss() {
      _hasBits0 &= ~128;
    }

    /// <summary>Field number for the "takeProfit" field.</summary>
    public const int TakeProfitFieldNumber = 9;
    private readonly static double TakeProfitDefaultValue = 0D;

    private double takeProfit_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public double TakeProfit {
      // Bit 256 marks field 9, with the same presence rules as StopLoss.
      get { if ((_hasBits0 & 256) != 0) { return takeProfit_; } else { return TakeProfitDefaultValue; } }
      set {
        _hasBits0 |= 256;
        takeProfit_ = value;
      }
    }
    /// <summary>Gets whether the "takeProfit" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasTakeProfit {
      get { return (_hasBits0 & 256) != 0; }
    }
    /// <summary>Clears the value of the "takeProfit" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearTakeProfit() {
      _hasBits0 &= ~256;
    }

    /// <summary>Field number for the "slippageInPoints" field.</summary>
    public const int SlippageInPointsFieldNumber = 10;
    private readonly static int SlippageInPointsDefaultValue = 0;

    private int slippageInPoints_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public int SlippageInPoints {
      // Bit 512 marks field 10, the only 32-bit integer among the scalar fields here. It is read
      // and written as a varint int32.
      get { if ((_hasBits0 & 512) != 0) { return slippageInPoints_; } else { return SlippageInPointsDefaultValue; } }
      set {
        _hasBits0 |= 512;
        slippageInPoints_ = value;
      }
    }
    /// <summary>Gets whether the "slippageInPoints" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasSlippageInPoints {
      get { return (_hasBits0 & 512) != 0; }
    }
    /// <summary>Clears the value of the "slippageInPoints" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearSlippageInPoints() {
      _hasBits0 &= ~512;
    }

    /// <summary>Field number for the "relativeStopLoss" field.</summary>
    public const int RelativeStopLossFieldNumber = 11;
    private readonly static long RelativeStopLossDefaultValue = 0L;

    private long relativeStopLoss_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public long RelativeStopLoss {
      // Bit 1024 marks field 11, a long kept separately from the absolute StopLoss double. Each
      // has its own presence bit, so either one, both or neither can be sent.
      get { if ((_hasBits0 & 1024) != 0) { return relativeStopLoss_; } else { return RelativeStopLossDefaultValue; } }
      set {
        _hasBits0 |= 1024;
        relativeStopLoss_ = value;
      }
    }
    /// <summary>Gets whether the "relativeStopLoss" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasRelativeStopLoss {
      get { return (_hasBits0 & 1024) != 0; }
    }
    /// <summary>Clears the value of the "relativeStopLoss" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearRelativeStopLoss() {
      _hasBits0 &= ~1024;
    }

    /// <summary>Field number for the "relativeTakeProfit" field.</summary>
    public const int RelativeTakeProfitFieldNumber = 12;
    private readonly static long RelativeTakeProfitDefaultValue = 0L;

    private long relativeTakeProfit_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public long RelativeTakeProfit {
      // Bit 2048 marks field 12, with the same rules as RelativeStopLoss.
      get { if ((_hasBits0 & 2048) != 0) { return relativeTakeProfit_; } else { return RelativeTakeProfitDefaultValue; } }
      set {
        _hasBits0 |= 2048;
        relativeTakeProfit_ = value;
      }
    }
    /// <summary>Gets whether the "relativeTakeProfit" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasRelativeTakeProfit {
      get { return (_hasBits0 & 2048) != 0; }
    }
    /// <summary>Clears the value of the "relativeTakeProfit" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearRelativeTakeProfit() {
      _hasBits0 &= ~2048;
    }

    /// <summary>Field number for the "guaranteedStopLoss" field.</summary>
    public const int GuaranteedStopLossFieldNumber = 13;
    private readonly static bool GuaranteedStopLossDefaultValue = false;

    private bool guaranteedStopLoss_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool GuaranteedStopLoss {
      // Bit 4096 marks field 13. Setting false still sets the bit, so an explicit false is sent as
      // a one-byte value, while an unset flag sends nothing.
      get { if ((_hasBits0 & 4096) != 0) { return guaranteedStopLoss_; } else { return GuaranteedStopLossDefaultValue; } }
      set {
        _hasBits0 |= 4096;
        guaranteedStopLoss_ = value;
      }
    }
    /// <summary>Gets whether the "guaranteedStopLoss" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasGuaranteedStopLoss {
      get { return (_hasBits0 & 4096) != 0; }
    }
    /// <summary>Clears the value of the "guaranteedStopLoss" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearGuaranteedStopLoss() {
      _hasBits0 &= ~4096;
    }

    /// <summary>Field number for the "trailingStopLoss" field.</summary>
    public const int TrailingStopLossFieldNumber = 14;
    private readonly static bool TrailingStopLossDefaultValue = false;

    private bool trailingStopLoss_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool TrailingStopLoss {
      // Bit 8192 marks field 14, with the same explicit-false behaviour as GuaranteedStopLoss.
      get { if ((_hasBits0 & 8192) != 0) { return trailingStopLoss_; } else { return TrailingStopLossDefaultValue; } }
      set {
        _hasBits0 |= 8192;
        trailingStopLoss_ = value;
      }
    }
    /// <summary>Gets whether the "trailingStopLoss" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasTrailingStopLoss {
      get { return (_hasBits0 & 8192) != 0; }
    }
    /// <summary>Clears the value of the "trailingStopLoss" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearTrailingStopLoss() {
      _hasBits0 &= ~8192;
    }

    /// <summary>Field number for the "stopTriggerMethod" field.</summary>
    public const int StopTriggerMethodFieldNumber = 15;
    /// <summary>
    /// Returned by StopTriggerMethod while bit 16384 is clear, so an unset trigger method reads as
    /// Trade but is not written.
    /// </summary>
    private readonly static ProtoOAOrderTriggerMethod StopTriggerMethodDefaultValue = ProtoOAOrderTriggerMethod.Trade;

    private ProtoOAOrderTriggerMethod stopTriggerMethod_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public ProtoOAOrderTriggerMethod StopTriggerMethod {
      // Bit 16384 marks field 15, the highest field that still has a presence bit and a one-byte
      // tag.
      get { if ((_hasBits0 & 16384) != 0) { return stopTriggerMethod_; } else { return StopTriggerMethodDefaultValue; } }
      set {
        _hasBits0 |= 16384;
        stopTriggerMethod_ = value;
      }
    }
    /// <summary>Gets whether the "stopTriggerMethod" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool HasStopTriggerMethod {
      get { return (_hasBits0 & 16384) != 0; }
    }
    /// <summary>Clears the value of the "stopTriggerMethod" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void ClearStopTriggerMethod() {
      _hasBits0 &= ~16384;
    }

    /// <summary>Field number for the "advancedTakeProfit" field.</summary>
    public const int AdvancedTakeProfitFieldNumber = 16;
    /// <summary>
    /// Codec for the repeated message field. Tag 130 is (16 &lt;&lt; 3) | 2, meaning field 16 with
    /// wire type 2 (length-delimited), and each element is parsed with the element type's parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1AdvancedTakeProfit> _repeated_advancedTakeProfit_codec
        = pb::FieldCodec.ForMessage(130, global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1AdvancedTakeProfit.Parser);
    /// <summary>
    /// Readonly and created up front, so it is never null. Field 16 counts as present exactly when
    /// the list has elements; it has no presence bit.
    /// </summary>
    private readonly pbc::RepeatedField<global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1AdvancedTakeProfit> advancedTakeProfit_ = new pbc::RepeatedField<global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1AdvancedTakeProfit>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1AdvancedTakeProfit> AdvancedTakeProfit {
      // Exposes only a getter: callers change the contents in place, and the list instance itself
      // cannot be swapped out.
      get { return advancedTakeProfit_; }
    }

    /// <summary>Field number for the "breakEvenProtection" field.</summary>
    public const int BreakEvenProtectionFieldNumber = 17;
    /// <summary>
    /// Nested message whose presence is just being non-null. It has no bit in _hasBits0.
    /// </summary>
    private global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1BreakEvenProtection breakEvenProtection_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1BreakEvenProtection BreakEvenProtection {
      get { return breakEvenProtection_; }
      set {
        // Assigning null removes the field from hashing, sizing and output, because each of those
        // checks breakEvenProtection_ for null.
        breakEvenProtection_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast gives null for a different type or for null, and the typed overload returns
      // false for null.
      return Equals(other as ProtoOAAmendOrderReq);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAAmendOrderReq other) {
      // A null argument is never equal; comparing an instance with itself short-circuits to true
      // without checking any field.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares through the getters, so each scalar compares its effective value, with the
      // default standing in when the field is unset.
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      if (OrderId != other.OrderId) return false;
      if (Volume != other.Volume) return false;
      // Doubles compare by their bits: NaN equals a NaN with the same bit pattern, while 0.0 and
      // -0.0 compare unequal.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(LimitPrice, other.LimitPrice)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(StopPrice, other.StopPrice)) return false;
      if (ExpirationTimestamp != other.ExpirationTimestamp) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(StopLoss, other.StopLoss)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(TakeProfit, other.TakeProfit)) return false;
      if (SlippageInPoints != other.SlippageInPoints) return false;
      if (RelativeStopLoss != other.RelativeStopLoss) return false;
      if (RelativeTakeProfit != other.RelativeTakeProfit) return false;
      if (GuaranteedStopLoss != other.GuaranteedStopLoss) return false;
      if (TrailingStopLoss != other.TrailingStopLoss) return false;
      if (StopTriggerMethod != other.StopTriggerMethod) return false;
      // Lists compare element by element in order, so the same elements in another order are not
      // equal.
      if(!advancedTakeProfit_.Equals(other.advancedTakeProfit_)) return false;
      // object.Equals treats two nulls as equal and one null as unequal before calling the nested
      // message's Equals.
      if (!object.Equals(BreakEvenProtection, other.BreakEvenProtection)) return false;
      // Unknown fields take part too; two messages that differ only in unrecognised wire data are
      // not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts from 1 and XORs in the hash of each set field, so the order in which fields are
      // combined does not change the result.
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
      if (HasOrderId) hash ^= OrderId.GetHashCode();
      if (HasVolume) hash ^= Volume.GetHashCode();
      if (HasLimitPrice) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(LimitPrice);
      if (HasStopPrice) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(StopPrice);
      if (HasExpirationTimestamp) hash ^= ExpirationTimestamp.GetHashCode();
      if (HasStopLoss) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(StopLoss);
      if (HasTakeProfit) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(TakeProfit);
      if (HasSlippageInPoints) hash ^= SlippageInPoints.GetHashCode();
      if (HasRelativeStopLoss) hash ^= RelativeStopLoss.GetHashCode();
      if (HasRelativeTakeProfit) hash ^= RelativeTakeProfit.GetHashCode();
      if (HasGuaranteedStopLoss) hash ^= GuaranteedStopLoss.GetHashCode();
      if (HasTrailingStopLoss) hash ^= TrailingStopLoss.GetHashCode();
      if (HasStopTriggerMethod) hash ^= StopTriggerMethod.GetHashCode();
      // The list's hash is always mixed in, even when the list is empty.
      hash ^= advancedTakeProfit_.GetHashCode();
      // The nested message counts only when non-null, matching its null-based presence.
      if (breakEvenProtection_ != null) hash ^= BreakEvenProtection.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as diagnostic JSON text; the DebuggerDisplay attribute on the class
      // shows this string in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage sets up a write context over the stream and calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order, each only when set, as a tag followed by the
      // value. Tag = (field number << 3) | wire type, so payloadType is (1 << 3) | 0 = 8, a
      // varint.
      if (HasPayloadType) {
        output.WriteRawTag(8);
        output.WriteEnum((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
      }
      if (HasOrderId) {
        output.WriteRawTag(24);
        output.WriteInt64(OrderId);
      }
      if (HasVolume) {
        output.WriteRawTag(32);
        output.WriteInt64(Volume);
      }
      if (HasLimitPrice) {
        // 41 = (5 << 3) | 1, where wire type 1 is a fixed 8-byte little-endian value; the same
        // pattern gives 49, 65 and 73 for fields 6, 8 and 9.
        output.WriteRawTag(41);
        output.WriteDouble(LimitPrice);
      }
      if (HasStopPrice) {
        output.WriteRawTag(49);
        output.WriteDouble(StopPrice);
      }
      if (HasExpirationTimestamp) {
        output.WriteRawTag(56);
        output.WriteInt64(ExpirationTimestamp);
      }
      if (HasStopLoss) {
        output.WriteRawTag(65);
        output.WriteDouble(StopLoss);
      }
      if (HasTakeProfit) {
        output.WriteRawTag(73);
        output.WriteDouble(TakeProfit);
      }
      if (HasSlippageInPoints) {
        output.WriteRawTag(80);
        // 80 = (10 << 3) | 0. A negative int32 is sign-extended and takes ten varint bytes.
        output.WriteInt32(SlippageInPoints);
      }
      if (HasRelativeStopLoss) {
        output.WriteRawTag(88);
        output.WriteInt64(RelativeStopLoss);
      }
      if (HasRelativeTakeProfit) {
        output.WriteRawTag(96);
        output.WriteInt64(RelativeTakeProfit);
      }
      if (HasGuaranteedStopLoss) {
        output.WriteRawTag(104);
        output.WriteBool(GuaranteedStopLoss);
      }
      if (HasTrailingStopLoss) {
        output.WriteRawTag(112);
        output.WriteBool(TrailingStopLoss);
      }
      if (HasStopTriggerMethod) {
        output.WriteRawTag(120);
        output.WriteEnum((int) StopTriggerMethod);
      }
      // Writes one tag-130 length-delimited record per element, in list order; an empty list
      // writes nothing.
      advancedTakeProfit_.WriteTo(ref output, _repeated_advancedTakeProfit_codec);
      if (breakEvenProtection_ != null) {
        // (17 << 3) | 2 = 138 is over 127, so its varint takes two bytes: the low 7 bits (10) with
        // the continuation bit set give 138, then 138 >> 7 gives 1.
        output.WriteRawTag(138, 1);
        output.WriteMessage(BreakEvenProtection);
      }
      // Unknown fields are written after all known ones, so a parsed and re-written message keeps
      // data this type does not recognise.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Mirrors InternalWriteTo field by field; the two must agree, or buffers sized from this
      // count will not match the written bytes. Each tag for fields 1 to 15 fits in one byte,
      // hence the leading 1.
      int size = 0;
      if (HasPayloadType) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      if (HasOrderId) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(OrderId);
      }
      if (HasVolume) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Volume);
      }
      if (HasLimitPrice) {
        // One tag byte plus a fixed 8-byte double: a set limit price always adds 9 bytes.
        size += 1 + 8;
      }
      if (HasStopPrice) {
        size += 1 + 8;
      }
      if (HasExpirationTimestamp) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(ExpirationTimestamp);
      }
      if (HasStopLoss) {
        size += 1 + 8;
      }
      if (HasTakeProfit) {
        size += 1 + 8;
      }
      if (HasSlippageInPoints) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SlippageInPoints);
      }
      if (HasRelativeStopLoss) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(RelativeStopLoss);
      }
      if (HasRelativeTakeProfit) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(RelativeTakeProfit);
      }
      if (HasGuaranteedStopLoss) {
        // One tag byte plus one byte for the bool varint, so 2 bytes whether the value is true or
        // false.
        size += 1 + 1;
      }
      if (HasTrailingStopLoss) {
        size += 1 + 1;
      }
      if (HasStopTriggerMethod) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) StopTriggerMethod);
      }
      // Adds, for each element, its one-byte tag count from the codec plus the element's length
      // prefix and body; an empty list adds 0.
      size += advancedTakeProfit_.CalculateSize(_repeated_advancedTakeProfit_codec);
      if (breakEvenProtection_ != null) {
        // Two tag bytes (the 138, 1 pair) plus the nested message's size, including its length
        // prefix.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(BreakEvenProtection);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAAmendOrderReq other) {
      // A null source merges nothing and leaves this instance unchanged.
      if (other == null) {
        return;
      }
      // Only fields set in other overwrite, so values here survive where other leaves a field
      // unset. Going through the setters also sets the matching presence bits.
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
      }
      if (other.HasOrderId) {
        OrderId = other.OrderId;
      }
      if (other.HasVolume) {
        Volume = other.Volume;
      }
      if (other.HasLimitPrice) {
        LimitPrice = other.LimitPrice;
      }
      if (other.HasStopPrice) {
        StopPrice = other.StopPrice;
      }
      if (other.HasExpirationTimestamp) {
        ExpirationTimestamp = other.ExpirationTimestamp;
      }
      if (other.HasStopLoss) {
        StopLoss = other.StopLoss;
      }
      if (other.HasTakeProfit) {
        TakeProfit = other.TakeProfit;
      }
      if (other.HasSlippageInPoints) {
        SlippageInPoints = other.SlippageInPoints;
      }
      if (other.HasRelativeStopLoss) {
        RelativeStopLoss = other.RelativeStopLoss;
      }
      if (other.HasRelativeTakeProfit) {
        RelativeTakeProfit = other.RelativeTakeProfit;
      }
      if (other.HasGuaranteedStopLoss) {
        GuaranteedStopLoss = other.GuaranteedStopLoss;
      }
      if (other.HasTrailingStopLoss) {
        TrailingStopLoss = other.TrailingStopLoss;
      }
      if (other.HasStopTriggerMethod) {
        StopTriggerMethod = other.StopTriggerMethod;
      }
      // Appends other's elements after the existing ones instead of replacing the list; merging
      // twice adds them twice.
      advancedTakeProfit_.Add(other.advancedTakeProfit_);
      // The nested message is merged field by field into the existing one, which is first created
      // empty if absent, rather than replaced outright.
      if (other.breakEvenProtection_ != null) {
        if (breakEvenProtection_ == null) {
          BreakEvenProtection = new global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1BreakEvenProtection();
        }
        BreakEvenProtection.MergeFrom(other.BreakEvenProtection);
      }
      // Combines both sets of unknown fields, creating a set here when only other has one.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage leads to InternalMergeFrom, which merges into the current values; call it
      // on a new instance to get a pure parse.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scb::GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low 3 bits of a tag are its wire type, and 4 is the end-group marker.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag with no matching case is kept rather than dropped. For example, field 5 sent
            // as a varint would be tag 40 and land here instead of in LimitPrice.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // The number read is cast straight to the enum, so a value the enum does not define is
            // kept as that number.
            PayloadType = (global::CYRINO.Ctrader.Api.Protocol.ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 16: {
            // A repeated scalar tag overwrites the previous value, so the last occurrence on the
            // wire wins.
            CtidTraderAccountId = input.ReadInt64();
            break;
          }
          case 24: {
            OrderId = input.ReadInt64();
            break;
          }
          case 32: {
            Volume = input.ReadInt64();
            break;
          }
          case 41: {
            LimitPrice = input.ReadDouble();
            break;
          }
          case 49: {
            StopPrice = input.ReadDouble();
            break;
          }
          case 56: {
            ExpirationTimestamp = input.ReadInt64();
            break;
          }
          case 65: {
            StopLoss = input.ReadDouble();
            break;
          }
          case 73: {
            TakeProfit = input.ReadDouble();
            break;
          }
          case 80: {
            // Read as a varint int32 to match the WriteInt32 call used for field 10.
            SlippageInPoints = input.ReadInt32();
            break;
          }
          case 88: {
            RelativeStopLoss = input.ReadInt64();
            break;
          }
          case 96: {
            RelativeTakeProfit = input.ReadInt64();
            break;
          }
          case 104: {
            GuaranteedStopLoss = input.ReadBool();
            break;
          }
          case 112: {
            TrailingStopLoss = input.ReadBool();
            break;
          }
          case 120: {
            StopTriggerMethod = (global::CYRINO.Ctrader.Api.Protocol.ProtoOAOrderTriggerMethod) input.ReadEnum();
            break;
          }
          case 130: {
            // Each tag-130 record adds one element, so records spread across the input accumulate
            // in arrival order.
            advancedTakeProfit_.AddEntriesFrom(ref input, _repeated_advancedTakeProfit_codec);
            break;
          }
          case 138: {
            // Several field-17 records merge into the same nested instance instead of each
            // replacing the last.
            if (breakEvenProtection_ == null) {
              BreakEvenProtection = new global::CYRINO.Ctrader.Api.Protocol.ProtoOAv1BreakEvenProtection();
            }
            input.ReadMessage(BreakEvenProtection);
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
