using System.Text;
using System.Text.Json;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Dtos.Messages;
using CYRINO.Contracts.Dtos.Tickets;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Tickets;
using static CYRINO.Contracts.Enums.ValidationCodes.TicketValidationCodes;
namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure rules for the support ticket: what a valid request looks like, how the issue body is laid
/// out, and how the site's answers are read.
/// </summary>
public static class TicketHelpers
{
    /// <summary>The longest answer text quoted back at the user; anything longer is treated as a page.</summary>
    private const int MaxPlainErrorLength = 500;

    /// <summary>Whether the request holds everything its <see cref="TicketType"/> requires.</summary>
    public static bool HasRequiredFields(CreateTicketRequest request) =>
        request.Type is { } type
        && !string.IsNullOrWhiteSpace(request.Title)
        && type switch
        {
            TicketType.Bug => !string.IsNullOrWhiteSpace(request.StepsToReproduce),
            TicketType.Feature => !string.IsNullOrWhiteSpace(request.Wanted),
            _ => false,
        };

    /// <summary>One log entry as a line, its time included.</summary>
    public static string FormatLogLine(MessageDto message) =>
        MessageHelpers.FormatCopyLine(message, message.Time.ToString("yyyy-MM-dd HH:mm:ss.fff zzz"));

    /// <summary>
    /// The fence for a log block: as many backticks as the longest run the lines hold, so a
    /// quotation mark or a fence inside a log can never close the block early. At least three.
    /// </summary>
    public static string GetCodeFence(IEnumerable<string> lines)
    {
        int longest = 0;
        foreach (string line in lines)
        {
            int run = 0;
            foreach (char c in line)
            {
                // Any other character resets the run, so only consecutive backticks count.
                run = c == '`' ? run + 1 : 0;
                longest = Math.Max(longest, run);
            }
        }

        // One longer than the longest run, so no line inside can match the fence; with no
        // backticks, longest is 0 and three are used.
        return new string('`', Math.Max(3, longest + 1));
    }

    /// <summary>
    /// The issue body: the filled form sections, then the newest <paramref name="logLines"/> that
    /// still fit under <paramref name="maxLength"/> characters.
    /// </summary>
    public static (string Body, int Dropped) BuildBody(
        CreateTicketRequest request,
        string environment,
        IReadOnlyList<string>? logLines,
        int maxLength = 65536)
    {
        StringBuilder text = new();
        // Any type other than Bug gets the feature sections.
        if (request.Type == TicketType.Bug)
        {
            AppendSection(text, "Steps to reproduce", request.StepsToReproduce);
        }
        else
        {
            AppendSection(
                text,
                "How I work around it today",
                string.IsNullOrWhiteSpace(request.Workaround)
                    ? "_No workaround._"
                    : request.Workaround);
            AppendSection(text, "What I would like", request.Wanted);
        }

        AppendSection(text, "Environment", environment);
        string head = text.ToString();
        // Null means no log was asked for: the trailing blank line of the last section is trimmed
        // to one newline.
        if (logLines is null)
        {
            return (head.TrimEnd() + '\n', 0);
        }

        if (logLines.Count == 0)
        {
            return (head + "## Logs\n\nThe message log is empty.\n", 0);
        }

        // Normalized before measuring, so each line's length is what actually lands in the body.
        List<string> lines = [.. logLines.Select(NormalizeNewlines)];
        string fence = GetCodeFence(lines);
        // The wrapper is measured with the largest counts, lines.Count as both kept and dropped,
        // so the real note and summary digits can only be shorter and the final body stays within
        // maxLength.
        int wrapper = BuildLogs(fence, lines.Count, lines.Count, maxLength, string.Empty).Length + head.Length;
        // May be zero or negative when the form text alone is long; the loop then keeps nothing.
        int budget = maxLength - wrapper;

        // The newest lines, back from the end, until the block is full.
        int kept = 0;
        int keptLength = 0;
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            // The +1 is the newline after each line, matching the Join plus trailing newline
            // below.
            int next = keptLength + lines[i].Length + 1;
            // Stops at the first line that does not fit, so the kept lines are always one unbroken
            // newest tail.
            if (next > budget)
            {
                break;
            }

            keptLength = next;
            kept++;
        }

        int dropped = lines.Count - kept;
        // Even the newest single line did not fit, so no log block is written at all.
        if (kept == 0)
        {
            return (
                head + "## Logs\n\n"
                     + $"_Left out: the text alone is near the limit of {maxLength} characters._\n",
                dropped);
        }

        // Skipping the oldest dropped lines leaves exactly the kept tail; e.g. 10 lines, 3 kept,
        // skip 7.
        string content = string.Join('\n', lines.Skip(dropped)) + '\n';
        return (head + BuildLogs(fence, kept, dropped, maxLength, content), dropped);
    }

    /// <summary>The wire payload for the site.</summary>
    /// <param name="request">The user's own form.</param>
    /// <param name="body">The issue text from <see cref="BuildBody"/>.</param>
    /// <param name="appVersion">The running app's version.</param>
    /// <param name="operatingSystem">The operating system the app runs on.</param>
    public static SupportTicketDto ToSupportTicket(
        CreateTicketRequest request,
        string body,
        string appVersion,
        string operatingSystem) => new()
        {
            Type = GetSupportType(request.Type!.Value),
            Title = request.Title!.Trim(),
            Body = body,
            AppVersion = UpdateHelpers.NormalizeVersion(appVersion),
            OperatingSystem = operatingSystem,
        };

    /// <summary>The "type" of <see cref="ToSupportTicket"/>: "bug" or "feature".</summary>
    public static string GetSupportType(TicketType type) => type == TicketType.Bug ? "bug" : "feature";

    /// <summary>The number and link of a successful answer, or null when the body does not hold them.</summary>
    public static (int Number, string Url)? ParseCreatedTicket(SiteApiResponseDto response)
    {
        // A non-2xx answer, or no status at all, never yields a ticket.
        int? code = response.StatusCode;
        if (code is not (>= 200 and < 300))
        {
            return null;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(response.Body);
            JsonElement root = document.RootElement;
            // Every check must hold; an https link is required, so any other scheme counts as no
            // ticket.
            if (root.ValueKind == JsonValueKind.Object
                && TryGetProperty(root, "number", out JsonElement number)
                && number.ValueKind == JsonValueKind.Number
                && number.TryGetInt32(out int ticketNumber)
                && TryGetProperty(root, "url", out JsonElement url)
                && url.ValueKind == JsonValueKind.String
                && Uri.TryCreate(url.GetString(), UriKind.Absolute, out Uri? link)
                && link.Scheme == Uri.UriSchemeHttps)
            {
                return (ticketNumber, link.ToString());
            }
        }
        catch (JsonException)
        {
            // A body that is no JSON is not a ticket.
        }

        return null;
    }

    /// <summary>
    /// The messages the site's 400 answer carries: an array of validation errors, an object of
    /// errors by field, or a short plain text. Empty when the body offers none.
    /// </summary>
    public static IReadOnlyList<string> ParseErrorMessages(string body)
    {
        // Trimmed first, so a whitespace-only body gives no messages and the plain-text fallback
        // quotes the trimmed text.
        string text = body.Trim();
        if (text.Length == 0)
        {
            return [];
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(text);
            JsonElement root = document.RootElement;
            List<string> messages = [];
            if (root.ValueKind == JsonValueKind.Array)
            {
                // Array items without a string errorMessage are skipped silently.
                foreach (JsonElement item in root.EnumerateArray())
                {
                    if (item.ValueKind == JsonValueKind.Object
                        && TryGetProperty(item, "errorMessage", out JsonElement message)
                        && message.ValueKind == JsonValueKind.String)
                    {
                        messages.Add(message.GetString()!);
                    }
                }
            }
            else if (root.ValueKind == JsonValueKind.Object
                && TryGetProperty(root, "errors", out JsonElement labels)
                && labels.ValueKind == JsonValueKind.Object)
            {
                // Only array values are read; a field holding a single string is ignored.
                foreach (JsonProperty field in labels.EnumerateObject())
                {
                    if (field.Value.ValueKind == JsonValueKind.Array)
                    {
                        messages.AddRange(field.Value.EnumerateArray()
                            .Where(x => x.ValueKind == JsonValueKind.String)
                            .Select(x => x.GetString()!));
                    }
                }
            }
            else if (root.ValueKind == JsonValueKind.String)
            {
                messages.Add(root.GetString()!);
            }

            // Trimmed, blanks removed and duplicates collapsed after trimming; order of first
            // appearance is kept.
            return [.. messages.Select(x => x.Trim()).Where(x => x.Length > 0).Distinct()];
        }
        catch (JsonException)
        {
            // Not JSON: whatever the site sent verbatim, quoted only when it is short and not a page.
            return text.Length <= MaxPlainErrorLength && !text.StartsWith('<') ? [text] : [];
        }
    }

    /// <summary>
    /// The message to show when the site's answer holds no number and link: a timeout, no answer
    /// at all, or the reason the status code stands for.
    /// </summary>
    public static string GetSendError(SiteApiResponseDto response)
    {
        // A timeout is checked before the status, so it wins even if a status is present.
        if (response.IsTimedOut)
        {
            return TVC_012.GetValidationMessage(TicketConstants.SendTimeout.TotalSeconds.ToString("0"));
        }

        if (response.StatusCode is not { } code)
        {
            return TVC_011.GetValidationMessage(
                string.IsNullOrWhiteSpace(response.Error) ? "no answer" : response.Error.Trim());
        }

        // Arms are tried in order: a 400 with readable messages shows them joined by newlines, and
        // a 429 with a Retry-After uses the wait before the plain 429 text.
        return code switch
        {
            401 => TVC_020.GetValidationMessage(),
            400 when ParseErrorMessages(response.Body) is { Count: > 0 } messages =>
                string.Join("\n", messages),
            400 => TVC_014.GetValidationMessage("no reason given."),
            429 when response.RetryAfter is { } wait =>
                TVC_022.GetValidationMessage(AppAccountHelpers.FormatWait(wait)),
            429 => TVC_013.GetValidationMessage(),
            >= 200 and < 300 => TVC_015.GetValidationMessage(),
            _ => TVC_016.GetValidationMessage(code),
        };
    }

    /// <summary>
    /// kept and dropped are shown as given; the body size depends on their digit counts.
    /// </summary>
    private static string BuildLogs(string fence, int kept, int dropped, int maxLength, string content)
    {
        string note = dropped > 0
            ? $"_The oldest {dropped} lines were left out to fit the limit of {maxLength} characters._\n\n"
            : string.Empty;

        return "## Logs\n\n<details>\n"
             + $"<summary>Last {kept} lines of the message log</summary>\n\n"
             + note
             + $"{fence}text\n{content}{fence}\n\n"
             + "</details>\n";
    }

    /// <summary>
    /// Every section, even an empty one, ends in a blank line.
    /// </summary>
    private static void AppendSection(StringBuilder text, string heading, string? body) =>
        text.Append("## ").Append(heading).Append("\n\n")
            .Append(NormalizeNewlines(body?.Trim() ?? string.Empty)).Append("\n\n");

    /// <summary>Unix line feeds throughout.</summary>
    private static string NormalizeNewlines(string text) => text.Replace("\r\n", "\n").Replace('\r', '\n');

    /// <summary>A case-insensitive property lookup; the site's casing is not one to rely on.</summary>
    private static bool TryGetProperty(JsonElement element, string name, out JsonElement value)
    {
        // The first case-insensitive match wins when names repeat.
        foreach (JsonProperty property in element.EnumerateObject())
        {
            if (property.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        value = default;
        return false;
    }
}
