/*
 * Two protobuf message classes live here: a pair of optional int64 values (timestamp and tick) and
 * a single optional int64 user id. Each class keeps presence in a bit mask, so an unset field and
 * a field explicitly set to zero are told apart. Parsing goes through Parser or
 * MergeFrom(CodedInputStream), which call ReadRawMessage and reach InternalMergeFrom's tag loop.
 * Writing goes through WriteTo, which calls WriteRawMessage and reaches InternalWriteTo.
 * CalculateSize must count exactly the bytes that InternalWriteTo emits, and tags it does not
 * recognize are kept in an unknown-field set and written back out.
 */
using Google.Protobuf.Collections;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;
using System.Diagnostics;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOATickData : pb::IMessage<ProtoOATickData>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared factory that hands empty instances to the parser; the Parser property exposes it for
  /// ParseFrom-style calls.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOATickData> _parser = new pb::MessageParser<ProtoOATickData>(() => new ProtoOATickData());
  /// <summary>
  /// Holds fields whose tags this class does not recognize. It stays null until the first such
  /// field is read, and it is re-emitted after the known fields so data survives a round trip.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Presence mask: bit 1 marks Timestamp as set and bit 2 marks Tick as set. Serialization,
  /// hashing and merging test these bits rather than the stored values.
  /// </summary>
  private int _hasBits0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<ProtoOATickData> Parser { get { return _parser; } }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 18 must match this message's position in the reflection descriptor's list; any other
    // index gives ToString and reflection the wrong field layout.
    get { return OpenApiModelMessagesReflection.Descriptor.MessageTypes[18]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public ProtoOATickData() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public ProtoOATickData(ProtoOATickData other) : this() {
    // Copying the mask keeps presence, so a copy of a message whose Tick was explicitly set to 0
    // still writes that field.
    _hasBits0 = other._hasBits0;
    timestamp_ = other.timestamp_;
    tick_ = other.tick_;
    // The unknown set is copied rather than shared, so later merges into the clone do not show up
    // in the source; a null set stays null.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public ProtoOATickData Clone() {
    return new ProtoOATickData(this);
  }

  /// <summary>Field number for the "timestamp" field.</summary>
  public const int TimestampFieldNumber = 1;
  private readonly static long TimestampDefaultValue = 0L;

  private long timestamp_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public long Timestamp {
    // When bit 1 is clear the getter returns 0 even if timestamp_ still holds an older value, as
    // it does after ClearTimestamp.
    get { if ((_hasBits0 & 1) != 0) { return timestamp_; } else { return TimestampDefaultValue; } }
    set {
      // Any assignment marks the field present, including 0, so 0 will then be serialized as an
      // explicit value.
      _hasBits0 |= 1;
      timestamp_ = value;
    }
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  /// <summary>Gets whether the "timestamp" field is set</summary>
  public bool HasTimestamp {
    get { return (_hasBits0 & 1) != 0; }
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  /// <summary>Clears the value of the "timestamp" field</summary>
  public void ClearTimestamp() {
    // Only the bit is cleared and timestamp_ keeps its old value. The getter hides that value and
    // InternalWriteTo skips the field.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "tick" field.</summary>
  public const int TickFieldNumber = 2;
  private readonly static long TickDefaultValue = 0L;

  private long tick_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public long Tick {
    get { if ((_hasBits0 & 2) != 0) { return tick_; } else { return TickDefaultValue; } }
    set {
      _hasBits0 |= 2;
      tick_ = value;
    }
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  /// <summary>Gets whether the "tick" field is set</summary>
  public bool HasTick {
    get { return (_hasBits0 & 2) != 0; }
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  /// <summary>Clears the value of the "tick" field</summary>
  public void ClearTick() {
    _hasBits0 &= ~2;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as ProtoOATickData);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(ProtoOATickData other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Comparison goes through the getters, so an unset field and one set to 0 compare equal. Both
    // also hash to 1, because 0L.GetHashCode() is 0 and XOR with 0 changes nothing.
    if (Timestamp != other.Timestamp) return false;
    if (Tick != other.Tick) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    // The hash starts at 1 and XORs in each present field, so a message with no fields set and no
    // unknowns hashes to 1.
    int hash = 1;
    if (HasTimestamp) hash ^= Timestamp.GetHashCode();
    if (HasTick) hash ^= Tick.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // WriteRawMessage reaches InternalWriteTo through the IBufferMessage interface, so both stream
    // and buffer writers share one encoding path.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (HasTimestamp) {
      // Tag 8 is field 1 shifted left by 3 with wire type 0 (varint), followed by the value as a
      // varint.
      output.WriteRawTag(8);
      output.WriteInt64(Timestamp);
    }
    if (HasTick) {
      // Tag 16 is field 2 shifted left by 3 with wire type 0.
      output.WriteRawTag(16);
      output.WriteInt64(Tick);
    }
    if (_unknownFields != null) {
      // Unknown fields go last, after the known fields, in the order they were collected.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasTimestamp) {
      // The size is 1 tag byte plus the varint length. For example, Timestamp 300 needs 2 varint
      // bytes, so the field adds 3. Any negative value takes 10 varint bytes. This sum must stay
      // in step with InternalWriteTo.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Timestamp);
    }
    if (HasTick) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Tick);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(ProtoOATickData other) {
    // Merging null is a no-op rather than an error.
    if (other == null) {
      return;
    }
    // Only fields present in other are copied, so an unset field in other never overwrites a value
    // here; a present field replaces the current value.
    if (other.HasTimestamp) {
      Timestamp = other.Timestamp;
    }
    if (other.HasTick) {
      Tick = other.Tick;
    }
    // Unknown fields from other are added to this message's set, which is created if it was null.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
    // loop.
    while ((tag = input.ReadTag()) != 0) {
    // Wire type 4 closes a group; returning hands control back to the caller that opened that
    // group.
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    switch(tag) {
        default:
          // Any tag other than 8 or 16 is stored here. That includes field 1 sent with a different
          // wire type, for example tag 9 (fixed64), which never reaches Timestamp.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // If the field repeats in the input, each read overwrites the previous one, so the last
          // value wins.
          Timestamp = input.ReadInt64();
          break;
        }
        case 16: {
          Tick = input.ReadInt64();
          break;
        }
      }
    }
  }

}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOACtidProfile : pb::IMessage<ProtoOACtidProfile>
    , pb::IBufferMessage
{
  /// <summary>
  /// Factory for empty ProtoOACtidProfile instances, used by the parser in the same way as the
  /// class above.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOACtidProfile> _parser = new pb::MessageParser<ProtoOACtidProfile>(() => new ProtoOACtidProfile());
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Only bit 1 is used here, and it marks UserId as present.
  /// </summary>
  private int _hasBits0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<ProtoOACtidProfile> Parser { get { return _parser; } }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 19 must match this message's position in the reflection descriptor's list.
    get { return OpenApiModelMessagesReflection.Descriptor.MessageTypes[19]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public ProtoOACtidProfile() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public ProtoOACtidProfile(ProtoOACtidProfile other) : this() {
    // The presence bit is copied along with userId_, so an explicit 0 stays present in the clone.
    _hasBits0 = other._hasBits0;
    userId_ = other.userId_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public ProtoOACtidProfile Clone() {
    return new ProtoOACtidProfile(this);
  }

  /// <summary>Field number for the "userId" field.</summary>
  public const int UserIdFieldNumber = 1;
  private readonly static long UserIdDefaultValue = 0L;

  private long userId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public long UserId {
    // Returns 0 whenever bit 1 is clear, so a stale userId_ left by ClearUserId is never visible.
    get { if ((_hasBits0 & 1) != 0) { return userId_; } else { return UserIdDefaultValue; } }
    set {
      _hasBits0 |= 1;
      userId_ = value;
    }
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  /// <summary>Gets whether the "userId" field is set</summary>
  public bool HasUserId {
    get { return (_hasBits0 & 1) != 0; }
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  /// <summary>Clears the value of the "userId" field</summary>
  public void ClearUserId() {
    // Clears presence only; the field is then skipped by CalculateSize, InternalWriteTo,
    // GetHashCode and MergeFrom.
    _hasBits0 &= ~1;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as ProtoOACtidProfile);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(ProtoOACtidProfile other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Unset and explicitly 0 compare equal here because both read as 0 through the getter.
    if (UserId != other.UserId) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // UserId is XORed into the starting value of 1 only when it is present.
    if (HasUserId) hash ^= UserId.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (HasUserId) {
      // Tag 8 encodes field 1 with the varint wire type.
      output.WriteRawTag(8);
      output.WriteInt64(UserId);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasUserId) {
      // One tag byte plus the varint size. For example, UserId 1 adds 2 bytes and UserId -1 adds
      // 11.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(UserId);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(ProtoOACtidProfile other) {
    if (other == null) {
      return;
    }
    if (other.HasUserId) {
      UserId = other.UserId;
    }
    // Unknown fields from other are appended whether or not UserId was copied.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    switch(tag) {
        default:
          // Tags other than 8 are kept in the unknown set instead of being dropped.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // A repeated UserId overwrites the earlier one, and the assignment marks it present.
          UserId = input.ReadInt64();
          break;
        }
      }
    }
  }

}
