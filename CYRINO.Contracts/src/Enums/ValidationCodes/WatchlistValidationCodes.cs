/*
 * Names each watchlist, column and import result and attaches the user-facing text through the
 * message attribute, with {0} for a name, symbol, limit or list of symbols. WVC_001 to WVC_021
 * take values 0 to 20 in order. The closing block gives aliases to fifteen of them, each sharing
 * its code's value and text.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

public enum WatchlistValidationCodes // WVC - Watchlist Validation Codes
{
    /// <summary>
    /// {0} names the contract; WVC_008 is the opposite case, a contract that isn't in the list.
    /// </summary>
    [DrabeTiaValidationMessage("{0} is already in the watchlist.")]
    WVC_001,
    [DrabeTiaValidationMessage("Watchlist can hold at most {0} contracts.")]
    WVC_002,
    [DrabeTiaValidationMessage("Watchlist name is required.")]
    WVC_003,
    [DrabeTiaValidationMessage("Watchlist name can be at most {0} characters long.")]
    WVC_004,
    [DrabeTiaValidationMessage("A watchlist named {0} already exists.")]
    WVC_005,
    /// <summary>
    /// Deleting is refused while only one watchlist remains, so at least one always exists.
    /// </summary>
    [DrabeTiaValidationMessage("The last watchlist can't be deleted.")]
    WVC_006,
    /// <summary>
    /// WVC_007 and WVC_013 cover references to a watchlist or a column that no longer exists.
    /// </summary>
    [DrabeTiaValidationMessage("That watchlist no longer exists.")]
    WVC_007,
    [DrabeTiaValidationMessage("{0} is not in the watchlist.")]
    WVC_008,
    [DrabeTiaValidationMessage("Column name is required.")]
    WVC_009,
    [DrabeTiaValidationMessage("Column name can be at most {0} characters long.")]
    WVC_010,
    [DrabeTiaValidationMessage("A column named {0} already exists.")]
    WVC_011,
    [DrabeTiaValidationMessage("A watchlist can have at most {0} custom columns.")]
    WVC_012,
    [DrabeTiaValidationMessage("That column no longer exists.")]
    WVC_013,
    [DrabeTiaValidationMessage("A value can be at most {0} characters long.")]
    WVC_014,

    // Importing a watchlist: a file that isn't one, an empty one, too big to read, or symbols
    // the broker can't find.
    [DrabeTiaValidationMessage("This file is not a watchlist file or a list of symbols.")]
    WVC_015,
    [DrabeTiaValidationMessage("The file has no symbols.")]
    WVC_016,
    [DrabeTiaValidationMessage("The file is larger than {0} MB.")]
    WVC_017,
    /// <summary>
    /// WVC_018 names one entry that isn't a symbol, while WVC_019 fills {0} with the symbols, none
    /// of which were found.
    /// </summary>
    [DrabeTiaValidationMessage("{0} is not a symbol.")]
    WVC_018,
    [DrabeTiaValidationMessage("None of the symbols were found: {0}.")]
    WVC_019,
    /// <summary>
    /// Looking up the file's symbols needs a live broker connection, so the text asks the user to
    /// connect first.
    /// </summary>
    [DrabeTiaValidationMessage("Connect to IB to look up the symbols in this file.")]
    WVC_020,
    /// <summary>
    /// {0} identifies the entry that has neither a contract id nor a symbol, leaving nothing to
    /// look it up by.
    /// </summary>
    [DrabeTiaValidationMessage("{0} in the file has neither a contract id nor a symbol.")]
    WVC_021,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Watchlist name is required.")]
    WatchlistNameRequired = WVC_003,
    /// <summary>
    /// Each alias repeats its code's text word for word, so a text edit goes in both places; two
    /// names on one value also means Enum.ToString may return either.
    /// </summary>
    [DrabeTiaValidationMessage("Watchlist name can be at most {0} characters long.")]
    WatchlistNameMaxLength = WVC_004,
    [DrabeTiaValidationMessage("That watchlist no longer exists.")]
    WatchlistNotFound = WVC_007,
    [DrabeTiaValidationMessage("A watchlist named {0} already exists.")]
    WatchlistDuplicate = WVC_005,
    [DrabeTiaValidationMessage("The last watchlist can't be deleted.")]
    CannotDeleteLastWatchlist = WVC_006,
    [DrabeTiaValidationMessage("{0} is already in the watchlist.")]
    ContractAlreadyListed = WVC_001,
    [DrabeTiaValidationMessage("Watchlist can hold at most {0} contracts.")]
    WatchlistItemLimit = WVC_002,
    [DrabeTiaValidationMessage("{0} is not in the watchlist.")]
    ContractNotInWatchlist = WVC_008,
    [DrabeTiaValidationMessage("A column named {0} already exists.")]
    ColumnDuplicate = WVC_011,
    [DrabeTiaValidationMessage("A watchlist can have at most {0} custom columns.")]
    ColumnLimit = WVC_012,
    [DrabeTiaValidationMessage("That column no longer exists.")]
    WatchlistColumnNotFound = WVC_013,
    [DrabeTiaValidationMessage("The file is larger than {0} MB.")]
    FileTooLarge = WVC_017,
    [DrabeTiaValidationMessage("This file is not a watchlist file or a list of symbols.")]
    FileCorrupted = WVC_015,
    [DrabeTiaValidationMessage("None of the symbols were found: {0}.")]
    WatchlistEmpty = WVC_019,
    [DrabeTiaValidationMessage("Connect to IB to look up the symbols in this file.")]
    WatchlistNotConnected = WVC_020,
}
