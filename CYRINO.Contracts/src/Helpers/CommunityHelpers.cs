using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Community;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Helpers for Community API calls and response handling.
/// </summary>
public static class CommunityHelpers
{
  /// <summary>
  /// Call the Community API with the saved token; renew and retry once on 401.
  /// </summary>
  public static async Task<CommunityResultDto<T>> SendAsync<T>(
    IAppAccountManager appAccountManager,
    Func<string, CancellationToken, Task<CommunityApiResponseDto<T>>> call,
    CancellationToken cancellationToken,
    bool expectsValue = true)
  {
    // The first request passes no rejected token, so the saved token is used as it stands.
    var tokenResult = await appAccountManager.GetAccessTokenAsync(null, cancellationToken);
    var token = tokenResult.AccessToken;
    if (token == null)
      return NoToken<T>(tokenResult.NeedsLogIn, tokenResult.Error);

    // A null or missing token never reaches the call; a failed lookup returns before any request
    // is sent.
    var response = await call(token, cancellationToken);
    if (response.StatusCode == 401)
    {
      // The token may have expired; renew once, passing the rejected token, and resend.
      tokenResult = await appAccountManager.GetAccessTokenAsync(token, cancellationToken);
      var retryToken = tokenResult.AccessToken;
      if (retryToken == null)
        return NoToken<T>(tokenResult.NeedsLogIn, tokenResult.Error);

      // Only one retry is made; a second 401 falls through to ToResult and reads as a sign-in
      // fault.
      response = await call(retryToken, cancellationToken);
    }

    return ToResult(response, expectsValue);
  }

  /// <summary>
  /// Convert a Community round trip into a result for the widgets.
  /// </summary>
  public static CommunityResultDto<T> ToResult<T>(CommunityApiResponseDto<T> response, bool expectsValue = true)
  {
    // A success with a null value counts as a failure unless the caller said no value is expected,
    // as for a delete.
    if (response.IsSuccess && (!expectsValue || response.Value != null))
      return new CommunityResultDto<T> { Value = response.Value };

    return new CommunityResultDto<T>
    {
      Error = GetError(response),
      IsNotFound = response.StatusCode == 404
    };
  }

  /// <summary>
  /// Plain words for why a Community round trip failed.  A rejection carries its
  /// reasons; the other codes, and a dead or broken link, do not.
  /// </summary>
  public static string GetError<T>(CommunityApiResponseDto<T> response)
  {
    // A timeout is checked first because it carries no status code to switch on.
    if (response.IsTimedOut)
      return CommunityValidationCodes.CVC_011
        .GetValidationMessage(CommunityConstants.HttpTimeout
          .TotalSeconds.ToString("0"));
    // No status code means the request never got an answer, so the transport error text is shown
    // instead.
    if (response.StatusCode is not { } code)
      return CommunityValidationCodes.CVC_010.GetValidationMessage(
        string.IsNullOrWhiteSpace(response.Error) ? "no answer" : response.Error.Trim());

    // Parsed for every code, but only a 400 or 429 uses the reasons; they take priority over the
    // stock message.
    var reasons = TicketHelpers.ParseErrorMessages(response.Body);
    return code switch
    {
      400 when reasons.Count > 0 => string.Join("\n", reasons),
      400 => CommunityValidationCodes.CVC_012.GetValidationMessage("no reason given."),
      401 => CommunityValidationCodes.CVC_013.GetValidationMessage(),
      402 => CommunityValidationCodes.CVC_019.GetValidationMessage(code),
      403 => CommunityValidationCodes.CVC_014.GetValidationMessage(),
      404 => CommunityValidationCodes.CVC_015.GetValidationMessage(),
      429 when reasons.Count > 0 => string.Join("\n", reasons),
      429 when response.RetryAfter is { } wait =>
        CommunityValidationCodes.CVC_016.GetValidationMessage(AppAccountHelpers.FormatWait(wait)),
      429 => CommunityValidationCodes.CVC_017.GetValidationMessage(),
      >= 200 and < 300 => CommunityValidationCodes.CVC_018.GetValidationMessage(),
      _ => CommunityValidationCodes.CVC_019.GetValidationMessage(code)
    };
  }

  /// <summary>
  /// The index a new id should be placed at to keep the list sorted, or -1 if the list already has it.
  /// </summary>
  public static int FindInsertIndex(IReadOnlyList<long> sortedIds, long id)
  {
    var lo = 0;
    var hi = sortedIds.Count;

    // An id beyond the last one goes at the end without searching the whole list.
    if (hi > 0 && sortedIds[hi - 1] < id)
      return hi;

    while (lo < hi)
    {
      // lo and hi never exceed the list count, so the sum cannot overflow for any list an int can
      // index.
      var mid = (lo + hi) / 2;
      var value = sortedIds[mid];
      if (value == id)
        return -1;

      if (value < id)
        lo = mid + 1;
      else
        hi = mid;
    }

    // lo ends at the first id greater than the new one; for 3, 7, 9 and id 5 that is 1.
    return lo;
  }

  /// <summary>
  /// Carry a result from one type over to another.
  /// </summary>
  public static CommunityResultDto<TOut> Map<TIn, TOut>(CommunityResultDto<TIn> result, Func<TIn, TOut> map)
  {
    // A missing value stays the default of TOut and map is not called, so map never sees null.
    return new CommunityResultDto<TOut>
    {
      Value = result.Value == null ? default : map(result.Value),
      Error = result.Error,
      NeedsLogIn = result.NeedsLogIn,
      IsNotFound = result.IsNotFound
    };
  }

  /// <summary>
  /// Whether a page of results has more to fetch after the ones already shown.
  /// </summary>
  public static bool HasMorePages(CommunityPageDto page, int loaded)
  {
    // Without pagination data, a full page of 20 or more is taken to mean more may follow.
    return page.Pagination == null ? page.Payload.Count >= 20 : loaded < page.Pagination.TotalCount;
  }

  /// <summary>
  /// Sort a set of tags by name, with ties broken by id.
  /// </summary>
  public static List<CommunityTagDto> SortTags(IEnumerable<CommunityTagDto> tags)
  {
    return tags.OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
      .ThenBy(x => x.Id)
      .ToList();
  }

  /// <summary>
  /// The tags worth showing for picking, sorted by name. A staff-only tag is left
  /// out for non-admins unless it is the one in use.
  /// </summary>
  public static List<CommunityTagDto> GetPickableTags(this IEnumerable<CommunityTagDto> tags, bool isLtAdmin,
    long? currentTagId = null)
  {
    // The current tag stays in the list so an existing choice can still be shown and kept.
    return SortTags(tags.Where(x => isLtAdmin || !x.IsLtOnly || x.Id == currentTagId));
  }

  /// <summary>
  /// Order a set of items with the pinned ones first, keeping the relative order within
  /// each group.
  /// </summary>
  public static List<T> PinnedFirst<T>(this IEnumerable<T> items, Func<T, bool> isPinned)
  {
    // OrderByDescending is a stable sort, so true sorts ahead of false and each group keeps its
    // order.
    return items.OrderByDescending(isPinned).ToList();
  }

  /// <summary>How many members a Room has, whole numbers grouped by thousands.</summary>
  public static string FormatMemberCount(int count)
  {
    // Grouping follows the current culture, so 1234 reads as "1,234 members" in English.
    return count == 1 ? "1 member" : $"{count:N0} members";
  }

  /// <summary>
  /// Build the result for a request made with no access token. A needed sign-in is
  /// reported as such, so a sign-out never reads as a fault of the link.
  /// </summary>
  private static CommunityResultDto<T> NoToken<T>(bool needsLogIn, string error)
  {
    // Without sign-in, a passed error is dropped so the message always asks the user to sign in.
    return new CommunityResultDto<T>
    {
      NeedsLogIn = needsLogIn,
      Error = needsLogIn
        ? CommunityValidationCodes.CVC_020.GetValidationMessage()
        : error ?? CommunityValidationCodes.CVC_010.GetValidationMessage("no answer")
    };
  }
}
