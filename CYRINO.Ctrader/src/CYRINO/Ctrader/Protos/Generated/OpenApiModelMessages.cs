/*
 * Defines two protocol buffer message types: one has three 64-bit integer fields and the other has
 * two, each with explicit presence. Each type stores its values in private backing fields and
 * tracks which ones are set in a bit mask. Getters return zero for unset fields, and serialization
 * skips them. Writing and size calculation both walk the set fields in field-number order and then
 * append any preserved unknown fields, so CalculateSize must stay in step with InternalWriteTo.
 * Parsing reads tags until the end of input or an end-group tag, sends known tags to the setters
 * and keeps the rest as unknown fields.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace CYRINO.Ctrader.Protos.Generated {

/// <summary>
/// Message with three optional int64 fields numbered 1 to 3. Bits 1, 2 and 4 of _hasBits0 mark
/// which fields are set, and its descriptor is entry 29 of the generated file descriptor's message
/// list.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOAPositionUnrealizedPnL : pb::IMessage<ProtoOAPositionUnrealizedPnL>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared parser whose factory creates an empty instance, which parsing then fills through
  /// InternalMergeFrom.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOAPositionUnrealizedPnL> _parser = new pb::MessageParser<ProtoOAPositionUnrealizedPnL>(() => new ProtoOAPositionUnrealizedPnL());
  /// <summary>
  /// Holds fields read with tags this type does not recognise. It stays null until one is seen and
  /// is written back out on serialization, so such fields survive a read-write round trip.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Presence mask: bit 1 for PositionId, bit 2 for GrossUnrealizedPnL, bit 4 for NetUnrealizedPnL.
  /// A field counts as set only while its bit is on, whatever its backing value holds.
  /// </summary>
  private int _hasBits0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<ProtoOAPositionUnrealizedPnL> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index into the file descriptor's message list. It must match this message's position there,
    // or reflection and JSON formatting would describe a different type.
    get { return global::CYRINO.Ctrader.Protos.Generated.OpenApiModelMessagesReflection.Descriptor.MessageTypes[29]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAPositionUnrealizedPnL() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAPositionUnrealizedPnL(ProtoOAPositionUnrealizedPnL other) : this() {
    // Copying the mask along with the values keeps presence, so a copy serializes exactly the
    // fields the source would.
    _hasBits0 = other._hasBits0;
    positionId_ = other.positionId_;
    grossUnrealizedPnL_ = other.grossUnrealizedPnL_;
    netUnrealizedPnL_ = other.netUnrealizedPnL_;
    // The copy gets its own unknown-field set through Clone, and a null set stays null.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAPositionUnrealizedPnL Clone() {
    // Goes through the copy constructor, so values, presence bits and unknown fields all carry
    // over.
    return new ProtoOAPositionUnrealizedPnL(this);
  }

  /// <summary>Field number for the "positionId" field.</summary>
  public const int PositionIdFieldNumber = 1;
  private readonly static long PositionIdDefaultValue = 0L;

  private long positionId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long PositionId {
    // Reads the backing field only when bit 1 is set and otherwise returns the default 0, so a
    // value left behind by ClearPositionId is never seen.
    get { if ((_hasBits0 & 1) != 0) { return positionId_; } else { return PositionIdDefaultValue; } }
    set {
      // Any assignment, including 0, marks the field present, so it will be written to the wire.
      _hasBits0 |= 1;
      positionId_ = value;
    }
  }
  /// <summary>Gets whether the "positionId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasPositionId {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "positionId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearPositionId() {
    // Only drops the presence bit. The old value stays in positionId_, but the getter hides it and
    // writing skips it.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "grossUnrealizedPnL" field.</summary>
  public const int GrossUnrealizedPnLFieldNumber = 2;
  private readonly static long GrossUnrealizedPnLDefaultValue = 0L;

  private long grossUnrealizedPnL_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long GrossUnrealizedPnL {
    get { if ((_hasBits0 & 2) != 0) { return grossUnrealizedPnL_; } else { return GrossUnrealizedPnLDefaultValue; } }
    set {
      _hasBits0 |= 2;
      grossUnrealizedPnL_ = value;
    }
  }
  /// <summary>Gets whether the "grossUnrealizedPnL" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasGrossUnrealizedPnL {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "grossUnrealizedPnL" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearGrossUnrealizedPnL() {
    _hasBits0 &= ~2;
  }

  /// <summary>Field number for the "netUnrealizedPnL" field.</summary>
  public const int NetUnrealizedPnLFieldNumber = 3;
  private readonly static long NetUnrealizedPnLDefaultValue = 0L;

  private long netUnrealizedPnL_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long NetUnrealizedPnL {
    get { if ((_hasBits0 & 4) != 0) { return netUnrealizedPnL_; } else { return NetUnrealizedPnLDefaultValue; } }
    set {
      _hasBits0 |= 4;
      netUnrealizedPnL_ = value;
    }
  }
  /// <summary>Gets whether the "netUnrealizedPnL" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasNetUnrealizedPnL {
    get { return (_hasBits0 & 4) != 0; }
  }
  /// <summary>Clears the value of the "netUnrealizedPnL" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearNetUnrealizedPnL() {
    _hasBits0 &= ~4;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // A non-matching type becomes null through the as cast, so the typed Equals returns false.
    return Equals(other as ProtoOAPositionUnrealizedPnL);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ProtoOAPositionUnrealizedPnL other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Comparisons go through the getters, so an unset field and one explicitly set to 0 compare
    // equal.
    if (PositionId != other.PositionId) return false;
    if (GrossUnrealizedPnL != other.GrossUnrealizedPnL) return false;
    if (NetUnrealizedPnL != other.NetUnrealizedPnL) return false;
    // Static object.Equals handles the case where one or both unknown-field sets are null.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Only set fields are folded in by XOR. Because 0L.GetHashCode() is 0, a field set to 0 leaves
    // the hash the same as an unset one, which keeps the hash consistent with Equals.
    if (HasPositionId) hash ^= PositionId.GetHashCode();
    if (HasGrossUnrealizedPnL) hash ^= GrossUnrealizedPnL.GetHashCode();
    if (HasNetUnrealizedPnL) hash ^= NetUnrealizedPnL.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Produces the diagnostic JSON form, which is also what the debugger shows through the class's
    // DebuggerDisplay attribute.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Delegates to the library, which calls back into InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (HasPositionId) {
      // Tag 8 is field 1 with varint wire type 0, that is (1 << 3) | 0. Likewise, 16 and 24 below
      // are fields 2 and 3.
      output.WriteRawTag(8);
      output.WriteInt64(PositionId);
    }
    if (HasGrossUnrealizedPnL) {
      output.WriteRawTag(16);
      output.WriteInt64(GrossUnrealizedPnL);
    }
    if (HasNetUnrealizedPnL) {
      output.WriteRawTag(24);
      output.WriteInt64(NetUnrealizedPnL);
    }
    // Unknown fields are written last, after the known ones in field-number order.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasPositionId) {
      // Each present field costs one tag byte plus its varint length. For example, PositionId 300
      // takes 1 + 2 = 3 bytes, while any negative int64 uses the full 10-byte varint, so 11 bytes.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(PositionId);
    }
    if (HasGrossUnrealizedPnL) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(GrossUnrealizedPnL);
    }
    if (HasNetUnrealizedPnL) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(NetUnrealizedPnL);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ProtoOAPositionUnrealizedPnL other) {
    if (other == null) {
      return;
    }
    // Only fields present in other overwrite this message. Their presence bits are added, and
    // fields set only here are kept.
    if (other.HasPositionId) {
      PositionId = other.PositionId;
    }
    if (other.HasGrossUnrealizedPnL) {
      GrossUnrealizedPnL = other.GrossUnrealizedPnL;
    }
    if (other.HasNetUnrealizedPnL) {
      NetUnrealizedPnL = other.NetUnrealizedPnL;
    }
    // Unknown fields from other are combined into this message's set, creating one if this side
    // had none.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Delegates to the library, which calls InternalMergeFrom with a parse context over the
    // stream.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 closes a group. Returning here leaves that tag for an enclosing parse when
      // this message is read as a group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Unrecognised tags, including a known field number sent with another wire type, are
            // kept as unknown fields rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // Repeated occurrences of the same field overwrite each other, so the last value read
            // wins, and the setter turns on its presence bit.
            PositionId = input.ReadInt64();
            break;
          }
          case 16: {
            GrossUnrealizedPnL = input.ReadInt64();
            break;
          }
          case 24: {
            NetUnrealizedPnL = input.ReadInt64();
            break;
          }
        }
    }
  }
}

/// <summary>
/// Message with two optional int64 fields numbered 1 and 2, built the same way as the type above.
/// Bits 1 and 2 of _hasBits0 track presence, and its descriptor is entry 30 in the file's message
/// list.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOAv1BreakEvenProtection : pb::IMessage<ProtoOAv1BreakEvenProtection>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<ProtoOAv1BreakEvenProtection> _parser = new pb::MessageParser<ProtoOAv1BreakEvenProtection>(() => new ProtoOAv1BreakEvenProtection());
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Bit 1 marks TriggerPricePips as set and bit 2 marks AdditionalDistancePips. The copy
  /// constructor, MergeFrom, hashing and writing all rely on these bits to decide what counts.
  /// </summary>
  private int _hasBits0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<ProtoOAv1BreakEvenProtection> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    get { return global::CYRINO.Ctrader.Protos.Generated.OpenApiModelMessagesReflection.Descriptor.MessageTypes[30]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAv1BreakEvenProtection() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAv1BreakEvenProtection(ProtoOAv1BreakEvenProtection other) : this() {
    // Copying the mask first keeps a copied message's presence identical to the source's.
    _hasBits0 = other._hasBits0;
    triggerPricePips_ = other.triggerPricePips_;
    additionalDistancePips_ = other.additionalDistancePips_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAv1BreakEvenProtection Clone() {
    return new ProtoOAv1BreakEvenProtection(this);
  }

  /// <summary>Field number for the "triggerPricePips" field.</summary>
  public const int TriggerPricePipsFieldNumber = 1;
  private readonly static long TriggerPricePipsDefaultValue = 0L;

  private long triggerPricePips_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long TriggerPricePips {
    // An unset field reads as 0, whatever triggerPricePips_ holds.
    get { if ((_hasBits0 & 1) != 0) { return triggerPricePips_; } else { return TriggerPricePipsDefaultValue; } }
    set {
      _hasBits0 |= 1;
      triggerPricePips_ = value;
    }
  }
  /// <summary>Gets whether the "triggerPricePips" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasTriggerPricePips {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "triggerPricePips" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearTriggerPricePips() {
    // Clearing only turns off bit 1, so HasTriggerPricePips becomes false and the field is no
    // longer serialized or hashed.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "additionalDistancePips" field.</summary>
  public const int AdditionalDistancePipsFieldNumber = 2;
  private readonly static long AdditionalDistancePipsDefaultValue = 0L;

  private long additionalDistancePips_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long AdditionalDistancePips {
    get { if ((_hasBits0 & 2) != 0) { return additionalDistancePips_; } else { return AdditionalDistancePipsDefaultValue; } }
    set {
      _hasBits0 |= 2;
      additionalDistancePips_ = value;
    }
  }
  /// <summary>Gets whether the "additionalDistancePips" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasAdditionalDistancePips {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "additionalDistancePips" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearAdditionalDistancePips() {
    _hasBits0 &= ~2;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as ProtoOAv1BreakEvenProtection);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ProtoOAv1BreakEvenProtection other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Unset and zero compare equal here too, since both getters yield 0.
    if (TriggerPricePips != other.TriggerPricePips) return false;
    if (AdditionalDistancePips != other.AdditionalDistancePips) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // XOR of present fields only. With just TriggerPricePips set to 5, the hash is 1 ^ 5 = 4.
    if (HasTriggerPricePips) hash ^= TriggerPricePips.GetHashCode();
    if (HasAdditionalDistancePips) hash ^= AdditionalDistancePips.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (HasTriggerPricePips) {
      // Tag 8 is field 1 as a varint and 16 below is field 2, so a reader sees them in that order.
      output.WriteRawTag(8);
      output.WriteInt64(TriggerPricePips);
    }
    if (HasAdditionalDistancePips) {
      output.WriteRawTag(16);
      output.WriteInt64(AdditionalDistancePips);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasTriggerPricePips) {
      // Uses the same sizing rule as the writer. TriggerPricePips 10 adds 1 + 1 = 2 bytes, while
      // 128 needs a 2-byte varint, so 3.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(TriggerPricePips);
    }
    if (HasAdditionalDistancePips) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(AdditionalDistancePips);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ProtoOAv1BreakEvenProtection other) {
    if (other == null) {
      return;
    }
    // Unset fields in other leave this message's values and presence bits untouched.
    if (other.HasTriggerPricePips) {
      TriggerPricePips = other.TriggerPricePips;
    }
    if (other.HasAdditionalDistancePips) {
      AdditionalDistancePips = other.AdditionalDistancePips;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      // Stops at an end-group tag, as in the parser above.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Fields with unknown tags are kept so that InternalWriteTo emits them again.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Case 8 reads field 1 and case 16 reads field 2. A later occurrence of either replaces
          // the earlier value and sets its presence bit through the setter.
          case 8: {
            TriggerPricePips = input.ReadInt64();
            break;
          }
          case 16: {
            AdditionalDistancePips = input.ReadInt64();
            break;
          }
        }
    }
  }
}

}
