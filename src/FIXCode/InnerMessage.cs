namespace GalnoRix.FIXCode
{
    /// <summary>
    /// One tag of a message in the details grid: tag number, dictionary name and value.
    /// </summary>
    public class InnerMessage
    {
        public string Tag { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        public InnerMessage(string tag, string name, string value)
        {
            Tag = tag;
            Name = name;
            Value = value;
        }
    }
}
