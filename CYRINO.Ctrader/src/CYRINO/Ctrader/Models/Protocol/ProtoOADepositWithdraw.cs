/*
 * Defines a protocol-buffer message of nine optional fields (one enum, six 64-bit integers, one
 * string and one unsigned 32-bit integer) that records which fields were explicitly set, so unset
 * fields read as defaults and are left out of the wire form. Bytes come in through
 * MergeFrom(CodedInputStream), which hands control to InternalMergeFrom to decode tag by tag, and
 * go out through WriteTo, which reaches InternalWriteTo. The presence state lives in the _hasBits0
 * mask for the eight numeric and enum fields and in the nullness of externalNote_ for the string,
 * and the accessors, Equals, GetHashCode, the writers and both MergeFrom paths all read it. Fields
 * with unrecognised tags are kept in _unknownFields and written back out, so a read-then-write
 * round trip keeps them.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace CYRINO.Ctrader.Models.Protocol
{
    #region Messages
    /// <summary>
    /// The debugger shows the ToString result, the JSON diagnostic form, without surrounding
    /// quotes.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
    internal sealed class ProtoOADepositWithdraw : pb::IMessage<ProtoOADepositWithdraw>
        , pb::IBufferMessage
    {
        /// <summary>
        /// Stays null until an unrecognised field is read or merged in; Equals, GetHashCode,
        /// CalculateSize and InternalWriteTo each handle the null case.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;
        /// <summary>
        /// Presence mask with one bit per field: 1 operationType, 2 balanceHistoryId, 4 balance, 8
        /// delta, 16 changeBalanceTimestamp, 32 balanceVersion, 64 equity, 128 moneyDigits;
        /// externalNote has no bit and uses null instead.
        /// </summary>
        private int _hasBits0;

        /// <summary>
        /// One shared parser whose factory builds a fresh, fully unset instance for each parse.
        /// </summary>
        private static readonly pb::MessageParser<ProtoOADepositWithdraw> _parser = new pb::MessageParser<ProtoOADepositWithdraw>(() => new ProtoOADepositWithdraw());

        /// <summary>Field number for the "operationType" field.</summary>
        public const int OperationTypeFieldNumber = 1;

        /// <summary>Field number for the "balanceHistoryId" field.</summary>
        public const int BalanceHistoryIdFieldNumber = 2;

        /// <summary>Field number for the "balance" field.</summary>
        public const int BalanceFieldNumber = 3;

        /// <summary>Field number for the "delta" field.</summary>
        public const int DeltaFieldNumber = 4;

        /// <summary>Field number for the "changeBalanceTimestamp" field.</summary>
        public const int ChangeBalanceTimestampFieldNumber = 5;

        /// <summary>Field number for the "externalNote" field.</summary>
        public const int ExternalNoteFieldNumber = 6;

        /// <summary>Field number for the "balanceVersion" field.</summary>
        public const int BalanceVersionFieldNumber = 7;

        /// <summary>Field number for the "equity" field.</summary>
        public const int EquityFieldNumber = 8;

        /// <summary>Field number for the "moneyDigits" field.</summary>
        public const int MoneyDigitsFieldNumber = 9;

        /// <summary>
        /// Returned by the OperationType getter while bit 1 is clear, and therefore also the value
        /// Equals compares for an unset operation type.
        /// </summary>
        private static readonly global::CYRINO.Ctrader.Models.Protocol.ProtoOAChangeBalanceType OperationTypeDefaultValue = global::CYRINO.Ctrader.Models.Protocol.ProtoOAChangeBalanceType.BalanceDeposit;

        /// <summary>
        /// Meaningful only while bit 1 of _hasBits0 is set; clearing the bit leaves the old value
        /// here but hides it.
        /// </summary>
        private global::CYRINO.Ctrader.Models.Protocol.ProtoOAChangeBalanceType operationType_;

        private static readonly long BalanceHistoryIdDefaultValue = 0L;

        private long balanceHistoryId_;

        private static readonly long BalanceDefaultValue = 0L;

        private long balance_;

        private static readonly long DeltaDefaultValue = 0L;

        private long delta_;

        private static readonly long ChangeBalanceTimestampDefaultValue = 0L;

        private long changeBalanceTimestamp_;

        private static readonly string ExternalNoteDefaultValue = "";

        /// <summary>
        /// Null means the note is unset; this is the only field whose presence is not kept in
        /// _hasBits0.
        /// </summary>
        private string externalNote_;

        private static readonly long BalanceVersionDefaultValue = 0L;

        private long balanceVersion_;

        private static readonly long EquityDefaultValue = 0L;

        private long equity_;

        private static readonly uint MoneyDigitsDefaultValue = 0;

        private uint moneyDigits_;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<ProtoOADepositWithdraw> Parser => _parser;

        /// <summary>
        /// Fetched by position from the file-level descriptor's message list, so it depends on this
        /// message staying at entry 12 of that list.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor =>
            global::CYRINO.Ctrader.Models.Protocol.OpenApiModelMessagesReflection.Descriptor.MessageTypes[12];

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

        /// <summary>
        /// Starts with _hasBits0 at zero, externalNote_ null and _unknownFields null, so every
        /// field reports unset.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ProtoOADepositWithdraw()
        {

        }

        /// <summary>
        /// Copies the mask together with the backing fields, so the copy reports exactly the same
        /// fields as set, including stale values hidden behind cleared bits.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ProtoOADepositWithdraw(ProtoOADepositWithdraw other) : this()
        {
            _hasBits0 = other._hasBits0;
            operationType_ = other.operationType_;
            balanceHistoryId_ = other.balanceHistoryId_;
            balance_ = other.balance_;
            delta_ = other.delta_;
            changeBalanceTimestamp_ = other.changeBalanceTimestamp_;
            // Strings are immutable in .NET, so both messages can hold the same note reference
            // without one's changes reaching the other.
            externalNote_ = other.externalNote_;
            balanceVersion_ = other.balanceVersion_;
            equity_ = other.equity_;
            moneyDigits_ = other.moneyDigits_;
            // The unknown field set goes through UnknownFieldSet.Clone instead of being assigned
            // directly, so the two messages do not share one set.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ProtoOADepositWithdraw Clone()
        {
            // Delegates to the copy constructor, so presence bits and unknown fields travel with
            // the clone.
            return new ProtoOADepositWithdraw(this);
        }

        /// <summary>Field number for the "operationType" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::CYRINO.Ctrader.Models.Protocol.ProtoOAChangeBalanceType OperationType
        {
            // Tests bit 1; for example, a freshly constructed message returns BalanceDeposit here
            // even though operationType_ is still its zero value.
            get => (_hasBits0 & 1) != 0 ? operationType_ : OperationTypeDefaultValue;
            set
            {
                // The bit is set even when the value equals the default, so an explicit assignment
                // is still written to the wire.
                _hasBits0 |= 1;
                operationType_ = value;
            }
        }

        /// <summary>Gets whether the "operationType" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasOperationType => (_hasBits0 & 1) != 0;
        /// <summary>Clears the value of the "operationType" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearOperationType()
        {
            // Only the bit is cleared; the getter returns the default again and the field is
            // omitted from writing and hashing.
            _hasBits0 &= ~1;
        }

        /// <summary>Field number for the "balanceHistoryId" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long BalanceHistoryId
        {
            // Bit 2 guards this field; with the bit clear the getter yields 0 whatever
            // balanceHistoryId_ holds.
            get => (_hasBits0 & 2) != 0 ? balanceHistoryId_ : BalanceHistoryIdDefaultValue;
            set
            {
                _hasBits0 |= 2;
                balanceHistoryId_ = value;
            }
        }

        /// <summary>Gets whether the "balanceHistoryId" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasBalanceHistoryId => (_hasBits0 & 2) != 0;
        /// <summary>Clears the value of the "balanceHistoryId" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearBalanceHistoryId()
        {
            _hasBits0 &= ~2;
        }

        /// <summary>Field number for the "balance" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long Balance
        {
            // Bit 4 guards this field; setting Balance = 0 still marks it present, so it is
            // serialized as tag 24 followed by a single zero byte.
            get => (_hasBits0 & 4) != 0 ? balance_ : BalanceDefaultValue;
            set
            {
                _hasBits0 |= 4;
                balance_ = value;
            }
        }

        /// <summary>Gets whether the "balance" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasBalance => (_hasBits0 & 4) != 0;
        /// <summary>Clears the value of the "balance" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearBalance()
        {
            _hasBits0 &= ~4;
        }

        /// <summary>Field number for the "delta" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long Delta
        {
            // Bit 8 guards this field; negative values are allowed and cost ten varint bytes on
            // the wire.
            get => (_hasBits0 & 8) != 0 ? delta_ : DeltaDefaultValue;
            set
            {
                _hasBits0 |= 8;
                delta_ = value;
            }
        }

        /// <summary>Gets whether the "delta" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasDelta => (_hasBits0 & 8) != 0;
        /// <summary>Clears the value of the "delta" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearDelta()
        {
            _hasBits0 &= ~8;
        }

        /// <summary>Field number for the "changeBalanceTimestamp" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long ChangeBalanceTimestamp
        {
            // Bit 16 guards this field; the getter returns 0 while it is unset.
            get => (_hasBits0 & 16) != 0 ? changeBalanceTimestamp_ : ChangeBalanceTimestampDefaultValue;
            set
            {
                _hasBits0 |= 16;
                changeBalanceTimestamp_ = value;
            }
        }

        /// <summary>Gets whether the "changeBalanceTimestamp" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasChangeBalanceTimestamp => (_hasBits0 & 16) != 0;
        /// <summary>Clears the value of the "changeBalanceTimestamp" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearChangeBalanceTimestamp()
        {
            _hasBits0 &= ~16;
        }

        /// <summary>Field number for the "externalNote" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string ExternalNote
        {
            // Returns the default while externalNote_ is null, so callers never see null from this
            // getter.
            get => externalNote_ ?? ExternalNoteDefaultValue;
            // CheckNotNull throws ArgumentNullException for null, so ClearExternalNote is the only
            // way back to unset; any non-null string, including an empty one, marks the note
            // present.
            set => externalNote_ = pb::ProtoPreconditions.CheckNotNull(value, nameof(value));
        }
        /// <summary>Gets whether the "externalNote" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasExternalNote => externalNote_ != null;
        /// <summary>Clears the value of the "externalNote" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearExternalNote()
        {
            // Setting the field to null is what makes HasExternalNote false and drops the note
            // from writing, hashing and merging.
            externalNote_ = null;
        }

        /// <summary>Field number for the "balanceVersion" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long BalanceVersion
        {
            // Bit 32 guards this field; the getter returns 0 while it is unset.
            get => (_hasBits0 & 32) != 0 ? balanceVersion_ : BalanceVersionDefaultValue;
            set
            {
                _hasBits0 |= 32;
                balanceVersion_ = value;
            }
        }

        /// <summary>Gets whether the "balanceVersion" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasBalanceVersion => (_hasBits0 & 32) != 0;
        /// <summary>Clears the value of the "balanceVersion" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearBalanceVersion()
        {
            _hasBits0 &= ~32;
        }

        /// <summary>Field number for the "equity" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long Equity
        {
            // Bit 64 guards this field; the getter returns 0 while it is unset.
            get => (_hasBits0 & 64) != 0 ? equity_ : EquityDefaultValue;
            set
            {
                _hasBits0 |= 64;
                equity_ = value;
            }
        }

        /// <summary>Gets whether the "equity" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasEquity => (_hasBits0 & 64) != 0;
        /// <summary>Clears the value of the "equity" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearEquity()
        {
            _hasBits0 &= ~64;
        }

        /// <summary>Field number for the "moneyDigits" field.</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public uint MoneyDigits
        {
            // Bit 128, the highest bit in use, guards this field; the getter returns 0 while it is
            // unset.
            get => (_hasBits0 & 128) != 0 ? moneyDigits_ : MoneyDigitsDefaultValue;
            set
            {
                _hasBits0 |= 128;
                moneyDigits_ = value;
            }
        }

        /// <summary>Gets whether the "moneyDigits" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasMoneyDigits => (_hasBits0 & 128) != 0;
        /// <summary>Clears the value of the "moneyDigits" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearMoneyDigits()
        {
            _hasBits0 &= ~128;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            // The as cast yields null for any other type, and the typed overload then returns
            // false.
            return Equals(other as ProtoOADepositWithdraw);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(ProtoOADepositWithdraw other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // Comparisons go through the getters, so a field that is unset compares as its default
            // value rather than by its presence bit.
            if (OperationType != other.OperationType) return false;
            if (BalanceHistoryId != other.BalanceHistoryId) return false;
            if (Balance != other.Balance) return false;
            if (Delta != other.Delta) return false;
            if (ChangeBalanceTimestamp != other.ChangeBalanceTimestamp) return false;
            // String inequality here compares contents ordinally, not references.
            if (ExternalNote != other.ExternalNote) return false;
            if (BalanceVersion != other.BalanceVersion) return false;
            if (Equity != other.Equity) return false;
            if (MoneyDigits != other.MoneyDigits) return false;
            // The static object.Equals treats two null sets as equal and one null set as unequal
            // before calling the set's own Equals.
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // Starts at 1 and XORs in the hash of each field whose presence bit or non-null note
            // marks it set, so unset fields add nothing.
            int hash = 1;
            if (HasOperationType) hash ^= OperationType.GetHashCode();
            if (HasBalanceHistoryId) hash ^= BalanceHistoryId.GetHashCode();
            if (HasBalance) hash ^= Balance.GetHashCode();
            if (HasDelta) hash ^= Delta.GetHashCode();
            if (HasChangeBalanceTimestamp) hash ^= ChangeBalanceTimestamp.GetHashCode();
            if (HasExternalNote) hash ^= ExternalNote.GetHashCode();
            if (HasBalanceVersion) hash ^= BalanceVersion.GetHashCode();
            if (HasEquity) hash ^= Equity.GetHashCode();
            if (HasMoneyDigits) hash ^= MoneyDigits.GetHashCode();
            // The unknown field set joins the hash only when at least one unrecognised field has
            // been kept.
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
            // JsonFormatter.ToDiagnosticString renders the message as JSON for logging and
            // debugging, not for transport.
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            // WriteRawMessage calls back into InternalWriteTo through the IBufferMessage
            // interface.
            output.WriteRawMessage(this);
        }
        /// <summary>
        /// Writes only the present fields, in ascending field number, each preceded by a tag of
        /// field number shifted left three bits OR wire type: wire type 0 (varint) for the numeric
        /// and enum fields, so field 1 gives 8, and wire type 2 (length-delimited) for the string,
        /// so field 6 gives 50.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            if (HasOperationType)
            {
                output.WriteRawTag(8);
                // The enum goes out as its integer value encoded as a varint.
                output.WriteEnum((int) OperationType);
            }
            if (HasBalanceHistoryId)
            {
                output.WriteRawTag(16);
                output.WriteInt64(BalanceHistoryId);
            }
            if (HasBalance)
            {
                output.WriteRawTag(24);
                output.WriteInt64(Balance);
            }
            if (HasDelta)
            {
                output.WriteRawTag(32);
                output.WriteInt64(Delta);
            }
            if (HasChangeBalanceTimestamp)
            {
                output.WriteRawTag(40);
                output.WriteInt64(ChangeBalanceTimestamp);
            }
            if (HasExternalNote)
            {
                // Tag 50 is field 6 with wire type 2, so WriteString emits a length prefix and
                // then the UTF-8 bytes.
                output.WriteRawTag(50);
                output.WriteString(ExternalNote);
            }
            if (HasBalanceVersion)
            {
                output.WriteRawTag(56);
                output.WriteInt64(BalanceVersion);
            }
            if (HasEquity)
            {
                output.WriteRawTag(64);
                output.WriteInt64(Equity);
            }
            if (HasMoneyDigits)
            {
                // Tag 72 is field 9 with wire type 0.
                output.WriteRawTag(72);
                output.WriteUInt32(MoneyDigits);
            }
            // Unknown fields are written after all known ones, carrying their own original tags.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Must match what InternalWriteTo emits byte for byte. Each tag costs one byte because
        /// every tag here is below 128; for example Balance = 300 takes a 2-byte varint and so adds
        /// 3, while Delta = -1 takes a 10-byte varint and adds 11.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            // An all-unset message with no unknown fields yields 0, which writes as an empty body.
            int size = 0;
            if (HasOperationType)
            {
                // Enum size is computed from the integer value, matching the WriteEnum call in
                // InternalWriteTo.
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) OperationType);
            }
            if (HasBalanceHistoryId)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(BalanceHistoryId);
            }
            if (HasBalance)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Balance);
            }
            if (HasDelta)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Delta);
            }
            if (HasChangeBalanceTimestamp)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(ChangeBalanceTimestamp);
            }
            if (HasExternalNote)
            {
                // ComputeStringSize counts the length prefix plus the UTF-8 bytes, so a
                // two-character ASCII note gives 1 + 2, and the tag brings the total to 4.
                size += 1 + pb::CodedOutputStream.ComputeStringSize(ExternalNote);
            }
            if (HasBalanceVersion)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(BalanceVersion);
            }
            if (HasEquity)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Equity);
            }
            if (HasMoneyDigits)
            {
                // Unsigned 32-bit varint size, from one byte for values below 128 up to five
                // bytes.
                size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MoneyDigits);
            }
            // Adds the already encoded size of the kept unrecognised fields.
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// Overlays another message onto this one: each field present in other replaces the value
        /// here, and fields absent in other are left untouched.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(ProtoOADepositWithdraw other)
        {
            // A null source is ignored rather than throwing.
            if (other == null)
            {
                return;
            }
            // Assigning through the setters also sets the presence bits, so merged fields count as
            // present here afterwards.
            if (other.HasOperationType)
            {
                OperationType = other.OperationType;
            }
            if (other.HasBalanceHistoryId)
            {
                BalanceHistoryId = other.BalanceHistoryId;
            }
            if (other.HasBalance)
            {
                Balance = other.Balance;
            }
            if (other.HasDelta)
            {
                Delta = other.Delta;
            }
            if (other.HasChangeBalanceTimestamp)
            {
                ChangeBalanceTimestamp = other.ChangeBalanceTimestamp;
            }
            // Copies the note only when other has one; a null note in other never clears this one.
            if (other.HasExternalNote)
            {
                ExternalNote = other.ExternalNote;
            }
            if (other.HasBalanceVersion)
            {
                BalanceVersion = other.BalanceVersion;
            }
            if (other.HasEquity)
            {
                Equity = other.Equity;
            }
            if (other.HasMoneyDigits)
            {
                MoneyDigits = other.MoneyDigits;
            }
            // Combines both unknown field sets so neither side's unrecognised data is dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {
            // ReadRawMessage calls InternalMergeFrom; the bytes are merged into the current state,
            // so fields missing from the input keep their earlier values.
            input.ReadRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            // ReadTag returns 0 at the end of the input or the current length limit, which ends
            // the loop.
            while ((tag = input.ReadTag()) != 0)
            {
                // The low three bits hold the wire type, and 4 marks the end of a group, so
                // decoding stops and returns to the enclosing reader.
                if ((tag & 7) == 4)
                {
                    // Abort on any end group tag.
                    return;
                }

                // The switch matches the whole tag, so a known field number arriving with another
                // wire type, such as field 1 as tag 10, falls to default and is kept as an unknown
                // field.
                switch (tag)
                {
                    default:
                        // MergeFieldFrom reads the field's payload and adds it to the set,
                        // creating the set on first use.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8: {
                        // The cast keeps any integer, including numbers with no named member in
                        // ProtoOAChangeBalanceType, and if the field repeats the last value read
                        // wins.
                        OperationType = (global::CYRINO.Ctrader.Models.Protocol.ProtoOAChangeBalanceType) input.ReadEnum();
                        break;
                    }
                    case 16: {
                        // Repeated occurrences of a field overwrite each other through the setter,
                        // so the last value read wins.
                        BalanceHistoryId = input.ReadInt64();
                        break;
                    }
                    case 24: {
                        Balance = input.ReadInt64();
                        break;
                    }
                    case 32: {
                        Delta = input.ReadInt64();
                        break;
                    }
                    case 40: {
                        ChangeBalanceTimestamp = input.ReadInt64();
                        break;
                    }
                    case 50: {
                        // ReadString reads the length prefix and decodes that many bytes as UTF-8,
                        // and the setter marks the note present even when the string is empty.
                        ExternalNote = input.ReadString();
                        break;
                    }
                    case 56: {
                        BalanceVersion = input.ReadInt64();
                        break;
                    }
                    case 64: {
                        Equity = input.ReadInt64();
                        break;
                    }
                    case 72: {
                        // Tag 72 is field 9 as a varint, read as an unsigned 32-bit value.
                        MoneyDigits = input.ReadUInt32();
                        break;
                    }
                }
            }
        }
    }

    #endregion
}
