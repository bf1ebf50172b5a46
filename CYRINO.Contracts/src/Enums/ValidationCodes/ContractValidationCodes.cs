/*
 * Lists the contract validation codes CTVC_001 through CTVC_005 (values 0 to 4), then aliases for
 * them. CTVC_004 has five aliases, so code that tests any one of them also matches the other four.
 * The type is separate from CtraderValidationCodes, whose members also start with CTVC_.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum ContractValidationCodes
{
    [DrabeTiaValidationMessage("Symbol is required.")]
    CTVC_001,
    [DrabeTiaValidationMessage("Symbol can be at most {0} characters long.")]
    CTVC_002,
    [DrabeTiaValidationMessage("Security type must be one of: {0}.")]
    CTVC_003,
    [DrabeTiaValidationMessage("Contract must be resolved (have a contract id).")]
    CTVC_004,
    /// <summary>
    /// The backslash-escaped quotes put {0} inside quote marks in the message.
    /// </summary>
    [DrabeTiaValidationMessage("No stock found for \"{0}\".")]
    CTVC_005,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Symbol is required.")]
    EmptySymbol = CTVC_001,
    [DrabeTiaValidationMessage("Symbol can be at most {0} characters long.")]
    SymbolMaximumLength = CTVC_002,
    [DrabeTiaValidationMessage("Security type must be one of: {0}.")]
    InvalidSecurityType = CTVC_003,
    /// <summary>
    /// ContractIdMissing, ConIdRequired, CannotResolveContractDescription,
    /// ValidationContractNotResolved and NotResolved are all 3, the value of CTVC_004.
    /// </summary>
    [DrabeTiaValidationMessage("Contract must be resolved (have a contract id).")]
    ContractIdMissing = CTVC_004,
    [DrabeTiaValidationMessage("Contract must be resolved (have a contract id).")]
    ConIdRequired = CTVC_004,
    [DrabeTiaValidationMessage("Contract must be resolved (have a contract id).")]
    CannotResolveContractDescription = CTVC_004,
    [DrabeTiaValidationMessage("Contract must be resolved (have a contract id).")]
    ValidationContractNotResolved = CTVC_004,
    /// <summary>
    /// Equals CTVC_001 (value 0), which is also the enum's default value.
    /// </summary>
    [DrabeTiaValidationMessage("Symbol is required.")]
    SymbolNeedsToBeInformedForSearch = CTVC_001,
    [DrabeTiaValidationMessage("Contract must be resolved (have a contract id).")]
    NotResolved = CTVC_004,
    [DrabeTiaValidationMessage("No stock found for \"{0}\".")]
    NoContractFoundForSymbol = CTVC_005,
}
