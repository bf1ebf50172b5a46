/*
 * Holds a text setting, optionally masked as a secret, whose Value starts empty and passes through
 * an optional normalize function after every change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace CYRINO.App.Widgets.Settings;

public partial class TextSettingViewModel : SettingItemViewModel
{
    private readonly Func<string, string>? _normalize;

    public TextSettingViewModel(string title, bool isSecret = false, string? placeholder = null,
        string? description = null, string? keywords = null, Func<string, string>? normalize = null) : base(title, description, keywords)
    {
        _normalize = normalize;
        IsSecret = isSecret;
        Placeholder = placeholder;
        Value = string.Empty;
    }

    public bool IsSecret { get; }
    public char PasswordChar => IsSecret ? '•' : '\0';
    public string? Placeholder { get; }

    [ObservableProperty]
    public partial string? Value { get; set; }

    partial void OnValueChanged(string? value)
    {
        var normalized = _normalize?.Invoke(value!);
        // Assigning the normalized text re-enters this handler with that text; the loop ends only
        // once normalize returns the current Value unchanged, so the function must give back its
        // own output as is.
        if (normalized != null && normalized != Value) Value = normalized;
    }
}
