namespace GalnoRix
{
    /// <summary>
    /// Reads and rewrites the AppDataDictionary setting of the QuickFIX/n config file.
    /// </summary>
    public class ConfigHandler
    {
        // The same relative path QuickFixService loads its settings from.
        private readonly string configFilePath = "simpleacc.cfg";
        private const string Key = "AppDataDictionary";

        // Read from the file on each access, so it follows edits made elsewhere.
        public string AppDataDictionary
        {
            get
            {
                return File.ReadLines(configFilePath)
                    .Select(line => line.Split('=', 2))
                    .First(parts => parts.Length == 2 && parts[0].Trim() == Key)[1].Trim();
            }
        }

        // Points the key at fileName; every other line is written back as it was.
        public void UpdateAppDataDictionary(string fileName)
        {
            var lines = File.ReadAllLines(configFilePath)
                .Select(line => line.Split('=', 2)[0].Trim() == Key ? $"{Key}={fileName}" : line);
            File.WriteAllLines(configFilePath, lines.ToList());
        }
    }
}
