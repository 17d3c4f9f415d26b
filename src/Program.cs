using System.Net;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Http.Features;
using GalnoRix.FIXCode;
using GalnoRix;
using Radzen;
using Serilog;

internal class Program
{
    private static void Main(string[] args)
    {
        // starting point
        var builder = WebApplication.CreateBuilder(args);

        // Add services to the container.
        builder.Services.AddRazorPages();
        builder.Services.AddServerSideBlazor()
                        .AddHubOptions(o =>
                        {
                            // Raises the SignalR per-message receive limit to 10 MB (10 * 1024 *
                            // 1024 = 10,485,760 bytes).
                            o.MaximumReceiveMessageSize = 10 * 1024 * 1024; // Increase limit to 10 MB
                        });

        builder.Services.AddRadzenComponents();
        builder.Services.AddRadzenCookieThemeService(options =>
        {
            options.Name = "GalnoRixTheme"; // The name of the cookie
            options.Duration = TimeSpan.FromDays(365); // The duration of the cookie
        });

        // Register as a Singleton
        builder.Services.AddSingleton<QuickFixService>(); // Register QuickFixService
        // FixDictionaryService loads its XML file in its constructor, on first resolution.
        builder.Services.AddSingleton<FixDictionaryService>(); // File Service for iFIX Dictionary Parsing
        builder.Services.AddSingleton<ConfigHandler>(); // Handler for file load | file save

        // Configure Serilog
        builder.Host.UseSerilog((ctx, lc) => lc
            .WriteTo.Console(Serilog.Events.LogEventLevel.Verbose, "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .ReadFrom.Configuration(ctx.Configuration));

        // Configure the KestrelServerOptions
        builder.WebHost.ConfigureKestrel((context, serverOptions) =>
        {
            // Listen on port 5002 for HTTP
            serverOptions.Listen(IPAddress.Any, 5002);

            // Listen on port 5003 for HTTPS
            serverOptions.Listen(IPAddress.Any, 5003, listenOptions =>
            {
                // Kestrel loads this certificate file relative to the working directory at
                // startup; a missing or wrong file stops the HTTPS endpoint from starting.
                listenOptions.UseHttps("testCert.pfx", "CERT_PASSWORD_PLACEHOLDER");
            });
        });

        // Add health checks service
        builder.Services.AddHealthChecks(); // Adds basic health checks

        // Build the Service
        var app = builder.Build();

        // Resolving the singleton here runs its constructor, which starts the FIX acceptor before
        // the web host begins serving rather than on the first page request.
        app.Services.GetRequiredService<QuickFixService>();

        // Configure the HTTP request pipeline.
        if (!app.Environment.IsDevelopment())
        {
            app.UseExceptionHandler("/Error");
            app.UseHsts();
        }
        
        // Sends plain HTTP requests on 5002 on to the HTTPS endpoint.
        app.UseHttpsRedirection();
        app.UseStaticFiles();
        app.UseRouting();
        app.MapControllers();
        app.MapBlazorHub();
        // Serves the registered health checks.
        app.MapHealthChecks("/health");
        // Any unmatched route serves the Blazor host page, letting the client-side router show the
        // not-found view.
        app.MapFallbackToPage("/_Host");

        // Run the Service
        app.Run();
    }
    
}
