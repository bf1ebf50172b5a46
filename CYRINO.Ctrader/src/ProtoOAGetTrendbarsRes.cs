/*
 * Holds a response made of a list of trendbars plus account, period, symbol, timestamp and a
 * more-data flag, and converts it to and from the protobuf wire format. Each scalar field records
 * whether it is set in the bit mask _hasBits0. Getters return a default when a field is unset, and
 * only set fields are written, sized, merged and hashed. Parsing reads tags in a loop and stores
 * each value through its setter, so a parsed field counts as set even when it equals its default.
 * Tags that match no field go to _unknownFields and are written back out after the known fields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981

#region Messages
/// <summary>
/// The debugger shows the JSON text from ToString without surrounding quotes.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOAGetTrendbarsRes : pb::IMessage<ProtoOAGetTrendbarsRes>
    , pb::IBufferMessage
{
  /// <summary>
  /// Each parse starts from a new empty instance and merges the input into it.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOAGetTrendbarsRes> _parser = new pb::MessageParser<ProtoOAGetTrendbarsRes>(() => new ProtoOAGetTrendbarsRes());
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Presence bits: 1 payloadType, 2 ctidTraderAccountId, 4 period, 8 timestamp, 16 symbolId, 32
  /// hasMore; the trendbar list has no bit and counts as present when it is non-empty.
  /// </summary>
  private int _hasBits0;
  public static pb::MessageParser<ProtoOAGetTrendbarsRes> Parser { get { return _parser; } }
    
  public static pbr::MessageDescriptor Descriptor {
    get { return global::OpenApiMessagesReflection.Descriptor.MessageTypes[56]; }
  }

  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>
  /// Readonly, so the same list instance lives for the whole message and is changed in place.
  /// </summary>
  private readonly pbc::RepeatedField<global::ProtoOATrendbar> trendbar_ = new pbc::RepeatedField<global::ProtoOATrendbar>();
  public ProtoOAGetTrendbarsRes() {
  }

  /// <summary>
  /// Scalars and presence bits are copied as values, while the list and unknown fields are cloned
  /// so the copy does not share them with the source.
  /// </summary>
  public ProtoOAGetTrendbarsRes(ProtoOAGetTrendbarsRes other) : this() {
    _hasBits0 = other._hasBits0;
    payloadType_ = other.payloadType_;
    ctidTraderAccountId_ = other.ctidTraderAccountId_;
    period_ = other.period_;
    timestamp_ = other.timestamp_;
    trendbar_ = other.trendbar_.Clone();
    symbolId_ = other.symbolId_;
    hasMore_ = other.hasMore_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  public ProtoOAGetTrendbarsRes Clone() {
    return new ProtoOAGetTrendbarsRes(this);
  }

  /// <summary>Field number for the "payloadType" field.</summary>
  public const int PayloadTypeFieldNumber = 1;
  /// <summary>
  /// An unset payloadType reads as this response's own payload type rather than the enum's zero
  /// value.
  /// </summary>
  private readonly static global::ProtoOAPayloadType PayloadTypeDefaultValue = global::ProtoOAPayloadType.ProtoOaGetTrendbarsRes;

  private global::ProtoOAPayloadType payloadType_;
  public global::ProtoOAPayloadType PayloadType {
    // On a new message this returns ProtoOaGetTrendbarsRes while HasPayloadType is false;
    // assigning that same value sets bit 1, so the field is then written out.
    get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
    set {
      _hasBits0 |= 1;
      payloadType_ = value;
    }
  }
  /// <summary>Gets whether the "payloadType" field is set</summary>
  public bool HasPayloadType {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "payloadType" field</summary>
  public void ClearPayloadType() {
    // Only the presence bit is dropped; the stored value stays but is hidden, because the getter
    // returns the default while the bit is clear.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "ctidTraderAccountId" field.</summary>
  public const int CtidTraderAccountIdFieldNumber = 2;
  private readonly static long CtidTraderAccountIdDefaultValue = 0L;

  private long ctidTraderAccountId_;
  public long CtidTraderAccountId {
    get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
    set {
      _hasBits0 |= 2;
      ctidTraderAccountId_ = value;
    }
  }
  /// <summary>Gets whether the "ctidTraderAccountId" field is set</summary>
  public bool HasCtidTraderAccountId {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "ctidTraderAccountId" field</summary>
  public void ClearCtidTraderAccountId() {
    _hasBits0 &= ~2;
  }

  /// <summary>Field number for the "period" field.</summary>
  public const int PeriodFieldNumber = 3;
  /// <summary>
  /// An unset period reads as M1.
  /// </summary>
  private readonly static global::ProtoOATrendbarPeriod PeriodDefaultValue = global::ProtoOATrendbarPeriod.M1;

  private global::ProtoOATrendbarPeriod period_;
  public global::ProtoOATrendbarPeriod Period {
    get { if ((_hasBits0 & 4) != 0) { return period_; } else { return PeriodDefaultValue; } }
    set {
      _hasBits0 |= 4;
      period_ = value;
    }
  }
  /// <summary>Gets whether the "period" field is set</summary>
  public bool HasPeriod {
    get { return (_hasBits0 & 4) != 0; }
  }
  /// <summary>Clears the value of the "period" field</summary>
  public void ClearPeriod() {
    _hasBits0 &= ~4;
  }

  /// <summary>Field number for the "timestamp" field.</summary>
  public const int TimestampFieldNumber = 4;
  private readonly static long TimestampDefaultValue = 0L;

  private long timestamp_;
  /// <summary>
  /// Although marked obsolete, the timestamp is still serialized, compared, merged and hashed like
  /// the other fields.
  /// </summary>
  [global::System.ObsoleteAttribute]
  public long Timestamp {
    get { if ((_hasBits0 & 8) != 0) { return timestamp_; } else { return TimestampDefaultValue; } }
    set {
      _hasBits0 |= 8;
      timestamp_ = value;
    }
  }
  /// <summary>Gets whether the "timestamp" field is set</summary>
  [global::System.ObsoleteAttribute]
  public bool HasTimestamp {
    get { return (_hasBits0 & 8) != 0; }
  }
  /// <summary>Clears the value of the "timestamp" field</summary>
  [global::System.ObsoleteAttribute]
  public void ClearTimestamp() {
    _hasBits0 &= ~8;
  }

  /// <summary>Field number for the "trendbar" field.</summary>
  public const int TrendbarFieldNumber = 5;
  /// <summary>
  /// 42 is field 5 shifted left by three, ORed with wire type 2 (length-delimited), so each
  /// trendbar is written as its own tagged, length-prefixed entry.
  /// </summary>
  private static readonly pb::FieldCodec<global::ProtoOATrendbar> _repeated_trendbar_codec
      = pb::FieldCodec.ForMessage(42U, global::ProtoOATrendbar.Parser);
  /// <summary>
  /// There is no setter, so callers add or remove bars on the returned list itself.
  /// </summary>
  public pbc::RepeatedField<global::ProtoOATrendbar> Trendbar {
    get { return trendbar_; }
  }

  /// <summary>Field number for the "symbolId" field.</summary>
  public const int SymbolIdFieldNumber = 6;
  private readonly static long SymbolIdDefaultValue = 0L;

  private long symbolId_;
  public long SymbolId {
    get { if ((_hasBits0 & 16) != 0) { return symbolId_; } else { return SymbolIdDefaultValue; } }
    set {
      _hasBits0 |= 16;
      symbolId_ = value;
    }
  }
  /// <summary>Gets whether the "symbolId" field is set</summary>
  public bool HasSymbolId {
    get { return (_hasBits0 & 16) != 0; }
  }
  /// <summary>Clears the value of the "symbolId" field</summary>
  public void ClearSymbolId() {
    _hasBits0 &= ~16;
  }

  /// <summary>Field number for the "hasMore" field.</summary>
  public const int HasMoreFieldNumber = 7;
  private readonly static bool HasMoreDefaultValue = false;

  private bool hasMore_;
  public bool HasMore {
    // An unset flag reads as false; HasHasMore tells an explicit false apart from an absent one.
    get { if ((_hasBits0 & 32) != 0) { return hasMore_; } else { return HasMoreDefaultValue; } }
    set {
      _hasBits0 |= 32;
      hasMore_ = value;
    }
  }
  /// <summary>Gets whether the "hasMore" field is set</summary>
  public bool HasHasMore {
    get { return (_hasBits0 & 32) != 0; }
  }
  /// <summary>Clears the value of the "hasMore" field</summary>
  public void ClearHasMore() {
    _hasBits0 &= ~32;
  }

  public override bool Equals(object other) {
    return Equals(other as ProtoOAGetTrendbarsRes);
  }
  /// <summary>
  /// Scalars are compared through their getters, so an unset field equals one that is set to its
  /// default value; the list is compared element by element in order.
  /// </summary>
  public bool Equals(ProtoOAGetTrendbarsRes other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (PayloadType != other.PayloadType) return false;
    if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
    if (Period != other.Period) return false;
    if (Timestamp != other.Timestamp) return false;
    if(!trendbar_.Equals(other.trendbar_)) return false;
    if (SymbolId != other.SymbolId) return false;
    if (HasMore != other.HasMore) return false;
    // The static object.Equals treats two null unknown-field sets as equal.
    return Equals(_unknownFields, other._unknownFields);
  }

  public override int GetHashCode() {
    // Only set fields, the list and any unknown fields are XORed into the hash.
    int hash = 1;
    if (HasPayloadType) hash ^= PayloadType.GetHashCode();
    if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
    if (HasPeriod) hash ^= Period.GetHashCode();
    if (HasTimestamp) hash ^= Timestamp.GetHashCode();
    hash ^= trendbar_.GetHashCode();
    if (HasSymbolId) hash ^= SymbolId.GetHashCode();
    if (HasHasMore) hash ^= HasMore.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  public override string ToString() {
    // Produces diagnostic JSON text; it is not meant for parsing back.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  public void WriteTo(pb::CodedOutputStream output) {
    // WriteRawMessage reaches InternalWriteTo through the IBufferMessage interface.
    output.WriteRawMessage(this);
  }
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Fields are written in field-number order; tag 8 is field 1 with varint wire type, and each
    // tag fits in one byte.
    if (HasPayloadType) {
      output.WriteRawTag(8);
      output.WriteEnum((int) PayloadType);
    }
    if (HasCtidTraderAccountId) {
      output.WriteRawTag(16);
      output.WriteInt64(CtidTraderAccountId);
    }
    if (HasPeriod) {
      output.WriteRawTag(24);
      output.WriteEnum((int) Period);
    }
    if (HasTimestamp) {
      output.WriteRawTag(32);
      output.WriteInt64(Timestamp);
    }
    // An empty list writes nothing.
    trendbar_.WriteTo(ref output, _repeated_trendbar_codec);
    if (HasSymbolId) {
      output.WriteRawTag(48);
      output.WriteInt64(SymbolId);
    }
    if (HasHasMore) {
      output.WriteRawTag(56);
      output.WriteBool(HasMore);
    }
    // Unrecognised fields kept from parsing are written last, so they survive a read-write round
    // trip.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  /// <summary>
  /// Must check the same presence bits as InternalWriteTo, so that the size it returns matches the
  /// bytes actually written.
  /// </summary>
  public int CalculateSize() {
    int size = 0;
    if (HasPayloadType) {
      // The leading 1 counts the single-byte tag.
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
    }
    if (HasCtidTraderAccountId) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
    }
    if (HasPeriod) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Period);
    }
    if (HasTimestamp) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Timestamp);
    }
    size += trendbar_.CalculateSize(_repeated_trendbar_codec);
    if (HasSymbolId) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SymbolId);
    }
    if (HasHasMore) {
      // One byte for the tag and one for the bool value.
      size += 1 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// A null source is ignored. Each field set in other overwrites this one, and bars are appended
  /// rather than replaced: merging 2 bars into a message that holds 3 leaves 5.
  /// </summary>
  public void MergeFrom(ProtoOAGetTrendbarsRes other) {
    if (other == null) {
      return;
    }
    if (other.HasPayloadType) {
      PayloadType = other.PayloadType;
    }
    if (other.HasCtidTraderAccountId) {
      CtidTraderAccountId = other.CtidTraderAccountId;
    }
    if (other.HasPeriod) {
      Period = other.Period;
    }
    if (other.HasTimestamp) {
      Timestamp = other.Timestamp;
    }
    trendbar_.Add(other.trendbar_);
    if (other.HasSymbolId) {
      SymbolId = other.SymbolId;
    }
    if (other.HasHasMore) {
      HasMore = other.HasMore;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  /// <summary>
  /// Parsed values are merged into the current contents rather than replacing them, so reusing an
  /// instance for a second parse keeps the earlier bars.
  /// </summary>
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    // Wire type 4 marks the end of a group; returning here lets an enclosing group's parser
    // continue from that point.
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    switch(tag) {
        default:
          // Tags that match no field are kept in _unknownFields instead of being dropped.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // The integer read is cast straight to the enum type.
          PayloadType = (global::ProtoOAPayloadType) input.ReadEnum();
          break;
        }
        case 16: {
          CtidTraderAccountId = input.ReadInt64();
          break;
        }
        case 24: {
          Period = (global::ProtoOATrendbarPeriod) input.ReadEnum();
          break;
        }
        case 32: {
          Timestamp = input.ReadInt64();
          break;
        }
        case 42: {
          // Each occurrence of tag 42 adds one more bar to the list.
          trendbar_.AddEntriesFrom(ref input, _repeated_trendbar_codec);
          break;
        }
        case 48: {
          SymbolId = input.ReadInt64();
          break;
        }
        case 56: {
          HasMore = input.ReadBool();
          break;
        }
      }
    }
  }
}
#endregion
