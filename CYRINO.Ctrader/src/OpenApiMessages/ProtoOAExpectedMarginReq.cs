/*
 * Holds a request message with a payload type, an account id, a symbol id and a list of volumes,
 * and converts it to and from the protobuf binary wire format. The three scalar fields record
 * whether they are present in the _hasBits0 bit mask. Until a setter runs, their getters return
 * per-field defaults, and only present scalars are written or hashed. Writing runs WriteTo, then
 * WriteRawMessage, then InternalWriteTo, which emits fields in ascending field number;
 * CalculateSize follows the same steps to count bytes without writing. Reading goes through Parser
 * or MergeFrom(CodedInputStream) into InternalMergeFrom, which sets scalars, appends volumes and
 * keeps unrecognised fields so a round trip carries them along.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace OpenApiMessages;

#region Messages
/// <summary>
///     Request for the margin needed to open a position.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAExpectedMarginReq : pb::IMessage<ProtoOAExpectedMarginReq>
    , pb::IBufferMessage
{
    /// <summary>
    /// Shared parser whose factory supplies an empty instance for each parse, which is then filled
    /// through InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<ProtoOAExpectedMarginReq> _parser = new pb::MessageParser<ProtoOAExpectedMarginReq>(() => new ProtoOAExpectedMarginReq());
    /// <summary>
    /// Holds fields read from input whose tags this class has no case for; it stays null until such
    /// a field arrives, and is written back out after the known fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence mask with bit 1 for PayloadType, bit 2 for CtidTraderAccountId and bit 4 for
    /// SymbolId; a set bit means the field was assigned, even to its default value, and so it is
    /// serialized.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOAExpectedMarginReq> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor
    {
        // Picks this message's schema by its fixed position in the generated file descriptor's
        // message list, so the index has to stay in step with that list.
        get { return global::OpenApiMessages.OpenApiMessagesReflection.Descriptor.MessageTypes[37]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAExpectedMarginReq()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAExpectedMarginReq(ProtoOAExpectedMarginReq other) : this()
    {
        // Copying the mask along with the backing fields keeps presence intact: a field cleared in
        // the source still reads as its default in the copy, even though its old backing value is
        // carried over.
        _hasBits0 = other._hasBits0;
        payloadType_ = other.payloadType_;
        ctidTraderAccountId_ = other.ctidTraderAccountId_;
        symbolId_ = other.symbolId_;
        // Cloning the list means a later Add or Clear on either message leaves the other's volumes
        // untouched; the elements are longs, so nothing else is shared.
        volume_ = other.volume_.Clone();
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAExpectedMarginReq Clone()
    {
        // Delegates to the copy constructor, so a field added to this class is only copied if it
        // is added there too.
        return new ProtoOAExpectedMarginReq(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;

    private ProtoOAPayloadType payloadType_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType
    {
        get
        {
            // When bit 1 is unset the getter falls back to PayloadTypeDefaultValue, the request's
            // own payload kind, so a fresh message reports its type without any setter being
            // called.
            if ((_hasBits0 & 1) != 0)
            {
                return payloadType_;
            }
            return PayloadTypeDefaultValue;
        }
        set
        {
            // The bit is set even when the value equals the default, which marks the field present
            // so InternalWriteTo still emits tag 8 for it.
            _hasBits0 |= 1;
            payloadType_ = value;
        }
    }

    /// <returns>Whether the PayloadType field is set.</returns>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType => (_hasBits0 & 1) != 0;

    /// <summary>Clears the value of the PayloadType field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType()
    {
        // Only the presence bit is cleared; payloadType_ keeps its old value, but it is no longer
        // read, written, hashed or merged.
        _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "ctidTraderAccountId" field.</summary>
    public const int CtidTraderAccountIdFieldNumber = 2;

    private long ctidTraderAccountId_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId
    {
        get
        {
            if ((_hasBits0 & 2) != 0)
            {
                return ctidTraderAccountId_;
            }
            // An unset account id reads as 0; HasCtidTraderAccountId is the only way to tell that
            // apart from an explicit 0.
            return CtidTraderAccountIdDefaultValue;
        }
        set
        {
            _hasBits0 |= 2;
            ctidTraderAccountId_ = value;
        }
    }

    /// <returns>Whether the CtidTraderAccountId field is set.</returns>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId => (_hasBits0 & 2) != 0;

    /// <summary>Clears the value of the CtidTraderAccountId field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId()
    {
        // After this the getter returns 0 and field 2 is left out of InternalWriteTo and
        // CalculateSize.
        _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "symbolId" field.</summary>
    public const int SymbolIdFieldNumber = 3;

    private long symbolId_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long SymbolId
    {
        get
        {
            if ((_hasBits0 & 4) != 0)
            {
                return symbolId_;
            }
            // An unset symbol id reads as 0, the same as an explicit 0 except for HasSymbolId.
            return SymbolIdDefaultValue;
        }
        set
        {
            _hasBits0 |= 4;
            symbolId_ = value;
        }
    }

    /// <returns>Whether the SymbolId field is set.</returns>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSymbolId => (_hasBits0 & 4) != 0;

    /// <summary>Clears the value of the SymbolId field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSymbolId()
    {
        // Clearing bit 4 drops field 3 from the output.
        _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "volume" field.</summary>
    public const int VolumeFieldNumber = 4;

    /// <summary>
    /// Tag 32 is field 4 with the varint wire type ((4 &lt;&lt; 3) | 0), so volumes are written
    /// unpacked, each as one tag byte plus its varint. For example, [100, 200] costs 1+1 plus 1+2,
    /// that is 5 bytes, because 200 needs two varint bytes.
    /// </summary>
    private static readonly pb::FieldCodec<long> _repeated_volume_codec = pb::FieldCodec.ForInt64(32);
    /// <summary>
    /// Readonly and never null, with no presence bit: an empty list means no volumes, and nothing
    /// is written for it.
    /// </summary>
    private readonly pbc::RepeatedField<long> volume_ = new pbc::RepeatedField<long>();

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<long> Volume
    {
        // Returns the live list itself, so callers change volumes by adding to or removing from
        // it; there is no setter.
        get { return volume_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        // A null argument or one of another type becomes null through the as cast, and the typed
        // overload returns false for that.
        return Equals(other as ProtoOAExpectedMarginReq);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAExpectedMarginReq other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // Compares through the getters, so an unset field and one explicitly set to its default
        // count as equal.
        if (PayloadType != other.PayloadType)
        {
            return false;
        }
        if (CtidTraderAccountId != other.CtidTraderAccountId)
        {
            return false;
        }
        if (SymbolId != other.SymbolId)
        {
            return false;
        }
        // RepeatedField equality requires the same length and equal elements in the same order.
        if (!volume_.Equals(other.volume_))
        {
            return false;
        }
        // Static object.Equals treats two null sets as equal, so messages without unknown fields
        // are decided by the checks above.
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // Starts at 1 and XORs in only the present scalars, the volume list's hash and any unknown
        // fields.
        var hash = 1;
        if (HasPayloadType)
        {
            hash ^= PayloadType.GetHashCode();
        }
        if (HasCtidTraderAccountId)
        {
            hash ^= CtidTraderAccountId.GetHashCode();
        }
        if (HasSymbolId)
        {
            hash ^= SymbolId.GetHashCode();
        }
        hash ^= volume_.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        // Produces a JSON rendering of the fields, which the DebuggerDisplay attribute on the
        // class shows.
        return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
        // WriteRawMessage wraps the stream in a write context and calls back into InternalWriteTo.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
        // Fields go out in ascending field number; tags 8, 16 and 24 are fields 1, 2 and 3 with
        // the varint wire type.
        if (HasPayloadType)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int) PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            output.WriteRawTag(16);
            output.WriteInt64(CtidTraderAccountId);
        }
        if (HasSymbolId)
        {
            output.WriteRawTag(24);
            output.WriteInt64(SymbolId);
        }
        // Emits one tag and value per element using the codec, and nothing for an empty list.
        volume_.WriteTo(ref output, _repeated_volume_codec);
        if (_unknownFields != null)
        {
            // Unknown fields are written last, after all known fields.
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Follows InternalWriteTo field by field; each added 1 is the tag byte, since field
        // numbers below 16 fit in one byte. For example, CtidTraderAccountId = 300 adds 1 + 2 = 3
        // bytes.
        var size = 0;
        if (HasPayloadType)
        {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
        }
        if (HasSymbolId)
        {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(SymbolId);
        }
        size += volume_.CalculateSize(_repeated_volume_codec);
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAExpectedMarginReq other)
    {
        // A null source leaves this message unchanged.
        if (other == null)
        {
            return;
        }
        // Only scalars present in the source overwrite; absent ones leave this message's values
        // and presence bits as they are.
        if (other.HasPayloadType)
        {
            PayloadType = other.PayloadType;
        }
        if (other.HasCtidTraderAccountId)
        {
            CtidTraderAccountId = other.CtidTraderAccountId;
        }
        if (other.HasSymbolId)
        {
            SymbolId = other.SymbolId;
        }
        // Volumes are appended, not replaced: [1] merged with [2, 3] gives [1, 2, 3].
        volume_.Add(other.volume_);
        // The unknown fields of both messages are combined into this one's set.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
        // Parsing merges into the current contents without resetting them, so reading into a
        // reused instance keeps its earlier volumes.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the input, which ends the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // The low three bits are the wire type, and 4 marks an end group; returning here
            // leaves the group's closing tag to the enclosing reader.
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }
            // If a scalar tag appears more than once, the last value read wins.
            switch (tag)
            {
                default:
                    // Tags with no case here, such as fields from a newer schema, are kept in
                    // _unknownFields rather than dropped.
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                {
                    PayloadType = (global::OpenApiMessages.ProtoOAPayloadType) input.ReadEnum();
                    break;
                }
                case 16:
                {
                    CtidTraderAccountId = input.ReadInt64();
                    break;
                }
                case 24:
                {
                    SymbolId = input.ReadInt64();
                    break;
                }
                // Accepts 34, which is field 4 length-delimited (packed), as well as 32
                // (unpacked), so either encoding fills the same list.
                case 34:
                case 32:
                {
                    volume_.AddEntriesFrom(ref input, _repeated_volume_codec);
                    break;
                }
            }
        }
    }

    /// <summary>Default value for the PayloadType field.</summary>
    private static readonly ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaExpectedMarginReq;

    /// <summary>Default value for the CtidTraderAccountId field.</summary>
    private static readonly long CtidTraderAccountIdDefaultValue = 0L;

    /// <summary>Default value for the SymbolId field.</summary>
    private static readonly long SymbolIdDefaultValue = 0L;
}
#endregion
#endregion
