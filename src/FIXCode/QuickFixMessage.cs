namespace GalnoRix.FIXCode
{
    /// <summary>
    /// One logged FIX message as the validator page's grid shows it; the grid binds these
    /// properties by name.
    /// </summary>
    public class QuickFixMessage
    {
        public int SequenceNumber { get; set; }
        // "App" or "Admin"
        public string MessageSource { get; set; }
        public string MessageType { get; set; }
        public string MessageTypeDesc { get; set; }
        public string SenderCompID { get; set; }
        public string TargetCompID { get; set; }
        // FIX text with "^A" in place of SOH
        public string Content { get; set; }
        public string RejectionReason { get; set; }
        public bool IsRejected { get; set; }
    }
}
