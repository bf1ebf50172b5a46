/*
 * Keeps an in-memory log of the newest 5000 messages, writes each one to the application logger
 * and notifies listeners. The list is guarded by one lock; logging and the event run after the
 * lock is released.
 */
namespace CYRINO.Domain.Managers;

using System.Collections.Generic;
using Contracts.Dtos.Messages;
using Contracts.Enums;
using Contracts.Helpers;
using Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

public class MessageLogManager : IMessageLogManager
{
    private readonly ILogger<MessageLogManager> _logger;
    private readonly Lock _lock = new();
    private readonly LinkedList<MessageDto> _messages = new();

    public MessageLogManager(ILogger<MessageLogManager> logger)
    {
        _logger = logger;
    }

    public event Action<MessageDto>? MessageAdded;

    /// <summary>
    /// Returns a copy, so callers can enumerate it while other threads keep adding.
    /// </summary>
    public IReadOnlyList<MessageDto> GetAll()
    {
        using (_lock.EnterScope())
            return _messages.ToList();
    }

    public void Add(MessageSeverity severity, string source, string text, Exception? exception = null)
    {
        MessageDto item = new()
        {
            Time = DateTimeOffset.Now,
            Severity = severity,
            Source = source,
            Text = text,
        };

        using (_lock.EnterScope())
        {
            _messages.AddLast(item);

            // Trims from the oldest end, so once full each new message pushes out exactly one old
            // one.
            while (_messages.Count > 5000)
                _messages.RemoveFirst();
        }

        // Only the logger sees the masked text and the exception; the stored message keeps the
        // full text and no exception.
        _logger.Log(
            severity.ToLogLevel(),
            exception,
            "[{Source}] {Text}",
            source,
            LogRedactionHelpers.IsAmountSource(source) ? LogRedactionHelpers.MaskAmounts(text) : text);

        MessageAdded?.Invoke(item);
    }

    public void Clear()
    {
        using (_lock.EnterScope())
            _messages.Clear();
    }
}
