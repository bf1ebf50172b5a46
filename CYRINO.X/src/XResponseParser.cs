using System.Net;
using System.Text.RegularExpressions;
using System.Text.Json;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;

namespace CYRINO.X;

/// <summary>
/// The GraphQL answers in implementable shape. Hand-picked fields, no strongly typed models: X
/// keeps changing the answers, and a strongly typed model breaks with every change. Paths that
/// aren't needed are never read.
/// A changed answer is an anomaly, never an empty timeline.
/// </summary>
public static partial class XResponseParser
{
	/// <summary>The first property of that name, searched down to the given depth.</summary>
	private static JsonElement FindProperty( JsonElement element, string name, int depth )
	{
		// Depth 0 still checks the element's own properties; only its children are cut off.
		// Default (Undefined) means not found.
		if ( depth < 0 )
		{
			return default;
		}
		if ( element.ValueKind == JsonValueKind.Object )
		{
			if ( element.TryGetProperty( name, out var direct ) )
			{
				return direct;
			}
			foreach ( var child in element.EnumerateObject() )
			{
				var found = FindProperty( child.Value, name, depth - 1 );
				if ( found.ValueKind != JsonValueKind.Undefined )
				{
					return found;
				}
			}
		}
		return default;
	}

	private static JsonElement Child( JsonElement element, string name )
	{
		// Anything that isn't an object yields default (Undefined), so chained calls on a broken
		// path end in Undefined instead of throwing.
		return element.ValueKind == JsonValueKind.Object && element.TryGetProperty( name, out var child )
			? child
			: default;
	}

	/// <summary>The usual name and its twin name, when the usual one isn't there.</summary>
	private static JsonElement First( JsonElement element, string name, string other )
	{
		var child = Child( element, name );
		// A JSON null counts as absent, so an explicit null on the usual name still falls through
		// to the twin.
		return child.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null
			? Child( element, other )
			: child;
	}

	/// <summary>
	/// Numbers come back as their raw JSON text, so a numeric id keeps its exact digits.
	/// </summary>
	private static string? Text( JsonElement element, string name )
	{
		var child = Child( element, name );
		return child.ValueKind switch
		{
			JsonValueKind.String => child.GetString(),
			JsonValueKind.Number => child.GetRawText(),
			_ => null
		};
	}

	private static bool? Bool( JsonElement element, string name )
	{
		var child = Child( element, name );
		return child.ValueKind switch
		{
			JsonValueKind.True => true,
			JsonValueKind.False => false,
			_ => null
		};
	}

	/// <summary>
	/// Not X's answer at all: an error message, a login page or the wrong feature answering.
	/// </summary>
	private static XServiceException ApiChanged( string reason )
	{
		return new XServiceException( XErrorKind.ApiChanged,
			XValidationCodes.XApiChanged.GetValidationMessage( reason ) );
	}

	// ------------------------------------------------------------------
	// Profile: UserByScreenName
	// ------------------------------------------------------------------

	/// <summary>
	/// The profile. A handle that doesn't exist answers with a "__typename" of the missing
	/// user, an answer without user at all is different: the first is our own mistake,
	/// the second is the answer changing.
	/// </summary>
	public static XUserDto ParseUser( JsonElement root, string screenName )
	{
		var data = Child( root, "data" );
		var result = Child( First( data, "user_result_by_screen_name", "user" ), "result" );
		if ( result.ValueKind != JsonValueKind.Object )
		{
			if ( data.ValueKind == JsonValueKind.Object )
			{
				throw new XServiceException( XErrorKind.NotFound,
					XValidationCodes.XUserUnavailable.GetValidationMessage( screenName ) );
			}
			throw ApiChanged( "no user in the answer" );
		}

		var typename = Text( result, "__typename" );
		// Any typename containing "Unavailable" (ordinal, case-sensitive) counts as a missing
		// user.
		if ( typename is not null && typename.Contains( "Unavailable" ) )
		{
			throw new XServiceException( XErrorKind.NotFound,
				XValidationCodes.XUserUnavailable.GetValidationMessage( screenName ) );
		}

		var core = Child( result, "core" );
		var legacy = Child( result, "legacy" );
		var id = Text( result, "rest_id" ) ?? Text( legacy, "id_str" );
		var handle = Text( core, "screen_name" ) ?? Text( legacy, "screen_name" );
		if ( id is null || handle is null )
		{
			throw ApiChanged( "the user has no id or handle" );
		}

		return new XUserDto
		{
			Id = id,
			ScreenName = handle,
			Name = Text( core, "name" ) ?? Text( legacy, "name" ) ?? string.Empty,
			AvatarUrl = Text( Child( result, "avatar" ), "image_url" ) ??
				Text( legacy, "profile_image_url_https" ),

			// The answer has moved the flag between two levels several times.
			IsProtected = Bool( Child( result, "privacy" ), "protected" ) ??
				Bool( legacy, "protected" ) ?? false
		};
	}

	// ------------------------------------------------------------------
	// Timeline: UserTweets
	// ------------------------------------------------------------------

	/// <summary>
	/// The page. An empty page is a valid answer (the user posted nothing), a missing
	/// timeline is an anomaly.
	/// Pinned posts copy the post of their own feed entries; they are marked because
	/// they always sit at the top independent of their age.
	/// </summary>
	public static XTimelinePageDto ParseTimeline( JsonElement root, string ownerScreenName )
	{
		var data = Child( root, "data" );
		// The instructions are found by name, with their parent up to eight object levels below
		// data. A direct property wins, otherwise the first match depth-first in document order is
		// used. Arrays aren't searched.
		var instructions = FindProperty( data, "instructions", 8 );
		if ( instructions.ValueKind != JsonValueKind.Array )
		{
			// No timeline of its own: a profile without visible posts, or an NSFW profile
			// X hides behind an age gate. The wrap that does answer is the one place where
			// the real anomaly shows, not the empty carrier of the errors.
			var user = Child( First( data, "user_result_by_screen_name", "user" ), "result" );
			// The checks run in this order: no user, an unavailable user, then a user with a
			// timeline key but no instructions, which is taken as the age gate. Without a data
			// object every check fails and the answer counts as changed.
			if ( data.ValueKind == JsonValueKind.Object && user.ValueKind != JsonValueKind.Object )
			{
				throw new XServiceException( XErrorKind.NotFound,
					XValidationCodes.XUserUnavailable.GetValidationMessage( ownerScreenName ) );
			}
			var typename = Text( user, "__typename" );
			if ( typename is not null && typename.Contains( "Unavailable" ) )
			{
				throw new XServiceException( XErrorKind.NotFound,
					XValidationCodes.XUserUnavailable.GetValidationMessage( ownerScreenName ) );
			}
			if ( user.ValueKind == JsonValueKind.Object &&
				user.EnumerateObject().Any( x => x.Name.Contains( "timeline", StringComparison.Ordinal ) ) )
			{
				throw new XServiceException( XErrorKind.Protected,
					XValidationCodes.XSensitiveProfile.GetValidationMessage( ownerScreenName ) );
			}
			throw ApiChanged( "no timeline instructions in the answer" );
		}
		var tweets = new List<XTweetDto>();
		var seen = new HashSet<string>( StringComparer.Ordinal );
		string? bottom = null;
		var unreadable = 0;

		void ReadEntry( JsonElement entry, bool pinned )
		{
			var entryId = Text( entry, "entry_id" ) ?? Text( entry, "entryId" ) ?? string.Empty;
			// Ads are dropped by the entry id prefix (case-insensitive) or by promoted metadata;
			// either marker alone is enough.
			if ( entryId.StartsWith( "promoted", StringComparison.OrdinalIgnoreCase ) )
			{
				return;
			}
			var content = Child( entry, "content" );
			if ( IsPromoted( content ) )
			{
				return;
			}
			var cursor = CursorType( content );
			if ( cursor is not null )
			{
				// Only the bottom cursor is kept. A later one replaces an earlier one, and a
				// cursor without a value keeps the previous one.
				if ( cursor.Equals( "Bottom", StringComparison.OrdinalIgnoreCase ) )
				{
					bottom = Text( content, "value" ) ?? bottom;
				}
				return;
			}
			// A direct item and a module's items list are both read from the same entry, and the
			// pin flag passes to all of them.
			var item = First( content, "content", "itemContent" );
			if ( item.ValueKind == JsonValueKind.Object )
			{
				ReadItem( item, pinned );
			}

			// Appended conversations: a module with several posts in its own items list.
			var items = Child( content, "items" );
			if ( items.ValueKind == JsonValueKind.Array )
			{
				foreach ( var module in items.EnumerateArray() )
				{
					var moduleItem = Child( module, "item" );
					if ( IsPromoted( moduleItem ) )
					{
						continue;
					}
					var itemContent = First( moduleItem, "content", "itemContent" );
					if ( itemContent.ValueKind == JsonValueKind.Object )
					{
						ReadItem( itemContent, pinned );
					}
				}
			}
		}

		void ReadItem( JsonElement item, bool pinned )
		{
			if ( IsPromoted( item ) )
			{
				return;
			}
			var cursor = CursorType( item );
			if ( cursor is not null )
			{
				if ( cursor.Equals( "Bottom", StringComparison.OrdinalIgnoreCase ) )
				{
					bottom = Text( item, "value" ) ?? bottom;
				}
				return;
			}
			var result = Child( First( item, "tweet_results", "tweetResult" ), "result" );
			var tweet = ParseTweet( result );
			if ( tweet is null )
			{
				// Entries of the answer without a post (tombstones are filtered in ParseTweet
				// already); a result that is neither one nor the other counts as anomaly.
				if ( IsPost( result ) )
				{
					// Only results typed as posts are counted. Other entries without a post are
					// skipped silently, so a page of only those is an empty page.
					unreadable++;
				}
				return;
			}

			// A timeline holds only the own posts by design (X greys replies and reposts of
			// other users out); anything else in the answer must not come as the user's post.
			// Posts without a carried author match anyway.
			if ( tweet.AuthorScreenName.Length > 0 && !XHelpers.IsSameHandle( tweet.AuthorScreenName, ownerScreenName ) )
			{
				return;
			}
			// The first copy of an id wins. A post that appears both pinned and in the feed is
			// marked only if its pin instruction is read first.
			if ( !seen.Add( tweet.Id ) )
			{
				return;
			}
			tweet.IsPinned = pinned;
			tweets.Add( tweet );
		}

		foreach ( var instruction in instructions.EnumerateArray() )
		{
			var entries = Child( instruction, "entries" );
			if ( entries.ValueKind == JsonValueKind.Array )
			{
				foreach ( var entry in entries.EnumerateArray() )
				{
					ReadEntry( entry, false );
				}
			}
			var pinEntry = Child( instruction, "entry" );
			if ( pinEntry.ValueKind == JsonValueKind.Object )
			{
				// The pin mark needs an exact, case-sensitive "TimelinePinEntry" in __typename or
				// type.
				ReadEntry( pinEntry, Text( instruction, "__typename" ) == "TimelinePinEntry" ||
					Text( instruction, "type" ) == "TimelinePinEntry" );
			}
		}
		// A page with at least one readable post is returned as it is. Only a page whose every
		// post-typed result failed is an anomaly.
		if ( tweets.Count == 0 && unreadable > 0 )
		{
			throw ApiChanged( $"{unreadable} posts without an id or time" );
		}
		return new XTimelinePageDto
		{
			Tweets = [ .. tweets.OrderByDescending( x => x.CreatedAt ) ],
			BottomCursor = bottom
		};
	}

	/// <summary>
	/// One post. "result" carries the post under a "tweet" key for visibility wraps ("Visible"),
	/// tombstones are answers without a post (deleted or hidden).
	/// </summary>
	public static XTweetDto? ParseTweet( JsonElement result, int depth = 0 )
	{
		// The post itself is depth 0, so retweets and quotes are read down to depth 2 and anything
		// deeper becomes null.
		if ( result.ValueKind != JsonValueKind.Object || depth > 2 )
		{
			return null;
		}
		// Only one visibility wrap is unwrapped. The tombstone check runs on the unwrapped post.
		var tweet = Child( result, "tweet" );
		if ( tweet.ValueKind == JsonValueKind.Object )
		{
			result = tweet;
		}
		var typename = Text( result, "__typename" );
		if ( typename is "TweetTombstone" or "TweetUnavailable" )
		{
			return null;
		}
		var legacy = Child( result, "legacy" );
		var details = Child( result, "details" );
		var id = Text( result, "rest_id" ) ?? Text( legacy, "id_str" );
		// The first value XHelpers.ParseTime accepts wins, in this order.
		var createdAt = XHelpers.ParseTime( Text( legacy, "created_at" ) ) ??
			XHelpers.ParseTime( Text( details, "created_at_ms" ) ) ??
			XHelpers.ParseTime( Text( result, "created_at_ms" ) ) ??
			XHelpers.ParseTime( Text( legacy, "created_at_ms" ) );
		if ( id is null || createdAt is null )
		{
			return null;
		}

		var userResult = Child( Child( Child( result, "core" ), "user_results" ), "result" );
		var userCore = Child( userResult, "core" );
		var userLegacy = Child( userResult, "legacy" );

		// Note posts (X's long texts) carry the text in a note of their own.
		var note = Child( Child( Child( result, "note_tweet" ), "note_tweet_results" ), "result" );
		var text = Text( note, "text" );
		var entities = Child( legacy, "entities" );
		// The note's text takes precedence. Details full_text is cut to the display range only
		// when neither a note nor legacy text exists.
		if ( text is null )
		{
			text = Text( legacy, "full_text" );
		}
		var displayText = text;
		if ( displayText is null )
		{
			var detailsFullText = Text( details, "full_text" );
			if ( detailsFullText is not null )
			{
				displayText = CutToDisplayRange( detailsFullText, Child( details, "display_text_range" ) );
			}
		}
		displayText ??= Text( result, "full_text" ) ?? string.Empty;

		// t.co links point at X itself; the real destination (domain and path) is
		// shown instead, media links (and their placeholder URLs) are removed.
		displayText = ExpandUrls( displayText, Child( First( note, "entity_set", "entities" ), "urls" ) );
		displayText = ExpandUrls( displayText, Child( entities, "urls" ) );
		displayText = ExpandUrls( displayText, First( result, "url_entities", "urls" ) );
		displayText = ExpandUrls( displayText, Child( details, "url_entities" ) );
		displayText = StripMediaLinks( displayText, Child( entities, "media" ) );

		// Cashtags come from the first source that yields any: the note, then legacy, then
		// details.
		var symbols = Symbols( Child( First( note, "entity_set", "entities" ), "symbols" ) );
		if ( symbols.Count == 0 )
		{
			symbols = Symbols( Child( entities, "symbols" ) );
		}
		if ( symbols.Count == 0 )
		{
			symbols = Symbols( Child( details, "cashtag_entities" ) );
		}
		var retweeted = First( legacy, "retweeted_status_results", "retweeted_status_result" );
		var retweetedResult = Child( retweeted, "result" );
		// A retweet under legacy wins. The result-level copy is read only when legacy holds no
		// object.
		if ( retweetedResult.ValueKind != JsonValueKind.Object )
		{
			retweetedResult = Child( Child( result, "retweeted_status_results" ), "result" );
		}
		var quoted = First( result, "quoted_tweet_results", "quoted_status_result" );

		return new XTweetDto
		{
			Id = id,
			AuthorScreenName = Text( userCore, "screen_name" ) ?? Text( userLegacy, "screen_name" ) ?? string.Empty,
			AuthorName = Text( userCore, "name" ) ?? Text( userLegacy, "name" ) ?? string.Empty,
			CreatedAt = createdAt.Value,
			Text = WebUtility.HtmlDecode( displayText ).Trim(),
			Cashtags = symbols,
			Retweeted = ParseTweet( retweetedResult, depth + 1 ),
			Quoted = ParseTweet( Child( quoted, "result" ), depth + 1 )
		};
	}

	private static bool IsPost( JsonElement result )
	{
		var typename = Text( result, "__typename" );
		return typename is "Tweet" or "TweetWithVisibilityResults";
	}

	private static bool IsPromoted( JsonElement element )
	{
		return element.ValueKind == JsonValueKind.Object && ( Child( element, "promoted_metadata" ).ValueKind == JsonValueKind.Object ||
			Child( element, "promotedMetadata" ).ValueKind == JsonValueKind.Object ||
			Child( Child( element, "content" ), "promoted_metadata" ).ValueKind == JsonValueKind.Object );
	}

	private static string? CursorType( JsonElement element )
	{
		return Text( element, "cursor_type" ) ?? Text( element, "cursorType" );
	}

	private static IReadOnlyList<string> Symbols( JsonElement symbols )
	{
		if ( symbols.ValueKind != JsonValueKind.Array )
		{
			return Array.Empty<string>();
		}
		var result = new List<string>();
		foreach ( var symbol in symbols.EnumerateArray() )
		{
			var text = Text( symbol, "text" ) ?? Text( symbol, "tag" ) ?? Text( Child( Child( Child( symbol, "tag" ), "info" ), "info" ), "ticker" );
			// TrimStart removes every leading $. Values are upper-cased and deduplicated in
			// first-seen order, so "$tsla" and "TSLA" yield one "TSLA".
			var value = text?.TrimStart( '$' );
			if ( value is { Length: > 0 } && !result.Contains( value.ToUpperInvariant() ) )
			{
				result.Add( value.ToUpperInvariant() );
			}
		}
		return result;
	}

	private static string ExpandUrls( string text, JsonElement urls )
	{
		if ( urls.ValueKind != JsonValueKind.Array )
		{
			return text;
		}
		foreach ( var url in urls.EnumerateArray() )
		{
			var shortened = Text( url, "url" );
			// An empty short link is skipped because string.Replace throws on an empty old value.
			// An empty expansion is skipped so the link isn't deleted.
			if ( shortened is null or "" )
			{
				continue;
			}
			var expanded = Text( url, "expanded_url" ) ?? Text( url, "expanded" );
			if ( expanded is null or "" )
			{
				continue;
			}
			text = text.Replace( shortened, expanded, StringComparison.Ordinal );
		}
		return text;
	}

	/// <summary>
	/// The media links: X inlines every image as its own short link in the text, the image
	/// itself comes as media.
	/// </summary>
	private static string StripMediaLinks( string text, JsonElement media )
	{
		if ( media.ValueKind != JsonValueKind.Array )
		{
			return text;
		}
		foreach ( var item in media.EnumerateArray() )
		{
			var shortened = Text( item, "url" );
			if ( shortened is not null and not "" )
			{
				text = text.Replace( shortened, string.Empty, StringComparison.Ordinal );
			}
		}
		return text;
	}

	/// <summary>
	/// The text up to its display length: the answer appends a media link after the end of the
	/// display range, that link is not part of the text.
	/// </summary>
	private static string CutToDisplayRange( string text, JsonElement range )
	{
		if ( range.ValueKind != JsonValueKind.Array || range.GetArrayLength() != 2 ||
			range[1].ValueKind != JsonValueKind.Number || !range[1].TryGetInt32( out var end ) || end < 0 )
		{
			return text;
		}
		var index = 0;
		var characters = 0;
		while ( index < text.Length && characters < end )
		{
			index += char.IsSurrogatePair( text, index ) ? 2 : 1;
			characters++;
		}
		// The rest is nothing but media links: cut them, a text ending in a link is hollow.
		if ( index >= text.Length || !MediaTailRegex().IsMatch( text[ index.. ] ) )
		{
			return text;
		}

		return text[ ..index ];
	}

	[GeneratedRegex( @"^(?:\s*https://t\.co/\w+)+\s*$" )]
	private static partial Regex MediaTailRegex();

	// ------------------------------------------------------------------
	// Logged-in user
	// ------------------------------------------------------------------

	/// <summary>
	/// The own handle: first "viewer" (legacy answer), then "viewer_v2".
	/// </summary>
	public static string ParseViewer( JsonElement root )
	{
		// viewer_v2 is read only when viewer is missing or null. A viewer without a user doesn't
		// fall back and ends in the exception.
		var viewer = First( Child( root, "data" ), "viewer", "viewer_v2" );
		var result = Child( Child( viewer, "user_results" ), "result" );
		return Text( Child( result, "core" ), "screen_name" ) ??
			Text( Child( result, "legacy" ), "screen_name" ) ??
			throw ApiChanged( "no signed-in user in the viewer answer" );
	}

	/// <summary>
	/// The handle from account/settings.json.
	/// </summary>
	public static string ParseViewerScreenName( JsonElement root )
	{
		return Text( root, "screen_name" ) ?? throw ApiChanged( "no screen_name in account settings" );
	}

	// ------------------------------------------------------------------
	// Errors
	// ------------------------------------------------------------------

	/// <summary>
	/// The "errors" array of the answer: code and message per error. A code can sit on the error
	/// itself or in its "extensions" (both forms occur); an error without a usable code
	/// carries none.
	/// </summary>
	public static IReadOnlyList<( int? Code, string Message )> ParseErrors( JsonElement root )
	{
		var errors = Child( root, "errors" );
		if ( errors.ValueKind != JsonValueKind.Array )
		{
			return Array.Empty<( int?, string )>();
		}
		var result = new List<( int?, string )>();
		foreach ( var error in errors.EnumerateArray() )
		{
			int? code = null;
			// A numeric code on the error wins, and extensions are read only when that code isn't
			// a number. A code beyond the Int32 range becomes null.
			var value = Child( error, "code" );
			if ( value.ValueKind == JsonValueKind.Number )
			{
				code = value.TryGetInt32( out var number ) ? number : null;
			}
			else
			{
				var extensionCode = Child( Child( error, "extensions" ), "code" );
				if ( extensionCode.ValueKind == JsonValueKind.Number )
				{
					code = extensionCode.TryGetInt32( out var number ) ? number : null;
				}
			}
			// A missing message becomes empty, so every error keeps its entry.
			result.Add( ( code, Text( error, "message" ) ?? string.Empty ) );
		}
		return result;
	}
}
