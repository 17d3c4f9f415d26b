/*
 * Runs a QuickFIX/n acceptor configured from simpleacc.cfg and keeps an in-memory log of the FIX
 * messages it sees, for components that subscribe to its two events. The constructor starts the
 * acceptor at once; InitializeAcceptor stops any running acceptor and builds a new one, and
 * StopAcceptor also drops the application object so the next start creates a fresh one. The
 * SimpleAcceptorApp it creates calls back into AddMessage, ClearMessages and
 * ChangeConnectionStatus as sessions log on, log off and exchange messages.
 */
using QuickFix;
using QuickFix.Logger;
using QuickFix.Store;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using Microsoft.Extensions.Logging;
using GalnoRix.FIXCode;

public class QuickFixService
{
    private IAcceptor acceptor;
    private SimpleAcceptorApp app;
    private readonly ILogger<QuickFixService> _logger;
    /// <summary>
    /// Public and writable as well as exposed through IsConnected; it is false from each start
    /// until SimpleAcceptorApp reports a logon.
    /// </summary>
    public bool isConnected = false;

    /// <summary>
    /// Unordered stores; every read sorts them.
    /// </summary>
    private ConcurrentBag<QuickFixMessage> messages = new ConcurrentBag<QuickFixMessage>();
    private readonly ConcurrentBag<QuickFixMessage> rejectedMessages = new ConcurrentBag<QuickFixMessage>();

    // Event to notify components when the connection status changes
    public event Action OnConnectionStatusChanged;
    public event Action OnMessageReceived;

    // Configuration file path
    private readonly string configFilePath = "simpleacc.cfg";

    // QuickFIX Settings & Log Factory
    private SessionSettings settings;
    private ILogFactory logFactory;
    private IMessageStoreFactory storeFactory;

    /// <summary>
    /// Starts the acceptor during construction; any failure, such as a missing config file, is
    /// logged and leaves the service with no running acceptor.
    /// </summary>
    public QuickFixService(ILogger<QuickFixService> logger)
    {
        try
        {
            // Assign dependencies
            _logger = logger;

            // Initialize FIX Service
            InitializeAcceptor();
        }
        catch (Exception ex)
        {
            // _logger is assigned before InitializeAcceptor runs, so it is set here even when the
            // failure comes from reading the settings file.
            _logger.LogError(ex, "Acceptor not started from {ConfigFilePath}", configFilePath);
        }
    }

    public void ClearMessages()
    {
        // Raising OnMessageReceived after clearing lets subscribers redraw with the empty list.
        messages.Clear();
        OnMessageReceived?.Invoke();
    }

    public bool IsConnected => isConnected;

    public void ChangeConnectionStatus(bool status)
    {
        isConnected = status;
        OnConnectionStatusChanged?.Invoke();
    }

    public void InitializeAcceptor()
    {
        // Stopping the previous acceptor first frees the ports it listened on before the new one
        // binds them.
        if (acceptor != null)
        {
            acceptor.Stop();
        }
        
        // The app is kept across restarts, so its dictionary is not reloaded; only StopAcceptor
        // clears it.
        if(app == null)
        {
            app = new SimpleAcceptorApp(this);
        }

        // A missing or malformed settings file throws here, before any new acceptor has started.
        settings = new SessionSettings(configFilePath);
        logFactory = new ScreenLogFactory(settings);
        storeFactory = new FileStoreFactory(settings);
        
        acceptor = new ThreadedSocketAcceptor(app, storeFactory,
        settings, logFactory);
        acceptor.Start();
        _logger.LogInformation("Acceptor App initialized based on this Settings ");

        foreach (SessionID sessionID in settings.GetSessions())
        {
            var sessionSettingsDict = settings.Get(sessionID);
            int portAccepted = sessionSettingsDict.GetInt("SocketAcceptPort");
            _logger.LogInformation($"Acceptor port for session {sessionID}: {portAccepted}");
        }
        
        // A fresh acceptor has no logged-on session yet, so the status is reset and subscribers
        // are told.
        isConnected = false;

        OnConnectionStatusChanged?.Invoke();
    }

    public void ReinitializeAcceptor()
    {
        InitializeAcceptor();
    }

    public void StopAcceptor()
    {
        if (acceptor != null)
        {
            acceptor.Stop();
            settings = null;
            logFactory = null;
            storeFactory = null;
            acceptor = null;
            // Dropping app makes the next InitializeAcceptor build a new SimpleAcceptorApp. When
            // no acceptor is running, nothing changes and no event fires.
            app = null;

            isConnected = false;
            OnConnectionStatusChanged?.Invoke();
        }
    }

    public IEnumerable<QuickFixMessage> GetMessagesOrderedBySequence()
    {
        // The query is deferred, so the bag is read each time the result is enumerated. Equal
        // sequence numbers are ordered by source: of two messages numbered 5, the "Admin" one
        // comes before the "App" one.
        return messages
            .OrderBy(m => m.SequenceNumber)
            .ThenBy(a => a.MessageSource);  
    }

    public IEnumerable<QuickFixMessage> GetRejectedMessagesOrderedBySequence()
    {
        return rejectedMessages
            .OrderBy(m => m.SequenceNumber);
    }

    public void AddMessage(QuickFixMessage message)
    {
        messages.Add(message);
        OnMessageReceived?.Invoke();
    }

    public void AddRejectedMessage(QuickFixMessage message)
    {
        rejectedMessages.Add(message);
    }

    // Method to save messages to CSV
    public void SaveMessagesToCsv(string filePath)
    {
        // Sorted by sequence number only, so messages sharing a number have no fixed source order
        // here.
        var messages = this.messages.OrderBy(m => m.SequenceNumber);
        StringBuilder csvContent = new StringBuilder();
        csvContent.AppendLine("SequenceNumber, MessageType, Content");
        foreach (var message in messages)
        {
            // Content is FIX text with "^A" separators; it is quoted, since a field value may hold
            // a comma or a line break.
            csvContent.AppendLine($"{message.SequenceNumber},{message.MessageType},{CsvField(message.Content)}");
        }
        File.WriteAllText(filePath, csvContent.ToString());
    }

    // Method to save rejected messages to CSV
    public void SaveRejectedMessagesToCsv(string filePath)
    {
        var messages = this.GetRejectedMessagesOrderedBySequence();
        StringBuilder csvContent = new StringBuilder();
        csvContent.AppendLine("SequenceNumber, MessageType, Content, RejectionReason");
        foreach (var message in messages)
        {
            csvContent.AppendLine($"{message.SequenceNumber},{message.MessageType},{CsvField(message.Content)},{CsvField(message.RejectionReason)}");
        }
        File.WriteAllText(filePath, csvContent.ToString());
    }

    // Quotes a text field for CSV, doubling the quotes inside it.
    private static string CsvField(string value) => $"\"{value?.Replace("\"", "\"\"")}\"";
}
