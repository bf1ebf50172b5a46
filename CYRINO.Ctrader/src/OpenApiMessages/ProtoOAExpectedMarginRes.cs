/*
 * Holds a response message carrying a payload type, an account id, a list of ProtoOAExpectedMargin
 * entries and a MoneyDigits value, and converts it to and from the protobuf binary wire format.
 * PayloadType, CtidTraderAccountId and MoneyDigits record presence in _hasBits0, so their getters
 * return defaults until set, and only present values are written, hashed or merged. Margin has no
 * presence bit and is simply empty when absent. Serialization runs WriteTo, WriteRawMessage, then
 * InternalWriteTo in ascending field number, and CalculateSize follows the same steps. Parsing
 * runs through Parser or MergeFrom into InternalMergeFrom, which decodes each margin entry with
 * ProtoOAExpectedMargin.Parser and keeps unrecognised fields.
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
///     Response with the margin needed to open a position.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAExpectedMarginRes : pb::IMessage<ProtoOAExpectedMarginRes>
    , pb::IBufferMessage
{
    /// <summary>
    /// Shared parser whose factory supplies an empty instance for each parse, which
    /// InternalMergeFrom then fills.
    /// </summary>
    private static readonly pb::MessageParser<ProtoOAExpectedMarginRes> _parser = new pb::MessageParser<ProtoOAExpectedMarginRes>(() => new ProtoOAExpectedMarginRes());
    /// <summary>
    /// Collects fields whose tags InternalMergeFrom has no case for; it stays null until one
    /// arrives, and its fields are emitted after the known ones.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence mask with bit 1 for PayloadType, bit 2 for CtidTraderAccountId and bit 4 for
    /// MoneyDigits; Margin, field 3, has no bit, so the numbering of bits does not follow field
    /// numbers.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOAExpectedMarginRes> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor
    {
        // Selects this message's schema by its fixed position in the generated file descriptor's
        // message list, so the index has to stay aligned with that list.
        get { return global::OpenApiMessages.OpenApiMessagesReflection.Descriptor.MessageTypes[38]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAExpectedMarginRes()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAExpectedMarginRes(ProtoOAExpectedMarginRes other) : this()
    {
        // Presence bits are copied together with the backing values, so a field that is unset in
        // the source stays unset in the copy.
        _hasBits0 = other._hasBits0;
        payloadType_ = other.payloadType_;
        ctidTraderAccountId_ = other.ctidTraderAccountId_;
        // The copy gets its own list, so adding to or clearing either message's Margin does not
        // change the other's list.
        margin_ = other.margin_.Clone();
        moneyDigits_ = other.moneyDigits_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAExpectedMarginRes Clone()
    {
        // Delegates to the copy constructor, which must be extended whenever a field is added.
        return new ProtoOAExpectedMarginRes(this);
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
            // When bit 1 is unset the getter returns PayloadTypeDefaultValue, the response's own
            // payload kind, so a fresh message already reports its type.
            if ((_hasBits0 & 1) != 0)
            {
                return payloadType_;
            }
            return PayloadTypeDefaultValue;
        }
        set
        {
            // The bit is set even for a value equal to the default, so the field counts as present
            // and tag 8 is written.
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
        // Only the bit is cleared; payloadType_ keeps its value, but the getter ignores it from
        // then on.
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
            // An unset account id reads as 0; only HasCtidTraderAccountId tells it apart from an
            // explicit 0.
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
        // Clearing bit 2 makes the getter return 0 and leaves field 2 out of the output.
        _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "margin" field.</summary>
    public const int MarginFieldNumber = 3;

    /// <summary>
    /// Tag 26 is field 3 with the length-delimited wire type ((3 &lt;&lt; 3) | 2), so each entry is
    /// written as its own tag, length prefix and body, and read back through
    /// ProtoOAExpectedMargin.Parser. For example, an entry whose body is 10 bytes costs 1 + 1 + 10
    /// = 12 bytes.
    /// </summary>
    private static readonly pb::FieldCodec<global::OpenApiMessages.ProtoOAExpectedMargin> _repeated_margin_codec
        = pb::FieldCodec.ForMessage(26, global::OpenApiMessages.ProtoOAExpectedMargin.Parser);
    /// <summary>
    /// Readonly and never null; an empty list writes nothing and is the state after parsing input
    /// with no field 3.
    /// </summary>
    private readonly pbc::RepeatedField<global::OpenApiMessages.ProtoOAExpectedMargin> margin_ = new pbc::RepeatedField<global::OpenApiMessages.ProtoOAExpectedMargin>();

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::OpenApiMessages.ProtoOAExpectedMargin> Margin
    {
        // Hands out the live list, so entries are added or removed on it directly; there is no
        // setter.
        get { return margin_; }
    }

    /// <summary>Field number for the "moneyDigits" field.</summary>
    public const int MoneyDigitsFieldNumber = 4;

    private uint moneyDigits_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint MoneyDigits
    {
        get
        {
            if ((_hasBits0 & 4) != 0)
            {
                return moneyDigits_;
            }
            // An unset MoneyDigits reads as 0, the same as an explicit 0 except for
            // HasMoneyDigits.
            return MoneyDigitsDefaultValue;
        }
        set
        {
            // Assigning any value, including 0, marks the field present, so tag 32 is written for
            // it.
            _hasBits0 |= 4;
            moneyDigits_ = value;
        }
    }

    /// <returns>Whether the MoneyDigits field is set.</returns>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMoneyDigits => (_hasBits0 & 4) != 0;

    /// <summary>Clears the value of the MoneyDigits field.</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMoneyDigits()
    {
        // After clearing, the getter returns 0 and field 4 is no longer written, hashed or merged.
        _hasBits0 &= ~4;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        // A null argument or one of another type becomes null through as, and the typed overload
        // returns false.
        return Equals(other as ProtoOAExpectedMarginRes);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAExpectedMarginRes other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // Compares through the getters, so an unset field equals one explicitly set to its
        // default.
        if (PayloadType != other.PayloadType)
        {
            return false;
        }
        if (CtidTraderAccountId != other.CtidTraderAccountId)
        {
            return false;
        }
        // Margin lists must have the same length and pairwise-equal entries in the same order.
        if (!margin_.Equals(other.margin_))
        {
            return false;
        }
        if (MoneyDigits != other.MoneyDigits)
        {
            return false;
        }
        // Static object.Equals treats two null sets as equal, so messages without unknown fields
        // are settled by the checks above.
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // Starts at 1 and XORs in the present scalars, the margin list's hash and any unknown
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
        hash ^= margin_.GetHashCode();
        if (HasMoneyDigits)
        {
            hash ^= MoneyDigits.GetHashCode();
        }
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
        // Renders the fields as JSON text, which the DebuggerDisplay attribute shows in the
        // debugger.
        return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
        // WriteRawMessage sets up a write context over the stream and calls InternalWriteTo.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
        // Fields are written in ascending field number; tag 8 is field 1 and tag 16 is field 2,
        // both varints.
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
        // Margin, field 3, is written between fields 2 and 4 to keep that order, with one tag-26
        // record per entry and nothing for an empty list.
        margin_.WriteTo(ref output, _repeated_margin_codec);
        if (HasMoneyDigits)
        {
            // Tag 32 is field 4 with the varint wire type.
            output.WriteRawTag(32);
            output.WriteUInt32(MoneyDigits);
        }
        if (_unknownFields != null)
        {
            // Unknown fields are appended after every known field.
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Follows InternalWriteTo step by step; each added 1 is the single tag byte used for field
        // numbers below 16. For example, MoneyDigits = 2 adds 1 + 1 = 2 bytes.
        var size = 0;
        if (HasPayloadType)
        {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
        }
        // The codec adds, for every entry, its tag, its length prefix and its body size.
        size += margin_.CalculateSize(_repeated_margin_codec);
        if (HasMoneyDigits)
        {
            size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MoneyDigits);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAExpectedMarginRes other)
    {
        // A null source returns at once without changing anything.
        if (other == null)
        {
            return;
        }
        // Only scalars present in the source overwrite this message's values; absent ones are left
        // alone.
        if (other.HasPayloadType)
        {
            PayloadType = other.PayloadType;
        }
        if (other.HasCtidTraderAccountId)
        {
            CtidTraderAccountId = other.CtidTraderAccountId;
        }
        // Margin entries from the source are appended after the existing ones rather than
        // replacing them, so a list of 1 merged with a list of 2 holds 3 entries.
        margin_.Add(other.margin_);
        if (other.HasMoneyDigits)
        {
            MoneyDigits = other.MoneyDigits;
        }
        // Unknown fields from both messages are combined into this message's set.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
        // Parsing merges into the existing state without resetting it, so a reused instance keeps
        // its earlier margin entries.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 once the input is used up, which stops the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 in the low three bits is an end group; returning leaves that tag to the
            // enclosing reader.
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }
            // A scalar tag that occurs twice keeps its last value.
            switch (tag)
            {
                default:
                    // Tags without a case, such as fields from a newer schema, are stored rather
                    // than discarded, so they survive reserialization.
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
                // Only the length-delimited tag is handled for margins, because message entries
                // are never packed; each occurrence parses one more entry and appends it.
                case 26:
                {
                    margin_.AddEntriesFrom(ref input, _repeated_margin_codec);
                    break;
                }
                case 32:
                {
                    // Reads the value as an unsigned varint and sets presence bit 4 through the
                    // setter.
                    MoneyDigits = input.ReadUInt32();
                    break;
                }
            }
        }
    }

    /// <summary>Default value for the PayloadType field.</summary>
    private static readonly ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaExpectedMarginRes;

    /// <summary>Default value for the CtidTraderAccountId field.</summary>
    private static readonly long CtidTraderAccountIdDefaultValue = 0L;

    /// <summary>Default value for the MoneyDigits field.</summary>
    private static readonly uint MoneyDigitsDefaultValue = 0;
}
#endregion
#endregion
