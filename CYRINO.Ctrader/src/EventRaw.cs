/*
 * Defines two message types, a trendbar record and an expected-margin record, that hold their
 * fields next to a bit mask recording which fields have been set. Setters turn a field's bit on,
 * getters fall back to a static default while the bit is off, and Clear methods only turn the bit
 * off. WriteTo and MergeFrom(CodedInputStream) pass the message to the Google.Protobuf buffer
 * routines, which call back into InternalWriteTo and InternalMergeFrom. Those write or read one
 * tag-value pair per present field, and CalculateSize counts the same bytes the writer emits. Tags
 * the reader does not recognise go into an unknown-field set and are written back out, so a parse
 * followed by a write keeps them.
 */
using System;
using CYRINO.Ctrader.Proto;
using Google.Protobuf;
using Google.Protobuf.Collections;
using pb = global::Google.Protobuf;

/// <summary>
/// Trendbar message with seven optional scalar fields (field numbers 3 to 9). Presence of each
/// field is tracked by its own bit in _hasBits0, from 1 for Volume up to 64 for
/// UtcTimestampInMinutes.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOATrendbar : IMessage<ProtoOATrendbar>, IMessage, IEquatable<ProtoOATrendbar>, IDeepCloneable<ProtoOATrendbar>, IBufferMessage
{
  /// <summary>
  /// Stays null until the parser or a merge meets a tag outside the known cases. Equals,
  /// GetHashCode, CalculateSize and InternalWriteTo all include it, so preserved fields affect
  /// comparison and output size.
  /// </summary>
  private UnknownFieldSet _unknownFields;
  /// <summary>Field number for the "volume" field.</summary>
  public const int VolumeFieldNumber = 3;

  /// <summary>
  /// Raw storage only; read it through Volume, because the value here is ignored whenever bit 1 of
  /// _hasBits0 is clear.
  /// </summary>
  private long volume_;

  /// <summary>Field number for the "period" field.</summary>
  public const int PeriodFieldNumber = 4;

  private ProtoOATrendbarPeriod period_;

  /// <summary>Field number for the "low" field.</summary>
  public const int LowFieldNumber = 5;

  private long low_;

  /// <summary>Field number for the "deltaOpen" field.</summary>
  public const int DeltaOpenFieldNumber = 6;

  /// <summary>
  /// The three delta fields are unsigned 64-bit, unlike Low, so they are written and read as UInt64
  /// varints rather than Int64.
  /// </summary>
  private ulong deltaOpen_;

  /// <summary>Field number for the "deltaClose" field.</summary>
  public const int DeltaCloseFieldNumber = 7;

  private ulong deltaClose_;

  /// <summary>Field number for the "deltaHigh" field.</summary>
  public const int DeltaHighFieldNumber = 8;

  private ulong deltaHigh_;

  /// <summary>Field number for the "utcTimestampInMinutes" field.</summary>
  public const int UtcTimestampInMinutesFieldNumber = 9;

  private uint utcTimestampInMinutes_;

  /// <summary>
  /// Bit array for optional fields
  /// </summary>
  private int _hasBits0;

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static global::Google.Protobuf.MessageParser<ProtoOATrendbar> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor {
    // Looks up this type by position 16 in the shared descriptor's MessageTypes list, so the index
    // must match the order in which the descriptor declares its message types.
    get { return OpenApiModelMessagesReflection.Descriptor.MessageTypes[16]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOATrendbar() {
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOATrendbar(ProtoOATrendbar other) : this() {
    // Copying the mask along with the values keeps presence intact: a field cleared in the source
    // stays unset in the copy even though its stale stored value is also copied.
    _hasBits0 = other._hasBits0;
    volume_ = other.volume_;
    period_ = other.period_;
    low_ = other.low_;
    deltaOpen_ = other.deltaOpen_;
    deltaClose_ = other.deltaClose_;
    deltaHigh_ = other.deltaHigh_;
    utcTimestampInMinutes_ = other.utcTimestampInMinutes_;
    // The unknown-field set is cloned rather than shared, so a later merge into the copy does not
    // alter the source message.
    _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOATrendbar Clone() {
    // All known fields are value types, so the copy constructor alone gives a fully independent
    // message.
    return new ProtoOATrendbar(this);
  }

  /// <summary>Field number for the "volume" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long Volume {
    // With bit 1 clear this returns VolumeDefaultValue (0), whatever is left in volume_.
    get { if ((_hasBits0 & 1) != 0) { return volume_; } else { return VolumeDefaultValue; } }
    set {
      // Setting any value, including 0, marks the field present, so an explicit zero is still
      // written to the wire.
      _hasBits0 |= 1;
      volume_ = value;
    }
  }
  /// <summary>Gets whether the "volume" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasVolume {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "volume" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearVolume() {
    // Only the presence bit is dropped; volume_ keeps its old value but is hidden by the getter
    // and skipped by the writer, hash and merge.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "period" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOATrendbarPeriod Period {
    // An unset Period reads as ProtoOATrendbarPeriod.M1, the static default below, not as whatever
    // period_ holds.
    get { if ((_hasBits0 & 2) != 0) { return period_; } else { return PeriodDefaultValue; } }
    set {
      _hasBits0 |= 2;
      period_ = value;
    }
  }
  /// <summary>Gets whether the "period" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasPeriod {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "period" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearPeriod() {
    _hasBits0 &= ~2;
  }

  /// <summary>Field number for the "low" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long Low {
    get { if ((_hasBits0 & 4) != 0) { return low_; } else { return LowDefaultValue; } }
    set {
      _hasBits0 |= 4;
      low_ = value;
    }
  }
  /// <summary>Gets whether the "low" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasLow {
    get { return (_hasBits0 & 4) != 0; }
  }
  /// <summary>Clears the value of the "low" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearLow() {
    _hasBits0 &= ~4;
  }

  /// <summary>Field number for the "deltaOpen" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ulong DeltaOpen {
    get { if ((_hasBits0 & 8) != 0) { return deltaOpen_; } else { return DeltaOpenDefaultValue; } }
    set {
      _hasBits0 |= 8;
      deltaOpen_ = value;
    }
  }
  /// <summary>Gets whether the "deltaOpen" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasDeltaOpen {
    get { return (_hasBits0 & 8) != 0; }
  }
  /// <summary>Clears the value of the "deltaOpen" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearDeltaOpen() {
    _hasBits0 &= ~8;
  }

  /// <summary>Field number for the "deltaClose" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ulong DeltaClose {
    get { if ((_hasBits0 & 16) != 0) { return deltaClose_; } else { return DeltaCloseDefaultValue; } }
    set {
      _hasBits0 |= 16;
      deltaClose_ = value;
    }
  }
  /// <summary>Gets whether the "deltaClose" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasDeltaClose {
    get { return (_hasBits0 & 16) != 0; }
  }
  /// <summary>Clears the value of the "deltaClose" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearDeltaClose() {
    _hasBits0 &= ~16;
  }

  /// <summary>Field number for the "deltaHigh" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ulong DeltaHigh {
    get { if ((_hasBits0 & 32) != 0) { return deltaHigh_; } else { return DeltaHighDefaultValue; } }
    set {
      _hasBits0 |= 32;
      deltaHigh_ = value;
    }
  }
  /// <summary>Gets whether the "deltaHigh" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasDeltaHigh {
    get { return (_hasBits0 & 32) != 0; }
  }
  /// <summary>Clears the value of the "deltaHigh" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearDeltaHigh() {
    _hasBits0 &= ~32;
  }

  /// <summary>Field number for the "utcTimestampInMinutes" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint UtcTimestampInMinutes {
    // Bit 64 is the highest bit used in this mask; a new optional field would take bit 128.
    get { if ((_hasBits0 & 64) != 0) { return utcTimestampInMinutes_; } else { return UtcTimestampInMinutesDefaultValue; } }
    set {
      _hasBits0 |= 64;
      utcTimestampInMinutes_ = value;
    }
  }
  /// <summary>Gets whether the "utcTimestampInMinutes" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasUtcTimestampInMinutes {
    get { return (_hasBits0 & 64) != 0; }
  }
  /// <summary>Clears the value of the "utcTimestampInMinutes" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearUtcTimestampInMinutes() {
    _hasBits0 &= ~64;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // Any object that is not a ProtoOATrendbar becomes null here and so compares unequal.
    return Equals(other as ProtoOATrendbar);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ProtoOATrendbar other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Comparison goes through the getters, so an unset field and one explicitly set to its default
    // count as equal; presence bits themselves are not compared.
    if (Volume != other.Volume) return false;
    if (Period != other.Period) return false;
    if (Low != other.Low) return false;
    if (DeltaOpen != other.DeltaOpen) return false;
    if (DeltaClose != other.DeltaClose) return false;
    if (DeltaHigh != other.DeltaHigh) return false;
    if (UtcTimestampInMinutes != other.UtcTimestampInMinutes) return false;
    // Uses object.Equals, so two messages with no unknown fields (both null) match, and a null set
    // never equals a non-null one.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each present field, so unset fields contribute nothing.
    int hash = 1;
    if (HasVolume) hash ^= Volume.GetHashCode();
    if (HasPeriod) hash ^= Period.GetHashCode();
    if (HasLow) hash ^= Low.GetHashCode();
    if (HasDeltaOpen) hash ^= DeltaOpen.GetHashCode();
    if (HasDeltaClose) hash ^= DeltaClose.GetHashCode();
    if (HasDeltaHigh) hash ^= DeltaHigh.GetHashCode();
    if (HasUtcTimestampInMinutes) hash ^= UtcTimestampInMinutes.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Renders the message through the library's JSON formatter for diagnostics; the
    // DebuggerDisplay attribute on the class shows this text.
    return JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // The library routes this back into InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Fields are written in field-number order and only when present, so an empty message with no
    // unknown fields writes zero bytes.
    if (HasVolume) {
      // Each tag is the field number shifted left by three with wire type 0 (varint) in the low
      // bits: field 3 gives 3 << 3 = 24, and field 9 gives 72 in the last block.
      output.WriteRawTag(24);
      output.WriteInt64(Volume);
    }
    if (HasPeriod) {
      output.WriteRawTag(32);
      // The enum goes out as its int value in varint form, matching ReadEnum on the parse side.
      output.WriteEnum((int) Period);
    }
    if (HasLow) {
      output.WriteRawTag(40);
      output.WriteInt64(Low);
    }
    if (HasDeltaOpen) {
      output.WriteRawTag(48);
      output.WriteUInt64(DeltaOpen);
    }
    if (HasDeltaClose) {
      output.WriteRawTag(56);
      output.WriteUInt64(DeltaClose);
    }
    if (HasDeltaHigh) {
      output.WriteRawTag(64);
      output.WriteUInt64(DeltaHigh);
    }
    if (HasUtcTimestampInMinutes) {
      output.WriteRawTag(72);
      output.WriteUInt32(UtcTimestampInMinutes);
    }
    // Preserved unknown fields are appended after all known fields, in the order they were read.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Must count exactly what InternalWriteTo emits, because the writer relies on this size when
    // framing the message.
    int size = 0;
    if (HasVolume) {
      // The leading 1 is the one-byte tag, enough for field numbers up to 15. For example Volume =
      // 300 needs a two-byte varint, giving 3 bytes, while any negative Int64 takes a ten-byte
      // varint, giving 11.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Volume);
    }
    if (HasPeriod) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Period);
    }
    if (HasLow) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Low);
    }
    if (HasDeltaOpen) {
      size += 1 + pb::CodedOutputStream.ComputeUInt64Size(DeltaOpen);
    }
    if (HasDeltaClose) {
      size += 1 + pb::CodedOutputStream.ComputeUInt64Size(DeltaClose);
    }
    if (HasDeltaHigh) {
      size += 1 + pb::CodedOutputStream.ComputeUInt64Size(DeltaHigh);
    }
    if (HasUtcTimestampInMinutes) {
      // A UInt32 varint takes at most five bytes, so this field adds between 2 and 6 bytes.
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(UtcTimestampInMinutes);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ProtoOATrendbar other) {
    // A null source is ignored rather than raising an error.
    if (other == null) {
      return;
    }
    // Only fields present in the source overwrite this message; going through the setter also
    // marks them present here, and fields the source lacks are left unchanged.
    if (other.HasVolume) {
      Volume = other.Volume;
    }
    if (other.HasPeriod) {
      Period = other.Period;
    }
    if (other.HasLow) {
      Low = other.Low;
    }
    if (other.HasDeltaOpen) {
      DeltaOpen = other.DeltaOpen;
    }
    if (other.HasDeltaClose) {
      DeltaClose = other.DeltaClose;
    }
    if (other.HasDeltaHigh) {
      DeltaHigh = other.DeltaHigh;
    }
    if (other.HasUtcTimestampInMinutes) {
      UtcTimestampInMinutes = other.UtcTimestampInMinutes;
    }
    // Unknown fields from both messages are combined rather than replaced.
    _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // The library routes this back into InternalMergeFrom below, which adds fields into this
    // instance rather than resetting it first.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 once the input is exhausted, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    // Wire type 4 marks the end of a group, so reading stops and control returns to the caller
    // that opened the group.
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    // The switch matches whole tags, field number plus wire type, so a known field number sent
    // with another wire type falls to the default case.
    switch(tag) {
        default:
          // Any unrecognised tag is read with its value into _unknownFields so it can be written
          // back out unchanged.
          _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 24: {
          // A repeated tag goes through the setter again, so the last occurrence in the input
          // wins.
          Volume = input.ReadInt64();
          break;
        }
        case 32: {
          // The raw int is cast straight to the enum, so a number with no named member is still
          // stored and marks Period present.
          Period = (global::CYRINO.Ctrader.Proto.ProtoOATrendbarPeriod) input.ReadEnum();
          break;
        }
        case 40: {
          Low = input.ReadInt64();
          break;
        }
        case 48: {
          DeltaOpen = input.ReadUInt64();
          break;
        }
        case 56: {
          DeltaClose = input.ReadUInt64();
          break;
        }
        case 64: {
          DeltaHigh = input.ReadUInt64();
          break;
        }
        case 72: {
          UtcTimestampInMinutes = input.ReadUInt32();
          break;
        }
      }
    }
  }

  /// <summary>
  /// The parser builds each message through the parameterless constructor and then fills it with
  /// MergeFrom.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOATrendbar> _parser = new pb::MessageParser<ProtoOATrendbar>(() => new ProtoOATrendbar());
  private static readonly long VolumeDefaultValue = 0L;
  /// <summary>
  /// The value Period reports while it is unset; Equals therefore treats an unset period as equal
  /// to one explicitly set to M1.
  /// </summary>
  private static readonly global::CYRINO.Ctrader.Proto.ProtoOATrendbarPeriod PeriodDefaultValue = global::CYRINO.Ctrader.Proto.ProtoOATrendbarPeriod.M1;
  private static readonly long LowDefaultValue = 0L;
  private static readonly ulong DeltaOpenDefaultValue = 0;
  private static readonly ulong DeltaCloseDefaultValue = 0;
  private static readonly ulong DeltaHighDefaultValue = 0;
  private static readonly uint UtcTimestampInMinutesDefaultValue = 0;
}

/// <summary>
/// Expected-margin message with three optional Int64 fields, volume, buyMargin and sellMargin
/// (field numbers 1 to 3). It uses the same presence mask and serialisation scheme as the trendbar
/// type, with bits 1, 2 and 4.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAExpectedMargin : IMessage<ProtoOAExpectedMargin>, IMessage, IEquatable<ProtoOAExpectedMargin>, IDeepCloneable<ProtoOAExpectedMargin>, IBufferMessage
{
  /// <summary>
  /// Null until parsing or merging meets an unrecognised tag; it takes part in equality, hashing,
  /// sizing and output.
  /// </summary>
  private UnknownFieldSet _unknownFields;
  /// <summary>Field number for the "volume" field.</summary>
  public const int VolumeFieldNumber = 1;

  private long volume_;

  /// <summary>Field number for the "buyMargin" field.</summary>
  public const int BuyMarginFieldNumber = 2;

  private long buyMargin_;

  /// <summary>Field number for the "sellMargin" field.</summary>
  public const int SellMarginFieldNumber = 3;

  private long sellMargin_;

  /// <summary>
  /// Bit array for optional fields
  /// </summary>
  private int _hasBits0;

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static global::Google.Protobuf.MessageParser<ProtoOAExpectedMargin> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor {
    // Relies on this type sitting at index 17 of the shared descriptor's MessageTypes list.
    get { return OpenApiModelMessagesReflection.Descriptor.MessageTypes[17]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAExpectedMargin() {
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAExpectedMargin(ProtoOAExpectedMargin other) : this() {
    // The mask and the three long values copy by value, and unknown fields are cloned, so the copy
    // shares no mutable state with the source.
    _hasBits0 = other._hasBits0;
    volume_ = other.volume_;
    buyMargin_ = other.buyMargin_;
    sellMargin_ = other.sellMargin_;
    _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAExpectedMargin Clone() {
    return new ProtoOAExpectedMargin(this);
  }

  /// <summary>Field number for the "volume" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long Volume {
    // While bit 1 is clear the getter reports 0, the static default.
    get { if ((_hasBits0 & 1) != 0) { return volume_; } else { return VolumeDefaultValue; } }
    set {
      _hasBits0 |= 1;
      volume_ = value;
    }
  }
  /// <summary>Gets whether the "volume" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasVolume {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "volume" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearVolume() {
    // Drops presence only; the stale stored value stays but is neither read nor written.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "buyMargin" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long BuyMargin {
    get { if ((_hasBits0 & 2) != 0) { return buyMargin_; } else { return BuyMarginDefaultValue; } }
    set {
      _hasBits0 |= 2;
      buyMargin_ = value;
    }
  }
  /// <summary>Gets whether the "buyMargin" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasBuyMargin {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "buyMargin" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearBuyMargin() {
    _hasBits0 &= ~2;
  }

  /// <summary>Field number for the "sellMargin" field.</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long SellMargin {
    get { if ((_hasBits0 & 4) != 0) { return sellMargin_; } else { return SellMarginDefaultValue; } }
    set {
      _hasBits0 |= 4;
      sellMargin_ = value;
    }
  }
  /// <summary>Gets whether the "sellMargin" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasSellMargin {
    get { return (_hasBits0 & 4) != 0; }
  }
  /// <summary>Clears the value of the "sellMargin" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearSellMargin() {
    _hasBits0 &= ~4;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as ProtoOAExpectedMargin);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ProtoOAExpectedMargin other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Compares getter values, so an unset margin equals one explicitly set to 0.
    if (Volume != other.Volume) return false;
    if (BuyMargin != other.BuyMargin) return false;
    if (SellMargin != other.SellMargin) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // XORs the hashes of present fields into a seed of 1; for these long fields an explicit 0 adds
    // 0 to the hash, the same as leaving the field unset.
    int hash = 1;
    if (HasVolume) hash ^= Volume.GetHashCode();
    if (HasBuyMargin) hash ^= BuyMargin.GetHashCode();
    if (HasSellMargin) hash ^= SellMargin.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    return JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Writes only present fields, in field-number order 1, 2, 3.
    if (HasVolume) {
      // Tag 8 is field 1 with wire type 0; 16 and 24 below follow the same rule for fields 2 and
      // 3.
      output.WriteRawTag(8);
      output.WriteInt64(Volume);
    }
    if (HasBuyMargin) {
      output.WriteRawTag(16);
      output.WriteInt64(BuyMargin);
    }
    if (HasSellMargin) {
      output.WriteRawTag(24);
      output.WriteInt64(SellMargin);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasVolume) {
      // One tag byte plus the varint length: a margin of 100 takes 1 + 1 = 2 bytes, and any
      // negative value takes 1 + 10 = 11.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Volume);
    }
    if (HasBuyMargin) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(BuyMargin);
    }
    if (HasSellMargin) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SellMargin);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ProtoOAExpectedMargin other) {
    // A null source leaves this message unchanged.
    if (other == null) {
      return;
    }
    if (other.HasVolume) {
      Volume = other.Volume;
    }
    if (other.HasBuyMargin) {
      BuyMargin = other.BuyMargin;
    }
    if (other.HasSellMargin) {
      SellMargin = other.SellMargin;
    }
    // Unknown fields of both messages are combined, with the source's entries added to any already
    // held here.
    _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // Reads tag after tag until ReadTag returns 0 at the end of input.
    while ((tag = input.ReadTag()) != 0) {
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    switch(tag) {
        // Anything but tags 8, 16 and 24, including known field numbers sent with another wire
        // type, is kept as an unknown field.
        default:
          _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        // Each case goes through the setter, so the field becomes present and a later duplicate
        // tag overwrites it.
        case 8: {
          Volume = input.ReadInt64();
          break;
        }
        case 16: {
          BuyMargin = input.ReadInt64();
          break;
        }
        case 24: {
          SellMargin = input.ReadInt64();
          break;
        }
      }
    }
  }

  /// <summary>
  /// Shared parser that builds each message through the parameterless constructor; the defaults
  /// below are what unset fields report.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOAExpectedMargin> _parser = new pb::MessageParser<ProtoOAExpectedMargin>(() => new ProtoOAExpectedMargin());
  private static readonly long VolumeDefaultValue = 0L;
  private static readonly long BuyMarginDefaultValue = 0L;
  private static readonly long SellMarginDefaultValue = 0L;
}
