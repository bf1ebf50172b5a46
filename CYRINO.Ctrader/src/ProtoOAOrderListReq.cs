/*
 * Holds a request with four optional scalar fields (a payload type, an account id and two int64
 * timestamps) and converts it to and from the protobuf wire format. Each setter records presence
 * in a bit of _hasBits0. The Has and Clear members, hashing, sizing, writing and merging all
 * consult those bits, so an unset field reads as its default yet is never written. Parsing goes
 * through Parser or MergeFrom(CodedInputStream) into InternalMergeFrom, and output goes through
 * WriteTo into InternalWriteTo, with CalculateSize giving the byte count that writing produces.
 * Tags with no case here are kept and written back.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAOrderListReq : pb::IMessage<ProtoOAOrderListReq>
    , pb::IBufferMessage
{
    /// <summary>
    /// Shared parser for this type; its factory gives each parse a fresh empty instance, which the
    /// parser then fills through the merge path, so parsed messages never share field state.
    /// </summary>
    private static readonly pb::MessageParser<ProtoOAOrderListReq> _parser = new pb::MessageParser<ProtoOAOrderListReq>(() => new ProtoOAOrderListReq());
    /// <summary>
    /// Holds fields read from the wire whose tags have no case in InternalMergeFrom; it stays null
    /// until one arrives, which the hashing, sizing and writing code check for.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits: 1 for payloadType, 2 for ctidTraderAccountId, 4 for fromTimestamp and 8 for
    /// toTimestamp. A set bit means the field was assigned, even if it was assigned its default
    /// value.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOAOrderListReq> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Picks this message's descriptor by its position, 35, among the message types of
      // OpenApiMessagesReflection.Descriptor; reflection and the JSON text from ToString rely on
      // it.
      get { return OpenApiMessagesReflection.Descriptor.MessageTypes[35]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAOrderListReq() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAOrderListReq(ProtoOAOrderListReq other) : this() {
      // Copying the presence bits along with the raw values keeps track of which fields were set,
      // so the copy writes exactly the same fields as the original.
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      fromTimestamp_ = other.fromTimestamp_;
      toTimestamp_ = other.toTimestamp_;
      // Unknown fields are cloned rather than shared, so merging into the copy later leaves the
      // original's set untouched.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAOrderListReq Clone() {
      return new ProtoOAOrderListReq(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;
    /// <summary>
    /// Returned by PayloadType while bit 1 is clear, so an unset request still reads as
    /// ProtoOaOrderListReq even though nothing is written for field 1.
    /// </summary>
    private readonly static ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaOrderListReq;

    private ProtoOAPayloadType payloadType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType {
      // Reading falls back to the default when the bit is clear. Setting always marks the field
      // present, so assigning the default value still causes field 1 to be written.
      get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
      set {
        _hasBits0 |= 1;
        payloadType_ = value;
      }
    }
    /// <summary>Gets whether the "payloadType" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "payloadType" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType() {
      // Clears only the presence bit; the stored value stays, but the getter hides it and returns
      // the default again.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "ctidTraderAccountId" field.</summary>
    public const int CtidTraderAccountIdFieldNumber = 2;
    private readonly static long CtidTraderAccountIdDefaultValue = 0L;

    private long ctidTraderAccountId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
      // Reads 0 when bit 2 is clear, so an unset id and an id set to 0 look alike here;
      // HasCtidTraderAccountId tells them apart.
      get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
      set {
        _hasBits0 |= 2;
        ctidTraderAccountId_ = value;
      }
    }
    /// <summary>Gets whether the "ctidTraderAccountId" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "ctidTraderAccountId" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "fromTimestamp" field.</summary>
    public const int FromTimestampFieldNumber = 3;
    private readonly static long FromTimestampDefaultValue = 0L;

    private long fromTimestamp_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long FromTimestamp {
      // Raw int64 with no unit or range check in this class; 0 is returned while bit 4 is clear.
      get { if ((_hasBits0 & 4) != 0) { return fromTimestamp_; } else { return FromTimestampDefaultValue; } }
      set {
        _hasBits0 |= 4;
        fromTimestamp_ = value;
      }
    }
    /// <summary>Gets whether the "fromTimestamp" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasFromTimestamp {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "fromTimestamp" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearFromTimestamp() {
      _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "toTimestamp" field.</summary>
    public const int ToTimestampFieldNumber = 4;
    private readonly static long ToTimestampDefaultValue = 0L;

    private long toTimestamp_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long ToTimestamp {
      // Same pattern as FromTimestamp using bit 8; this class enforces no ordering between the two
      // timestamps.
      get { if ((_hasBits0 & 8) != 0) { return toTimestamp_; } else { return ToTimestampDefaultValue; } }
      set {
        _hasBits0 |= 8;
        toTimestamp_ = value;
      }
    }
    /// <summary>Gets whether the "toTimestamp" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasToTimestamp {
      get { return (_hasBits0 & 8) != 0; }
    }
    /// <summary>Clears the value of the "toTimestamp" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearToTimestamp() {
      _hasBits0 &= ~8;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOAOrderListReq);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAOrderListReq other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares through the getters, so a field left unset and one set to its default compare
      // equal. Unknown fields must match as well.
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      if (FromTimestamp != other.FromTimestamp) return false;
      if (ToTimestamp != other.ToTimestamp) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in hashes of set fields only, so an empty message hashes to 1 unless
      // it carries unknown fields.
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
      if (HasFromTimestamp) hash ^= FromTimestamp.GetHashCode();
      if (HasToTimestamp) hash ^= ToTimestamp.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON for diagnostics; the DebuggerDisplay attribute on the class
      // shows this same text.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the library, which calls InternalWriteTo below through IBufferMessage.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order, each only when its presence bit is set. A tag is
      // the field number shifted left by three, ORed with the wire type: field 1 as a varint gives
      // 1<<3|0 = 8, and field 4 gives 4<<3 = 32.
      if (HasPayloadType) {
        output.WriteRawTag(8);
        output.WriteEnum((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
      }
      if (HasFromTimestamp) {
        output.WriteRawTag(24);
        output.WriteInt64(FromTimestamp);
      }
      if (HasToTimestamp) {
        output.WriteRawTag(32);
        output.WriteInt64(ToTimestamp);
      }
      // Unknown fields go last, so a message that is parsed and written again keeps data for tags
      // this class doesn't handle.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must match what InternalWriteTo emits: each set field costs one tag byte plus its varint.
      // For example, CtidTraderAccountId = 300 needs a 2-byte varint and so adds 3, while a
      // negative int64 always takes 10 bytes and adds 11.
      int size = 0;
      if (HasPayloadType) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      if (HasFromTimestamp) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(FromTimestamp);
      }
      if (HasToTimestamp) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(ToTimestamp);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAOrderListReq other) {
      // A null source is ignored rather than throwing.
      if (other == null) {
        return;
      }
      // Only fields present on the source overwrite this message. They go through the setters, so
      // their presence bits get set here too, and fields the source lacks are left as they are.
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
      }
      if (other.HasFromTimestamp) {
        FromTimestamp = other.FromTimestamp;
      }
      if (other.HasToTimestamp) {
        ToTimestamp = other.ToTimestamp;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads from the stream into this message through InternalMergeFrom; fields already set here
      // stay unless the input carries them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop; a tag that appears twice
      // simply overwrites the earlier value.
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag without a case is stored rather than dropped, so it survives a later write.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // The integer read is cast to the enum without checking that it names a defined
            // member.
            PayloadType = (ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 16: {
            CtidTraderAccountId = input.ReadInt64();
            break;
          }
          case 24: {
            FromTimestamp = input.ReadInt64();
            break;
          }
          case 32: {
            ToTimestamp = input.ReadInt64();
            break;
          }
        }
      }
    }

  }

  #endregion
