/*
 * Loads FixDictionaryService from the copied FIXFSRA.xml. Checks the names it returns for tags and
 * message types and the "Unknown Tag (n)" and "Unknown MsgType (x)" fallbacks. It also covers what
 * lookups return when no dictionary file is present or a loaded file holds faulty field entries.
 */
using Xunit;

namespace GalnoRix.Tests;

public class FixDictionaryServiceTests
{
    [Fact]
    public void NamesComeFromFixfsraAndUnknownsFallBack()
    {
        WorkDir.Create();
        var dictionary = new FixDictionaryService();

        Assert.Equal("Symbol", dictionary.GetTagName(55));
        Assert.Equal("BeginString", dictionary.GetTagName(8));
        Assert.Equal("NewOrderSingle", dictionary.GetMessageTypeName("D"));
        Assert.Equal("MessageReject", dictionary.GetMessageTypeName("3"));
        Assert.Equal("Unknown Tag (9999)", dictionary.GetTagName(9999));
        Assert.Equal("Unknown MsgType (ZZ)", dictionary.GetMessageTypeName("ZZ"));
    }

    [Fact]
    public void MissingFileGivesUnknownsAndBrokenFileKeepsWhatLoadedBeforeTheFault()
    {
        // An empty directory, so construction finds no dictionary and every lookup falls back.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("galnorix").FullName);
        var dictionary = new FixDictionaryService();
        Assert.Equal("Unknown Tag (55)", dictionary.GetTagName(55));

        File.WriteAllText("broken.xml", """
            <fix><fields>
              <field number="1" name="Account"/>
              <field name="NoNumber"/>
              <field number="2"/>
              <field number="3" name="AdvSide"/>
            </fields></fix>
            """);
        // Account, read before the faulty entries, is kept. AdvSide, which comes after both faulty
        // entries, is never added.
        dictionary.LoadFixDictionary("broken.xml");
        Assert.Equal("Account", dictionary.GetTagName(1));
        Assert.Equal("Unknown Tag (3)", dictionary.GetTagName(3));
    }
}
