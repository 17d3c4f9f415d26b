/*
 * Plays the FIX counterparty for the tests. It is a QuickFIX/n SocketInitiator whose settings are
 * built in memory and point at WorkDir.FixPort. The constructor blocks until OnLogon sets
 * LoggedOn. After that, SendOrder and Logout use the live session, and Dispose stops the
 * initiator. The IApplication callbacks do nothing except track logon state.
 */
using QuickFix;
using QuickFix.Fields;
using QuickFix.Logger;
using QuickFix.Store;
using QuickFix.Transport;

namespace GalnoRix.Tests;

/// <summary>
/// The counterparty: QuickFIX/n's own SocketInitiator, FIXT.1.1 from SENDER to TARGET.
/// </summary>
public sealed class Initiator : IApplication, IDisposable
{
    private readonly SocketInitiator initiator;
    public SessionID SessionID { get; } = new SessionID("FIXT.1.1", "SENDER", "TARGET");
    public bool LoggedOn { get; private set; }

    public Initiator()
    {
        // The dictionary paths are relative, so they resolve against the working directory that
        // WorkDir.Create filled. ResetOnLogon=Y restarts sequence numbers at 1 on every logon.
        var settings = new SessionSettings(new StringReader($"""
            [DEFAULT]
            ConnectionType=initiator
            SocketConnectHost=localhost
            SocketConnectPort={WorkDir.FixPort}
            StartTime=00:00:00
            EndTime=00:00:00
            HeartBtInt=30
            ReconnectInterval=1
            ResetOnLogon=Y
            UseDataDictionary=Y
            TransportDataDictionary=FIXT11.xml
            AppDataDictionary=FIXFSRA.xml
            DefaultApplVerID=FIX.5.0SP2
            [SESSION]
            BeginString=FIXT.1.1
            SenderCompID=SENDER
            TargetCompID=TARGET
            """));
        // The memory store keeps sequence state off disk, and the null log factory writes no
        // session logs.
        initiator = new SocketInitiator(this, new MemoryStoreFactory(), settings, new NullLogFactory());
        initiator.Start();
        // Throws TimeoutException after 20 seconds if the acceptor never completes the logon.
        WorkDir.WaitFor(() => LoggedOn);
    }

    public void SendOrder(bool withSymbol)
    {
        var order = new Message();
        order.Header.SetField(new MsgType(MsgType.NEWORDERSINGLE));
        order.SetField(new ClOrdID("12345"));
        // Without Symbol (55) the order lacks a field the acceptor's dictionary requires. The
        // acceptor answers with a reject.
        if (withSymbol) order.SetField(new Symbol("AAPL"));
        order.SetField(new Side(Side.BUY));
        order.SetField(new TransactTime(DateTime.UtcNow));
        order.SetField(new OrderQty(100));
        order.SetField(new OrdType(OrdType.MARKET));
        // The session fills the header's sender, target and sequence number before sending.
        Session.SendToTarget(order, SessionID);
    }

    public void Logout()
    {
        // LoggedOn turns false only when OnLogout runs, so the wait covers the whole logout
        // exchange.
        Session.LookupSession(SessionID).Logout();
        WorkDir.WaitFor(() => !LoggedOn);
    }

    public void Dispose() => initiator.Stop(true);

    public void OnLogon(SessionID sessionID) => LoggedOn = true;
    public void OnLogout(SessionID sessionID) => LoggedOn = false;
    public void OnCreate(SessionID sessionID) { }
    public void ToAdmin(Message message, SessionID sessionID) { }
    public void FromAdmin(Message message, SessionID sessionID) { }
    public void ToApp(Message message, SessionID sessionID) { }
    public void FromApp(Message message, SessionID sessionID) { }
}
