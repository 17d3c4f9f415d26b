/*
 * Base for page tests. Each test gets a fresh working directory and a service container like the
 * program's. QuickFixService is one singleton shared by the rendered page and the test. Loose JS
 * interop answers any JS call without a setup with a default value. Dispose stops the acceptor
 * before the container goes away.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace GalnoRix.Tests;

/// <summary>
/// bunit context in a fresh working directory, with the services registered as Program.cs does.
/// </summary>
public abstract class PageContext : BunitContext
{
    protected PageContext()
    {
        // Comes first because the services read simpleacc.cfg and the dictionaries by relative
        // path from the working directory.
        WorkDir.Create();
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLogging();
        Services.AddRadzenComponents();
        Services.AddRadzenCookieThemeService();
        Services.AddSingleton<QuickFixService>();
        Services.AddSingleton<FixDictionaryService>();
        Services.AddSingleton<ConfigHandler>();
    }

    protected QuickFixService QuickFix => Services.GetRequiredService<QuickFixService>();
    protected NotificationService Notifications => Services.GetRequiredService<NotificationService>();

    protected override void Dispose(bool disposing)
    {
        // Stops the acceptor so the next test can bind port 7160 again.
        QuickFix.StopAcceptor();
        base.Dispose(disposing);
    }
}
