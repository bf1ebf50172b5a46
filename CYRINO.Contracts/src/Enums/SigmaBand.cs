/*
 * Sigma bands, from None through WithinThree to BeyondThree.
 */
namespace CYRINO.Contracts.Enums;

public enum SigmaBand
{
    None,
    WithinOne,
    WithinTwo,
    WithinThree,
    BeyondThree,
}
