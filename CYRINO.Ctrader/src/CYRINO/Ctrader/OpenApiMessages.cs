using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;

using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace CYRINO.Ctrader;

[DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOASymbolByIdRes : IMessage<ProtoOASymbolByIdRes>, IMessage, IEquatable<ProtoOASymbolByIdRes>, IDeepCloneable<ProtoOASymbolByIdRes>, IBufferMessage
{
   private UnknownFieldSet _unknownFields;
   private int _hasBits0;

   public const int PayloadTypeFieldNumber = 1;
   private ProtoOAPayloadType payloadType_;
   public const int CtidTraderAccountIdFieldNumber = 2;
   private long ctidTraderAccountId_;
   public const int SymbolFieldNumber = 3;
   public const int ArchivedSymbolFieldNumber = 4;

   private static readonly MessageParser<ProtoOASymbolByIdRes> _parser = new(() => new ProtoOASymbolByIdRes());
   private static readonly ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaSymbolByIdRes;
   private static readonly long CtidTraderAccountIdDefaultValue = 0L;
   private static readonly FieldCodec<ProtoOASymbol> _repeated_symbol_codec = FieldCodec.ForMessage(26u, ProtoOASymbol.Parser);
   private static readonly FieldCodec<ProtoOAArchivedSymbol> _repeated_archivedSymbol_codec = FieldCodec.ForMessage(34u, ProtoOAArchivedSymbol.Parser);

   private readonly RepeatedField<ProtoOASymbol> symbol_ = new RepeatedField<ProtoOASymbol>();
   private readonly RepeatedField<ProtoOAArchivedSymbol> archivedSymbol_ = new RepeatedField<ProtoOAArchivedSymbol>();

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public static MessageParser<ProtoOASymbolByIdRes> Parser => _parser;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public static MessageDescriptor Descriptor => OpenApiMessagesReflection.Descriptor.MessageTypes[21];

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   MessageDescriptor IMessage.Descriptor => Descriptor;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public ProtoOASymbolByIdRes()
   {
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public ProtoOASymbolByIdRes(ProtoOASymbolByIdRes other) : this()
   {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      symbol_ = other.symbol_.Clone();
      archivedSymbol_ = other.archivedSymbol_.Clone();
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public ProtoOASymbolByIdRes Clone() => new ProtoOASymbolByIdRes(this);

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public ProtoOAPayloadType PayloadType
   {
      get => (_hasBits0 & 1) != 0 ? payloadType_ : PayloadTypeDefaultValue;
      set
      {
         _hasBits0 |= 1;
         payloadType_ = value;
      }
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public bool HasPayloadType => (_hasBits0 & 1) != 0;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void ClearPayloadType()
   {
      _hasBits0 &= ~1;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public long CtidTraderAccountId
   {
      get => (_hasBits0 & 2) != 0 ? ctidTraderAccountId_ : CtidTraderAccountIdDefaultValue;
      set
      {
         _hasBits0 |= 2;
         ctidTraderAccountId_ = value;
      }
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public bool HasCtidTraderAccountId => (_hasBits0 & 2) != 0;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void ClearCtidTraderAccountId()
   {
      _hasBits0 &= ~2;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public RepeatedField<ProtoOASymbol> Symbol => symbol_;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public RepeatedField<ProtoOAArchivedSymbol> ArchivedSymbol => archivedSymbol_;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public override bool Equals(object other) => Equals(other as ProtoOASymbolByIdRes);

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public bool Equals(ProtoOASymbolByIdRes other)
   {
      if (other is null)
         return false;
      if (ReferenceEquals(other, this))
         return true;
      if (PayloadType != other.PayloadType)
         return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId)
         return false;
      if (!symbol_.Equals(other.symbol_))
         return false;
      if (!archivedSymbol_.Equals(other.archivedSymbol_))
         return false;
      return Equals(_unknownFields, other._unknownFields);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public override int GetHashCode()
   {
      int hash = 1;
      if (HasPayloadType)
         hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId)
         hash ^= CtidTraderAccountId.GetHashCode();
      hash ^= symbol_.GetHashCode();
      hash ^= archivedSymbol_.GetHashCode();
      if (_unknownFields != null)
         hash ^= _unknownFields.GetHashCode();
      return hash;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public override string ToString() => JsonFormatter.ToDiagnosticString(this);

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void WriteTo(CodedOutputStream output)
   {
      output.WriteRawMessage(this);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   void IBufferMessage.InternalWriteTo(ref WriteContext output)
   {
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
      symbol_.WriteTo(ref output, _repeated_symbol_codec);
      archivedSymbol_.WriteTo(ref output, _repeated_archivedSymbol_codec);
      _unknownFields?.WriteTo(ref output);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public int CalculateSize()
   {
      int size = 0;
      if (HasPayloadType)
         size += 1 + CodedOutputStream.ComputeEnumSize((int)PayloadType);
      if (HasCtidTraderAccountId)
         size += 1 + CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      size += symbol_.CalculateSize(_repeated_symbol_codec);
      size += archivedSymbol_.CalculateSize(_repeated_archivedSymbol_codec);
      if (_unknownFields != null)
         size += _unknownFields.CalculateSize();
      return size;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void MergeFrom(ProtoOASymbolByIdRes other)
   {
      if (other is null)
         return;
      if (other.HasPayloadType)
         PayloadType = other.PayloadType;
      if (other.HasCtidTraderAccountId)
         CtidTraderAccountId = other.CtidTraderAccountId;
      symbol_.Add((IEnumerable<ProtoOASymbol>)other.symbol_);
      archivedSymbol_.Add((IEnumerable<ProtoOAArchivedSymbol>)other.archivedSymbol_);
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void MergeFrom(CodedInputStream input)
   {
      input.ReadRawMessage(this);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   void IBufferMessage.InternalMergeFrom(ref ParseContext input)
   {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      {
         if ((tag & 7) == 4)
            return;
         switch (tag)
         {
            case 8:
               PayloadType = (ProtoOAPayloadType)input.ReadEnum();
               break;
            case 16:
               CtidTraderAccountId = input.ReadInt64();
               break;
            case 26:
               symbol_.AddEntriesFrom(ref input, _repeated_symbol_codec);
               break;
            case 34:
               archivedSymbol_.AddEntriesFrom(ref input, _repeated_archivedSymbol_codec);
               break;
            default:
               _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
               break;
         }
      }
   }
}

[DebuggerDisplay("{ToString(),nq}")]
internal sealed class ProtoOASymbolsForConversionReq : IMessage<ProtoOASymbolsForConversionReq>, IMessage, IEquatable<ProtoOASymbolsForConversionReq>, IDeepCloneable<ProtoOASymbolsForConversionReq>, IBufferMessage
{
   private UnknownFieldSet _unknownFields;
   private int _hasBits0;

   public const int PayloadTypeFieldNumber = 1;
   private ProtoOAPayloadType payloadType_;
   public const int CtidTraderAccountIdFieldNumber = 2;
   private long ctidTraderAccountId_;
   public const int FirstAssetIdFieldNumber = 3;
   private long firstAssetId_;
   public const int LastAssetIdFieldNumber = 4;
   private long lastAssetId_;

   private static readonly MessageParser<ProtoOASymbolsForConversionReq> _parser = new(() => new ProtoOASymbolsForConversionReq());
   private static readonly ProtoOAPayloadType PayloadTypeDefaultValue = ProtoOAPayloadType.ProtoOaSymbolsForConversionReq;
   private static readonly long CtidTraderAccountIdDefaultValue = 0L;
   private static readonly long FirstAssetIdDefaultValue = 0L;
   private static readonly long LastAssetIdDefaultValue = 0L;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public static MessageParser<ProtoOASymbolsForConversionReq> Parser => _parser;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public static MessageDescriptor Descriptor => OpenApiMessagesReflection.Descriptor.MessageTypes[22];

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   MessageDescriptor IMessage.Descriptor => Descriptor;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public ProtoOASymbolsForConversionReq()
   {
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public ProtoOASymbolsForConversionReq(ProtoOASymbolsForConversionReq other) : this()
   {
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      firstAssetId_ = other.firstAssetId_;
      lastAssetId_ = other.lastAssetId_;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public ProtoOASymbolsForConversionReq Clone() => new ProtoOASymbolsForConversionReq(this);

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public ProtoOAPayloadType PayloadType
   {
      get => (_hasBits0 & 1) != 0 ? payloadType_ : PayloadTypeDefaultValue;
      set
      {
         _hasBits0 |= 1;
         payloadType_ = value;
      }
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public bool HasPayloadType => (_hasBits0 & 1) != 0;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void ClearPayloadType()
   {
      _hasBits0 &= ~1;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public long CtidTraderAccountId
   {
      get => (_hasBits0 & 2) != 0 ? ctidTraderAccountId_ : CtidTraderAccountIdDefaultValue;
      set
      {
         _hasBits0 |= 2;
         ctidTraderAccountId_ = value;
      }
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public bool HasCtidTraderAccountId => (_hasBits0 & 2) != 0;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void ClearCtidTraderAccountId()
   {
      _hasBits0 &= ~2;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public long FirstAssetId
   {
      get => (_hasBits0 & 4) != 0 ? firstAssetId_ : FirstAssetIdDefaultValue;
      set
      {
         _hasBits0 |= 4;
         firstAssetId_ = value;
      }
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public bool HasFirstAssetId => (_hasBits0 & 4) != 0;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void ClearFirstAssetId()
   {
      _hasBits0 &= ~4;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public long LastAssetId
   {
      get => (_hasBits0 & 8) != 0 ? lastAssetId_ : LastAssetIdDefaultValue;
      set
      {
         _hasBits0 |= 8;
         lastAssetId_ = value;
      }
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public bool HasLastAssetId => (_hasBits0 & 8) != 0;

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void ClearLastAssetId()
   {
      _hasBits0 &= ~8;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public override bool Equals(object other) => Equals(other as ProtoOASymbolsForConversionReq);

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public bool Equals(ProtoOASymbolsForConversionReq other)
   {
      if (other is null)
         return false;
      if (ReferenceEquals(other, this))
         return true;
      if (PayloadType != other.PayloadType)
         return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId)
         return false;
      if (FirstAssetId != other.FirstAssetId)
         return false;
      if (LastAssetId != other.LastAssetId)
         return false;
      return Equals(_unknownFields, other._unknownFields);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public override int GetHashCode()
   {
      int hash = 1;
      if (HasPayloadType)
         hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId)
         hash ^= CtidTraderAccountId.GetHashCode();
      if (HasFirstAssetId)
         hash ^= FirstAssetId.GetHashCode();
      if (HasLastAssetId)
         hash ^= LastAssetId.GetHashCode();
      if (_unknownFields != null)
         hash ^= _unknownFields.GetHashCode();
      return hash;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public override string ToString() => JsonFormatter.ToDiagnosticString(this);

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void WriteTo(CodedOutputStream output)
   {
      output.WriteRawMessage(this);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   void IBufferMessage.InternalWriteTo(ref WriteContext output)
   {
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
      if (HasFirstAssetId)
      {
         output.WriteRawTag(24);
         output.WriteInt64(FirstAssetId);
      }
      if (HasLastAssetId)
      {
         output.WriteRawTag(32);
         output.WriteInt64(LastAssetId);
      }
      _unknownFields?.WriteTo(ref output);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public int CalculateSize()
   {
      int size = 0;
      if (HasPayloadType)
         size += 1 + CodedOutputStream.ComputeEnumSize((int)PayloadType);
      if (HasCtidTraderAccountId)
         size += 1 + CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      if (HasFirstAssetId)
         size += 1 + CodedOutputStream.ComputeInt64Size(FirstAssetId);
      if (HasLastAssetId)
         size += 1 + CodedOutputStream.ComputeInt64Size(LastAssetId);
      if (_unknownFields != null)
         size += _unknownFields.CalculateSize();
      return size;
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void MergeFrom(ProtoOASymbolsForConversionReq other)
   {
      if (other is null)
         return;
      if (other.HasPayloadType)
         PayloadType = other.PayloadType;
      if (other.HasCtidTraderAccountId)
         CtidTraderAccountId = other.CtidTraderAccountId;
      if (other.HasFirstAssetId)
         FirstAssetId = other.FirstAssetId;
      if (other.HasLastAssetId)
         LastAssetId = other.LastAssetId;
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   public void MergeFrom(CodedInputStream input)
   {
      input.ReadRawMessage(this);
   }

   [DebuggerNonUserCode]
   [GeneratedCode("protoc", null)]
   void IBufferMessage.InternalMergeFrom(ref ParseContext input)
   {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      {
         if ((tag & 7) == 4)
            return;
         switch (tag)
         {
            case 8:
               PayloadType = (ProtoOAPayloadType)input.ReadEnum();
               break;
            case 16:
               CtidTraderAccountId = input.ReadInt64();
               break;
            case 24:
               FirstAssetId = input.ReadInt64();
               break;
            case 32:
               LastAssetId = input.ReadInt64();
               break;
            default:
               _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
               break;
         }
      }
   }
}
