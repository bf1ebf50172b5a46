#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
/// Message contains symbol description.
///</summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
internal sealed class ProtoOASymbol : pb::IMessage<ProtoOASymbol>
    , pb::IBufferMessage
{
    /// <summary>
    /// Shared parser whose factory builds a fresh empty instance for every parse, so each call to
    /// Parser starts from all defaults and merges the input into that new object.
    /// </summary>
    private static readonly pb::MessageParser<ProtoOASymbol> _parser = new pb::MessageParser<ProtoOASymbol>(() => new ProtoOASymbol());
    /// <summary>
    /// Stays null until InternalMergeFrom meets a tag it has no case for; from then on it is
    /// cloned, merged, compared, hashed, sized and re-written, so unrecognised data survives a
    /// decode and encode round trip.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Holds one presence bit for each of the 32 numeric, bool and enum fields numbered 1 to 36,
    /// from bit 0 (symbolId) up to bit 31 (swapPeriod). The repeated schedule and holiday lists and
    /// the strings minCommissionAsset and scheduleTimeZone have no bit here. A clear bit makes the
    /// getter return the default even if the backing field still holds an older value.
    /// </summary>
    private int _hasBits0;
    /// <summary>
    /// Continues presence tracking once _hasBits0 is full: bits 0 to 3 mark swapTime,
    /// skipSWAPPeriods, chargeSwapAtWeekends and gslScheduleId, and the remaining 28 bits stay
    /// unused.
    /// </summary>
    private int _hasBits1;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ProtoOASymbol> Parser {
        get { return _parser; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
        // Takes entry 1 of the reflection class's MessageTypes list; the index must match this
        // message's position in that descriptor, because reflection-based code such as the JSON
        // formatter behind ToString reads field names and types from it.
        get { return global::OpenApiModelMessagesReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
        // Explicit interface member so code holding the message only as an IMessage reaches the
        // same static descriptor.
        get { return Descriptor; }
    }

    /// <summary>
    /// Leaves both masks at zero and all strings null, so every field reads as its default, every
    /// Has property reports false and both lists start empty.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbol() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbol(ProtoOASymbol other) : this() {
        // The masks are copied together with the raw backing fields, so presence matches exactly:
        // a field that was cleared but still holds a stale value stays cleared in the copy.
        _hasBits0 = other._hasBits0;
        _hasBits1 = other._hasBits1;
        symbolId_ = other.symbolId_;
        digits_ = other.digits_;
        pipPosition_ = other.pipPosition_;
        enableShortSelling_ = other.enableShortSelling_;
        guaranteedStopLoss_ = other.guaranteedStopLoss_;
        swapRollover3Days_ = other.swapRollover3Days_;
        swapLong_ = other.swapLong_;
        swapShort_ = other.swapShort_;
        maxVolume_ = other.maxVolume_;
        minVolume_ = other.minVolume_;
        stepVolume_ = other.stepVolume_;
        maxExposure_ = other.maxExposure_;
        // Clone gives the copy its own list object, so adding to or removing from the copy's
        // Schedule does not alter the source's list.
        schedule_ = other.schedule_.Clone();
        commission_ = other.commission_;
        commissionType_ = other.commissionType_;
        slDistance_ = other.slDistance_;
        tpDistance_ = other.tpDistance_;
        gslDistance_ = other.gslDistance_;
        gslCharge_ = other.gslCharge_;
        distanceSetIn_ = other.distanceSetIn_;
        minCommission_ = other.minCommission_;
        minCommissionType_ = other.minCommissionType_;
        minCommissionAsset_ = other.minCommissionAsset_;
        rolloverCommission_ = other.rolloverCommission_;
        skipRolloverDays_ = other.skipRolloverDays_;
        scheduleTimeZone_ = other.scheduleTimeZone_;
        tradingMode_ = other.tradingMode_;
        rolloverCommission3Days_ = other.rolloverCommission3Days_;
        swapCalculationType_ = other.swapCalculationType_;
        lotSize_ = other.lotSize_;
        preciseTradingCommissionRate_ = other.preciseTradingCommissionRate_;
        preciseMinCommission_ = other.preciseMinCommission_;
        // Same as schedule: the copy receives its own holiday list object rather than a reference
        // to the source's list.
        holiday_ = other.holiday_.Clone();
        pnlConversionFeeRate_ = other.pnlConversionFeeRate_;
        leverageId_ = other.leverageId_;
        swapPeriod_ = other.swapPeriod_;
        swapTime_ = other.swapTime_;
        skipSWAPPeriods_ = other.skipSWAPPeriods_;
        chargeSwapAtWeekends_ = other.chargeSwapAtWeekends_;
        measurementUnits_ = other.measurementUnits_;
        gslScheduleId_ = other.gslScheduleId_;
        // UnknownFieldSet.Clone is given the source set, which is null when nothing unrecognised
        // was ever decoded, so the copy carries the same unrecognised data as the source.
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ProtoOASymbol Clone() {
        // Delegates to the copy constructor, so Clone() and new ProtoOASymbol(other) give equal,
        // separately owned results.
        return new ProtoOASymbol(this);
    }

    /// <summary>Field number for the "symbolId" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SymbolIdFieldNumber = 1;
    /// <summary>
    /// Value the SymbolId getter falls back to while bit 0 of _hasBits0 is clear.
    /// </summary>
    private readonly static long SymbolIdDefaultValue = 0L;

    private long symbolId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long SymbolId {
        // Tests bit 0 (mask 1) of _hasBits0. A new instance returns 0 and reports HasSymbolId
        // false, and after SymbolId = 0 it still returns 0 but HasSymbolId is true.
        get { if ((_hasBits0 & 1) != 0) { return symbolId_; } else { return SymbolIdDefaultValue; } }
        set {
            // Any assignment, including the default 0, marks the field present, so InternalWriteTo
            // will emit it; only ClearSymbolId takes it out of the encoded output again.
            _hasBits0 |= 1;
            symbolId_ = value;
        }
    }
    /// <summary>Gets whether the "symbolId" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSymbolId {
        get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "symbolId" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSymbolId() {
        // Clearing drops only the presence bit; symbolId_ keeps its old value but the getter no
        // longer returns it, and InternalWriteTo, CalculateSize and MergeFrom skip it.
        _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "digits" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int DigitsFieldNumber = 2;
    private readonly static int DigitsDefaultValue = 0;

    private int digits_;
    /// <summary>
    /// Number of digits after price decimal separator.
    ///</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Digits {
        // Digits uses bit 1 (mask 2); when unset it reads as 0, which callers cannot tell from an
        // explicit 0 without HasDigits.
        get { if ((_hasBits0 & 2) != 0) { return digits_; } else { return DigitsDefaultValue; } }
        set {
            _hasBits0 |= 2;
            digits_ = value;
        }
    }
    /// <summary>Gets whether the "digits" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasDigits {
        get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "digits" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearDigits() {
        // ~2 keeps every bit but bit 1, so the other fields' presence is untouched.
        _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "pipPosition" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int PipPositionFieldNumber = 3;
    private readonly static int PipPositionDefaultValue = 0;

    private int pipPosition_;
    /// <summary>
    /// Position of symbol price pip.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int PipPosition {
        // PipPosition uses bit 2 (mask 4) and, like Digits, falls back to 0 when unset.
        get { if ((_hasBits0 & 4) != 0) { return pipPosition_; } else { return PipPositionDefaultValue; } }
        set {
            _hasBits0 |= 4;
            pipPosition_ = value;
        }
    }
    /// <summary>Gets whether the "pipPosition" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPipPosition {
        get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "pipPosition" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPipPosition() {
        _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "enableShortSelling" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int EnableShortSellingFieldNumber = 4;
    private readonly static bool EnableShortSellingDefaultValue = false;

    private bool enableShortSelling_;
    /// <summary>
    /// True if short selling is enabled.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool EnableShortSelling {
        // Uses bit 3 (mask 8); an unset flag reads as false, the same as an explicit false, so
        // only HasEnableShortSelling separates the two.
        get { if ((_hasBits0 & 8) != 0) { return enableShortSelling_; } else { return EnableShortSellingDefaultValue; } }
        set {
            _hasBits0 |= 8;
            enableShortSelling_ = value;
        }
    }
    /// <summary>Gets whether the "enableShortSelling" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasEnableShortSelling {
        get { return (_hasBits0 & 8) != 0; }
    }
    /// <summary>Clears the value of the "enableShortSelling" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearEnableShortSelling() {
        _hasBits0 &= ~8;
    }

    /// <summary>Field number for the "guaranteedStopLoss" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int GuaranteedStopLossFieldNumber = 5;
    private readonly static bool GuaranteedStopLossDefaultValue = false;

    private bool guaranteedStopLoss_;
    /// <summary>
    /// True if guaranteed stop loss is enabled.
    ///</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool GuaranteedStopLoss {
        // Uses bit 4 (mask 16) and falls back to false when unset.
        get { if ((_hasBits0 & 16) != 0) { return guaranteedStopLoss_; } else { return GuaranteedStopLossDefaultValue; } }
        set {
            _hasBits0 |= 16;
            guaranteedStopLoss_ = value;
        }
    }
    /// <summary>Gets whether the "guaranteedStopLoss" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasGuaranteedStopLoss {
        get { return (_hasBits0 & 16) != 0; }
    }
    /// <summary>Clears the value of the "guaranteedStopLoss" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearGuaranteedStopLoss() {
        _hasBits0 &= ~16;
    }

    /// <summary>Field number for the "swapRollover3Days" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SwapRollover3DaysFieldNumber = 6;
    /// <summary>
    /// An unset swapRollover3Days reads as Monday, so callers that need to know whether Monday was
    /// actually sent must check HasSwapRollover3Days.
    /// </summary>
    private readonly static global::ProtoOADayOfWeek SwapRollover3DaysDefaultValue = global::ProtoOADayOfWeek.Monday;

    private global::ProtoOADayOfWeek swapRollover3Days_;
    /// <summary>
    /// Day of 3-days swap rollover.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOADayOfWeek SwapRollover3Days {
        // Uses bit 5 (mask 32); the setter stores whatever enum value it receives, including
        // numbers the enum does not name.
        get { if ((_hasBits0 & 32) != 0) { return swapRollover3Days_; } else { return SwapRollover3DaysDefaultValue; } }
        set {
            _hasBits0 |= 32;
            swapRollover3Days_ = value;
        }
    }
    /// <summary>Gets whether the "swapRollover3Days" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSwapRollover3Days {
        get { return (_hasBits0 & 32) != 0; }
    }
    /// <summary>Clears the value of the "swapRollover3Days" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSwapRollover3Days() {
        _hasBits0 &= ~32;
    }

    /// <summary>Field number for the "swapLong" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SwapLongFieldNumber = 7;
    private readonly static double SwapLongDefaultValue = 0D;

    private double swapLong_;
    /// <summary>
    /// The value of swap for BUY trades and units of this value are defined in swapCalculationType.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double SwapLong {
        // Uses bit 6 (mask 64). How this double is read depends on SwapCalculationType, which the
        // getter does not apply.
        get { if ((_hasBits0 & 64) != 0) { return swapLong_; } else { return SwapLongDefaultValue; } }
        set {
            _hasBits0 |= 64;
            swapLong_ = value;
        }
    }
    /// <summary>Gets whether the "swapLong" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSwapLong {
        get { return (_hasBits0 & 64) != 0; }
    }
    /// <summary>Clears the value of the "swapLong" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSwapLong() {
        _hasBits0 &= ~64;
    }

    /// <summary>Field number for the "swapShort" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SwapShortFieldNumber = 8;
    private readonly static double SwapShortDefaultValue = 0D;

    private double swapShort_;
    /// <summary>
    /// The value of swap for SELL trades and units of this value are defined in swapCalculationType.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double SwapShort {
        // Uses bit 7 (mask 128), the last bit of the first byte of _hasBits0.
        get { if ((_hasBits0 & 128) != 0) { return swapShort_; } else { return SwapShortDefaultValue; } }
        set {
            _hasBits0 |= 128;
            swapShort_ = value;
        }
    }
    /// <summary>Gets whether the "swapShort" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSwapShort {
        get { return (_hasBits0 & 128) != 0; }
    }
    /// <summary>Clears the value of the "swapShort" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSwapShort() {
        _hasBits0 &= ~128;
    }

    /// <summary>Field number for the "maxVolume" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int MaxVolumeFieldNumber = 9;
    private readonly static long MaxVolumeDefaultValue = 0L;

    private long maxVolume_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long MaxVolume {
        // Uses bit 8 (mask 256). The setters for maxVolume, minVolume and stepVolume accept any
        // long and do not relate the three values to each other.
        get { if ((_hasBits0 & 256) != 0) { return maxVolume_; } else { return MaxVolumeDefaultValue; } }
        set {
            _hasBits0 |= 256;
            maxVolume_ = value;
        }
    }
    /// <summary>Gets whether the "maxVolume" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMaxVolume {
        get { return (_hasBits0 & 256) != 0; }
    }
    /// <summary>Clears the value of the "maxVolume" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMaxVolume() {
        _hasBits0 &= ~256;
    }

    /// <summary>Field number for the "minVolume" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int MinVolumeFieldNumber = 10;
    private readonly static long MinVolumeDefaultValue = 0L;

    private long minVolume_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long MinVolume {
        // Uses bit 9 (mask 512) and falls back to 0 when unset.
        get { if ((_hasBits0 & 512) != 0) { return minVolume_; } else { return MinVolumeDefaultValue; } }
        set {
            _hasBits0 |= 512;
            minVolume_ = value;
        }
    }
    /// <summary>Gets whether the "minVolume" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMinVolume {
        get { return (_hasBits0 & 512) != 0; }
    }
    /// <summary>Clears the value of the "minVolume" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMinVolume() {
        _hasBits0 &= ~512;
    }

    /// <summary>Field number for the "stepVolume" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int StepVolumeFieldNumber = 11;
    private readonly static long StepVolumeDefaultValue = 0L;

    private long stepVolume_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long StepVolume {
        // Uses bit 10 (mask 1024) and falls back to 0 when unset.
        get { if ((_hasBits0 & 1024) != 0) { return stepVolume_; } else { return StepVolumeDefaultValue; } }
        set {
            _hasBits0 |= 1024;
            stepVolume_ = value;
        }
    }
    /// <summary>Gets whether the "stepVolume" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasStepVolume {
        get { return (_hasBits0 & 1024) != 0; }
    }
    /// <summary>Clears the value of the "stepVolume" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearStepVolume() {
        _hasBits0 &= ~1024;
    }

    /// <summary>Field number for the "maxExposure" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int MaxExposureFieldNumber = 12;
    private readonly static ulong MaxExposureDefaultValue = 0UL;

    private ulong maxExposure_;
    /// <summary>
    /// Max allowed volume for given symbol (for all positions in total) and units of this value are defined in measurementUnits.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong MaxExposure {
        // Uses bit 11 (mask 2048). The value is unsigned, so it is written with WriteUInt64 and
        // sized with ComputeUInt64Size.
        get { if ((_hasBits0 & 2048) != 0) { return maxExposure_; } else { return MaxExposureDefaultValue; } }
        set {
            _hasBits0 |= 2048;
            maxExposure_ = value;
        }
    }
    /// <summary>Gets whether the "maxExposure" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMaxExposure {
        get { return (_hasBits0 & 2048) != 0; }
    }
    /// <summary>Clears the value of the "maxExposure" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMaxExposure() {
        _hasBits0 &= ~2048;
    }

    /// <summary>Field number for the "schedule" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int ScheduleFieldNumber = 13;
    /// <summary>
    /// Tag 106 is field 13 shifted left by three with wire type 2 (length-delimited), so each
    /// interval is written as its own tagged, length-prefixed ProtoOAInterval rather than packed
    /// into one block.
    /// </summary>
    private static readonly pb::FieldCodec<global::ProtoOAInterval> _repeated_schedule_codec
        = pb::FieldCodec.ForMessage(106, global::ProtoOAInterval.Parser);
    /// <summary>
    /// Readonly, with no presence bit and no setter: callers change the list in place through
    /// Schedule, and an empty list simply writes nothing.
    /// </summary>
    private readonly pbc::RepeatedField<global::ProtoOAInterval> schedule_ = new pbc::RepeatedField<global::ProtoOAInterval>();
    /// <summary>
    /// Schedule for the symbol trading.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::ProtoOAInterval> Schedule {
        get { return schedule_; }
    }

    /// <summary>Field number for the "commission" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int CommissionFieldNumber = 14;
    private readonly static long CommissionDefaultValue = 0L;

    private long commission_;
    /// <summary>
    /// The value of Commission for a new order.
    ///
    /// Note: not used (deprecated).
    ///
    ///</summary>
    [global::System.ObsoleteAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Commission {
        get { if ((_hasBits0 & 4096) != 0) { return commission_; } else { return CommissionDefaultValue; } }
        set {
            _hasBits0 |= 4096;
            commission_ = value;
        }
    }
    /// <summary>Gets whether the "commission" field is set</summary>
    [global::System.ObsoleteAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCommission {
        get { return (_hasBits0 & 4096) != 0; }
    }
    /// <summary>Clears the value of the "commission" field</summary>
    [global::System.ObsoleteAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCommission() {
        _hasBits0 &= ~4096;
    }

    /// <summary>Field number for the "commissionType" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int CommissionTypeFieldNumber = 15;
    /// <summary>
    /// An unset commissionType reads as UsdPerMillionUsd.
    /// </summary>
    private readonly static global::ProtoOACommissionType CommissionTypeDefaultValue = global::ProtoOACommissionType.UsdPerMillionUsd;

    private global::ProtoOACommissionType commissionType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOACommissionType CommissionType {
        // Uses bit 13 (mask 8192).
        get { if ((_hasBits0 & 8192) != 0) { return commissionType_; } else { return CommissionTypeDefaultValue; } }
        set {
            _hasBits0 |= 8192;
            commissionType_ = value;
        }
    }
    /// <summary>Gets whether the "commissionType" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasCommissionType {
        get { return (_hasBits0 & 8192) != 0; }
    }
    /// <summary>Clears the value of the "commissionType" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCommissionType() {
        _hasBits0 &= ~8192;
    }

    /// <summary>Field number for the "slDistance" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SlDistanceFieldNumber = 16;
    private readonly static uint SlDistanceDefaultValue = 0;

    private uint slDistance_;
    /// <summary>
    /// Minimal distance of stop loss for a new order. See distanceSetIn to get information about units of this value (in points or percents).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint SlDistance {
        // Uses bit 14 (mask 16384). The number is in points or percent according to DistanceSetIn;
        // the getter returns it unconverted.
        get { if ((_hasBits0 & 16384) != 0) { return slDistance_; } else { return SlDistanceDefaultValue; } }
        set {
            _hasBits0 |= 16384;
            slDistance_ = value;
        }
    }
    /// <summary>Gets whether the "slDistance" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSlDistance {
        get { return (_hasBits0 & 16384) != 0; }
    }
    /// <summary>Clears the value of the "slDistance" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSlDistance() {
        _hasBits0 &= ~16384;
    }

    /// <summary>Field number for the "tpDistance" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int TpDistanceFieldNumber = 17;
    private readonly static uint TpDistanceDefaultValue = 0;

    private uint tpDistance_;
    /// <summary>
    /// Minimal distance of take profit for a new order. See distanceSetIn to get information about units of this value (in points or percents).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint TpDistance {
        // Uses bit 15 (mask 32768), the last bit of the second byte of _hasBits0.
        get { if ((_hasBits0 & 32768) != 0) { return tpDistance_; } else { return TpDistanceDefaultValue; } }
        set {
            _hasBits0 |= 32768;
            tpDistance_ = value;
        }
    }
    /// <summary>Gets whether the "tpDistance" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTpDistance {
        get { return (_hasBits0 & 32768) != 0; }
    }
    /// <summary>Clears the value of the "tpDistance" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTpDistance() {
        _hasBits0 &= ~32768;
    }

    /// <summary>Field number for the "gslDistance" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int GslDistanceFieldNumber = 18;
    private readonly static uint GslDistanceDefaultValue = 0;

    private uint gslDistance_;
    /// <summary>
    /// Minimal distance of guaranteed stop loss for a new order. See distanceSetIn to get information about units of this value (in points or percents).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint GslDistance {
        // Uses bit 16 (mask 65536); like slDistance and tpDistance it is an unsigned value whose
        // units come from DistanceSetIn.
        get { if ((_hasBits0 & 65536) != 0) { return gslDistance_; } else { return GslDistanceDefaultValue; } }
        set {
            _hasBits0 |= 65536;
            gslDistance_ = value;
        }
    }
    /// <summary>Gets whether the "gslDistance" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasGslDistance {
        get { return (_hasBits0 & 65536) != 0; }
    }
    /// <summary>Clears the value of the "gslDistance" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearGslDistance() {
        _hasBits0 &= ~65536;
    }

    /// <summary>Field number for the "gslCharge" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int GslChargeFieldNumber = 19;
    private readonly static long GslChargeDefaultValue = 0L;

    private long gslCharge_;
    /// <summary>
    /// The value of control over guaranteed stop loss for a new order: it might be either free of charge (always 0) or take a premium, depending on terms and conditions of the trading server.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long GslCharge {
        // Uses bit 17 (mask 131072) and falls back to 0 when unset.
        get { if ((_hasBits0 & 131072) != 0) { return gslCharge_; } else { return GslChargeDefaultValue; } }
        set {
            _hasBits0 |= 131072;
            gslCharge_ = value;
        }
    }
    /// <summary>Gets whether the "gslCharge" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasGslCharge {
        get { return (_hasBits0 & 131072) != 0; }
    }
    /// <summary>Clears the value of the "gslCharge" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearGslCharge() {
        _hasBits0 &= ~131072;
    }

    /// <summary>Field number for the "distanceSetIn" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int DistanceSetInFieldNumber = 20;
    /// <summary>
    /// When distanceSetIn is unset, callers reading SlDistance, TpDistance or GslDistance get
    /// points as the unit, because this default is returned.
    /// </summary>
    private readonly static global::ProtoOASymbolDistanceType DistanceSetInDefaultValue = global::ProtoOASymbolDistanceType.SymbolDistanceInPoints;

    private global::ProtoOASymbolDistanceType distanceSetIn_;
    /// <summary>
    /// Units in which the distance for SL, TP or GSL is passed in ProtoOANewOrderReq.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOASymbolDistanceType DistanceSetIn {
        // Uses bit 18 (mask 262144).
        get { if ((_hasBits0 & 262144) != 0) { return distanceSetIn_; } else { return DistanceSetInDefaultValue; } }
        set {
            _hasBits0 |= 262144;
            distanceSetIn_ = value;
        }
    }
    /// <summary>Gets whether the "distanceSetIn" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasDistanceSetIn {
        get { return (_hasBits0 & 262144) != 0; }
    }
    /// <summary>Clears the value of the "distanceSetIn" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearDistanceSetIn() {
        _hasBits0 &= ~262144;
    }

    /// <summary>Field number for the "minCommission" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int MinCommissionFieldNumber = 21;
    private readonly static long MinCommissionDefaultValue = 0L;

    private long minCommission_;
    /// <summary>
    /// The value of minimal commission for a new order.
    ///
    /// Note: currency of this value corresponds to currency of trading account.
    ///
    /// Note: not used (deprecated).
    ///
    ///</summary>
    [global::System.ObsoleteAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long MinCommission {
        get { if ((_hasBits0 & 524288) != 0) { return minCommission_; } else { return MinCommissionDefaultValue; } }
        set {
            _hasBits0 |= 524288;
            minCommission_ = value;
        }
    }
    /// <summary>Gets whether the "minCommission" field is set</summary>
    [global::System.ObsoleteAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMinCommission {
        get { return (_hasBits0 & 524288) != 0; }
    }
    /// <summary>Clears the value of the "minCommission" field</summary>
    [global::System.ObsoleteAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMinCommission() {
        _hasBits0 &= ~524288;
    }

    /// <summary>Field number for the "minCommissionType" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int MinCommissionTypeFieldNumber = 22;
    /// <summary>
    /// An unset minCommissionType reads as Currency.
    /// </summary>
    private readonly static global::ProtoOAMinCommissionType MinCommissionTypeDefaultValue = global::ProtoOAMinCommissionType.Currency;

    private global::ProtoOAMinCommissionType minCommissionType_;
    /// <summary>
    /// The type of minimal commission for a new order.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOAMinCommissionType MinCommissionType {
        // Uses bit 20 (mask 1048576).
        get { if ((_hasBits0 & 1048576) != 0) { return minCommissionType_; } else { return MinCommissionTypeDefaultValue; } }
        set {
            _hasBits0 |= 1048576;
            minCommissionType_ = value;
        }
    }
    /// <summary>Gets whether the "minCommissionType" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMinCommissionType {
        get { return (_hasBits0 & 1048576) != 0; }
    }
    /// <summary>Clears the value of the "minCommissionType" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMinCommissionType() {
        _hasBits0 &= ~1048576;
    }

    /// <summary>Field number for the "minCommissionAsset" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int MinCommissionAssetFieldNumber = 23;
    private readonly static string MinCommissionAssetDefaultValue = "";

    private string minCommissionAsset_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string MinCommissionAsset {
        // Presence is based on null: the getter turns an unset asset into the empty string, so
        // only HasMinCommissionAsset can tell unset from an explicitly empty value.
        get { return minCommissionAsset_ ?? MinCommissionAssetDefaultValue; }
        set {
            // CheckNotNull throws ArgumentNullException for null, so assigning null cannot be used
            // to unset the field; ClearMinCommissionAsset does that.
            minCommissionAsset_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }
    /// <summary>Gets whether the "minCommissionAsset" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMinCommissionAsset {
        // True even for an empty string once one has been assigned or decoded, and then the field
        // is written with a zero length.
        get { return minCommissionAsset_ != null; }
    }
    /// <summary>Clears the value of the "minCommissionAsset" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMinCommissionAsset() {
        minCommissionAsset_ = null;
    }

    /// <summary>Field number for the "rolloverCommission" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int RolloverCommissionFieldNumber = 24;
    private readonly static long RolloverCommissionDefaultValue = 0L;

    private long rolloverCommission_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long RolloverCommission {
        // Uses bit 21 (mask 2097152). Bit 21 follows bit 20 directly because minCommissionAsset,
        // between them in field numbers, tracks presence by null.
        get { if ((_hasBits0 & 2097152) != 0) { return rolloverCommission_; } else { return RolloverCommissionDefaultValue; } }
        set {
            _hasBits0 |= 2097152;
            rolloverCommission_ = value;
        }
    }
    /// <summary>Gets whether the "rolloverCommission" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRolloverCommission {
        get { return (_hasBits0 & 2097152) != 0; }
    }
    /// <summary>Clears the value of the "rolloverCommission" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRolloverCommission() {
        _hasBits0 &= ~2097152;
    }

    /// <summary>Field number for the "skipRolloverDays" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SkipRolloverDaysFieldNumber = 25;
    private readonly static int SkipRolloverDaysDefaultValue = 0;

    private int skipRolloverDays_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SkipRolloverDays {
        // Uses bit 22 (mask 4194304).
        get { if ((_hasBits0 & 4194304) != 0) { return skipRolloverDays_; } else { return SkipRolloverDaysDefaultValue; } }
        set {
            _hasBits0 |= 4194304;
            skipRolloverDays_ = value;
        }
    }
    /// <summary>Gets whether the "skipRolloverDays" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSkipRolloverDays {
        get { return (_hasBits0 & 4194304) != 0; }
    }
    /// <summary>Clears the value of the "skipRolloverDays" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSkipRolloverDays() {
        _hasBits0 &= ~4194304;
    }

    /// <summary>Field number for the "scheduleTimeZone" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int ScheduleTimeZoneFieldNumber = 26;
    private readonly static string ScheduleTimeZoneDefaultValue = "";

    private string scheduleTimeZone_;
    /// <summary>
    /// Time zone in which schedule is set (for example &quot;EET&quot;, &quot;EST5EDT&quot;).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ScheduleTimeZone {
        // Same null-based presence as minCommissionAsset: unset reads as the empty string and
        // HasScheduleTimeZone is the only way to tell the difference.
        get { return scheduleTimeZone_ ?? ScheduleTimeZoneDefaultValue; }
        set {
            // Null is rejected by CheckNotNull; ClearScheduleTimeZone is the way back to unset.
            scheduleTimeZone_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }
    /// <summary>Gets whether the "scheduleTimeZone" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasScheduleTimeZone {
        get { return scheduleTimeZone_ != null; }
    }
    /// <summary>Clears the value of the "scheduleTimeZone" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearScheduleTimeZone() {
        scheduleTimeZone_ = null;
    }

    /// <summary>Field number for the "tradingMode" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int TradingModeFieldNumber = 27;
    private readonly static global::ProtoOATradingMode TradingModeDefaultValue = global::ProtoOATradingMode.Enabled;

    private global::ProtoOATradingMode tradingMode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOATradingMode TradingMode {
        // Uses bit 23 (mask 8388608); an unset tradingMode reads as Enabled.
        get { if ((_hasBits0 & 8388608) != 0) { return tradingMode_; } else { return TradingModeDefaultValue; } }
        set {
            _hasBits0 |= 8388608;
            tradingMode_ = value;
        }
    }
    /// <summary>Gets whether the "tradingMode" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasTradingMode {
        get { return (_hasBits0 & 8388608) != 0; }
    }
    /// <summary>Clears the value of the "tradingMode" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearTradingMode() {
        _hasBits0 &= ~8388608;
    }

    /// <summary>Field number for the "rolloverCommission3Days" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int RolloverCommission3DaysFieldNumber = 28;
    private readonly static global::ProtoOADayOfWeek RolloverCommission3DaysDefaultValue = global::ProtoOADayOfWeek.Monday;

    private global::ProtoOADayOfWeek rolloverCommission3Days_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOADayOfWeek RolloverCommission3Days {
        // Uses bit 24 (mask 16777216) and, like swapRollover3Days, falls back to Monday when
        // unset.
        get { if ((_hasBits0 & 16777216) != 0) { return rolloverCommission3Days_; } else { return RolloverCommission3DaysDefaultValue; } }
        set {
            _hasBits0 |= 16777216;
            rolloverCommission3Days_ = value;
        }
    }
    /// <summary>Gets whether the "rolloverCommission3Days" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRolloverCommission3Days {
        get { return (_hasBits0 & 16777216) != 0; }
    }
    /// <summary>Clears the value of the "rolloverCommission3Days" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRolloverCommission3Days() {
        _hasBits0 &= ~16777216;
    }

    /// <summary>Field number for the "swapCalculationType" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SwapCalculationTypeFieldNumber = 29;
    private readonly static global::ProtoOASwapCalculationType SwapCalculationTypeDefaultValue = global::ProtoOASwapCalculationType.Pips;

    private global::ProtoOASwapCalculationType swapCalculationType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ProtoOASwapCalculationType SwapCalculationType {
        // Uses bit 25 (mask 33554432). Since the default is Pips, an unset swapCalculationType
        // makes SwapLong and SwapShort read as pip values to any code relying on the getter.
        get { if ((_hasBits0 & 33554432) != 0) { return swapCalculationType_; } else { return SwapCalculationTypeDefaultValue; } }
        set {
            _hasBits0 |= 33554432;
            swapCalculationType_ = value;
        }
    }
    /// <summary>Gets whether the "swapCalculationType" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSwapCalculationType {
        get { return (_hasBits0 & 33554432) != 0; }
    }
    /// <summary>Clears the value of the "swapCalculationType" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSwapCalculationType() {
        _hasBits0 &= ~33554432;
    }

    /// <summary>Field number for the "lotSize" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int LotSizeFieldNumber = 30;
    private readonly static long LotSizeDefaultValue = 0L;

    private long lotSize_;
    /// <summary>
    /// The value of units per 1 lot of the trading contract.
    ///</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LotSize {
        // Uses bit 26 (mask 67108864) and falls back to 0 when unset.
        get { if ((_hasBits0 & 67108864) != 0) { return lotSize_; } else { return LotSizeDefaultValue; } }
        set {
            _hasBits0 |= 67108864;
            lotSize_ = value;
        }
    }
    /// <summary>Gets whether the "lotSize" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasLotSize {
        get { return (_hasBits0 & 67108864) != 0; }
    }
    /// <summary>Clears the value of the "lotSize" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearLotSize() {
        _hasBits0 &= ~67108864;
    }

    /// <summary>Field number for the "preciseTradingCommissionRate" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int PreciseTradingCommissionRateFieldNumber = 31;
    private readonly static long PreciseTradingCommissionRateDefaultValue = 0L;

    private long preciseTradingCommissionRate_;
    /// <summary>
    /// Raw precise trading commission value (equal to actual value multiplied by 100000).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long PreciseTradingCommissionRate {
        // Uses bit 27 (mask 134217728). No scaling happens here: a stored 12345 is returned as
        // 12345, and the caller divides by 100000 to get 0.12345 as the summary describes.
        get { if ((_hasBits0 & 134217728) != 0) { return preciseTradingCommissionRate_; } else { return PreciseTradingCommissionRateDefaultValue; } }
        set {
            _hasBits0 |= 134217728;
            preciseTradingCommissionRate_ = value;
        }
    }
    /// <summary>Gets whether the "preciseTradingCommissionRate" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPreciseTradingCommissionRate {
        get { return (_hasBits0 & 134217728) != 0; }
    }
    /// <summary>Clears the value of the "preciseTradingCommissionRate" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPreciseTradingCommissionRate() {
        _hasBits0 &= ~134217728;
    }

    /// <summary>Field number for the "preciseMinCommission" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int PreciseMinCommissionFieldNumber = 32;
    private readonly static long PreciseMinCommissionDefaultValue = 0L;

    private long preciseMinCommission_;
    /// <summary>
    /// Raw precise min commission value (equal to actual value multiplied by 100000).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long PreciseMinCommission {
        // Uses bit 28 (mask 268435456); like the rate above, the raw value is returned unscaled,
        // so 50000 stands for 0.5.
        get { if ((_hasBits0 & 268435456) != 0) { return preciseMinCommission_; } else { return PreciseMinCommissionDefaultValue; } }
        set {
            _hasBits0 |= 268435456;
            preciseMinCommission_ = value;
        }
    }
    /// <summary>Gets whether the "preciseMinCommission" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPreciseMinCommission {
        get { return (_hasBits0 & 268435456) != 0; }
    }
    /// <summary>Clears the value of the "preciseMinCommission" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPreciseMinCommission() {
        _hasBits0 &= ~268435456;
    }

    /// <summary>Field number for the "holiday" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int HolidayFieldNumber = 33;
    /// <summary>
    /// Tag 266 is field 33 shifted left by three with wire type 2, which does not fit in one byte,
    /// so each holiday is written behind the two-byte varint tag 138, 2.
    /// </summary>
    private static readonly pb::FieldCodec<global::ProtoOAHoliday> _repeated_holiday_codec
        = pb::FieldCodec.ForMessage(266, global::ProtoOAHoliday.Parser);
    /// <summary>
    /// Readonly list with no presence bit or setter, edited in place through Holiday; empty means
    /// nothing is written.
    /// </summary>
    private readonly pbc::RepeatedField<global::ProtoOAHoliday> holiday_ = new pbc::RepeatedField<global::ProtoOAHoliday>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::ProtoOAHoliday> Holiday {
        get { return holiday_; }
    }

    /// <summary>Field number for the "pnlConversionFeeRate" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int PnlConversionFeeRateFieldNumber = 34;
    private readonly static int PnlConversionFeeRateDefaultValue = 0;

    private int pnlConversionFeeRate_;
    /// <summary>
    /// Fee rate for profit conversion (if measurementUnits equals PERCENTAGE then divide value by 100).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int PnlConversionFeeRate {
        // Uses bit 29 (mask 536870912). The getter returns the stored integer; when
        // measurementUnits is PERCENTAGE, a stored 250 means 2.5 after the division by 100 the
        // summary describes.
        get { if ((_hasBits0 & 536870912) != 0) { return pnlConversionFeeRate_; } else { return PnlConversionFeeRateDefaultValue; } }
        set {
            _hasBits0 |= 536870912;
            pnlConversionFeeRate_ = value;
        }
    }
    /// <summary>Gets whether the "pnlConversionFeeRate" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPnlConversionFeeRate {
        get { return (_hasBits0 & 536870912) != 0; }
    }
    /// <summary>Clears the value of the "pnlConversionFeeRate" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPnlConversionFeeRate() {
        _hasBits0 &= ~536870912;
    }

    /// <summary>Field number for the "leverageId" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int LeverageIdFieldNumber = 35;
    private readonly static long LeverageIdDefaultValue = 0L;

    private long leverageId_;
    /// <summary>
    /// Identifier of the symbol leverage.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LeverageId {
        // Uses bit 30 (mask 1073741824) and falls back to 0 when unset.
        get { if ((_hasBits0 & 1073741824) != 0) { return leverageId_; } else { return LeverageIdDefaultValue; } }
        set {
            _hasBits0 |= 1073741824;
            leverageId_ = value;
        }
    }
    /// <summary>Gets whether the "leverageId" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasLeverageId {
        get { return (_hasBits0 & 1073741824) != 0; }
    }
    /// <summary>Clears the value of the "leverageId" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearLeverageId() {
        _hasBits0 &= ~1073741824;
    }

    /// <summary>Field number for the "swapPeriod" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SwapPeriodFieldNumber = 36;
    private readonly static int SwapPeriodDefaultValue = 0;

    private int swapPeriod_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SwapPeriod {
        // int.MinValue is the mask with only bit 31 set, the last free bit of _hasBits0, so this
        // field completes the first mask and later fields move to _hasBits1.
        get { if ((_hasBits0 & int.MinValue) != 0) { return swapPeriod_; } else { return SwapPeriodDefaultValue; } }
        set {
            // OR-ing int.MinValue sets the sign bit of _hasBits0; that is harmless because the
            // mask is only ever tested bit by bit, never compared as a number.
            _hasBits0 |= int.MinValue;
            swapPeriod_ = value;
        }
    }
    /// <summary>Gets whether the "swapPeriod" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSwapPeriod {
        get { return (_hasBits0 & int.MinValue) != 0; }
    }
    /// <summary>Clears the value of the "swapPeriod" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSwapPeriod() {
        // ~int.MinValue equals int.MaxValue, so this clears only bit 31.
        _hasBits0 &= ~int.MinValue;
    }

    /// <summary>Field number for the "swapTime" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SwapTimeFieldNumber = 37;
    private readonly static int SwapTimeDefaultValue = 0;

    private int swapTime_;
    /// <summary>
    /// Time when daily SWAP is charged.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SwapTime {
        // First field of the second mask: bit 0 (mask 1) of _hasBits1, which is why the same mask
        // value 1 as symbolId does not clash.
        get { if ((_hasBits1 & 1) != 0) { return swapTime_; } else { return SwapTimeDefaultValue; } }
        set {
            _hasBits1 |= 1;
            swapTime_ = value;
        }
    }
    /// <summary>Gets whether the "swapTime" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSwapTime {
        get { return (_hasBits1 & 1) != 0; }
    }
    /// <summary>Clears the value of the "swapTime" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSwapTime() {
        _hasBits1 &= ~1;
    }

    /// <summary>Field number for the "skipSWAPPeriods" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int SkipSWAPPeriodsFieldNumber = 38;
    private readonly static int SkipSWAPPeriodsDefaultValue = 0;

    private int skipSWAPPeriods_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SkipSWAPPeriods {
        // Uses bit 1 (mask 2) of _hasBits1.
        get { if ((_hasBits1 & 2) != 0) { return skipSWAPPeriods_; } else { return SkipSWAPPeriodsDefaultValue; } }
        set {
            _hasBits1 |= 2;
            skipSWAPPeriods_ = value;
        }
    }
    /// <summary>Gets whether the "skipSWAPPeriods" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSkipSWAPPeriods {
        get { return (_hasBits1 & 2) != 0; }
    }
    /// <summary>Clears the value of the "skipSWAPPeriods" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSkipSWAPPeriods() {
        _hasBits1 &= ~2;
    }

    /// <summary>Field number for the "chargeSwapAtWeekends" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int ChargeSwapAtWeekendsFieldNumber = 39;
    private readonly static bool ChargeSwapAtWeekendsDefaultValue = false;

    private bool chargeSwapAtWeekends_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ChargeSwapAtWeekends {
        // Uses bit 2 (mask 4) of _hasBits1; an unset flag reads as false.
        get { if ((_hasBits1 & 4) != 0) { return chargeSwapAtWeekends_; } else { return ChargeSwapAtWeekendsDefaultValue; } }
        set {
            _hasBits1 |= 4;
            chargeSwapAtWeekends_ = value;
        }
    }
    /// <summary>Gets whether the "chargeSwapAtWeekends" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasChargeSwapAtWeekends {
        get { return (_hasBits1 & 4) != 0; }
    }
    /// <summary>Clears the value of the "chargeSwapAtWeekends" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearChargeSwapAtWeekends() {
        _hasBits1 &= ~4;
    }

    /// <summary>Field number for the "measurementUnits" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int MeasurementUnitsFieldNumber = 40;
    private readonly static string MeasurementUnitsDefaultValue = "";

    private string measurementUnits_;
    /// <summary>
    /// Units of measurement of quantity for this symbol.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string MeasurementUnits {
        // String with null-based presence: unset reads as the empty string, and the setter rejects
        // null through CheckNotNull.
        get { return measurementUnits_ ?? MeasurementUnitsDefaultValue; }
        set {
            measurementUnits_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
    }
    /// <summary>Gets whether the "measurementUnits" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasMeasurementUnits {
        get { return measurementUnits_ != null; }
    }
    /// <summary>Clears the value of the "measurementUnits" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearMeasurementUnits() {
        measurementUnits_ = null;
    }

    /// <summary>Field number for the "gslScheduleId" field.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public const int GslScheduleIdFieldNumber = 41;
    private readonly static ulong GslScheduleIdDefaultValue = 0UL;

    private ulong gslScheduleId_;
    /// <summary>
    /// Presence indicates that symbol has special guaranteed stop loss schedule info, actually set only if guaranteedStopLoss == True.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong GslScheduleId {
        // Uses bit 3 (mask 8) of _hasBits1. An unset value reads as 0, so HasGslScheduleId is what
        // tells a caller whether the value was sent.
        get { if ((_hasBits1 & 8) != 0) { return gslScheduleId_; } else { return GslScheduleIdDefaultValue; } }
        set {
            _hasBits1 |= 8;
            gslScheduleId_ = value;
        }
    }
    /// <summary>Gets whether the "gslScheduleId" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasGslScheduleId {
        get { return (_hasBits1 & 8) != 0; }
    }
    /// <summary>Clears the value of the "gslScheduleId" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearGslScheduleId() {
        _hasBits1 &= ~8;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
        // The as cast yields null for any object that is not a ProtoOASymbol, and the typed
        // overload returns false for null.
        return Equals(other as ProtoOASymbol);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ProtoOASymbol other) {
        if (ReferenceEquals(other, null)) {
            return false;
        }
        // Comparing an instance with itself returns true at once, skipping the forty or so field
        // comparisons below.
        if (ReferenceEquals(other, this)) {
            return true;
        }
        // Fields are compared through their getters, so an unset field and one explicitly set to
        // its default compare equal; the presence bits themselves are never compared.
        if (SymbolId != other.SymbolId) return false;
        if (Digits != other.Digits) return false;
        if (PipPosition != other.PipPosition) return false;
        if (EnableShortSelling != other.EnableShortSelling) return false;
        if (GuaranteedStopLoss != other.GuaranteedStopLoss) return false;
        if (SwapRollover3Days != other.SwapRollover3Days) return false;
        // Bitwise comparison of the doubles means two NaN values with identical bits count as
        // equal, while 0.0 and -0.0 count as different.
        if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SwapLong, other.SwapLong)) return false;
        if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SwapShort, other.SwapShort)) return false;
        if (MaxVolume != other.MaxVolume) return false;
        if (MinVolume != other.MinVolume) return false;
        if (StepVolume != other.StepVolume) return false;
        if (MaxExposure != other.MaxExposure) return false;
        // RepeatedField equality checks the count and then each element in order, so the same
        // intervals in a different order make the messages unequal.
        if(!schedule_.Equals(other.schedule_)) return false;
        if (Commission != other.Commission) return false;
        if (CommissionType != other.CommissionType) return false;
        if (SlDistance != other.SlDistance) return false;
        if (TpDistance != other.TpDistance) return false;
        if (GslDistance != other.GslDistance) return false;
        if (GslCharge != other.GslCharge) return false;
        if (DistanceSetIn != other.DistanceSetIn) return false;
        if (MinCommission != other.MinCommission) return false;
        if (MinCommissionType != other.MinCommissionType) return false;
        // C# string == compares contents ordinally, and both sides go through the getter, so an
        // unset asset equals an explicit empty string.
        if (MinCommissionAsset != other.MinCommissionAsset) return false;
        if (RolloverCommission != other.RolloverCommission) return false;
        if (SkipRolloverDays != other.SkipRolloverDays) return false;
        if (ScheduleTimeZone != other.ScheduleTimeZone) return false;
        if (TradingMode != other.TradingMode) return false;
        if (RolloverCommission3Days != other.RolloverCommission3Days) return false;
        if (SwapCalculationType != other.SwapCalculationType) return false;
        if (LotSize != other.LotSize) return false;
        if (PreciseTradingCommissionRate != other.PreciseTradingCommissionRate) return false;
        if (PreciseMinCommission != other.PreciseMinCommission) return false;
        // Same ordered, element-by-element comparison as schedule_, applied to the holiday list.
        if(!holiday_.Equals(other.holiday_)) return false;
        if (PnlConversionFeeRate != other.PnlConversionFeeRate) return false;
        if (LeverageId != other.LeverageId) return false;
        if (SwapPeriod != other.SwapPeriod) return false;
        if (SwapTime != other.SwapTime) return false;
        if (SkipSWAPPeriods != other.SkipSWAPPeriods) return false;
        if (ChargeSwapAtWeekends != other.ChargeSwapAtWeekends) return false;
        if (MeasurementUnits != other.MeasurementUnits) return false;
        if (GslScheduleId != other.GslScheduleId) return false;
        // The static object.Equals returns true when both unknown-field sets are null and
        // otherwise defers to the set's own equality.
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
        // Starts from 1 and XORs in the hash of each present field only, so fields whose Has
        // property is false leave the result unchanged.
        int hash = 1;
        if (HasSymbolId) hash ^= SymbolId.GetHashCode();
        if (HasDigits) hash ^= Digits.GetHashCode();
        if (HasPipPosition) hash ^= PipPosition.GetHashCode();
        if (HasEnableShortSelling) hash ^= EnableShortSelling.GetHashCode();
        if (HasGuaranteedStopLoss) hash ^= GuaranteedStopLoss.GetHashCode();
        if (HasSwapRollover3Days) hash ^= SwapRollover3Days.GetHashCode();
        // Uses the same bitwise double comparer as Equals, so doubles that Equals treats as equal
        // also produce the same hash.
        if (HasSwapLong) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SwapLong);
        if (HasSwapShort) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SwapShort);
        if (HasMaxVolume) hash ^= MaxVolume.GetHashCode();
        if (HasMinVolume) hash ^= MinVolume.GetHashCode();
        if (HasStepVolume) hash ^= StepVolume.GetHashCode();
        if (HasMaxExposure) hash ^= MaxExposure.GetHashCode();
        // The lists are mixed in whether or not they are empty, since they have no presence bit.
        hash ^= schedule_.GetHashCode();
        if (HasCommission) hash ^= Commission.GetHashCode();
        if (HasCommissionType) hash ^= CommissionType.GetHashCode();
        if (HasSlDistance) hash ^= SlDistance.GetHashCode();
        if (HasTpDistance) hash ^= TpDistance.GetHashCode();
        if (HasGslDistance) hash ^= GslDistance.GetHashCode();
        if (HasGslCharge) hash ^= GslCharge.GetHashCode();
        if (HasDistanceSetIn) hash ^= DistanceSetIn.GetHashCode();
        if (HasMinCommission) hash ^= MinCommission.GetHashCode();
        if (HasMinCommissionType) hash ^= MinCommissionType.GetHashCode();
        if (HasMinCommissionAsset) hash ^= MinCommissionAsset.GetHashCode();
        if (HasRolloverCommission) hash ^= RolloverCommission.GetHashCode();
        if (HasSkipRolloverDays) hash ^= SkipRolloverDays.GetHashCode();
        if (HasScheduleTimeZone) hash ^= ScheduleTimeZone.GetHashCode();
        if (HasTradingMode) hash ^= TradingMode.GetHashCode();
        if (HasRolloverCommission3Days) hash ^= RolloverCommission3Days.GetHashCode();
        if (HasSwapCalculationType) hash ^= SwapCalculationType.GetHashCode();
        if (HasLotSize) hash ^= LotSize.GetHashCode();
        if (HasPreciseTradingCommissionRate) hash ^= PreciseTradingCommissionRate.GetHashCode();
        if (HasPreciseMinCommission) hash ^= PreciseMinCommission.GetHashCode();
        hash ^= holiday_.GetHashCode();
        if (HasPnlConversionFeeRate) hash ^= PnlConversionFeeRate.GetHashCode();
        if (HasLeverageId) hash ^= LeverageId.GetHashCode();
        if (HasSwapPeriod) hash ^= SwapPeriod.GetHashCode();
        if (HasSwapTime) hash ^= SwapTime.GetHashCode();
        if (HasSkipSWAPPeriods) hash ^= SkipSWAPPeriods.GetHashCode();
        if (HasChargeSwapAtWeekends) hash ^= ChargeSwapAtWeekends.GetHashCode();
        if (HasMeasurementUnits) hash ^= MeasurementUnits.GetHashCode();
        if (HasGslScheduleId) hash ^= GslScheduleId.GetHashCode();
        // Unknown fields only count when some were decoded; a null set adds nothing.
        if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
        // Produces the protobuf JSON form of the message; the DebuggerDisplay attribute on the
        // class shows this text in the debugger.
        return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
        // WriteRawMessage calls back into InternalWriteTo below, so both encoding paths share the
        // same field logic.
        output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Every field is written only when present, tag first and value second: tag 8 is field 1
      // with wire type 0 (varint), so SymbolId = 5 encodes as the two bytes 8 and 5.
      if (HasSymbolId) {
        output.WriteRawTag(8);
        output.WriteInt64(SymbolId);
      }
      if (HasDigits) {
        // Tag 16 is field 2 as a varint; a negative Digits is sign-extended and takes ten bytes,
        // which ComputeInt32Size accounts for.
        output.WriteRawTag(16);
        output.WriteInt32(Digits);
      }
      if (HasPipPosition) {
        output.WriteRawTag(24);
        output.WriteInt32(PipPosition);
      }
      if (HasEnableShortSelling) {
        output.WriteRawTag(32);
        output.WriteBool(EnableShortSelling);
      }
      if (HasGuaranteedStopLoss) {
        output.WriteRawTag(40);
        output.WriteBool(GuaranteedStopLoss);
      }
      if (HasSwapRollover3Days) {
        output.WriteRawTag(48);
        // Enums are written as their integer value with varint encoding, so any number that was
        // stored is written back unchanged.
        output.WriteEnum((int) SwapRollover3Days);
      }
      if (HasSwapLong) {
        // Tag 57 is field 7 with wire type 1, a fixed eight-byte value, which is why CalculateSize
        // counts 1 + 8 for each of the two doubles.
        output.WriteRawTag(57);
        output.WriteDouble(SwapLong);
      }
      if (HasSwapShort) {
        output.WriteRawTag(65);
        output.WriteDouble(SwapShort);
      }
      if (HasMaxVolume) {
        output.WriteRawTag(72);
        output.WriteInt64(MaxVolume);
      }
      if (HasMinVolume) {
        output.WriteRawTag(80);
        output.WriteInt64(MinVolume);
      }
      if (HasStepVolume) {
        output.WriteRawTag(88);
        output.WriteInt64(StepVolume);
      }
      if (HasMaxExposure) {
        output.WriteRawTag(96);
        output.WriteUInt64(MaxExposure);
      }
      // Written between fields 12 and 14 to keep field-number order; the codec emits tag 106 and a
      // length prefix before each interval, and an empty list writes nothing.
      schedule_.WriteTo(ref output, _repeated_schedule_codec);
      if (HasCommission) {
        // Obsolete fields are still written when present, so a decoded commission value
        // round-trips.
        output.WriteRawTag(112);
        output.WriteInt64(Commission);
      }
      if (HasCommissionType) {
        output.WriteRawTag(120);
        output.WriteEnum((int) CommissionType);
      }
      if (HasSlDistance) {
        // From field 16 on, tags need two bytes: 16 shifted left by three is 128, which as a
        // varint is the bytes 128 and 1; CalculateSize adds 2 for every such field to match.
        output.WriteRawTag(128, 1);
        output.WriteUInt32(SlDistance);
      }
      if (HasTpDistance) {
        output.WriteRawTag(136, 1);
        output.WriteUInt32(TpDistance);
      }
      if (HasGslDistance) {
        output.WriteRawTag(144, 1);
        output.WriteUInt32(GslDistance);
      }
      if (HasGslCharge) {
        output.WriteRawTag(152, 1);
        output.WriteInt64(GslCharge);
      }
      if (HasDistanceSetIn) {
        output.WriteRawTag(160, 1);
        output.WriteEnum((int) DistanceSetIn);
      }
      if (HasMinCommission) {
        output.WriteRawTag(168, 1);
        output.WriteInt64(MinCommission);
      }
      if (HasMinCommissionType) {
        output.WriteRawTag(176, 1);
        output.WriteEnum((int) MinCommissionType);
      }
      if (HasMinCommissionAsset) {
        // Field 23 with wire type 2 gives tag 186, encoded as the varint bytes 186 and 1, followed
        // by the string's length and its UTF-8 bytes.
        output.WriteRawTag(186, 1);
        output.WriteString(MinCommissionAsset);
      }
      if (HasRolloverCommission) {
        output.WriteRawTag(192, 1);
        output.WriteInt64(RolloverCommission);
      }
      if (HasSkipRolloverDays) {
        output.WriteRawTag(200, 1);
        output.WriteInt32(SkipRolloverDays);
      }
      if (HasScheduleTimeZone) {
        output.WriteRawTag(210, 1);
        // Tag 210, 1 is field 26 with wire type 2; only written when the string is non-null, even
        // if it is empty.
        output.WriteString(ScheduleTimeZone);
      }
      if (HasTradingMode) {
        output.WriteRawTag(216, 1);
        output.WriteEnum((int) TradingMode);
      }
      if (HasRolloverCommission3Days) {
        output.WriteRawTag(224, 1);
        output.WriteEnum((int) RolloverCommission3Days);
      }
      if (HasSwapCalculationType) {
        output.WriteRawTag(232, 1);
        output.WriteEnum((int) SwapCalculationType);
      }
      if (HasLotSize) {
        output.WriteRawTag(240, 1);
        output.WriteInt64(LotSize);
      }
      if (HasPreciseTradingCommissionRate) {
        output.WriteRawTag(248, 1);
        output.WriteInt64(PreciseTradingCommissionRate);
      }
      if (HasPreciseMinCommission) {
        // Field 32 shifted left by three is 256, which needs the varint bytes 128 and 2; it is the
        // first field whose tag's second byte is 2.
        output.WriteRawTag(128, 2);
        output.WriteInt64(PreciseMinCommission);
      }
      // Holidays follow field 32 and precede field 34, keeping the output in field-number order.
      holiday_.WriteTo(ref output, _repeated_holiday_codec);
      if (HasPnlConversionFeeRate) {
        output.WriteRawTag(144, 2);
        output.WriteInt32(PnlConversionFeeRate);
      }
      if (HasLeverageId) {
        output.WriteRawTag(152, 2);
        output.WriteInt64(LeverageId);
      }
      if (HasSwapPeriod) {
        output.WriteRawTag(160, 2);
        output.WriteInt32(SwapPeriod);
      }
      if (HasSwapTime) {
        output.WriteRawTag(168, 2);
        output.WriteInt32(SwapTime);
      }
      if (HasSkipSWAPPeriods) {
        output.WriteRawTag(176, 2);
        output.WriteInt32(SkipSWAPPeriods);
      }
      if (HasChargeSwapAtWeekends) {
        output.WriteRawTag(184, 2);
        // Field 39 shifted left by three is 312, encoded as 184 and 2, followed by a single byte
        // for the bool.
        output.WriteBool(ChargeSwapAtWeekends);
      }
      if (HasMeasurementUnits) {
        output.WriteRawTag(194, 2);
        output.WriteString(MeasurementUnits);
      }
      if (HasGslScheduleId) {
        // Field 41 with wire type 0 is 328, encoded as 200 and 2, and the value is written as an
        // unsigned varint.
        output.WriteRawTag(200, 2);
        output.WriteUInt64(GslScheduleId);
      }
      // Unrecognised fields go last, in the form they were read, after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
        // Has to match InternalWriteTo byte for byte, because callers use it to size buffers and
        // length prefixes; each present field adds its tag length plus its encoded value length.
        int size = 0;
        if (HasSymbolId) {
            // One byte of tag plus the varint length: SymbolId = 300 takes 1 + 2 = 3 bytes, while
            // any negative value takes 1 + 10.
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(SymbolId);
        }
        if (HasDigits) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(Digits);
        }
        if (HasPipPosition) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(PipPosition);
        }
        if (HasEnableShortSelling) {
            // A bool always encodes as a single varint byte, so the size is a fixed 1 + 1
            // regardless of the value.
            size += 1 + 1;
        }
        if (HasGuaranteedStopLoss) {
            size += 1 + 1;
        }
        if (HasSwapRollover3Days) {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) SwapRollover3Days);
        }
        if (HasSwapLong) {
            // A double is always eight bytes on the wire, whatever its value, so no size
            // computation is needed.
            size += 1 + 8;
        }
        if (HasSwapShort) {
            size += 1 + 8;
        }
        if (HasMaxVolume) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(MaxVolume);
        }
        if (HasMinVolume) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(MinVolume);
        }
        if (HasStepVolume) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(StepVolume);
        }
        if (HasMaxExposure) {
            size += 1 + pb::CodedOutputStream.ComputeUInt64Size(MaxExposure);
        }
        // The codec accounts for one tag, one length prefix and the element's own size for every
        // interval; an empty list adds 0.
        size += schedule_.CalculateSize(_repeated_schedule_codec);
        if (HasCommission) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(Commission);
        }
        if (HasCommissionType) {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) CommissionType);
        }
        if (HasSlDistance) {
            // The 2 is the two-byte tag that fields 16 and above need, matching the two bytes
            // WriteRawTag(128, 1) writes.
            size += 2 + pb::CodedOutputStream.ComputeUInt32Size(SlDistance);
        }
        if (HasTpDistance) {
            size += 2 + pb::CodedOutputStream.ComputeUInt32Size(TpDistance);
        }
        if (HasGslDistance) {
            size += 2 + pb::CodedOutputStream.ComputeUInt32Size(GslDistance);
        }
        if (HasGslCharge) {
            size += 2 + pb::CodedOutputStream.ComputeInt64Size(GslCharge);
        }
        if (HasDistanceSetIn) {
            size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) DistanceSetIn);
        }
        if (HasMinCommission) {
            size += 2 + pb::CodedOutputStream.ComputeInt64Size(MinCommission);
        }
        if (HasMinCommissionType) {
            size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) MinCommissionType);
        }
        if (HasMinCommissionAsset) {
            // ComputeStringSize includes the length prefix as well as the UTF-8 byte count, so a
            // three-character ASCII asset costs 2 + 1 + 3 = 6 bytes.
            size += 2 + pb::CodedOutputStream.ComputeStringSize(MinCommissionAsset);
        }
        if (HasRolloverCommission) {
            size += 2 + pb::CodedOutputStream.ComputeInt64Size(RolloverCommission);
        }
        if (HasSkipRolloverDays) {
            size += 2 + pb::CodedOutputStream.ComputeInt32Size(SkipRolloverDays);
        }
        if (HasScheduleTimeZone) {
            size += 2 + pb::CodedOutputStream.ComputeStringSize(ScheduleTimeZone);
        }
        if (HasTradingMode) {
            size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) TradingMode);
        }
        if (HasRolloverCommission3Days) {
            size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) RolloverCommission3Days);
        }
        if (HasSwapCalculationType) {
            size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) SwapCalculationType);
        }
        if (HasLotSize) {
            size += 2 + pb::CodedOutputStream.ComputeInt64Size(LotSize);
        }
        if (HasPreciseTradingCommissionRate) {
            size += 2 + pb::CodedOutputStream.ComputeInt64Size(PreciseTradingCommissionRate);
        }
        if (HasPreciseMinCommission) {
            size += 2 + pb::CodedOutputStream.ComputeInt64Size(PreciseMinCommission);
        }
        // Holidays are counted the same way as schedule entries, but each element's tag is two
        // bytes rather than one.
        size += holiday_.CalculateSize(_repeated_holiday_codec);
        if (HasPnlConversionFeeRate) {
            size += 2 + pb::CodedOutputStream.ComputeInt32Size(PnlConversionFeeRate);
        }
        if (HasLeverageId) {
            size += 2 + pb::CodedOutputStream.ComputeInt64Size(LeverageId);
        }
        if (HasSwapPeriod) {
            size += 2 + pb::CodedOutputStream.ComputeInt32Size(SwapPeriod);
        }
        if (HasSwapTime) {
            size += 2 + pb::CodedOutputStream.ComputeInt32Size(SwapTime);
        }
        if (HasSkipSWAPPeriods) {
            size += 2 + pb::CodedOutputStream.ComputeInt32Size(SkipSWAPPeriods);
        }
        if (HasChargeSwapAtWeekends) {
            // Two bytes of tag for field 39 plus the single byte a bool always takes.
            size += 2 + 1;
        }
        if (HasMeasurementUnits) {
            size += 2 + pb::CodedOutputStream.ComputeStringSize(MeasurementUnits);
        }
        if (HasGslScheduleId) {
            size += 2 + pb::CodedOutputStream.ComputeUInt64Size(GslScheduleId);
        }
        if (_unknownFields != null) {
            // Adds the exact bytes the stored unknown fields will re-emit in InternalWriteTo.
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ProtoOASymbol other) {
        // A null source leaves this instance unchanged instead of throwing.
        if (other == null) {
            return;
        }
        // Only fields present in other overwrite this instance, and the setters raise the presence
        // bits here. If this has Digits 5 and other leaves Digits unset, 5 stays; if other set
        // Digits to 0, this becomes 0.
        if (other.HasSymbolId) {
            SymbolId = other.SymbolId;
        }
        if (other.HasDigits) {
            Digits = other.Digits;
        }
        if (other.HasPipPosition) {
            PipPosition = other.PipPosition;
        }
        if (other.HasEnableShortSelling) {
            EnableShortSelling = other.EnableShortSelling;
        }
        if (other.HasGuaranteedStopLoss) {
            GuaranteedStopLoss = other.GuaranteedStopLoss;
        }
        if (other.HasSwapRollover3Days) {
            SwapRollover3Days = other.SwapRollover3Days;
        }
        if (other.HasSwapLong) {
            SwapLong = other.SwapLong;
        }
        if (other.HasSwapShort) {
            SwapShort = other.SwapShort;
        }
        if (other.HasMaxVolume) {
            MaxVolume = other.MaxVolume;
        }
        if (other.HasMinVolume) {
            MinVolume = other.MinVolume;
        }
        if (other.HasStepVolume) {
            StepVolume = other.StepVolume;
        }
        if (other.HasMaxExposure) {
            MaxExposure = other.MaxExposure;
        }
        // Repeated fields are appended rather than replaced: two intervals here merged with three
        // from other leave five.
        schedule_.Add(other.schedule_);
        if (other.HasCommission) {
            Commission = other.Commission;
        }
        if (other.HasCommissionType) {
            CommissionType = other.CommissionType;
        }
        if (other.HasSlDistance) {
            SlDistance = other.SlDistance;
        }
        if (other.HasTpDistance) {
            TpDistance = other.TpDistance;
        }
        if (other.HasGslDistance) {
            GslDistance = other.GslDistance;
        }
        if (other.HasGslCharge) {
            GslCharge = other.GslCharge;
        }
        if (other.HasDistanceSetIn) {
            DistanceSetIn = other.DistanceSetIn;
        }
        if (other.HasMinCommission) {
            MinCommission = other.MinCommission;
        }
        if (other.HasMinCommissionType) {
            MinCommissionType = other.MinCommissionType;
        }
        if (other.HasMinCommissionAsset) {
            // String presence carries over too: an empty asset that other explicitly holds
            // replaces this one's value and makes HasMinCommissionAsset true.
            MinCommissionAsset = other.MinCommissionAsset;
        }
        if (other.HasRolloverCommission) {
            RolloverCommission = other.RolloverCommission;
        }
        if (other.HasSkipRolloverDays) {
            SkipRolloverDays = other.SkipRolloverDays;
        }
        if (other.HasScheduleTimeZone) {
            ScheduleTimeZone = other.ScheduleTimeZone;
        }
        if (other.HasTradingMode) {
            TradingMode = other.TradingMode;
        }
        if (other.HasRolloverCommission3Days) {
            RolloverCommission3Days = other.RolloverCommission3Days;
        }
        if (other.HasSwapCalculationType) {
            SwapCalculationType = other.SwapCalculationType;
        }
        if (other.HasLotSize) {
            LotSize = other.LotSize;
        }
        if (other.HasPreciseTradingCommissionRate) {
            PreciseTradingCommissionRate = other.PreciseTradingCommissionRate;
        }
        if (other.HasPreciseMinCommission) {
            PreciseMinCommission = other.PreciseMinCommission;
        }
        // Appends other's holidays after the ones already here, in their original order.
        holiday_.Add(other.holiday_);
        if (other.HasPnlConversionFeeRate) {
            PnlConversionFeeRate = other.PnlConversionFeeRate;
        }
        if (other.HasLeverageId) {
            LeverageId = other.LeverageId;
        }
        if (other.HasSwapPeriod) {
            SwapPeriod = other.SwapPeriod;
        }
        if (other.HasSwapTime) {
            SwapTime = other.SwapTime;
        }
        if (other.HasSkipSWAPPeriods) {
            SkipSWAPPeriods = other.SkipSWAPPeriods;
        }
        if (other.HasChargeSwapAtWeekends) {
            ChargeSwapAtWeekends = other.ChargeSwapAtWeekends;
        }
        if (other.HasMeasurementUnits) {
            MeasurementUnits = other.MeasurementUnits;
        }
        if (other.HasGslScheduleId) {
            GslScheduleId = other.GslScheduleId;
        }
        // Combines both unknown-field sets, so data neither side understood is kept from both.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
        // ReadRawMessage calls back into InternalMergeFrom, which merges into the current state
        // instead of resetting it; parse into a new instance or through Parser for a clean decode.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group, so returning here hands control back to whichever
        // enclosing parse started that group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag without a case, including a known field number that arrives with an
            // unexpected wire type, is stored in _unknownFields instead of failing.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // A scalar field seen twice keeps the last value read, because each occurrence calls
            // the setter again.
            SymbolId = input.ReadInt64();
            break;
          }
          case 16: {
            Digits = input.ReadInt32();
            break;
          }
          case 24: {
            PipPosition = input.ReadInt32();
            break;
          }
          case 32: {
            EnableShortSelling = input.ReadBool();
            break;
          }
          case 40: {
            GuaranteedStopLoss = input.ReadBool();
            break;
          }
          case 48: {
            // Casting the raw integer to the enum does not reject undefined numbers; such a value
            // is stored and later written back unchanged.
            SwapRollover3Days = (global::ProtoOADayOfWeek) input.ReadEnum();
            break;
          }
          case 57: {
            SwapLong = input.ReadDouble();
            break;
          }
          case 65: {
            SwapShort = input.ReadDouble();
            break;
          }
          case 72: {
            MaxVolume = input.ReadInt64();
            break;
          }
          case 80: {
            MinVolume = input.ReadInt64();
            break;
          }
          case 88: {
            StepVolume = input.ReadInt64();
            break;
          }
          case 96: {
            MaxExposure = input.ReadUInt64();
            break;
          }
          case 106: {
            // Each tag-106 occurrence appends one parsed interval, so intervals spread across the
            // input are collected in arrival order.
            schedule_.AddEntriesFrom(ref input, _repeated_schedule_codec);
            break;
          }
          case 112: {
            Commission = input.ReadInt64();
            break;
          }
          case 120: {
            CommissionType = (global::ProtoOACommissionType) input.ReadEnum();
            break;
          }
          case 128: {
            // The switch sees the decoded tag value 128 (field 16, varint), which arrives as the
            // two bytes 128 and 1 that InternalWriteTo writes.
            SlDistance = input.ReadUInt32();
            break;
          }
          case 136: {
            TpDistance = input.ReadUInt32();
            break;
          }
          case 144: {
            GslDistance = input.ReadUInt32();
            break;
          }
          case 152: {
            GslCharge = input.ReadInt64();
            break;
          }
          case 160: {
            DistanceSetIn = (global::ProtoOASymbolDistanceType) input.ReadEnum();
            break;
          }
          case 168: {
            MinCommission = input.ReadInt64();
            break;
          }
          case 176: {
            MinCommissionType = (global::ProtoOAMinCommissionType) input.ReadEnum();
            break;
          }
          case 186: {
            // Decodes a length-prefixed UTF-8 string and assigns it through the setter, which also
            // makes HasMinCommissionAsset true.
            MinCommissionAsset = input.ReadString();
            break;
          }
          case 192: {
            RolloverCommission = input.ReadInt64();
            break;
          }
          case 200: {
            SkipRolloverDays = input.ReadInt32();
            break;
          }
          case 210: {
            ScheduleTimeZone = input.ReadString();
            break;
          }
          case 216: {
            TradingMode = (global::ProtoOATradingMode) input.ReadEnum();
            break;
          }
          case 224: {
            RolloverCommission3Days = (global::ProtoOADayOfWeek) input.ReadEnum();
            break;
          }
          case 232: {
            SwapCalculationType = (global::ProtoOASwapCalculationType) input.ReadEnum();
            break;
          }
          case 240: {
            LotSize = input.ReadInt64();
            break;
          }
          case 248: {
            PreciseTradingCommissionRate = input.ReadInt64();
            break;
          }
          case 256: {
            // Case 256 is field 32 as a varint, the counterpart of the tag bytes 128 and 2 in
            // InternalWriteTo.
            PreciseMinCommission = input.ReadInt64();
            break;
          }
          case 266: {
            // Case 266 is field 33 length-delimited; each occurrence adds one ProtoOAHoliday to
            // the list.
            holiday_.AddEntriesFrom(ref input, _repeated_holiday_codec);
            break;
          }
          case 272: {
            PnlConversionFeeRate = input.ReadInt32();
            break;
          }
          case 280: {
            LeverageId = input.ReadInt64();
            break;
          }
          case 288: {
            SwapPeriod = input.ReadInt32();
            break;
          }
          case 296: {
            SwapTime = input.ReadInt32();
            break;
          }
          case 304: {
            SkipSWAPPeriods = input.ReadInt32();
            break;
          }
          case 312: {
            ChargeSwapAtWeekends = input.ReadBool();
            break;
          }
          case 322: {
            MeasurementUnits = input.ReadString();
            break;
          }
          case 328: {
            // Case 328 is field 41 as a varint, the last known field; anything with a higher
            // number falls to the default case.
            GslScheduleId = input.ReadUInt64();
            break;
          }
        }
      }
    }
}
#endregion


#endregion Designer generated code
