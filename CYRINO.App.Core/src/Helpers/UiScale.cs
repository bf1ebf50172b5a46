namespace CYRINO.App.Helpers;

/// <summary>
/// Process-wide chart UI scale factor; changes are announced through Changed.
/// </summary>
public static class UiScale
{
    private static double _factor = 1.0;

    /// <summary>
    /// The active scale factor (1.0 = unscaled); a change raises Changed.
    /// </summary>
    public static double Factor
    {
        get => _factor;
        set
        {
            // Equals rather than == means that setting NaN again counts as no change and raises
            // nothing.
            if (_factor.Equals(value))
                return;
            _factor = value;
            // Handlers run synchronously on the thread that set the factor.
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Raised when the factor changes.
    /// </summary>
    public static event System.Action? Changed;
}
