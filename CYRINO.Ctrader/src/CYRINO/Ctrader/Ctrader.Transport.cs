using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace CYRINO.Ctrader;

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAGetCtidProfileByTokenReq : Google.Protobuf.IMessage<ProtoOAGetCtidProfileByTokenReq>, Google.Protobuf.IMessage, System.IEquatable<ProtoOAGetCtidProfileByTokenReq>, Google.Protobuf.IDeepCloneable<ProtoOAGetCtidProfileByTokenReq>, Google.Protobuf.IBufferMessage {
    private static readonly Google.Protobuf.MessageParser<ProtoOAGetCtidProfileByTokenReq> _parser = new Google.Protobuf.MessageParser<ProtoOAGetCtidProfileByTokenReq>(() => new ProtoOAGetCtidProfileByTokenReq());
    private Google.Protobuf.UnknownFieldSet _unknownFields;
    private int _hasBits0;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<ProtoOAGetCtidProfileByTokenReq> Parser { get { return _parser; } }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
        get { return global::CYRINO.Ctrader.OpenApiMessagesReflection.Descriptor.MessageTypes[59]; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
        get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGetCtidProfileByTokenReq() {
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGetCtidProfileByTokenReq(ProtoOAGetCtidProfileByTokenReq other) : this() {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      accessToken_ = other.accessToken_;
      _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGetCtidProfileByTokenReq Clone() {
      return new ProtoOAGetCtidProfileByTokenReq(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;
    private readonly static global::CYRINO.Ctrader.ProtoOAPayloadType PayloadTypeDefaultValue = global::CYRINO.Ctrader.ProtoOAPayloadType.ProtoOaGetCtidProfileByTokenReq;

    private global::CYRINO.Ctrader.ProtoOAPayloadType payloadType_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CYRINO.Ctrader.ProtoOAPayloadType PayloadType {
      get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
      set {
        _hasBits0 |= 1;
        payloadType_ = value;
      }
    }
    /// <summary>Gets whether the "payloadType" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "payloadType" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType() {
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "accessToken" field.</summary>
    public const int AccessTokenFieldNumber = 2;
    private readonly static string AccessTokenDefaultValue = "";

    private string accessToken_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AccessToken {
      get { return accessToken_ ?? AccessTokenDefaultValue; }
      set {
        accessToken_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "accessToken" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasAccessToken {
      get { return accessToken_ != null; }
    }
    /// <summary>Clears the value of the "accessToken" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearAccessToken() {
      accessToken_ = null;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOAGetCtidProfileByTokenReq);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAGetCtidProfileByTokenReq other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PayloadType != other.PayloadType) return false;
      if (AccessToken != other.AccessToken) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasAccessToken) hash ^= AccessToken.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
      if (HasPayloadType) {
        output.WriteRawTag(8);
        output.WriteEnum((int) PayloadType);
      }
      if (HasAccessToken) {
        output.WriteRawTag(18);
        output.WriteString(AccessToken);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (HasPayloadType) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int) PayloadType);
      }
      if (HasAccessToken) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(AccessToken);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAGetCtidProfileByTokenReq other) {
      if (other == null) {
        return;
      }
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasAccessToken) {
        AccessToken = other.AccessToken;
      }
      _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            PayloadType = (global::CYRINO.Ctrader.ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 18: {
            AccessToken = input.ReadString();
            break;
          }
        }
      }
    }
  
}
[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAGetCtidProfileByTokenRes : Google.Protobuf.IMessage<ProtoOAGetCtidProfileByTokenRes>, Google.Protobuf.IMessage, System.IEquatable<ProtoOAGetCtidProfileByTokenRes>, Google.Protobuf.IDeepCloneable<ProtoOAGetCtidProfileByTokenRes>, Google.Protobuf.IBufferMessage {
    private static readonly Google.Protobuf.MessageParser<ProtoOAGetCtidProfileByTokenRes> _parser = new Google.Protobuf.MessageParser<ProtoOAGetCtidProfileByTokenRes>(() => new ProtoOAGetCtidProfileByTokenRes());
    private Google.Protobuf.UnknownFieldSet _unknownFields;
    private int _hasBits0;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<ProtoOAGetCtidProfileByTokenRes> Parser { get { return _parser; } }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
        get { return global::CYRINO.Ctrader.OpenApiMessagesReflection.Descriptor.MessageTypes[60]; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
        get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGetCtidProfileByTokenRes() {
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGetCtidProfileByTokenRes(ProtoOAGetCtidProfileByTokenRes other) : this() {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      profile_ = other.profile_ != null ? other.profile_.Clone() : null;
      _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGetCtidProfileByTokenRes Clone() {
      return new ProtoOAGetCtidProfileByTokenRes(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;
    private readonly static global::CYRINO.Ctrader.ProtoOAPayloadType PayloadTypeDefaultValue = global::CYRINO.Ctrader.ProtoOAPayloadType.ProtoOaGetCtidProfileByTokenRes;

    private global::CYRINO.Ctrader.ProtoOAPayloadType payloadType_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CYRINO.Ctrader.ProtoOAPayloadType PayloadType {
      get { if ((_hasBits0 & 1) != 0) { return payloadType_; } else { return PayloadTypeDefaultValue; } }
      set {
        _hasBits0 |= 1;
        payloadType_ = value;
      }
    }
    /// <summary>Gets whether the "payloadType" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPayloadType {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "payloadType" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayloadType() {
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "profile" field.</summary>
    public const int ProfileFieldNumber = 2;
    private global::CYRINO.Ctrader.ProtoOACtidProfile profile_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CYRINO.Ctrader.ProtoOACtidProfile Profile {
      get { return profile_; }
      set {
        profile_ = value;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOAGetCtidProfileByTokenRes);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAGetCtidProfileByTokenRes other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PayloadType != other.PayloadType) return false;
      if (!object.Equals(Profile, other.Profile)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (profile_ != null) hash ^= Profile.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
      if (HasPayloadType) {
        output.WriteRawTag(8);
        output.WriteEnum((int) PayloadType);
      }
      if (profile_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(Profile);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (HasPayloadType) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int) PayloadType);
      }
      if (profile_ != null) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(Profile);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAGetCtidProfileByTokenRes other) {
      if (other == null) {
        return;
      }
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.profile_ != null) {
        if (profile_ == null) {
          Profile = new global::CYRINO.Ctrader.ProtoOACtidProfile();
        }
        Profile.MergeFrom(other.Profile);
      }
      _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            PayloadType = (global::CYRINO.Ctrader.ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 18: {
            if (profile_ == null) {
              Profile = new global::CYRINO.Ctrader.ProtoOACtidProfile();
            }
            input.ReadMessage(Profile);
            break;
          }
        }
      }
    }
  
}
