/*
 * Receives QuickFIX/n session callbacks and turns each application message, and each session-level
 * reject, into a QuickFixMessage record stored through QuickFixService. Logon clears the stored
 * list and marks the service connected; logout marks it disconnected. Message type names come from
 * its own FixDictionaryService instance.
 */
using QuickFix;
using QuickFix.Fields;
using System;
using System.Text;
using GalnoRix.FIXCode;

public class SimpleAcceptorApp : QuickFix.IApplication
{
    private readonly QuickFixService quickFixService;
    /// <summary>
    /// Built per app instance, so FIXFSRA.xml is read again whenever QuickFixService creates a new
    /// app; a missing file only makes every lookup return the "Unknown MsgType" text.
    /// </summary>
    private readonly FixDictionaryService fixDictionaryService = new FixDictionaryService();

    public SimpleAcceptorApp(QuickFixService quickFixService)
    {
        this.quickFixService = quickFixService;
    }

    public void FromApp(Message message, SessionID sessionID)
    {
        LogMessage(message, "IN", false);
    }

    public void ToApp(Message message, SessionID sessionID)
    {
        LogMessage(message, "OUT", false);
    }

    public void FromAdmin(Message message, SessionID sessionID)
    {
        // Only session-level rejects are recorded; heartbeats, logons and other admin messages are
        // passed over.
        if (message.Header.GetString(QuickFix.Fields.Tags.MsgType) == QuickFix.Fields.MsgType.REJECT)
        {
            HandleRejection(message);
        }
    }

    public void ToAdmin(Message message, SessionID sessionID)
    {
        if (message.Header.GetString(QuickFix.Fields.Tags.MsgType) == QuickFix.Fields.MsgType.REJECT)
        {
            HandleRejection(message);
        }
    }

    private void HandleRejection(Message message)
    {
        // Text is optional on a reject, so its absence is not treated as an error.
        string rejectionReason = message.IsSetField(QuickFix.Fields.Tags.Text) ? message.GetString(QuickFix.Fields.Tags.Text) : "Unknown reason";
        int sequenceNumber = message.Header.GetInt(QuickFix.Fields.Tags.MsgSeqNum);
        string readableContent = message.ToString().Replace("\u0001", "^A");

        // Rejects go into the main message list, labelled "Admin" so they sort before "App"
        // messages with the same sequence number.
        quickFixService.AddMessage(new QuickFixMessage
        {
            SequenceNumber = sequenceNumber,
            MessageSource = "Admin",
            MessageType = QuickFix.Fields.MsgType.REJECT,
            MessageTypeDesc = fixDictionaryService.GetMessageTypeName(QuickFix.Fields.MsgType.REJECT),
            SenderCompID = message.Header.GetString(QuickFix.Fields.Tags.SenderCompID),
            TargetCompID = message.Header.GetString(QuickFix.Fields.Tags.TargetCompID),
            Content = readableContent,
            RejectionReason = rejectionReason,
            IsRejected = true
        });
    }
    
    private void LogMessage(Message message, string direction, bool isRejected)
    {
        int sequenceNumber = message.Header.GetInt(QuickFix.Fields.Tags.MsgSeqNum);
        string msgType = message.Header.GetString(QuickFix.Fields.Tags.MsgType);
        string readableContent = message.ToString().Replace("\u0001", "^A");

        quickFixService.AddMessage(new QuickFixMessage
        {
            SequenceNumber = sequenceNumber,
            MessageSource = "App",
            MessageType = msgType,
            MessageTypeDesc = fixDictionaryService.GetMessageTypeName(msgType),
            SenderCompID = message.Header.GetString(QuickFix.Fields.Tags.SenderCompID),
            TargetCompID = message.Header.GetString(QuickFix.Fields.Tags.TargetCompID),
            Content = readableContent,
            IsRejected = isRejected
        });
        // direction only affects this console line; the stored record does not keep it.
        Console.WriteLine(direction + ": " + readableContent);
    }

    public void OnCreate(SessionID sessionID) { }
    public void OnLogon(SessionID sessionID)
    {
        // Clearing before the status change means each logon starts with an empty list.
        quickFixService.ClearMessages();
        quickFixService.ChangeConnectionStatus(true);
    }
    public void OnLogout(SessionID sessionID)
    {
        quickFixService.ChangeConnectionStatus(false);
    }
}
