/*
 * Two protocol buffer message classes for the Open API model: ProtoOALightSymbol describes a
 * symbol in a dictionary (id, name, enabled flag, base and quote asset ids, category, description,
 * sorting number), and ProtoOAArchivedSymbol describes a symbol no longer in use (id, name,
 * last-update timestamp, description). In each class, one bitmask integer records which numeric
 * and bool fields are set, while a string field counts as set when its backing string is non-null;
 * getters return defaults for anything unset. Parsing goes through the static Parser or
 * MergeFrom(CodedInputStream) into InternalMergeFrom, which reads wire tags in a loop and sends
 * each one to a property setter, keeping unrecognised tags in an unknown-field set. Writing goes
 * through WriteTo into InternalWriteTo, which emits only set fields in field-number order and then
 * any kept unknown fields. CalculateSize mirrors that byte layout so the two give the same length.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
/// Model for dictionary items - either symbol of asset. </br>
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOALightSymbol : pb::IMessage<ProtoOALightSymbol>
    , pb::IBufferMessage
{
  /// <summary>
  /// The shared parser builds each message from a fresh empty instance through the parameterless
  /// constructor and then merges the input bytes into it, so parsing always starts from a message
  /// where nothing is set.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOALightSymbol> _parser = new pb::MessageParser<ProtoOALightSymbol>(() => new ProtoOALightSymbol());
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Presence bitmask for the non-string fields: bit 1 symbolId, 2 enabled, 4 baseAssetId, 8
  /// quoteAssetId, 16 symbolCategoryId, 32 sortingNumber. Strings use null instead and take no bit
  /// here.
  /// </summary>
  private int _hasBits0;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<ProtoOALightSymbol> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Position 2 in the file descriptor's message list; it has to match this message's place in
    // the reflection data, or reflection-based tools such as JSON formatting would read the wrong
    // schema.
    get { return global::OpenApiModelMessagesReflection.Descriptor.MessageTypes[2]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOALightSymbol() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOALightSymbol(ProtoOALightSymbol other) : this() {
    // Copying the bitmask together with the raw backing values keeps presence intact, so a clone
    // reports the same Has* results as the source. Strings can share references because .NET
    // strings are immutable.
    _hasBits0 = other._hasBits0;
    symbolId_ = other.symbolId_;
    symbolName_ = other.symbolName_;
    enabled_ = other.enabled_;
    baseAssetId_ = other.baseAssetId_;
    quoteAssetId_ = other.quoteAssetId_;
    symbolCategoryId_ = other.symbolCategoryId_;
    description_ = other.description_;
    sortingNumber_ = other.sortingNumber_;
    // The unknown fields are cloned, not shared, so merging more data into the copy later does not
    // change the source's unknown-field set.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOALightSymbol Clone() {
    return new ProtoOALightSymbol(this);
  }

  /// <summary>Field number for the "symbolId" field.</summary>
  public const int SymbolIdFieldNumber = 1;
  private readonly static long SymbolIdDefaultValue = 0L;

  private long symbolId_;
  /// <summary>
  /// ID of symbol. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long SymbolId {
    // When bit 1 is clear the stored value is ignored and 0 comes back. Because Clear only drops
    // the bit, a stale value may still sit in symbolId_ without being visible.
    get { if ((_hasBits0 & 1) != 0) { return symbolId_; } else { return SymbolIdDefaultValue; } }
    set {
      // Any assignment marks the field as set, even assigning 0, so an explicit zero is still
      // written to the wire and HasSymbolId becomes true.
      _hasBits0 |= 1;
      symbolId_ = value;
    }
  }
  /// <summary>Gets whether the "symbolId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasSymbolId {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "symbolId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearSymbolId() {
    // Only the presence bit is cleared; the backing value stays in place but is hidden by the
    // getter and skipped when writing, hashing and merging.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "symbolName" field.</summary>
  public const int SymbolNameFieldNumber = 2;
  private readonly static string SymbolNameDefaultValue = "";

  private string symbolName_;
  /// <summary>
  /// Symbol entity name. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string SymbolName {
    // A null backing string means "not set", and reading it returns the empty string, so callers
    // cannot tell unset from empty without HasSymbolName.
    get { return symbolName_ ?? SymbolNameDefaultValue; }
    set {
      // Null is rejected with an exception instead of being stored, since null is how the field
      // records absence; use ClearSymbolName to unset it.
      symbolName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "symbolName" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasSymbolName {
    // Presence follows the reference rather than a bit, so setting the empty string still counts
    // as present and is serialised.
    get { return symbolName_ != null; }
  }
  /// <summary>Clears the value of the "symbolName" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearSymbolName() {
    // Resetting to null is the whole clear operation for string fields; the getter then falls back
    // to the empty string.
    symbolName_ = null;
  }

  /// <summary>Field number for the "enabled" field.</summary>
  public const int EnabledFieldNumber = 3;
  private readonly static bool EnabledDefaultValue = false;

  private bool enabled_;
  /// <summary>
  /// Symbol's state that is informing if there's trading activity available at the moment. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Enabled {
    // Bit 2 is the presence flag; when it is unset the getter reports false, the same as an
    // explicit false, so HasEnabled is the only way to tell them apart.
    get { if ((_hasBits0 & 2) != 0) { return enabled_; } else { return EnabledDefaultValue; } }
    set {
      _hasBits0 |= 2;
      enabled_ = value;
    }
  }
  /// <summary>Gets whether the "enabled" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasEnabled {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "enabled" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearEnabled() {
    _hasBits0 &= ~2;
  }

  /// <summary>Field number for the "baseAssetId" field.</summary>
  public const int BaseAssetIdFieldNumber = 4;
  private readonly static long BaseAssetIdDefaultValue = 0L;

  private long baseAssetId_;
  /// <summary>
  /// Identifier of the asset class that serve as the first component in the symbol. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long BaseAssetId {
    get { if ((_hasBits0 & 4) != 0) { return baseAssetId_; } else { return BaseAssetIdDefaultValue; } }
    set {
      _hasBits0 |= 4;
      baseAssetId_ = value;
    }
  }
  /// <summary>Gets whether the "baseAssetId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasBaseAssetId {
    get { return (_hasBits0 & 4) != 0; }
  }
  /// <summary>Clears the value of the "baseAssetId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearBaseAssetId() {
    _hasBits0 &= ~4;
  }

  /// <summary>Field number for the "quoteAssetId" field.</summary>
  public const int QuoteAssetIdFieldNumber = 5;
  private readonly static long QuoteAssetIdDefaultValue = 0L;

  private long quoteAssetId_;
  /// <summary>
  /// Identifier of the asset class that serve as the second component in the symbol. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long QuoteAssetId {
    get { if ((_hasBits0 & 8) != 0) { return quoteAssetId_; } else { return QuoteAssetIdDefaultValue; } }
    set {
      _hasBits0 |= 8;
      quoteAssetId_ = value;
    }
  }
  /// <summary>Gets whether the "quoteAssetId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasQuoteAssetId {
    get { return (_hasBits0 & 8) != 0; }
  }
  /// <summary>Clears the value of the "quoteAssetId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearQuoteAssetId() {
    _hasBits0 &= ~8;
  }

  /// <summary>Field number for the "symbolCategoryId" field.</summary>
  public const int SymbolCategoryIdFieldNumber = 6;
  private readonly static long SymbolCategoryIdDefaultValue = 0L;

  private long symbolCategoryId_;
  /// <summary>
  /// Identifier of symbol category. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long SymbolCategoryId {
    // Bit 16 tracks presence; an unset category reads as 0.
    get { if ((_hasBits0 & 16) != 0) { return symbolCategoryId_; } else { return SymbolCategoryIdDefaultValue; } }
    set {
      _hasBits0 |= 16;
      symbolCategoryId_ = value;
    }
  }
  /// <summary>Gets whether the "symbolCategoryId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasSymbolCategoryId {
    get { return (_hasBits0 & 16) != 0; }
  }
  /// <summary>Clears the value of the "symbolCategoryId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearSymbolCategoryId() {
    _hasBits0 &= ~16;
  }

  /// <summary>Field number for the "description" field.</summary>
  public const int DescriptionFieldNumber = 7;
  private readonly static string DescriptionDefaultValue = "";

  private string description_;
  /// <summary>
  /// Name of symbol. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Description {
    get { return description_ ?? DescriptionDefaultValue; }
    set {
      description_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "description" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasDescription {
    get { return description_ != null; }
  }
  /// <summary>Clears the value of the "description" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearDescription() {
    description_ = null;
  }

  /// <summary>Field number for the "sortingNumber" field.</summary>
  public const int SortingNumberFieldNumber = 8;
  private readonly static double SortingNumberDefaultValue = 0D;

  private double sortingNumber_;
  /// <summary>
  /// Indicator value used for the client application to sort field results. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public double SortingNumber {
    // Bit 32 tracks presence; an unset sorting number reads as 0.0.
    get { if ((_hasBits0 & 32) != 0) { return sortingNumber_; } else { return SortingNumberDefaultValue; } }
    set {
      _hasBits0 |= 32;
      sortingNumber_ = value;
    }
  }
  /// <summary>Gets whether the "sortingNumber" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasSortingNumber {
    get { return (_hasBits0 & 32) != 0; }
  }
  /// <summary>Clears the value of the "sortingNumber" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearSortingNumber() {
    // Only bit 32 is removed, so the other five tracked fields keep their presence.
    _hasBits0 &= ~32;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // A non-matching type becomes null through the as cast, and the typed overload returns false
    // for null.
    return Equals(other as ProtoOALightSymbol);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ProtoOALightSymbol other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Comparison goes through the getters, so an unset field equals a set field that holds its
    // default; for example SymbolId unset and SymbolId set to 0 compare equal.
    if (SymbolId != other.SymbolId) return false;
    if (SymbolName != other.SymbolName) return false;
    if (Enabled != other.Enabled) return false;
    if (BaseAssetId != other.BaseAssetId) return false;
    if (QuoteAssetId != other.QuoteAssetId) return false;
    if (SymbolCategoryId != other.SymbolCategoryId) return false;
    if (Description != other.Description) return false;
    // The double comparison works on raw bit patterns, so two NaNs with the same bits are equal
    // while 0.0 and -0.0 are not.
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SortingNumber, other.SortingNumber)) return false;
    // Unknown fields take part in equality, so two messages whose known fields match can still
    // differ if they kept different unrecognised tags.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Only fields marked present are XORed in, starting from 1, so a message with nothing set and
    // no unknown fields hashes to 1.
    int hash = 1;
    if (HasSymbolId) hash ^= SymbolId.GetHashCode();
    if (HasSymbolName) hash ^= SymbolName.GetHashCode();
    if (HasEnabled) hash ^= Enabled.GetHashCode();
    if (HasBaseAssetId) hash ^= BaseAssetId.GetHashCode();
    if (HasQuoteAssetId) hash ^= QuoteAssetId.GetHashCode();
    if (HasSymbolCategoryId) hash ^= SymbolCategoryId.GetHashCode();
    if (HasDescription) hash ^= Description.GetHashCode();
    if (HasSortingNumber) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SortingNumber);
    // Unknown fields add to the hash only when some were kept during parsing or merging.
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Produces JSON-style text through the library's diagnostic formatter; the DebuggerDisplay
    // attribute on the class also calls it.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Hands the message to the stream, which calls InternalWriteTo below through the
    // IBufferMessage interface.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Each tag byte is field number shifted left by three, OR'd with the wire type. Tag 8 means
    // field 1 with wire type 0 (varint), so an unset field writes no bytes at all.
    if (HasSymbolId) {
      output.WriteRawTag(8);
      output.WriteInt64(SymbolId);
    }
    if (HasSymbolName) {
      // 18 is field 2 (2 << 3 = 16) with wire type 2, which is length-delimited: a length varint
      // followed by the UTF-8 bytes.
      output.WriteRawTag(18);
      output.WriteString(SymbolName);
    }
    if (HasEnabled) {
      output.WriteRawTag(24);
      output.WriteBool(Enabled);
    }
    if (HasBaseAssetId) {
      output.WriteRawTag(32);
      output.WriteInt64(BaseAssetId);
    }
    if (HasQuoteAssetId) {
      output.WriteRawTag(40);
      output.WriteInt64(QuoteAssetId);
    }
    if (HasSymbolCategoryId) {
      output.WriteRawTag(48);
      output.WriteInt64(SymbolCategoryId);
    }
    if (HasDescription) {
      // 58 is field 7 (56) plus wire type 2, again a length-prefixed string.
      output.WriteRawTag(58);
      output.WriteString(Description);
    }
    if (HasSortingNumber) {
      // 65 is field 8 (64) plus wire type 1, a fixed 64-bit value, so the double always takes
      // eight bytes after the tag.
      output.WriteRawTag(65);
      output.WriteDouble(SortingNumber);
    }
    // Unrecognised fields kept from parsing are written back after the known ones, so they survive
    // a parse-then-write round trip.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasSymbolId) {
      // Every tag here fits in one byte because each is below 128, which accounts for the leading
      // 1. The value is a varint: SymbolId 300 needs 2 bytes, giving 3 in total, and any negative
      // value needs 10 bytes.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SymbolId);
    }
    if (HasSymbolName) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(SymbolName);
    }
    if (HasEnabled) {
      // A bool is always written as a one-byte varint, which adds to the one-byte tag.
      size += 1 + 1;
    }
    if (HasBaseAssetId) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(BaseAssetId);
    }
    if (HasQuoteAssetId) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(QuoteAssetId);
    }
    if (HasSymbolCategoryId) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SymbolCategoryId);
    }
    if (HasDescription) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Description);
    }
    if (HasSortingNumber) {
      // Tag byte plus the fixed eight bytes of a double, whatever the value.
      size += 1 + 8;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ProtoOALightSymbol other) {
    // A null source merges nothing and leaves this message unchanged.
    if (other == null) {
      return;
    }
    // Only fields present in the source are copied, and each copy overwrites the value here and
    // sets its presence; fields the source lacks keep their current values.
    if (other.HasSymbolId) {
      SymbolId = other.SymbolId;
    }
    if (other.HasSymbolName) {
      SymbolName = other.SymbolName;
    }
    if (other.HasEnabled) {
      Enabled = other.Enabled;
    }
    if (other.HasBaseAssetId) {
      BaseAssetId = other.BaseAssetId;
    }
    if (other.HasQuoteAssetId) {
      QuoteAssetId = other.QuoteAssetId;
    }
    if (other.HasSymbolCategoryId) {
      SymbolCategoryId = other.SymbolCategoryId;
    }
    if (other.HasDescription) {
      Description = other.Description;
    }
    if (other.HasSortingNumber) {
      SortingNumber = other.SortingNumber;
    }
    // Unknown fields from both messages are combined rather than replaced.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // The stream calls InternalMergeFrom below, merging parsed values on top of whatever is
    // already set instead of resetting the message first.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag yields 0 at the end of input, which ends the loop; a field that appears more than
    // once is assigned again each time, so its last value wins.
    while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 marks the end of a group; stopping here lets an enclosing group parser take
      // over at that point in the stream.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not listed below, including a known field number sent with an unexpected
            // wire type, is kept in the unknown-field set, so it is not lost and is written out
            // again later.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Each case assigns through the property setter, so a decoded value also sets its
          // presence bit or non-null string.
          case 8: {
            SymbolId = input.ReadInt64();
            break;
          }
          case 18: {
            SymbolName = input.ReadString();
            break;
          }
          case 24: {
            Enabled = input.ReadBool();
            break;
          }
          case 32: {
            BaseAssetId = input.ReadInt64();
            break;
          }
          case 40: {
            QuoteAssetId = input.ReadInt64();
            break;
          }
          case 48: {
            SymbolCategoryId = input.ReadInt64();
            break;
          }
          case 58: {
            Description = input.ReadString();
            break;
          }
          // 65 matches the fixed 64-bit encoding that InternalWriteTo uses for SortingNumber; the
          // eight bytes are read as an IEEE double.
          case 65: {
            SortingNumber = input.ReadDouble();
            break;
          }
      }
    }
  }
}

/// <summary>
/// Model for giving information about a symbol that is not in use anymore.</br>
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOAArchivedSymbol : pb::IMessage<ProtoOAArchivedSymbol>
    , pb::IBufferMessage
{
  /// <summary>
  /// ProtoOAArchivedSymbol follows the same pattern as the class above with four fields; its
  /// presence bitmask uses bit 1 for symbolId and bit 2 for utcLastUpdateTimestamp, while name and
  /// description use null for absence.
  /// </summary>
  private static readonly pb::MessageParser<ProtoOAArchivedSymbol> _parser = new pb::MessageParser<ProtoOAArchivedSymbol>(() => new ProtoOAArchivedSymbol());
  private pb::UnknownFieldSet _unknownFields;
  private int _hasBits0;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<ProtoOAArchivedSymbol> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Position 3 in the same file descriptor's message list, right after the light symbol's
    // position 2.
    get { return global::OpenApiModelMessagesReflection.Descriptor.MessageTypes[3]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAArchivedSymbol() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAArchivedSymbol(ProtoOAArchivedSymbol other) : this() {
    // The bitmask, raw values and a cloned unknown-field set are copied, so presence and
    // unrecognised data both carry over to the new instance.
    _hasBits0 = other._hasBits0;
    symbolId_ = other.symbolId_;
    name_ = other.name_;
    utcLastUpdateTimestamp_ = other.utcLastUpdateTimestamp_;
    description_ = other.description_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ProtoOAArchivedSymbol Clone() {
    return new ProtoOAArchivedSymbol(this);
  }

  /// <summary>Field number for the "symbolId" field.</summary>
  public const int SymbolIdFieldNumber = 1;
  private readonly static long SymbolIdDefaultValue = 0L;

  private long symbolId_;
  /// <summary>
  /// ID of archived symbol.</br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long SymbolId {
    // Without bit 1 the getter returns 0, whatever symbolId_ holds.
    get { if ((_hasBits0 & 1) != 0) { return symbolId_; } else { return SymbolIdDefaultValue; } }
    set {
      _hasBits0 |= 1;
      symbolId_ = value;
    }
  }
  /// <summary>Gets whether the "symbolId" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasSymbolId {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "symbolId" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearSymbolId() {
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "name" field.</summary>
  public const int NameFieldNumber = 2;
  private readonly static string NameDefaultValue = "";

  private string name_;
  /// <summary>
  /// Symbol entity name.</br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Name {
    get { return name_ ?? NameDefaultValue; }
    set {
      name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "name" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasName {
    get { return name_ != null; }
  }
  /// <summary>Clears the value of the "name" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearName() {
    name_ = null;
  }

  /// <summary>Field number for the "utcLastUpdateTimestamp" field.</summary>
  public const int UtcLastUpdateTimestampFieldNumber = 3;
  private readonly static long UtcLastUpdateTimestampDefaultValue = 0L;

  private long utcLastUpdateTimestamp_;
  /// <summary>
  /// Timestamp from the moment when symbol was last updated.</br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long UtcLastUpdateTimestamp {
    // Bit 2 tracks presence; the value is a plain 64-bit number with no conversion applied here,
    // and reads as 0 when unset.
    get { if ((_hasBits0 & 2) != 0) { return utcLastUpdateTimestamp_; } else { return UtcLastUpdateTimestampDefaultValue; } }
    set {
      _hasBits0 |= 2;
      utcLastUpdateTimestamp_ = value;
    }
  }
  /// <summary>Gets whether the "utcLastUpdateTimestamp" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasUtcLastUpdateTimestamp {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "utcLastUpdateTimestamp" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearUtcLastUpdateTimestamp() {
    _hasBits0 &= ~2;
  }

  /// <summary>Field number for the "description" field.</summary>
  public const int DescriptionFieldNumber = 4;
  private readonly static string DescriptionDefaultValue = "";

  private string description_;
  /// <summary>
  /// Name of archived symbol. </br>
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Description {
    get { return description_ ?? DescriptionDefaultValue; }
    set {
      description_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "description" field is set</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool HasDescription {
    get { return description_ != null; }
  }
  /// <summary>Clears the value of the "description" field</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void ClearDescription() {
    description_ = null;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as ProtoOAArchivedSymbol);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ProtoOAArchivedSymbol other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Getter-based comparison again: unset fields compare as their defaults, 0 or the empty
    // string.
    if (SymbolId != other.SymbolId) return false;
    if (Name != other.Name) return false;
    if (UtcLastUpdateTimestamp != other.UtcLastUpdateTimestamp) return false;
    if (Description != other.Description) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Only present fields feed the hash, starting from 1.
    if (HasSymbolId) hash ^= SymbolId.GetHashCode();
    if (HasName) hash ^= Name.GetHashCode();
    if (HasUtcLastUpdateTimestamp) hash ^= UtcLastUpdateTimestamp.GetHashCode();
    if (HasDescription) hash ^= Description.GetHashCode();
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
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (HasSymbolId) {
      output.WriteRawTag(8);
      output.WriteInt64(SymbolId);
    }
    if (HasName) {
      output.WriteRawTag(18);
      output.WriteString(Name);
    }
    if (HasUtcLastUpdateTimestamp) {
      // 24 is field 3 with varint wire type, matching the case 24 in InternalMergeFrom.
      output.WriteRawTag(24);
      output.WriteInt64(UtcLastUpdateTimestamp);
    }
    if (HasDescription) {
      // 34 is field 4 (32) plus wire type 2, length-delimited, which differs from the light
      // symbol, where description is field 7 with tag 58.
      output.WriteRawTag(34);
      output.WriteString(Description);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasSymbolId) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SymbolId);
    }
    if (HasName) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
    }
    // One tag byte plus the varint length of the timestamp, which for a positive 64-bit value is
    // at most 9 bytes after the tag.
    if (HasUtcLastUpdateTimestamp) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(UtcLastUpdateTimestamp);
    }
    if (HasDescription) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Description);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ProtoOAArchivedSymbol other) {
    // Merging from null is a no-op rather than an error.
    if (other == null) {
      return;
    }
    if (other.HasSymbolId) {
      SymbolId = other.SymbolId;
    }
    if (other.HasName) {
      Name = other.Name;
    }
    if (other.HasUtcLastUpdateTimestamp) {
      UtcLastUpdateTimestamp = other.UtcLastUpdateTimestamp;
    }
    if (other.HasDescription) {
      Description = other.Description;
    }
    // The unknown fields of the source are added to any already held here.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      // Same end-group check as in the light symbol: wire type 4 in the low three bits stops
      // parsing of this message.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Tags other than 8, 18, 24 and 34 end up here and are kept for re-serialisation.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            SymbolId = input.ReadInt64();
            break;
          }
          case 18: {
            Name = input.ReadString();
            break;
          }
          case 24: {
            UtcLastUpdateTimestamp = input.ReadInt64();
            break;
          }
          // Tag 34 decodes the description string; a tag for field 4 with any other wire type goes
          // to the default branch instead.
          case 34: {
            Description = input.ReadString();
            break;
          }
      }
    }
  }
}

#endregion


#endregion Designer generated code
