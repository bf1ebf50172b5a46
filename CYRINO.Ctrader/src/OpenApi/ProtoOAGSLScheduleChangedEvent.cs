/*
 * Carries a protobuf message with four fields: a payload type, a trading account id, a nested
 * ProtoOAGSLSchedule and a ProtoOACrudOperation. Parser builds instances, and InternalMergeFrom
 * reads wire tags into the properties. InternalWriteTo emits the same fields in field-number
 * order, and CalculateSize predicts the byte count of that output. The three scalar fields record
 * presence in the shared _hasBits0 mask, while the schedule counts as present whenever it is
 * non-null. Fields the reader does not recognise are kept in _unknownFields, so they survive
 * copying, merging and re-serialising.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace OpenApi
{
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  #pragma warning disable 1591, 0612, 3021, 8981
  internal sealed class ProtoOAGSLScheduleChangedEvent : pb::IMessage<ProtoOAGSLScheduleChangedEvent>
      , pb::IBufferMessage
  #pragma warning restore 1591, 0612, 3021, 8981
  {
    /// <summary>
    /// Each parse starts from a fresh instance made by the parameterless constructor, and the input
    /// is then merged into it.
    /// </summary>
    private static readonly pb::MessageParser<ProtoOAGSLScheduleChangedEvent> _parser = new pb::MessageParser<ProtoOAGSLScheduleChangedEvent>(() => new ProtoOAGSLScheduleChangedEvent());
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence mask: bit 1 is payloadType, bit 2 is ctidTraderAccountId and bit 4 is operation.
    /// The schedule has no bit here.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOAGSLScheduleChangedEvent> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the descriptor up by its position in OpenApiMessagesReflection's message list, so
      // this index must match that list's order.
      get { return global::OpenApi.OpenApiMessagesReflection.Descriptor.MessageTypes[98]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGSLScheduleChangedEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGSLScheduleChangedEvent(ProtoOAGSLScheduleChangedEvent other) : this() {
      // Copying the mask keeps every Has* result the same on the copy, including fields explicitly
      // set to their defaults.
      _hasBits0 = other._hasBits0;
      payloadType_ = other.payloadType_;
      ctidTraderAccountId_ = other.ctidTraderAccountId_;
      // The nested schedule is cloned rather than shared, so changing the copy's schedule leaves
      // the source untouched.
      schedule_ = other.schedule_ != null ? other.schedule_.Clone() : null;
      operation_ = other.operation_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOAGSLScheduleChangedEvent Clone() {
      return new ProtoOAGSLScheduleChangedEvent(this);
    }

    /// <summary>Field number for the "payloadType" field.</summary>
    public const int PayloadTypeFieldNumber = 1;
    /// <summary>
    /// An unset payloadType reads as this event's own payload type, so a message that omits field 1
    /// still reports the right type.
    /// </summary>
    private readonly static global::OpenApi.ProtoOAPayloadType PayloadTypeDefaultValue = global::OpenApi.ProtoOAPayloadType.ProtoOaGslScheduleChangedEvent;

    private global::OpenApi.ProtoOAPayloadType payloadType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::OpenApi.ProtoOAPayloadType PayloadType {
      // The stored value is returned only while bit 1 is set; otherwise the default above is
      // returned.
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
      // Only the presence bit is dropped. The old value stays in payloadType_ but is hidden by the
      // getter and skipped when writing.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "ctidTraderAccountId" field.</summary>
    public const int CtidTraderAccountIdFieldNumber = 2;
    private readonly static long CtidTraderAccountIdDefaultValue = 0L;

    private long ctidTraderAccountId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CtidTraderAccountId {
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

    /// <summary>Field number for the "schedule" field.</summary>
    public const int ScheduleFieldNumber = 3;
    /// <summary>
    /// Presence is the null check alone, so assigning null removes the field from output, equality
    /// and hashing.
    /// </summary>
    private global::OpenApi.ProtoOAGSLSchedule schedule_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::OpenApi.ProtoOAGSLSchedule Schedule {
      get { return schedule_; }
      set {
        schedule_ = value;
      }
    }

    /// <summary>Field number for the "operation" field.</summary>
    public const int OperationFieldNumber = 4;
    /// <summary>
    /// An unset operation reads as ProtoOaCreate, so HasOperation is the only way to tell an
    /// explicit create from an absent field.
    /// </summary>
    private readonly static global::OpenApi.ProtoOACrudOperation OperationDefaultValue = global::OpenApi.ProtoOACrudOperation.ProtoOaCreate;

    private global::OpenApi.ProtoOACrudOperation operation_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::OpenApi.ProtoOACrudOperation Operation {
      get { if ((_hasBits0 & 4) != 0) { return operation_; } else { return OperationDefaultValue; } }
      set {
        _hasBits0 |= 4;
        operation_ = value;
      }
    }
    /// <summary>Gets whether the "operation" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasOperation {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "operation" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearOperation() {
      _hasBits0 &= ~4;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ProtoOAGSLScheduleChangedEvent);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOAGSLScheduleChangedEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Comparison goes through the getters, so an unset field and one explicitly set to its
      // default value compare equal.
      if (PayloadType != other.PayloadType) return false;
      if (CtidTraderAccountId != other.CtidTraderAccountId) return false;
      // object.Equals treats two null schedules as equal and a null against a non-null schedule as
      // different.
      if (!object.Equals(Schedule, other.Schedule)) return false;
      if (Operation != other.Operation) return false;
      // Two messages with equal known fields but different unrecognised fields still compare
      // unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each present field, so a message with no fields set
      // hashes to 1.
      int hash = 1;
      if (HasPayloadType) hash ^= PayloadType.GetHashCode();
      if (HasCtidTraderAccountId) hash ^= CtidTraderAccountId.GetHashCode();
      if (schedule_ != null) hash ^= Schedule.GetHashCode();
      if (HasOperation) hash ^= Operation.GetHashCode();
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
      // WriteRawMessage hands the work to InternalWriteTo below, through the IBufferMessage
      // interface.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is the field number shifted left by 3 plus the wire type. For example, 8 = 1<<3|0
      // (varint), 16 = 2<<3|0, 26 = 3<<3|2 (length-delimited) and 32 = 4<<3|0.
      if (HasPayloadType) {
        output.WriteRawTag(8);
        output.WriteEnum((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        output.WriteRawTag(16);
        output.WriteInt64(CtidTraderAccountId);
      }
      if (schedule_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Schedule);
      }
      if (HasOperation) {
        output.WriteRawTag(32);
        output.WriteEnum((int) Operation);
      }
      // Unknown fields are written after the known ones, so a message read and written again keeps
      // the data it did not understand.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (HasPayloadType) {
        // Every tag here fits in one byte because the field numbers are below 16. For example,
        // account id 5 costs 1 tag byte plus 1 varint byte, which is 2.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) PayloadType);
      }
      if (HasCtidTraderAccountId) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CtidTraderAccountId);
      }
      if (schedule_ != null) {
        // ComputeMessageSize counts the nested schedule's length prefix as well as its body, which
        // matches WriteMessage.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Schedule);
      }
      if (HasOperation) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Operation);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOAGSLScheduleChangedEvent other) {
      // Merging from null leaves this message unchanged.
      if (other == null) {
        return;
      }
      if (other.HasPayloadType) {
        PayloadType = other.PayloadType;
      }
      if (other.HasCtidTraderAccountId) {
        CtidTraderAccountId = other.CtidTraderAccountId;
      }
      // The incoming schedule is merged field by field into any existing one instead of replacing
      // it, so fields only this side has are kept.
      if (other.schedule_ != null) {
        if (schedule_ == null) {
          Schedule = new global::OpenApi.ProtoOAGSLSchedule();
        }
        Schedule.MergeFrom(other.Schedule);
      }
      if (other.HasOperation) {
        Operation = other.Operation;
      }
      // Unknown fields from the other message are added to this one's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom. Values are merged over what the message already
      // holds rather than reset first.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. When a scalar field
      // repeats, the last value read wins.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group. Returning here leaves that group's end for the
        // enclosing reader to handle.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not matched below is stored here. This includes a known field number with an
            // unexpected wire type; for example, field 1 sent as tag 10 lands in unknown fields.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // The cast does no range check, so enum numbers this code does not define are kept as
            // their raw integer value.
            PayloadType = (global::OpenApi.ProtoOAPayloadType) input.ReadEnum();
            break;
          }
          case 16: {
            CtidTraderAccountId = input.ReadInt64();
            break;
          }
          case 26: {
            // Repeated occurrences of field 3 merge into the same schedule instance rather than
            // replacing it.
            if (schedule_ == null) {
              Schedule = new global::OpenApi.ProtoOAGSLSchedule();
            }
            input.ReadMessage(Schedule);
            break;
          }
          case 32: {
            Operation = (global::OpenApi.ProtoOACrudOperation) input.ReadEnum();
            break;
          }
        }
      }
    }

  }

}
