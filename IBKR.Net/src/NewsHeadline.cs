using System;
using System.Collections.Generic;

namespace IBKR.Net;

/// <summary>One headline of a historical news query.</summary>
/// <param name="Time">When the article was published.</param>
/// <param name="ProviderCode">The provider's code.</param>
/// <param name="ArticleId">Identifies the article for <c>reqNewsArticle</c>.</param>
/// <param name="Headline">The headline text.</param>
/// <param name="ExtraData">Provider-specific extra data.</param>
public sealed record NewsHeadline(DateTimeOffset Time, string ProviderCode, string ArticleId, string Headline, string ExtraData);

/// <summary>
/// A page of historical news headlines (<c>reqHistoricalNews</c>), with paging info.
/// </summary>
/// <param name="Headlines">The headlines in this page.</param>
/// <param name="HasMore">True when more headlines remain beyond this page.</param>
public sealed record HistoricalNews(IReadOnlyList<NewsHeadline> Headlines, bool HasMore);

/// <summary>A news article or its plaintext (<c>reqNewsArticle</c>).</summary>
/// <param name="Type">Whether the article is plaintext or HTML.</param>
/// <param name="Text">The article body.</param>
public sealed record NewsArticle(NewsArticleType Type, string Text);
