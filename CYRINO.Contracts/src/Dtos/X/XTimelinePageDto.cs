/*
 * One page of tweets, plus a bottom cursor for paging further, which is null when absent.
 */
namespace CYRINO.Contracts.Dtos.X;

public class XTimelinePageDto
{
    public IReadOnlyList<XTweetDto> Tweets { get; set; } = Array.Empty<XTweetDto>();

    public string? BottomCursor { get; set; }
}
