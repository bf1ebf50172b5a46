using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOADealOffset : Google.Protobuf.IMessage<ProtoOADealOffset>, Google.Protobuf.IMessage, System.IEquatable<ProtoOADealOffset>, Google.Protobuf.IDeepCloneable<ProtoOADealOffset>, Google.Protobuf.IBufferMessage {
    private static readonly pb::MessageParser<ProtoOADealOffset> _parser = new pb::MessageParser<ProtoOADealOffset>(() => new ProtoOADealOffset());
    private pb::UnknownFieldSet _unknownFields;
    private int _hasBits0;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<ProtoOADealOffset> Parser { get { return _parser; } }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      get { return OpenApiModelMessagesReflection.Descriptor.MessageTypes[14]; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOADealOffset() {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOADealOffset(ProtoOADealOffset other) : this() {
      _hasBits0 = other._hasBits0;
      dealId_ = other.dealId_;
      volume_ = other.volume_;
      executionTimestamp_ = other.executionTimestamp_;
      executionPrice_ = other.executionPrice_;
      _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOADealOffset Clone() {
      return new ProtoOADealOffset(this);
    }

    /// <summary>Field number for the "dealId" field.</summary>
    public const int DealIdFieldNumber = 1;
    private readonly static long DealIdDefaultValue = 0L;

    private long dealId_;
    /// <summary>
    /// unique trading operation identifier
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long DealId {
      get { if ((_hasBits0 & 1) != 0) { return dealId_; } else { return DealIdDefaultValue; } }
      set {
        _hasBits0 |= 1;
        dealId_ = value;
      }
    }
    /// <summary>Gets whether the "dealId" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasDealId {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "dealId" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearDealId() {
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "volume" field.</summary>
    public const int VolumeFieldNumber = 2;
    private readonly static long VolumeDefaultValue = 0L;

    private long volume_;
    /// <summary>
    /// trading operation volume
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Volume {
      get { if ((_hasBits0 & 2) != 0) { return volume_; } else { return VolumeDefaultValue; } }
      set {
        _hasBits0 |= 2;
        volume_ = value;
      }
    }
    /// <summary>Gets whether the "volume" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasVolume {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "volume" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearVolume() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "executionTimestamp" field.</summary>
    public const int ExecutionTimestampFieldNumber = 3;
    private readonly static long ExecutionTimestampDefaultValue = 0L;

    private long executionTimestamp_;
    /// <summary>
    /// Deal execution timestamp
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long ExecutionTimestamp {
      get { if ((_hasBits0 & 4) != 0) { return executionTimestamp_; } else { return ExecutionTimestampDefaultValue; } }
      set {
        _hasBits0 |= 4;
        executionTimestamp_ = value;
      }
    }
    /// <summary>Gets whether the "executionTimestamp" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasExecutionTimestamp {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "executionTimestamp" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearExecutionTimestamp() {
      _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "executionPrice" field.</summary>
    public const int ExecutionPriceFieldNumber = 4;
    private readonly static double ExecutionPriceDefaultValue = 0D;

    private double executionPrice_;
    /// <summary>
    /// Deal execution price
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double ExecutionPrice {
      get { if ((_hasBits0 & 8) != 0) { return executionPrice_; } else { return ExecutionPriceDefaultValue; } }
      set {
        _hasBits0 |= 8;
        executionPrice_ = value;
      }
    }
    /// <summary>Gets whether the "executionPrice" field is set</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasExecutionPrice {
      get { return (_hasBits0 & 8) != 0; }
    }
    /// <summary>Clears the value of the "executionPrice" field</summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearExecutionPrice() {
      _hasBits0 &= ~8;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOADealOffset);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOADealOffset other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (DealId != other.DealId) return false;
      if (Volume != other.Volume) return false;
      if (ExecutionTimestamp != other.ExecutionTimestamp) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ExecutionPrice, other.ExecutionPrice)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (HasDealId) hash ^= DealId.GetHashCode();
      if (HasVolume) hash ^= Volume.GetHashCode();
      if (HasExecutionTimestamp) hash ^= ExecutionTimestamp.GetHashCode();
      if (HasExecutionPrice) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ExecutionPrice);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (HasDealId) {
        output.WriteRawTag(8);
        output.WriteInt64(DealId);
      }
      if (HasVolume) {
        output.WriteRawTag(16);
        output.WriteInt64(Volume);
      }
      if (HasExecutionTimestamp) {
        output.WriteRawTag(24);
        output.WriteInt64(ExecutionTimestamp);
      }
      if (HasExecutionPrice) {
        output.WriteRawTag(33);
        output.WriteDouble(ExecutionPrice);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (HasDealId) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(DealId);
      }
      if (HasVolume) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Volume);
      }
      if (HasExecutionTimestamp) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(ExecutionTimestamp);
      }
      if (HasExecutionPrice) {
        size += 1 + 8;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOADealOffset other) {
      if (other == null) {
        return;
      }
      if (other.HasDealId) {
        DealId = other.DealId;
      }
      if (other.HasVolume) {
        Volume = other.Volume;
      }
      if (other.HasExecutionTimestamp) {
        ExecutionTimestamp = other.ExecutionTimestamp;
      }
      if (other.HasExecutionPrice) {
        ExecutionPrice = other.ExecutionPrice;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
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
            DealId = input.ReadInt64();
            break;
          }
          case 16: {
            Volume = input.ReadInt64();
            break;
          }
          case 24: {
            ExecutionTimestamp = input.ReadInt64();
            break;
          }
          case 33: {
            ExecutionPrice = input.ReadDouble();
            break;
          }
        }
      }
    }

  }
