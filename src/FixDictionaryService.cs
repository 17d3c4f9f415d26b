using System;
using System.Xml.Linq;
using System.Collections.Generic;

/// <summary>
/// Maps FIX tag numbers and MsgType codes to names from a dictionary XML file; any name not loaded
/// falls back to an "Unknown" string rather than failing.
/// </summary>
public class FixDictionaryService
{
    // Dictionary to store the FIX tags and their descriptions
    private Dictionary<int, string> tagDictionary = new Dictionary<int, string>();
    private Dictionary<string, string> messageTypeDictionary = new Dictionary<string, string>();


    // Constructor to load the FIX dictionary XML file
    public FixDictionaryService()
    {
        // Relative path, so the file is looked up against the process working directory.
        LoadFixDictionary("FIXFSRA.xml");
    }

    // Method to load and parse the FIX dictionary XML
    public void LoadFixDictionary(string filePath)
    {
        // Any load or parse failure is swallowed, leaving whatever entries were added before the
        // error; an unreadable file therefore yields "Unknown" names everywhere.
        try
        {
            // Load the XML file using LINQ to XML
            XDocument xmlDoc = XDocument.Load(filePath);
            // Parse field elements for tags
            var fields = xmlDoc.Descendants("field");
            foreach (var field in fields)
            {
                // Check if the 'number' attribute exists before parsing
                if (field.Attribute("number") != null)
                {
                    // A non-numeric number attribute or a field without a name throws here and
                    // stops the rest of the load.
                    int tagNumber = int.Parse(field.Attribute("number").Value);
                    string tagName = field.Attribute("name").Value;
                    // Indexer assignment, so a repeated tag number keeps the last name seen.
                    tagDictionary[tagNumber] = tagName;
                }
            }

            // Parse message elements for msgTypes
            var messages = xmlDoc.Descendants("message");
            foreach (var message in messages)
            {
                // A message element without msgtype or name throws and ends loading at this point.
                string msgType = message.Attribute("msgtype").Value;
                string msgName = message.Attribute("name").Value;
                messageTypeDictionary[msgType] = msgName;
            }
        }
        catch (Exception)
        {
            // Ignore XML parsing or file loading errors
        }
    }

    // Method to retrieve the description of a tag by its tag number
    public string GetTagName(int tagNumber)
    {
        if (tagDictionary.ContainsKey(tagNumber))
        {
            return tagDictionary[tagNumber];
        }
        // For example, tag 9999 not in the file gives "Unknown Tag (9999)".
        return $"Unknown Tag ({tagNumber})";
    }

    public string GetMessageTypeName(string msgType)
    {
        if (messageTypeDictionary.ContainsKey(msgType))
        {
            return messageTypeDictionary[msgType];
        }
        return $"Unknown MsgType ({msgType})";
    }
}
