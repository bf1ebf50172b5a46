/*
 * Defines the three results a confirmation popup can hand back to its caller.
 */
using Avalonia;
using Avalonia.Controls;

namespace CYRINO.App.Controls;

public enum ConfirmChoice { Cancel, Confirm, Alternative }
