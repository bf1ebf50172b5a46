/*
 * Defines two wire messages for the symbol category exchange: a request that carries a payload
 * type and a trader account id, and a response that carries the same two fields plus a list of
 * ProtoOASymbolCategory entries. Each type records which of its optional scalar fields are set in
 * a bit mask, so getters fall back to a per-type default while serialization and size calculation
 * skip unset fields. Writing runs WriteTo → WriteRawMessage → InternalWriteTo. Reading runs Parser
 * or MergeFrom(CodedInputStream) → ReadRawMessage → InternalMergeFrom, which dispatches on the raw
 * tag. Fields these types do not recognise are kept in an unknown-field set and written back after
 * the known ones.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace CYRINO.Ctrader;

/// <summary>
/// Request message with two optional scalars that share the _hasBits0 mask. Nothing in this class
/// requires either field to be set before the message is written.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOASymbolCategoryListReq : pb::IMessage<ProtoOASymbolCategoryListReq>, pb::IBufferMessage
{
    /// <summary>
    /// Shared parser whose factory builds an empty instance that parsing then fills through
    /// InternalMergeFrom, so a parsed message starts with no presence bits set.
    /// </summary>
    private static readonly pb::MessageParser<ProtoOASymbolCategoryListReq> _parser = new pb::MessageParser<ProtoOASymbolCategoryListReq>(() => new ProtoOASymbolCategoryListReq());
    /// <summary>
    /// Stays null until an unrecognised tag is read or merged, which is why hashing, writing and
    /// sizing test it for null before use.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence mask: bit value 1 marks PayloadType as set and bit value 2 marks
    /// CtidTraderAccountId; setters OR the bit in and the Clear methods mask it out.
    /// </summary>
    private int _hasBits0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOASymbolCategoryListReq> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this message's descriptor by a fixed position in the reflection type list, so the
      // index must stay in step with the order of that list.
      get { return global::CYRINO.Ctrader.OpenApiMessagesReflection.Descriptor.MessageTypes[66]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbolCategoryListReq() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbolCategoryListReq(ProtoOASymbolCategoryListReq other) : this() {
      // Copies the presence mask together with the raw fields, so a field that is unset in the
      // source stays unset in the copy even though its backing value is copied too.
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbolCategoryListReq Clone() {
      return new ProtoOASymbolCategoryListReq(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;
    /// <summary>
    /// Value that PayloadType reports while bit 1 is clear. Because an unset field is not written,
    /// a receiver sees the field as absent rather than as this value.
    /// </summary>
    private readonly static ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaSymbolCategoryReq;

    private ProtoOAPayloadType payloadType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType {
      // Example: a fresh request reads PayloadType as ProtoOaSymbolCategoryReq with HasPayloadType
      // false. Assigning any value, including that same one, sets the bit, and the field is then
      // serialized.
      get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
      set {
        _hasBits0 |= 1;
        payloadType_ = value;
      }
    }
    /// <summary>Gets whether the "payloadType" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "payloadType" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType() {
      // Only the presence bit is cleared; payloadType_ keeps its old value, but the getter no
      // longer returns it.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "ctidTraderAccountId" field.</summary>
    public const int CtidTraderAccountIdFieldNumber = 2;
    private readonly static long CtidTraderAccountIdDefaultValue = 0L;

    private long ctidTraderAccountId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
      // An unset account id reads as 0, so callers cannot tell it from an explicit 0 without
      // checking HasCtidTraderAccountId.
      get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
      set {
        _hasBits0 |= 2;
        ctidTraderAccountId_ = value;
      }
    }
    /// <summary>Gets whether the "ctidTraderAccountId" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "ctidTraderAccountId" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() {
      _hasBits0 &= ~2;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOASymbolCategoryListReq);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOASymbolCategoryListReq other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Comparison goes through the getters, so an unset field is compared by its default value.
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Only fields marked present contribute; with nothing set and no unknown fields, the hash
      // stays 1.
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the buffer-based writer, which ends up in InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (HasPayloadType) {
        // Tag 8 is field 1 with the varint wire type (1 << 3 | 0); tag 16 below is field 2 with
        // the varint wire type (2 << 3 | 0).
        output.WriteRawTag(8);
        output.WriteEnum((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
      }
      if (_unknownFields != null) {
        // Unknown fields are appended after the known fields.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (HasPayloadType) {
        // Each set scalar costs one tag byte plus its varint length, and the total must match what
        // InternalWriteTo emits.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        // Example: an account id of 300 needs two varint bytes, so this field adds 3 to the size.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOASymbolCategoryListReq other) {
      if (other == null) {
        return;
      }
      // Only fields that the source marks present overwrite this instance; fields unset in the
      // source leave existing values alone.
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
      }
      // Unknown fields from both messages are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits hold the wire type, and 4 means end-group. Returning here leaves that
        // tag to the caller instead of storing it as an unknown field.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        // Dispatch is on the whole tag, so a known field number that arrives with a different wire
        // type falls to the default case and is kept as an unknown field.
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // The raw integer is cast without a range check, so values outside the enum's named
            // members are stored as they are. If the tag repeats, the later value overwrites the
            // earlier one.
            PayloadType = (global::CYRINO.Ctrader.ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 16: {
            CtidTraderAccountId = input.ReadInt64();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Response message with the same two optional scalars and presence mask as the request, plus a
  /// repeated list of symbol categories that has no presence bit and is never null.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  internal sealed class ProtoOASymbolCategoryListRes : pb::IMessage<ProtoOASymbolCategoryListRes>, pb::IBufferMessage
  {
    private static readonly pb::MessageParser<ProtoOASymbolCategoryListRes> _parser = new pb::MessageParser<ProtoOASymbolCategoryListRes>(() => new ProtoOASymbolCategoryListRes());
    private pb::UnknownFieldSet _unknownFields;
    private int _hasBits0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOASymbolCategoryListRes> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::CYRINO.Ctrader.OpenApiMessagesReflection.Descriptor.MessageTypes[67]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbolCategoryListRes() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbolCategoryListRes(ProtoOASymbolCategoryListRes other) : this() {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      // The copy gets its own list through Clone, so adding or removing entries on one message
      // does not change the other's list.
      symbolCategory_ = other.symbolCategory_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbolCategoryListRes Clone() {
      return new ProtoOASymbolCategoryListRes(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;
    /// <summary>
    /// This default differs from the request's: an unset PayloadType here reads as
    /// ProtoOaSymbolCategoryRes.
    /// </summary>
    private readonly static ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaSymbolCategoryRes;

    private ProtoOAPayloadType payloadType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType {
      get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
      set {
        _hasBits0 |= 1;
        payloadType_ = value;
      }
    }
    /// <summary>Gets whether the "payloadType" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "payloadType" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType() {
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "ctidTraderAccountId" field.</summary>
    public const int CtidTraderAccountIdFieldNumber = 2;
    private readonly static long CtidTraderAccountIdDefaultValue = 0L;

    private long ctidTraderAccountId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
      get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
      set {
        _hasBits0 |= 2;
        ctidTraderAccountId_ = value;
      }
    }
    /// <summary>Gets whether the "ctidTraderAccountId" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "ctidTraderAccountId" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "symbolCategory" field.</summary>
    public const int SymbolCategoryFieldNumber = 3;
    /// <summary>
    /// Tag 26 is field 3 with the length-delimited wire type (3 &lt;&lt; 3 | 2). Each category is
    /// written as that tag, a length and then its bytes, and is read back with
    /// ProtoOASymbolCategory.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::CYRINO.Ctrader.ProtoOASymbolCategory> _repeated_symbolCategory_codec
        = pb::FieldCodec.ForMessage(26, global::CYRINO.Ctrader.ProtoOASymbolCategory.Parser);
    /// <summary>
    /// Readonly and created with the instance, so SymbolCategory never returns null; callers edit
    /// this list in place instead of replacing it.
    /// </summary>
    private readonly pbc::RepeatedField<global::CYRINO.Ctrader.ProtoOASymbolCategory> symbolCategory_ = new pbc::RepeatedField<global::CYRINO.Ctrader.ProtoOASymbolCategory>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CYRINO.Ctrader.ProtoOASymbolCategory> SymbolCategory {
      get { return symbolCategory_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOASymbolCategoryListRes);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOASymbolCategoryListRes other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      // Lists are compared element by element in order, so the same categories in a different
      // order make the messages unequal.
      if(!symbolCategory_.Equals(other.symbolCategory_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
      // The list always feeds into the hash, even when it is empty.
      hash ^= symbolCategory_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (HasPayloadType) {
        output.WriteRawTag(8);
        output.WriteEnum((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
      }
      // Categories are written after the two scalars and before any unknown fields.
      symbolCategory_.WriteTo(ref output, _repeated_symbolCategory_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (HasPayloadType) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      // Adds, for each category, the tag byte, a length prefix and the category's own encoded
      // size.
      size += symbolCategory_.CalculateSize(_repeated_symbolCategory_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOASymbolCategoryListRes other) {
      if (other == null) {
        return;
      }
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
      }
      // Source categories are appended after the existing ones; for example, merging a source with
      // 2 categories into a message that holds 3 leaves 5.
      symbolCategory_.Add(other.symbolCategory_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            PayloadType = (global::CYRINO.Ctrader.ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 16: {
            CtidTraderAccountId = input.ReadInt64();
            break;
          }
          case 26: {
            // Each occurrence of tag 26 adds categories, so entries spread across the stream
            // accumulate in arrival order.
            symbolCategory_.AddEntriesFrom(ref input, _repeated_symbolCategory_codec);
            break;
          }
        }
      }
    }

  }
