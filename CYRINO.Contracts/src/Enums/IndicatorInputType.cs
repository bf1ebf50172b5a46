/*
 * Value types an indicator input can hold; Number is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum IndicatorInputType
{
    Number,
    Int,
    Bool,
    String,
}
