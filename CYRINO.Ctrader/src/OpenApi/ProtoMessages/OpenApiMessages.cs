/*
 * Defines two protocol-buffer message types: a depth event that carries an account id, a symbol
 * id, new ProtoOADepthQuote entries and ulong ids under DeletedQuotes, and a request that lists
 * long symbol ids for an account. Each class records which scalar fields are present as bits in
 * _hasBits0, so getters return static defaults until a setter or the parser marks a field present.
 * Serialization runs through CalculateSize and InternalWriteTo, and parsing runs from the static
 * Parser into InternalMergeFrom. Both walk the fields in field-number order and keep unrecognized
 * tags in _unknownFields. Clone, MergeFrom, Equals and GetHashCode all work from the same backing
 * fields and presence bits.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using pb = global::Google.Protobuf;

namespace OpenApi.ProtoMessages;

/// <summary>
/// Depth event for one SymbolId: NewQuotes holds quote entries and DeletedQuotes holds ulong ids.
/// The debugger shows the JSON text produced by ToString.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOADepthEvent : IMessage<ProtoOADepthEvent>, IMessage, global::System.IEquatable<ProtoOADepthEvent>, IDeepCloneable<ProtoOADepthEvent>, IBufferMessage
{
    /// <summary>
    /// The factory yields an empty instance, which InternalMergeFrom then fills; Parser returns
    /// this shared object.
    /// </summary>
    private static readonly MessageParser<ProtoOADepthEvent> _parser = new(() => new ProtoOADepthEvent());
    /// <summary>
    /// PayloadType returns this while bit 1 of _hasBits0 is clear, so an unset instance still
    /// reports the depth-event payload type. InternalWriteTo never writes it unless the field was
    /// set.
    /// </summary>
    private static readonly ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaDepthEvent;
    private static readonly long CtidTraderAccountIdDefaultValue = 0L;
    private static readonly ulong SymbolIdDefaultValue = 0uL;
    /// <summary>
    /// Tag 34 is field 4 with wire type 2 ((4 &lt;&lt; 3) | 2). Each quote is one length-delimited
    /// embedded message, decoded with ProtoOADepthQuote's parser.
    /// </summary>
    private static readonly FieldCodec<ProtoOADepthQuote> _repeated_newQuotes_codec
        = FieldCodec.ForMessage(34u, OpenApi.ProtoMessages.ProtoOADepthQuote.Parser);
    /// <summary>
    /// Tag 42 is field 5 with wire type 2 ((5 &lt;&lt; 3) | 2), so the ulong ids are written packed
    /// into one length-delimited block. The parser also accepts the unpacked tag 40.
    /// </summary>
    private static readonly FieldCodec<ulong> _repeated_deletedQuotes_codec
        = FieldCodec.ForUInt64(42u);

    /// <summary>
    /// Each tag used below is one of these numbers shifted left three bits, plus the wire type.
    /// </summary>
    public const int PayloadTypeFieldNumber = 1;
    public const int CtidTraderAccountIdFieldNumber = 2;
    public const int SymbolIdFieldNumber = 3;
    public const int NewQuotesFieldNumber = 4;
    public const int DeletedQuotesFieldNumber = 5;

    /// <summary>
    /// Holds fields whose tags this class does not recognize, so they are written back and counted
    /// in size, equality and hash. It stays null until one is read or merged.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits are 1 for PayloadType, 2 for CtidTraderAccountId and 4 for SymbolId. The
    /// repeated fields have no bit; an empty list simply writes nothing.
    /// </summary>
    private int _hasBits0;
    private ProtoOAPayloadType payloadType_;
    private long ctidTraderAccountId_;
    private ulong symbolId_;
    /// <summary>
    /// NewQuotes exposes this same readonly instance, so callers edit the list in place and cannot
    /// replace it. Only the copy constructor assigns it a different list, a clone.
    /// </summary>
    private readonly RepeatedField<OpenApi.ProtoMessages.ProtoOADepthQuote> newQuotes_ = [];
    private readonly RepeatedField<ulong> deletedQuotes_ = [];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<ProtoOADepthEvent> Parser => _parser;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => OpenApiMessagesReflection.Descriptor.MessageTypes[61];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType
    {
        // Returns the stored value only when bit 1 is set. Otherwise it returns the static
        // default, even if payloadType_ still holds an older value after ClearPayloadType.
        get => (_hasBits0 & 1) != 0 ? payloadType_ : PayloadTypeDefaultValue;
        set
        {
            // Setting the field marks it present, so it is serialized even when the value equals
            // the default.
            _hasBits0 |= 1;
            payloadType_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType { get => (_hasBits0 & 1) != 0; }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType() => _hasBits0 &= ~1;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId
    {
        // Follows the same presence pattern as PayloadType using bit 2; an unset field reads as 0.
        get => (_hasBits0 & 2) != 0 ? ctidTraderAccountId_ : CtidTraderAccountIdDefaultValue;
        set
        {
            _hasBits0 |= 2;
            ctidTraderAccountId_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId { get => (_hasBits0 & 2) != 0; }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() => _hasBits0 &= ~2;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong SymbolId
    {
        // Bit 4 governs presence; an unset field reads as 0.
        get => (_hasBits0 & 4) != 0 ? symbolId_ : SymbolIdDefaultValue;
        set
        {
            _hasBits0 |= 4;
            symbolId_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSymbolId { get => (_hasBits0 & 4) != 0; }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSymbolId() => _hasBits0 &= ~4;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RepeatedField<OpenApi.ProtoMessages.ProtoOADepthQuote> NewQuotes => newQuotes_;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RepeatedField<ulong> DeletedQuotes => deletedQuotes_;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOADepthEvent()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOADepthEvent(ProtoOADepthEvent other) : this()
    {
        // Copying _hasBits0 directly carries presence over, so a field cleared in the source stays
        // absent in the copy even though its stale backing value is copied too.
        _hasBits0 = other._hasBits0;
        payloadType_ = other.payloadType_;
        ctidTraderAccountId_ = other.ctidTraderAccountId_;
        symbolId_ = other.symbolId_;
        // RepeatedField.Clone copies the list and clones each message element, so editing the
        // copy's quotes leaves the source untouched.
        newQuotes_ = other.newQuotes_.Clone();
        deletedQuotes_ = other.deletedQuotes_.Clone();
        // UnknownFieldSet.Clone yields null for a null set, so the copy has no unknown fields when
        // the source has none.
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOADepthEvent Clone() => new(this);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as ProtoOADepthEvent);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOADepthEvent other)
    {
        if (other == null) return false;
        if (ReferenceEquals(other, this)) return true;
        // The comparison goes through the getters, so an absent field equals a present field that
        // holds the default value. For example, an unset SymbolId and one set to 0 both read 0.
        if (PayloadType != other.PayloadType) return false;
        if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
        if (SymbolId != other.SymbolId) return false;
        // RepeatedField equality compares element by element in order, so [a, b] and [b, a]
        // differ.
        if (!newQuotes_.Equals(other.newQuotes_)) return false;
        if (!deletedQuotes_.Equals(other.deletedQuotes_)) return false;
        // The static object.Equals treats two null unknown-field sets as equal.
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // Starts at 1 and XORs in each present scalar, both lists and any unknown fields. Absent
        // scalars contribute nothing.
        int result = 1;
        if (HasPayloadType) result ^= PayloadType.GetHashCode();
        if (HasCtidTraderAccountId) result ^= CtidTraderAccountId.GetHashCode();
        if (HasSymbolId) result ^= SymbolId.GetHashCode();
        result ^= newQuotes_.GetHashCode();
        result ^= deletedQuotes_.GetHashCode();
        if (_unknownFields != null) result ^= _unknownFields.GetHashCode();
        return result;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Each optional scalar is written only when its presence bit is set. Tag 8 is field 1 as a
        // varint ((1 << 3) | 0), 16 is field 2 and 24 is field 3, and each tag fits in one byte.
        if (HasPayloadType)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int)PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            output.WriteRawTag(16);
            output.WriteInt64(CtidTraderAccountId);
        }
        if (HasSymbolId)
        {
            output.WriteRawTag(24);
            output.WriteUInt64(SymbolId);
        }
        // Empty lists write nothing. newQuotes_ writes one tag-34 record per quote, while
        // deletedQuotes_ writes a single packed tag-42 block.
        newQuotes_.WriteTo(ref output, _repeated_newQuotes_codec);
        deletedQuotes_.WriteTo(ref output, _repeated_deletedQuotes_codec);
        // Unknown fields are written last, after the known fields in field-number order.
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (HasPayloadType)
        {
            // The 1 counts the single-byte tag, and the enum follows as a varint. A value of 5
            // adds 2 bytes in total, while a negative value takes 10 varint bytes.
            size += 1 + CodedOutputStream.ComputeEnumSize((int)PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            // For example, an account id of 300 needs a 2-byte varint, so this adds 3. A negative
            // long always takes 10 varint bytes plus the tag.
            size += 1 + CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
        }
        if (HasSymbolId)
        {
            size += 1 + CodedOutputStream.ComputeUInt64Size(SymbolId);
        }
        // The codec's tag decides the layout. For tag 42 this counts one tag, a length prefix and
        // the packed varints; for tag 34 it counts a tag, a length and a body for each quote.
        size += newQuotes_.CalculateSize(_repeated_newQuotes_codec);
        size += deletedQuotes_.CalculateSize(_repeated_deletedQuotes_codec);
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOADepthEvent other)
    {
        // A null source is ignored rather than throwing.
        if (other == null) return;
        // Scalars are copied only when present in other, so this instance keeps its own value
        // otherwise. If this has SymbolId 5 and other has none, 5 remains.
        if (other.HasPayloadType) PayloadType = other.PayloadType;
        if (other.HasCtidTraderAccountId) CtidTraderAccountId = other.CtidTraderAccountId;
        if (other.HasSymbolId) SymbolId = other.SymbolId;
        // Lists are appended, not replaced: quotes [a] merged with [b] give [a, b], and a deleted
        // id present in both lists appears twice.
        newQuotes_.Add(other.newQuotes_);
        deletedQuotes_.Add(other.deletedQuotes_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag yields 0 at the end of the input, which ends the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 marks the end of a group, so reading stops here and control returns to
            // the caller.
            if ((tag & 7) == 4) return;
            switch (tag)
            {
                // Any unrecognized tag, including a known field number with an unexpected wire
                // type, is stored in _unknownFields rather than rejected.
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    // The raw int is cast without a range check, so numbers outside the enum's
                    // named members are still stored and marked present.
                    PayloadType = (ProtoOAPayloadType)input.ReadEnum();
                    break;
                case 16:
                    CtidTraderAccountId = input.ReadInt64();
                    break;
                case 24:
                    SymbolId = input.ReadUInt64();
                    break;
                // Each tag-34 record holds one quote, appended in the order read.
                case 34:
                    newQuotes_.AddEntriesFrom(ref input, _repeated_newQuotes_codec);
                    break;
                // Both the packed form (42) and the unpacked form (40) of field 5 are accepted.
                // AddEntriesFrom chooses the layout from the tag just read.
                case 42:
                case 40:
                {
                    deletedQuotes_.AddEntriesFrom(ref input, _repeated_deletedQuotes_codec);
                    break;
                }
            }
        }
    }
}

/// <summary>
/// Request that names an account in CtidTraderAccountId and lists symbol ids in the repeated
/// SymbolId. Presence, cloning, merging and parsing follow the same pattern as the depth event,
/// with one presence bit fewer.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOASubscribeDepthQuotesReq : IMessage<ProtoOASubscribeDepthQuotesReq>, IMessage, global::System.IEquatable<ProtoOASubscribeDepthQuotesReq>, IDeepCloneable<ProtoOASubscribeDepthQuotesReq>, IBufferMessage
{
    private static readonly MessageParser<ProtoOASubscribeDepthQuotesReq> _parser = new(() => new ProtoOASubscribeDepthQuotesReq());
    /// <summary>
    /// PayloadType reports this request's own payload type while bit 1 is clear.
    /// </summary>
    private static readonly ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaSubscribeDepthQuotesReq;
    private static readonly long CtidTraderAccountIdDefaultValue = 0L;
    /// <summary>
    /// Tag 24 is field 3 with the varint wire type, so symbol ids are written unpacked, one tag per
    /// id. The parser also accepts the packed tag 26.
    /// </summary>
    private static readonly FieldCodec<long> _repeated_symbolId_codec
        = FieldCodec.ForInt64(24u);

    public const int PayloadTypeFieldNumber = 1;
    public const int CtidTraderAccountIdFieldNumber = 2;
    public const int SymbolIdFieldNumber = 3;

    private UnknownFieldSet _unknownFields;
    /// <summary>
    /// Bit 1 tracks PayloadType and bit 2 tracks CtidTraderAccountId; the symbol list has no
    /// presence bit.
    /// </summary>
    private int _hasBits0;
    private ProtoOAPayloadType payloadType_;
    private long ctidTraderAccountId_;
    /// <summary>
    /// Holds a list of longs despite its singular name. SymbolId exposes this same instance, so
    /// callers add symbols to it directly.
    /// </summary>
    private readonly RepeatedField<long> symbolId_ = [];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<ProtoOASubscribeDepthQuotesReq> Parser => _parser;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => OpenApiMessagesReflection.Descriptor.MessageTypes[62];

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType
    {
        // Returns payloadType_ only while bit 1 is set; otherwise it returns the default request
        // type.
        get => (_hasBits0 & 1) != 0 ? payloadType_ : PayloadTypeDefaultValue;
        set
        {
            _hasBits0 |= 1;
            payloadType_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType { get => (_hasBits0 & 1) != 0; }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType() => _hasBits0 &= ~1;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId
    {
        // Bit 2 governs presence; an unset field reads as 0.
        get => (_hasBits0 & 2) != 0 ? ctidTraderAccountId_ : CtidTraderAccountIdDefaultValue;
        set
        {
            _hasBits0 |= 2;
            ctidTraderAccountId_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId { get => (_hasBits0 & 2) != 0; }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() => _hasBits0 &= ~2;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RepeatedField<long> SymbolId => symbolId_;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeDepthQuotesReq()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeDepthQuotesReq(ProtoOASubscribeDepthQuotesReq other) : this()
    {
        // Presence bits are copied as they are, then the symbol list is cloned so the copy and the
        // source never share it.
        _hasBits0 = other._hasBits0;
        payloadType_ = other.payloadType_;
        ctidTraderAccountId_ = other.ctidTraderAccountId_;
        symbolId_ = other.symbolId_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeDepthQuotesReq Clone() => new(this);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as ProtoOASubscribeDepthQuotesReq);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOASubscribeDepthQuotesReq other)
    {
        if (other == null) return false;
        if (ReferenceEquals(other, this)) return true;
        // The comparison uses the getters, so an absent account id equals one explicitly set to 0.
        if (PayloadType != other.PayloadType) return false;
        if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
        // Compares element by element in order, so [1, 2] and [2, 1] are unequal.
        if (!symbolId_.Equals(other.symbolId_)) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int result = 1;
        // Only present scalars feed the hash; the list always does, and unknown fields do whenever
        // the set is non-null.
        if (HasPayloadType) result ^= PayloadType.GetHashCode();
        if (HasCtidTraderAccountId) result ^= CtidTraderAccountId.GetHashCode();
        result ^= symbolId_.GetHashCode();
        if (_unknownFields != null) result ^= _unknownFields.GetHashCode();
        return result;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Tags 8 and 16 are fields 1 and 2 with the varint wire type, each written only when
        // present.
        if (HasPayloadType)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int)PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            output.WriteRawTag(16);
            output.WriteInt64(CtidTraderAccountId);
        }
        // With codec tag 24, each id is written as its own tag-plus-varint pair, so three ids give
        // three tag-24 records.
        symbolId_.WriteTo(ref output, _repeated_symbolId_codec);
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (HasPayloadType)
        {
            // Adds one byte for the tag plus the enum's varint size.
            size += 1 + CodedOutputStream.ComputeEnumSize((int)PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            size += 1 + CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
        }
        // In the unpacked layout, ids 7 and 300 add (1 + 1) + (1 + 2) = 5 bytes.
        size += symbolId_.CalculateSize(_repeated_symbolId_codec);
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOASubscribeDepthQuotesReq other)
    {
        if (other == null) return;
        if (other.HasPayloadType) PayloadType = other.PayloadType;
        if (other.HasCtidTraderAccountId) CtidTraderAccountId = other.CtidTraderAccountId;
        // Ids from other are appended after the existing ones, duplicates included. Scalars are
        // overwritten only when other has them.
        symbolId_.Add(other.symbolId_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // An end-group tag stops reading and returns to the caller.
            if ((tag & 7) == 4) return;
            switch (tag)
            {
                default:
                    // Unrecognized tags are kept in _unknownFields so that WriteTo emits them
                    // again.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    PayloadType = (ProtoOAPayloadType)input.ReadEnum();
                    break;
                case 16:
                    CtidTraderAccountId = input.ReadInt64();
                    break;
                // Accepts the packed form (26, field 3 with wire type 2) as well as the unpacked
                // form this class writes (24).
                case 26:
                case 24:
                {
                    symbolId_.AddEntriesFrom(ref input, _repeated_symbolId_codec);
                    break;
                }
            }
        }
    }
}
