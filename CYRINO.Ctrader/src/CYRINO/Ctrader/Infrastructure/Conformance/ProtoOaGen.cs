/*
 * Defines two protobuf message classes: a token response holding an access token, token type,
 * expiry and refresh token, and a spot subscription request holding an account id, a list of
 * symbol ids and a timestamp flag. Each class tracks which optional fields are present. Enum,
 * integer and bool fields use bits in _hasBits0, and strings count as present when their backing
 * field is non-null. Equals, GetHashCode, CalculateSize and serialization all depend on that
 * presence. Writing runs from WriteTo into InternalWriteTo, and parsing runs from MergeFrom or
 * Parser into InternalMergeFrom; both walk fields by protobuf tag and keep unrecognised fields in
 * _unknownFields so they survive a read and write. CalculateSize has to agree byte for byte with
 * what InternalWriteTo emits.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Google.Protobuf;
using Google.Protobuf.Collections;

namespace CYRINO.Ctrader.Infrastructure.Conformance;

/// <summary>
/// Response message with five optional fields numbered 1 to 5. Presence of PayloadType and
/// ExpiresIn is held in bits 1 and 2 of _hasBits0, and the three strings are present whenever their
/// backing field is non-null.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOARefreshTokenRes : Google.Protobuf.IMessage<ProtoOARefreshTokenRes>, Google.Protobuf.IMessage, IEquatable<ProtoOARefreshTokenRes>, Google.Protobuf.IDeepCloneable<ProtoOARefreshTokenRes>, Google.Protobuf.IBufferMessage
{
    /// <summary>
    /// Shared parser whose factory gives MessageParser a fresh empty instance to merge each input
    /// into, so parsed messages never share state.
    /// </summary>
    private static readonly Google.Protobuf.MessageParser<ProtoOARefreshTokenRes> _parser = new Google.Protobuf.MessageParser<ProtoOARefreshTokenRes>(() => new ProtoOARefreshTokenRes());

    /// <summary>
    /// Holds fields read from input that no case in InternalMergeFrom recognises. It stays null
    /// until the first such field arrives and is written back out after the known fields.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits for non-string fields: 1 for PayloadType, 2 for ExpiresIn. Clearing a bit
    /// makes the getter return the default again without touching the stored value.
    /// </summary>
    private int _hasBits0;


    public const int PayloadTypeFieldNumber = 1;
    /// <summary>
    /// The default is this message's own payload kind, so a fresh instance reports it from
    /// PayloadType even though HasPayloadType is false and nothing is serialized for it.
    /// </summary>
    private static readonly ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaRefreshTokenRes;

    private ProtoOAPayloadType payloadType_;

    public const int AccessTokenFieldNumber = 2;
    private static readonly string AccessTokenDefaultValue = "";

    private string accessToken_;

    public const int TokenTypeFieldNumber = 3;
    private static readonly string TokenTypeDefaultValue = "";

    private string tokenType_;

    public const int ExpiresInFieldNumber = 4;
    private static readonly long ExpiresInDefaultValue = 0L;

    private long expiresIn_;

    public const int RefreshTokenFieldNumber = 5;
    private static readonly string RefreshTokenDefaultValue = "";

    private string refreshToken_;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<ProtoOARefreshTokenRes> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor
    {
        get
        {
            // Looked up by position in the reflection descriptor's message list, so this index has
            // to match where the message sits in that list.
            return OpenApiMessagesReflection.Descriptor.MessageTypes[45];
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOARefreshTokenRes()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOARefreshTokenRes(ProtoOARefreshTokenRes other) : this()
    {
        // Presence bits are copied with the values so the copy reports the same Has state. Strings
        // are immutable and can be shared, while the unknown field set is cloned rather than
        // shared.
        _hasBits0 = other._hasBits0;
        payloadType_ = other.payloadType_;
        accessToken_ = other.accessToken_;
        tokenType_ = other.tokenType_;
        expiresIn_ = other.expiresIn_;
        refreshToken_ = other.refreshToken_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOARefreshTokenRes Clone()
    {
        // Goes through the copy constructor, so presence bits and unknown fields carry over to the
        // result.
        return new ProtoOARefreshTokenRes(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType
    {
        // Returns the stored value only while bit 1 is set, and the default payload kind
        // otherwise.
        get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
        set
        {
            // Any assignment marks the field present, even assigning the default value, so it will
            // then be serialized.
            _hasBits0 |= 1;
            payloadType_ = value;
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType
    {
        get { return (_hasBits0 & 1) != 0; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType()
    {
        // Only the bit is cleared; payloadType_ keeps its old value, but the getter hides it.
        _hasBits0 &= ~1;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AccessToken
    {
        get { return accessToken_ ?? AccessTokenDefaultValue; }
        set
        {
            // Null is rejected with ArgumentNullException, so use ClearAccessToken to remove the
            // field. An empty string still counts as present and is written.
            accessToken_ = ProtoPreconditions.CheckNotNull(value, "value");
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasAccessToken
    {
        // Presence is simply a non-null backing field; no bit in _hasBits0 is involved.
        get { return accessToken_ != null; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearAccessToken()
    {
        accessToken_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string TokenType
    {
        get { return tokenType_ ?? TokenTypeDefaultValue; }
        set
        {
            tokenType_ = ProtoPreconditions.CheckNotNull(value, "value");
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTokenType
    {
        get { return tokenType_ != null; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTokenType()
    {
        tokenType_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long ExpiresIn
    {
        // Uses bit 2, so an unset ExpiresIn reads as 0 and is left out of the output.
        get { if ((_hasBits0 & 2) != 0) { return expiresIn_; } else { return ExpiresInDefaultValue; } }
        set
        {
            // Setting 0 still marks the field present, so HasExpiresIn becomes true and the value
            // is written.
            _hasBits0 |= 2;
            expiresIn_ = value;
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasExpiresIn
    {
        get { return (_hasBits0 & 2) != 0; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearExpiresIn()
    {
        // Clears only bit 2; the stale expiresIn_ is ignored from then on.
        _hasBits0 &= ~2;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RefreshToken
    {
        get { return refreshToken_ ?? RefreshTokenDefaultValue; }
        set
        {
            // Same null rule as AccessToken: clearing goes through ClearRefreshToken, not through
            // assigning null.
            refreshToken_ = ProtoPreconditions.CheckNotNull(value, "value");
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRefreshToken
    {
        get { return refreshToken_ != null; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRefreshToken()
    {
        refreshToken_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        // Anything that is not a ProtoOARefreshTokenRes becomes null through the as cast and so
        // compares unequal.
        return Equals(other as ProtoOARefreshTokenRes);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOARefreshTokenRes other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // Comparison goes through the getters, so an absent field compares equal to one explicitly
        // set to its default value.
        if (PayloadType != other.PayloadType) return false;
        if (AccessToken != other.AccessToken) return false;
        if (TokenType != other.TokenType) return false;
        if (ExpiresIn != other.ExpiresIn) return false;
        if (RefreshToken != other.RefreshToken) return false;
        // Unknown fields count as well, so two messages with identical known fields differ if only
        // one carried unrecognised data.
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        // Only present fields are mixed in by XOR, starting from 1. For example, a message with
        // only AccessToken set hashes to 1 ^ AccessToken.GetHashCode().
        if (HasPayloadType) hash ^= PayloadType.GetHashCode();
        if (HasAccessToken) hash ^= AccessToken.GetHashCode();
        if (HasTokenType) hash ^= TokenType.GetHashCode();
        if (HasExpiresIn) hash ^= ExpiresIn.GetHashCode();
        if (HasRefreshToken) hash ^= RefreshToken.GetHashCode();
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
        // Produces JSON text of the set fields, which the DebuggerDisplay attribute on the class
        // also shows.
        return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output)
    {
        // Hands off to the buffer-based path, which ends up in InternalWriteTo below.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
    {
        // Fields go out in ascending field number, each prefixed by a tag of (field number << 3) |
        // wire type. Here 8 is field 1 as a varint, 18 and 26 are fields 2 and 3 length-delimited,
        // 32 is field 4 as a varint, and 42 is field 5 length-delimited. Absent fields are skipped
        // entirely.
        if (HasPayloadType)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int) PayloadType);
        }
        if (HasAccessToken)
        {
            output.WriteRawTag(18);
            output.WriteString(AccessToken);
        }
        if (HasTokenType)
        {
            output.WriteRawTag(26);
            output.WriteString(TokenType);
        }
        if (HasExpiresIn)
        {
            output.WriteRawTag(32);
            output.WriteInt64(ExpiresIn);
        }
        if (HasRefreshToken)
        {
            output.WriteRawTag(42);
            output.WriteString(RefreshToken);
        }
        if (_unknownFields != null)
        {
            // Unrecognised fields from parsing are appended after all known ones.
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Each present field costs one tag byte, because every field number here is below 16, plus
        // its encoded value. ComputeStringSize includes the length prefix, so an access token of 3
        // ASCII characters adds 1 + 1 + 3 = 5 bytes.
        int size = 0;
        if (HasPayloadType)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int) PayloadType);
        }
        if (HasAccessToken)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(AccessToken);
        }
        if (HasTokenType)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(TokenType);
        }
        if (HasExpiresIn)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(ExpiresIn);
        }
        if (HasRefreshToken)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(RefreshToken);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOARefreshTokenRes other)
    {
        // A null source makes the merge a no-op instead of throwing.
        if (other == null)
        {
            return;
        }
        // Only fields present in other overwrite this one. For example, merging a message that has
        // just ExpiresIn = 3600 leaves all other fields as they were.
        if (other.HasPayloadType)
        {
            PayloadType = other.PayloadType;
        }
        if (other.HasAccessToken)
        {
            AccessToken = other.AccessToken;
        }
        if (other.HasTokenType)
        {
            TokenType = other.TokenType;
        }
        if (other.HasExpiresIn)
        {
            ExpiresIn = other.ExpiresIn;
        }
        if (other.HasRefreshToken)
        {
            RefreshToken = other.RefreshToken;
        }
        // Combines both unknown field sets so data neither side recognised is kept.
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input)
    {
        // ReadRawMessage calls InternalMergeFrom below. Values already set stay unless the input
        // carries the same field.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the input or the current length limit, which ends the
        // loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // The low three bits of a tag are the wire type, and type 4 marks the end of a group
            // enclosing this message.
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }
            switch (tag)
            {
                default:
                    // Any tag not listed is kept as an unknown field rather than dropped,
                    // including a known field number that arrives with another wire type.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8: {
                    // The integer is cast without checking that it is a defined
                    // ProtoOAPayloadType, so unrecognised numbers are kept as they are. If a field
                    // occurs more than once, the last occurrence wins.
                    PayloadType = (ProtoOAPayloadType) input.ReadEnum();
                    break;
                }
                case 18: {
                    AccessToken = input.ReadString();
                    break;
                }
                case 26: {
                    TokenType = input.ReadString();
                    break;
                }
                case 32: {
                    ExpiresIn = input.ReadInt64();
                    break;
                }
                case 42: {
                    RefreshToken = input.ReadString();
                    break;
                }
            }
        }
    }
}

/// <summary>
/// Request message in which fields 1, 2 and 4 are optional scalars with presence bits 1, 2 and 4 in
/// _hasBits0. Field 3 is a repeated list of longs with no presence flag, so it is always compared,
/// hashed and written, and an empty list writes nothing.
/// </summary>
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming rule violation", Justification = "Generated file.")]
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOASubscribeSpotsReq : Google.Protobuf.IMessage<ProtoOASubscribeSpotsReq>, Google.Protobuf.IMessage, IEquatable<ProtoOASubscribeSpotsReq>, Google.Protobuf.IDeepCloneable<ProtoOASubscribeSpotsReq>, Google.Protobuf.IBufferMessage
{
    /// <summary>
    /// Parser whose factory supplies a new empty request for each parse.
    /// </summary>
    private static readonly Google.Protobuf.MessageParser<ProtoOASubscribeSpotsReq> _parser = new Google.Protobuf.MessageParser<ProtoOASubscribeSpotsReq>(() => new ProtoOASubscribeSpotsReq());

    /// <summary>
    /// Unrecognised fields from input, null until one is seen.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    /// <summary>
    /// Bit 1 is PayloadType, bit 2 is CtidTraderAccountId and bit 4 is SubscribeToSpotTimestamp.
    /// </summary>
    private int _hasBits0;


    public const int PayloadTypeFieldNumber = 1;
    /// <summary>
    /// Defaults to this request's own payload kind, which is returned while HasPayloadType is
    /// false.
    /// </summary>
    private static readonly ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaSubscribeSpotsReq;

    private ProtoOAPayloadType payloadType_;

    public const int CtidTraderAccountIdFieldNumber = 2;
    private static readonly long CtidTraderAccountIdDefaultValue = 0L;

    private long ctidTraderAccountId_;

    public const int SymbolIdFieldNumber = 3;
    /// <summary>
    /// Codec tag 24 is field 3 with the varint wire type, so the list is written as one tagged
    /// varint per element rather than packed. Parsing accepts both forms.
    /// </summary>
    private static readonly Google.Protobuf.FieldCodec<long> _repeated_symbolId_codec = Google.Protobuf.FieldCodec.ForInt64(24);
    /// <summary>
    /// The list is readonly and created up front, so SymbolId is never null and callers change it
    /// in place.
    /// </summary>
    private readonly Google.Protobuf.Collections.RepeatedField<long> symbolId_ = new Google.Protobuf.Collections.RepeatedField<long>();

    public const int SubscribeToSpotTimestampFieldNumber = 4;
    private static readonly bool SubscribeToSpotTimestampDefaultValue = false;

    private bool subscribeToSpotTimestamp_;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<ProtoOASubscribeSpotsReq> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor
    {
        get
        {
            // Positional lookup, so the index has to match this message's place in the reflection
            // descriptor's list.
            return OpenApiMessagesReflection.Descriptor.MessageTypes[46];
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeSpotsReq()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeSpotsReq(ProtoOASubscribeSpotsReq other) : this()
    {
        // Presence bits travel with the scalar values.
        _hasBits0 = other._hasBits0;
        payloadType_ = other.payloadType_;
        ctidTraderAccountId_ = other.ctidTraderAccountId_;
        // The list is cloned so that edits to one instance's SymbolId do not show in the other.
        symbolId_ = other.symbolId_.Clone();
        subscribeToSpotTimestamp_ = other.subscribeToSpotTimestamp_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeSpotsReq Clone()
    {
        return new ProtoOASubscribeSpotsReq(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAPayloadType PayloadType
    {
        // Falls back to the default payload kind unless bit 1 is set.
        get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
        set
        {
            _hasBits0 |= 1;
            payloadType_ = value;
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType
    {
        get { return (_hasBits0 & 1) != 0; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType()
    {
        _hasBits0 &= ~1;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId
    {
        // Uses bit 2, so an unset account id reads as 0 and is not written.
        get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
        set
        {
            _hasBits0 |= 2;
            ctidTraderAccountId_ = value;
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId
    {
        get { return (_hasBits0 & 2) != 0; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId()
    {
        // Clears only bit 2; the old id stays in the field but is hidden.
        _hasBits0 &= ~2;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Google.Protobuf.Collections.RepeatedField<long> SymbolId
    {
        // There is no setter, so ids are added or removed through the returned list.
        get { return symbolId_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool SubscribeToSpotTimestamp
    {
        // Uses bit 4 and reads false when unset. Assigning false still marks the field present, so
        // it is then written.
        get { if ((_hasBits0 & 4) != 0) { return subscribeToSpotTimestamp_; } else { return SubscribeToSpotTimestampDefaultValue; } }
        set
        {
            _hasBits0 |= 4;
            subscribeToSpotTimestamp_ = value;
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSubscribeToSpotTimestamp
    {
        get { return (_hasBits0 & 4) != 0; }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSubscribeToSpotTimestamp()
    {
        _hasBits0 &= ~4;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as ProtoOASubscribeSpotsReq);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOASubscribeSpotsReq other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // Scalars are compared through the getters, so absent and default-valued fields compare
        // equal.
        if (PayloadType != other.PayloadType) return false;
        if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
        // RepeatedField equality is element by element in order, so [1, 2] and [2, 1] differ.
        if(!symbolId_.Equals(other.symbolId_)) return false;
        if (SubscribeToSpotTimestamp != other.SubscribeToSpotTimestamp) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (HasPayloadType) hash ^= PayloadType.GetHashCode();
        if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
        // The list is hashed even when empty, since it has no presence bit.
        hash ^= symbolId_.GetHashCode();
        if (HasSubscribeToSpotTimestamp) hash ^= SubscribeToSpotTimestamp.GetHashCode();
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
        // JSON diagnostic text, also used for the debugger display.
        return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output)
    {
        // Routes through the buffer path into InternalWriteTo.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
    {
        if (HasPayloadType)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int) PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            // Tag 16 is field 2 as a varint.
            output.WriteRawTag(16);
            output.WriteInt64(CtidTraderAccountId);
        }
        // Writes each id with tag 24 through the codec, so ids [5, 7] produce the bytes 24 5 24 7.
        // An empty list writes nothing.
        symbolId_.WriteTo(ref output, _repeated_symbolId_codec);
        if (HasSubscribeToSpotTimestamp)
        {
            // Tag 32 is field 4 as a varint; the bool is encoded as 0 or 1.
            output.WriteRawTag(32);
            output.WriteBool(SubscribeToSpotTimestamp);
        }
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
            // All field numbers are below 16, so each tag adds a single byte.
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int) PayloadType);
        }
        if (HasCtidTraderAccountId)
        {
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
        }
        // The codec's size includes one tag byte per element, so [5, 7] costs 4 bytes.
        size += symbolId_.CalculateSize(_repeated_symbolId_codec);
        if (HasSubscribeToSpotTimestamp)
        {
            // A bool is one tag byte plus a one-byte varint.
            size += 1 + 1;
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOASubscribeSpotsReq other)
    {
        // A null source leaves this message unchanged.
        if (other == null)
        {
            return;
        }
        if (other.HasPayloadType)
        {
            PayloadType = other.PayloadType;
        }
        if (other.HasCtidTraderAccountId)
        {
            CtidTraderAccountId = other.CtidTraderAccountId;
        }
        // Ids from other are appended, not replaced, so merging [3] into [1, 2] gives [1, 2, 3],
        // with duplicates kept.
        symbolId_.Add(other.symbolId_);
        if (other.HasSubscribeToSpotTimestamp)
        {
            SubscribeToSpotTimestamp = other.SubscribeToSpotTimestamp;
        }
        // Keeps unrecognised data from both sides.
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input)
    {
        // ReadRawMessage drives InternalMergeFrom; existing ids are kept and new ones appended.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
    {
        uint tag;
        // The loop stops when ReadTag returns 0 at the end of the input or the length limit.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 is an end-group marker, so parsing of this message stops there.
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }
            switch (tag)
            {
                default:
                    // Unlisted tags are preserved as unknown fields so they are written back out.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8: {
                    // Stored without range checking; the last occurrence of the field wins.
                    PayloadType = (ProtoOAPayloadType) input.ReadEnum();
                    break;
                }
                case 16: {
                    CtidTraderAccountId = input.ReadInt64();
                    break;
                }
                // Tag 26 is field 3 length-delimited, which is the packed form, and tag 24 is one
                // unpacked varint. AddEntriesFrom handles either form and appends to the existing
                // list.
                case 26:
                case 24: {
                    symbolId_.AddEntriesFrom(ref input, _repeated_symbolId_codec);
                    break;
                }
                case 32: {
                    // Sets bit 4 even when false is read, so the field then counts as present.
                    SubscribeToSpotTimestamp = input.ReadBool();
                    break;
                }
            }
        }
    }
}
