/*
 * Holds a response carrying a payload type, an account id, a list of ProtoOAOrder messages and a
 * hasMore flag, and converts it to and from the protobuf wire format. The three scalar fields
 * track presence in _hasBits0 and read as defaults when unset, while the order list has no
 * presence bit and writes nothing when empty. Parser and MergeFrom(CodedInputStream) reach
 * InternalMergeFrom, which appends each order it reads. WriteTo reaches InternalWriteTo, whose
 * output size CalculateSize must predict, and MergeFrom(ProtoOAOrderListRes) overwrites set
 * scalars and appends the other message's orders.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAOrderListRes : pb::IMessage<ProtoOAOrderListRes>
    , pb::IBufferMessage
{
    private static readonly pb::MessageParser<ProtoOAOrderListRes> _parser = new pb::MessageParser<ProtoOAOrderListRes>(() => new ProtoOAOrderListRes());
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits: 1 for payloadType, 2 for ctidTraderAccountId and 4 for hasMore; the order
    /// list needs none.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOAOrderListRes> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Descriptor at position 36 among the message types of OpenApiMessagesReflection.Descriptor,
      // used by reflection and by the JSON text from ToString.
      get { return OpenApiMessagesReflection.Descriptor.MessageTypes[36]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAOrderListRes() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAOrderListRes(ProtoOAOrderListRes other) : this() {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      // The list is cloned, so adding to or clearing the copy's orders leaves the original's list
      // unchanged; the other fields are plain values.
      order_ = other.order_.Clone();
      hasMore_ = other.hasMore_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAOrderListRes Clone() {
      return new ProtoOAOrderListRes(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;
    /// <summary>
    /// Returned while bit 1 is clear, so an unset response still reads as ProtoOaOrderListRes but
    /// writes nothing for field 1.
    /// </summary>
    private readonly static ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaOrderListRes;

    private ProtoOAPayloadType payloadType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType {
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
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "ctidTraderAccountId" field.</summary>
    public const int CtidTraderAccountIdFieldNumber = 2;
    private readonly static long CtidTraderAccountIdDefaultValue = 0L;

    private long ctidTraderAccountId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
      // Falls back to 0 when bit 2 is clear; HasCtidTraderAccountId separates an unset id from an
      // explicit 0.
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

    /// <summary>Field number for the "order" field.</summary>
    public const int OrderFieldNumber = 3;

    /// <summary>
    /// Codec for the order elements. Tag 26 is field 3 with wire type 2 (3&lt;&lt;3|2), so each
    /// order is written as its own tag, length prefix and message body, and is parsed back through
    /// ProtoOAOrder.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<ProtoOAOrder> _repeated_order_codec
        = pb::FieldCodec.ForMessage(26, ProtoOAOrder.Parser);
    /// <summary>
    /// Readonly and created with the instance, so Order is never null; callers add or remove orders
    /// on the returned list itself, since no setter exists.
    /// </summary>
    private readonly pbc::RepeatedField<ProtoOAOrder> order_ = new pbc::RepeatedField<ProtoOAOrder>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<ProtoOAOrder> Order {
      get { return order_; }
    }

    /// <summary>Field number for the "hasMore" field.</summary>
    public const int HasMoreFieldNumber = 4;
    private readonly static bool HasMoreDefaultValue = false;

    private bool hasMore_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMore {
      // False while bit 4 is clear, so HasMore alone can't tell an unset flag from an explicit
      // false; HasHasMore can.
      get { if ((_hasBits0 & 4) != 0) { return hasMore_; } else { return HasMoreDefaultValue; } }
      set {
        _hasBits0 |= 4;
        hasMore_ = value;
      }
    }
    /// <summary>Gets whether the "hasMore" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasHasMore {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "hasMore" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearHasMore() {
      _hasBits0 &= ~4;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOAOrderListRes);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAOrderListRes other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Scalars compare through the getters, so unset and set-to-default values match. The order
      // lists must hold equal elements in the same order.
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      if(!order_.Equals(other.order_)) return false;
      if (HasMore != other.HasMore) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only the scalars that are set, while the order list's hash is
      // always mixed in, even when the list is empty.
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
      hash ^= order_.GetHashCode();
      if (HasHasMore) hash ^= HasMore.GetHashCode();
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
      // Hands off to the library, which calls InternalWriteTo below through IBufferMessage.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields go out in field-number order. Each order becomes one tag-26 record through the
      // codec, an empty list writes nothing, and the hasMore tag is 4<<3|0 = 32.
      if (HasPayloadType) {
        output.WriteRawTag(8);
        output.WriteEnum((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
      }
      order_.WriteTo(ref output, _repeated_order_codec);
      if (HasHasMore) {
        output.WriteRawTag(32);
        output.WriteBool(HasMore);
      }
      // Unknown fields go last, so data under tags this class doesn't handle survives being parsed
      // and written again.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Has to equal the byte count InternalWriteTo produces. A set hasMore costs 1 tag byte plus
      // 1 byte for the bool. For orders the codec sums the tag, length varint and body of each
      // element, so two orders of 20 bytes each add 2 × (1 + 1 + 20) = 44.
      int size = 0;
      if (HasPayloadType) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      size += order_.CalculateSize(_repeated_order_codec);
      if (HasHasMore) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAOrderListRes other) {
      // A null source is ignored rather than throwing.
      if (other == null) {
        return;
      }
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
      }
      // Orders are appended, never replaced: merging a source with 2 orders into a message holding
      // 3 leaves 5.
      order_.Add(other.order_);
      if (other.HasHasMore) {
        HasMore = other.HasMore;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads from the stream into this message through InternalMergeFrom, so any orders already
      // held are kept and new ones are added after them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reading stops at tag 0, the end of input. Each tag-26 record adds one more order, so
      // orders accumulate across the stream and across repeated merges.
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag without a case is stored rather than dropped, so it is written back out
            // later.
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
          case 26: {
            order_.AddEntriesFrom(ref input, _repeated_order_codec);
            break;
          }
          case 32: {
            // A later hasMore tag overwrites an earlier one, and ReadBool treats any nonzero
            // varint as true.
            HasMore = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  #endregion
