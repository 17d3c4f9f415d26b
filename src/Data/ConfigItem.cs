namespace GalnoRix.Data
{
    // One key=value line of the config file and the section it stands in.
    public class ConfigItem
    {
        public string Section { get; set; }
        // Which section header of the file, counted from 1, the item stands under.
        public int SectionNumber { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
