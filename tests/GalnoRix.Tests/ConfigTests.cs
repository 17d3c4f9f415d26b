/*
 * Renders ConfigPage against the copied simpleacc.cfg. Checks that it lists one grid row per
 * key=value line and enables Save Changes only after a row edit. After saving, the file may differ
 * in just the edited line. A hand-written file checks that a comment before the first section and
 * two sections with the same name survive a save. The last test drives ConfigHandler directly,
 * reading and rewriting AppDataDictionary.
 */
using Bunit;
using GalnoRix.Pages;
using Xunit;

namespace GalnoRix.Tests;

public class ConfigTests : PageContext
{
    [Fact]
    public void PageListsEntriesAndWritesAnEditedValueBack()
    {
        var original = File.ReadAllLines("simpleacc.cfg");
        var cut = Render<ConfigPage>();

        // Each row becomes "Section|Key|Value", taken from its first three cells.
        var rows = cut.FindAll("tr.rz-data-row").Select(r => string.Join("|", r.QuerySelectorAll("td").Take(3).Select(c => c.TextContent.Trim())));
        // 7160, not the 7150 in src, because WorkDir.Create rewrote the port in the copy.
        Assert.Contains("DEFAULT|SocketAcceptPort|7160", rows);
        Assert.Contains("SESSION|BeginString|FIXT.1.1", rows);
        // Every line with '=' gets a row, and section headers get none.
        Assert.Equal(original.Count(l => l.Contains('=')), rows.Count());

        var saveChanges = cut.FindAll("button").Single(b => b.TextContent.Contains("Save Changes"));
        Assert.True(saveChanges.HasAttribute("disabled"));

        EditHeartBtInt(cut);
        saveChanges = cut.FindAll("button").Single(b => b.TextContent.Contains("Save Changes"));
        Assert.False(saveChanges.HasAttribute("disabled"));
        saveChanges.Click();

        // Compares the whole file, so line order and every unedited line must come back unchanged.
        Assert.Equal(original.Select(l => l == "HeartBtInt=30" ? "HeartBtInt=45" : l), File.ReadAllLines("simpleacc.cfg"));
        Assert.Contains(Notifications.Messages, m => m.Summary == "Saved");
    }

    // Edit the HeartBtInt row to 45 and keep it with the row's save icon. Each render replaces
    // the row's elements, so it is looked up again every step.
    private static void EditHeartBtInt(IRenderedComponent<ConfigPage> cut)
    {
        AngleSharp.Dom.IElement HeartBtIntRow() => cut.FindAll("tr.rz-data-row").Single(r => r.TextContent.Contains("HeartBtInt"));
        // The row's first button opens the edit. The input takes the new value, and the second
        // button keeps it.
        HeartBtIntRow().QuerySelectorAll("button")[0].Click();
        HeartBtIntRow().QuerySelector("input")!.Change("45");
        HeartBtIntRow().QuerySelectorAll("button")[1].Click();
    }

    [Fact]
    public void SaveKeepsLinesBeforeTheFirstSectionAndSectionsOfOneName()
    {
        // The leading comment line and the two [SESSION] headers must survive the save. Merging
        // the repeated section would lose one SenderCompID.
        var original = new[] { "# acceptor settings", "[DEFAULT]", "HeartBtInt=30", "[SESSION]", "SenderCompID=TARGET", "[SESSION]", "SenderCompID=TARGET2" };
        File.WriteAllLines("simpleacc.cfg", original);
        var cut = Render<ConfigPage>();

        EditHeartBtInt(cut);
        cut.FindAll("button").Single(b => b.TextContent.Contains("Save Changes")).Click();
        Assert.Equal(original.Select(l => l == "HeartBtInt=30" ? "HeartBtInt=45" : l), File.ReadAllLines("simpleacc.cfg"));
    }

    [Fact]
    public void HandlerReadsAndRewritesOnlyTheAppDataDictionary()
    {
        var original = File.ReadAllLines("simpleacc.cfg");
        var handler = new ConfigHandler();
        // The copied config names FIXFSRA.xml.
        Assert.Equal("FIXFSRA.xml", handler.AppDataDictionary);

        handler.UpdateAppDataDictionary("FIXFSRA7.xml");
        Assert.Equal("FIXFSRA7.xml", handler.AppDataDictionary);
        // Only the AppDataDictionary line may change.
        Assert.Equal(original.Select(l => l == "AppDataDictionary=FIXFSRA.xml" ? "AppDataDictionary=FIXFSRA7.xml" : l), File.ReadAllLines("simpleacc.cfg"));
    }
}
