[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOASubscribeDepthQuotesRes : Google.Protobuf.IMessage<ProtoOASubscribeDepthQuotesRes>, Google.Protobuf.IMessage, System.IEquatable<ProtoOASubscribeDepthQuotesRes>, Google.Protobuf.IDeepCloneable<ProtoOASubscribeDepthQuotesRes>, Google.Protobuf.IBufferMessage {
    private Google.Protobuf.UnknownFieldSet _unknownFields;
    private int _hasBits0;
    public const int PayloadTypeFieldNumber = 1;
    private ProtoOAPayloadType payloadType_;
    public const int CtidTraderAccountIdFieldNumber = 2;
    private long ctidTraderAccountId_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<ProtoOASubscribeDepthQuotesRes> Parser {
      get { return _parser; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      get { return global::OpenApiMessagesReflection.Descriptor.MessageTypes[63]; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeDepthQuotesRes() {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeDepthQuotesRes(ProtoOASubscribeDepthQuotesRes other) : this() {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASubscribeDepthQuotesRes Clone() {
      return new ProtoOASubscribeDepthQuotesRes(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOAPayloadType PayloadType {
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

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
      get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
      set {
        _hasBits0 |= 2;
        ctidTraderAccountId_ = value;
      }
    }
    /// <summary>Gets whether the "ctidTraderAccountId" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "ctidTraderAccountId" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() {
      _hasBits0 &= ~2;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOASubscribeDepthQuotesRes);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOASubscribeDepthQuotesRes other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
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
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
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
      if (HasCtidTraderAccountId) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOASubscribeDepthQuotesRes other) {
      if (other == null) {
        return;
      }
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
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
            PayloadType = (global::ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 16: {
            CtidTraderAccountId = input.ReadInt64();
            break;
          }
        }
      }
    }

    private static readonly Google.Protobuf.MessageParser<ProtoOASubscribeDepthQuotesRes> _parser = new Google.Protobuf.MessageParser<ProtoOASubscribeDepthQuotesRes>(() => new ProtoOASubscribeDepthQuotesRes());
    private static readonly global::ProtoOAPayloadType PayloadTypeDefaultValue = global::ProtoOAPayloadType.ProtoOaSubscribeDepthQuotesRes;
    private static readonly long CtidTraderAccountIdDefaultValue = 0L;

  }

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAUnsubscribeDepthQuotesReq : Google.Protobuf.IMessage<ProtoOAUnsubscribeDepthQuotesReq>, Google.Protobuf.IMessage, System.IEquatable<ProtoOAUnsubscribeDepthQuotesReq>, Google.Protobuf.IDeepCloneable<ProtoOAUnsubscribeDepthQuotesReq>, Google.Protobuf.IBufferMessage {
    private Google.Protobuf.UnknownFieldSet _unknownFields;
    private int _hasBits0;
    public const int PayloadTypeFieldNumber = 1;
    private ProtoOAPayloadType payloadType_;
    public const int CtidTraderAccountIdFieldNumber = 2;
    private long ctidTraderAccountId_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<ProtoOAUnsubscribeDepthQuotesReq> Parser {
      get { return _parser; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      get { return global::OpenApiMessagesReflection.Descriptor.MessageTypes[64]; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAUnsubscribeDepthQuotesReq() {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAUnsubscribeDepthQuotesReq(ProtoOAUnsubscribeDepthQuotesReq other) : this() {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      symbolId_ = other.symbolId_.Clone();
      _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAUnsubscribeDepthQuotesReq Clone() {
      return new ProtoOAUnsubscribeDepthQuotesReq(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOAPayloadType PayloadType {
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

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
      get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
      set {
        _hasBits0 |= 2;
        ctidTraderAccountId_ = value;
      }
    }
    /// <summary>Gets whether the "ctidTraderAccountId" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "ctidTraderAccountId" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "symbolId" field.</summary>
    public const int SymbolIdFieldNumber = 3;
    private static readonly Google.Protobuf.FieldCodec<long> _repeated_symbolId_codec
        = Google.Protobuf.FieldCodec.ForInt64(24);
    private readonly Google.Protobuf.Collections.RepeatedField<long> symbolId_ = new Google.Protobuf.Collections.RepeatedField<long>();
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Google.Protobuf.Collections.RepeatedField<long> SymbolId {
      get { return symbolId_; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOAUnsubscribeDepthQuotesReq);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAUnsubscribeDepthQuotesReq other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      if(!symbolId_.Equals(other.symbolId_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
      hash ^= symbolId_.GetHashCode();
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
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
      }
      symbolId_.WriteTo(ref output, _repeated_symbolId_codec);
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
      if (HasCtidTraderAccountId) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      size += symbolId_.CalculateSize(_repeated_symbolId_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAUnsubscribeDepthQuotesReq other) {
      if (other == null) {
        return;
      }
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
      }
      symbolId_.Add(other.symbolId_);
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
            PayloadType = (global::ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 16: {
            CtidTraderAccountId = input.ReadInt64();
            break;
          }
          case 26:
          case 24: {
            symbolId_.AddEntriesFrom(ref input, _repeated_symbolId_codec);
            break;
          }
        }
      }
    }

    private static readonly Google.Protobuf.MessageParser<ProtoOAUnsubscribeDepthQuotesReq> _parser = new Google.Protobuf.MessageParser<ProtoOAUnsubscribeDepthQuotesReq>(() => new ProtoOAUnsubscribeDepthQuotesReq());
    private static readonly global::ProtoOAPayloadType PayloadTypeDefaultValue = global::ProtoOAPayloadType.ProtoOaUnsubscribeDepthQuotesReq;
    private static readonly long CtidTraderAccountIdDefaultValue = 0L;

  }

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOAUnsubscribeDepthQuotesRes : Google.Protobuf.IMessage<ProtoOAUnsubscribeDepthQuotesRes>, Google.Protobuf.IMessage, System.IEquatable<ProtoOAUnsubscribeDepthQuotesRes>, Google.Protobuf.IDeepCloneable<ProtoOAUnsubscribeDepthQuotesRes>, Google.Protobuf.IBufferMessage {
    private Google.Protobuf.UnknownFieldSet _unknownFields;
    private int _hasBits0;
    public const int PayloadTypeFieldNumber = 1;
    private ProtoOAPayloadType payloadType_;
    public const int CtidTraderAccountIdFieldNumber = 2;
    private long ctidTraderAccountId_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<ProtoOAUnsubscribeDepthQuotesRes> Parser {
      get { return _parser; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      get { return global::OpenApiMessagesReflection.Descriptor.MessageTypes[65]; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAUnsubscribeDepthQuotesRes() {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAUnsubscribeDepthQuotesRes(ProtoOAUnsubscribeDepthQuotesRes other) : this() {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAUnsubscribeDepthQuotesRes Clone() {
      return new ProtoOAUnsubscribeDepthQuotesRes(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOAPayloadType PayloadType {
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

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
      get { if ((_hasBits0 & 2) != 0) { return ctidTraderAccountId_; } else { return CtidTraderAccountIdDefaultValue; } }
      set {
        _hasBits0 |= 2;
        ctidTraderAccountId_ = value;
      }
    }
    /// <summary>Gets whether the "ctidTraderAccountId" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCtidTraderAccountId {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "ctidTraderAccountId" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCtidTraderAccountId() {
      _hasBits0 &= ~2;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOAUnsubscribeDepthQuotesRes);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAUnsubscribeDepthQuotesRes other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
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
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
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
      if (HasCtidTraderAccountId) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAUnsubscribeDepthQuotesRes other) {
      if (other == null) {
        return;
      }
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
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
            PayloadType = (global::ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 16: {
            CtidTraderAccountId = input.ReadInt64();
            break;
          }
        }
      }
    }

    private static readonly Google.Protobuf.MessageParser<ProtoOAUnsubscribeDepthQuotesRes> _parser = new Google.Protobuf.MessageParser<ProtoOAUnsubscribeDepthQuotesRes>(() => new ProtoOAUnsubscribeDepthQuotesRes());
    private static readonly global::ProtoOAPayloadType PayloadTypeDefaultValue = global::ProtoOAPayloadType.ProtoOaUnsubscribeDepthQuotesRes;
    private static readonly long CtidTraderAccountIdDefaultValue = 0L;

  }
