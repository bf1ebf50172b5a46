namespace CYRINO.App.Helpers;

/// <summary>
/// A text field whose text comes from a builder: the apply delegate runs once per Set/Rebuild with
/// the freshly built text, and the text can be extended later through Append.
/// </summary>
public sealed class ZonedText(Action<string> apply)
{
    private Func<string>? _build;

    /// <summary>Applies the built text and remembers the builder for Rebuild.</summary>
    public void Set(Func<string> build)
    {
        _build = build;
        // The builder is stored before it runs, so if build throws, Rebuild will call the failing
        // builder again.
        apply(build());
    }

    /// <summary>Forgets the builder and applies null until Set is called again.</summary>
    public void Clear()
    {
        _build = null;
        // Apply receives null despite its non-nullable string type, so the delegate must handle
        // null.
        apply(null!);
    }

    public void SetFixed(string? text)
    {
        if (text is null)
        {
            Clear();
            return;
        }
        Set(() => text);
    }

    /// <summary>Appends the suffix to the last built text (just the suffix when nothing was built yet).</summary>
    public void Append(string suffix)
    {
        var previous = _build;
        // The previous builder is captured, so each Rebuild recomputes the base and all suffixes;
        // for example Set(() => "A") then Append("1") gives "A1". Appending with nothing built
        // gives just the suffix, because a null plus a string is the string.
        Set(() => previous?.Invoke() + suffix);
    }

    /// <summary>Re-applies the last builder (no-op when nothing was built yet).</summary>
    public void Rebuild()
    {
        if (_build is not null)
            apply(_build());
    }
}
