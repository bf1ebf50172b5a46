using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Threading;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.XLogin;

/// <summary>
/// Signs in to X by showing x.com's own sign-in page in an embedded browser window and reading
/// the session cookies (<c>auth_token</c> and <c>ct0</c>) out of it once the user has signed in.
/// Both are HttpOnly, so JavaScript can't read document.cookie - the WebView's native
/// CookieManager has to do it.
/// </summary>
public static class XLoginDialog
{
    private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// How many consecutive reads may pass with auth_token present but ct0 still missing before
    /// we give up waiting for ct0 (at <see cref="CheckInterval"/> each, so ~5 seconds). X signs
    /// in over several redirect pages; ct0 isn't necessarily the first thing set.
    /// </summary>
    private const int Ct0Checks = 5;

    /// <summary>WebKitGTK's DMA-BUF renderer misdraws inside Avalonia's GL-composited native dialog surface, disabled application-wide.</summary>
    private const string WebKitDmabufVariable = "WEBKIT_DISABLE_DMABUF_RENDERER";

    /// <summary>
    /// Whether the login window can read the web view's cookies on this platform: Windows (WebView2),
    /// macOS (AppKit WKWebView) or Linux (WebKitGTK).
    /// </summary>
    public static bool IsSupported => OperatingSystem.IsWindows() || OperatingSystem.IsMacOS() || GtkCookieReader.IsSupported;

    /// <summary>
    /// Opens the X login window parented to <paramref name="owner"/> (via <see cref="NativeWebDialog"/>,
    /// so it gets a real native top-level window). Once both session cookies are present on an X
    /// domain it closes and returns them; closing the window without signing in or cancelling returns null.
    /// </summary>
    public static async Task<XSessionDto?> ShowAsync(TopLevel owner, ILogger logger, CancellationToken cancellationToken = default)
    {
        if (OperatingSystem.IsLinux() && Environment.GetEnvironmentVariable(WebKitDmabufVariable) is null)
        {
            // must land before the web view is created
            Environment.SetEnvironmentVariable(WebKitDmabufVariable, "1");
        }

        // Continuations run asynchronously so that TrySetResult from Closing, the cancellation
        // callback or a tick doesn't run the finally block (Close, Dispose) inline inside that
        // handler.
        var done = new TaskCompletionSource<XSessionDto?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var dialog = new NativeWebDialog
        {
            Title = "Log in to X — Limitless Workstation",
            CanUserResize = true,
            Source = new Uri("https://x.com/i/flow/login"),
        };

        dialog.EnvironmentRequested += (_, e) =>
        {
            if (e is WindowsWebView2EnvironmentRequestedEventArgs wv2)
            {
                // never reuse the user's real WebView2 profile
                wv2.IsInPrivateModeEnabled = true;
                // A fixed folder under the app data directory, so it doesn't share the user's
                // browser data.
                wv2.UserDataFolder = Path.Combine(AppPathHelpers.GetAppDataDirectory(), "webview2");
                return;
            }

            if (e is AppleWKWebViewEnvironmentRequestedEventArgs apple)
            {
                // non-persistent data store (in-memory): fresh profile, nothing written to disk
                apple.NonPersistentDataStore = true;
                return;
            }

            if (e is GtkWebViewEnvironmentRequestedEventArgs gtk)
            {
                // WebKitGTK requests an ephemeral (non-persistent) data manager
                gtk.EphemeralDataManager = true;
            }
        };

        // a dismissed login window is a cancelled login
        dialog.Closing += (_, _) => done.TrySetResult(null);

        // cancelling the caller ends the login without a session
        using var _ = cancellationToken.Register(() => done.TrySetResult(null));

        bool checking = false;
        bool sized = false;
        bool reading = false; // logging only: what's in the store while this dialog is open
        int withoutCt0 = 0; // consecutive reads with auth_token present and ct0 still missing

        var timer = new DispatcherTimer { Interval = CheckInterval };
        timer.Tick += async (_, _) =>
        {
            // DispatcherTimer keeps ticking while an async read is in flight; the checking flag
            // stops overlapping reads, and ticks after the result is set do nothing.
            if (checking || done.Task.IsCompleted)
            {
                return;
            }

            // Resize is retried each tick until it reports success, then never called again.
            sized = sized || dialog.Resize(520, 760); // the default window is landscape and cuts the sign-in form off at the bottom
            checking = true;
            try
            {
                var cookies = await ReadCookiesAsync(dialog);
                // Logged once per dialog, on the first read that finds any cookies; only names are
                // logged, never values.
                if (!reading && cookies.Count > 0)
                {
                    reading = true;
                    logger.LogInformation("X login window reads x.com's cookies ({Names})",
                        string.Join(", ", cookies.Select(x => x.Name).Distinct()));
                }

                var authToken = cookies.FirstOrDefault(x => x.Name == "auth_token").Value;
                if (string.IsNullOrEmpty(authToken))
                {
                    return; // not signed in yet
                }

                var ct0 = cookies.FirstOrDefault(x => x.Name == "ct0").Value;
                // ct0 may be absent for up to Ct0Checks reads in a row; on the fifth such read
                // (about 5 seconds at one per second) the session is returned anyway with an empty
                // ct0. The counter is never reset, so reads without auth_token don't count.
                if (string.IsNullOrEmpty(ct0) && ++withoutCt0 < Ct0Checks)
                {
                    return; // mid-login: auth_token before ct0
                }

                // TrySetResult keeps the first outcome, so a late tick, a close or a cancellation
                // after this has no effect.
                done.TrySetResult(new XSessionDto { AuthToken = authToken, Ct0 = ct0 ?? string.Empty });
            }
            catch (Exception ex)
            {
                logger.LogCaught(ex, LogLevel.Warning);
                // A failed read ends the login: the exception surfaces from ShowAsync after the
                // window is closed.
                done.TrySetException(ex);
            }
            finally
            {
                checking = false;
            }
        };

        // The timer starts only after Show, so the first read happens about one second after the
        // window opens.
        dialog.Show(owner);
        timer.Start();
        try
        {
            // The finally block runs for every outcome: success, close, cancellation or a read
            // error.
            return await done.Task;
        }
        finally
        {
            timer.Stop();
            dialog.Close();
            dialog.Dispose();
        }
    }

    private static async Task<IReadOnlyList<(string Name, string Value)>> ReadCookiesAsync(NativeWebDialog dialog)
    {
        // When a cookie manager is present its result is used even if empty, so the GTK path is
        // only tried without one.
        var manager = dialog.TryGetCookieManager(); // WebView2 (Windows); null on the other backends
        if (manager is not null)
        {
            // cookies of other sites in the store must not satisfy the login check, so filter by X domain
            return [.. (await manager.GetCookiesAsync())
                .Where(x => XHelpers.IsXCookieDomain(x.Domain))
                .Select(x => (x.Name, x.Value))];
        }

        if (dialog.TryGetWebViewPlatformHandle() is IGtkWebViewPlatformHandle gtk)
        {
            // Reads cookies for the x.com URL, so the result is scoped by the URL rather than by
            // the domain filter above.
            return await GtkCookieReader.ReadAsync(gtk.WebKitWebView, "https://x.com/");
        }

        // No readable cookie store: auth_token is never found and the login ends only by close or
        // cancellation.
        return [];
    }
}
