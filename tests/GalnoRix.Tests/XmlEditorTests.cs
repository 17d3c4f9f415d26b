/*
 * Tests the XmlEditor page's save path, with Monaco's JS calls answered by bunit interop setups. A
 * successful save writes the edited text to the next free FIXFSRAn.xml, points AppDataDictionary
 * at it and restarts the acceptor. A failed save notifies "Not Saved", leaves the config and files
 * alone, and starts the acceptor again. GetNextFileName picks one above the highest existing
 * number.
 */
using BlazorMonaco.Editor;
using Bunit;
using GalnoRix.Pages;
using Xunit;

namespace GalnoRix.Tests;

public class XmlEditorTests : PageContext
{
    public XmlEditorTests()
    {
        // The page's init keeps the decoration IDs that Monaco returns.
        JSInterop.Setup<string[]>("blazorMonaco.editor.deltaDecorations", _ => true).SetResult(Array.Empty<string>());
    }

    // Raises the editor's content change, as Monaco does on an edit, then clicks Save.
    private void EditAndSave()
    {
        // Save starts disabled and is enabled only by a content change.
        var cut = Render<XmlEditor>();
        var save = cut.Find("button");
        Assert.True(save.HasAttribute("disabled"));
        var editor = cut.FindComponent<StandaloneCodeEditor>();
        // Runs on the renderer's dispatcher, where the component's callbacks have to run.
        cut.InvokeAsync(() => editor.Instance.OnDidChangeModelContent.InvokeAsync(null));
        cut.Find("button").Click();
    }

    [Fact]
    public void SaveWritesNextNumberedFilePointsSettingsAtItAndRestartsAcceptor()
    {
        // A small change that keeps the XML valid but different from FIXFSRA.xml.
        var edited = File.ReadAllText("FIXFSRA.xml").Replace("<header/>", "<header></header>");
        JSInterop.Setup<string>("blazorMonaco.editor.getValue", _ => true).SetResult(edited);
        // With FIXFSRA1.xml already present, the save has to pick FIXFSRA2.xml.
        File.WriteAllText("FIXFSRA1.xml", "");
        // The handler is attached after this stop, so the flag records only events raised during
        // the save.
        QuickFix.StopAcceptor();
        var restarted = false;
        QuickFix.OnConnectionStatusChanged += () => restarted = true;

        EditAndSave();

        // The save runs on after the click returns; restarting the acceptor is its last step.
        WorkDir.WaitFor(() => restarted);
        Assert.True(WorkDir.Listening(WorkDir.FixPort));
        // The new file holds exactly the editor text, and the config now names it.
        Assert.Equal(edited, File.ReadAllText("FIXFSRA2.xml"));
        Assert.Equal("FIXFSRA2.xml", new ConfigHandler().AppDataDictionary);
        Assert.Contains(Notifications.Messages, m => m.Summary == "Saved");
        Assert.DoesNotContain(Notifications.Messages, m => m.Summary == "Not Saved");
    }

    [Fact]
    public void FailedSaveNotifiesNotSavedAndKeepsSettings()
    {
        // getValue throws, so the save fails after it has started.
        JSInterop.Setup<string>("blazorMonaco.editor.getValue", _ => true).SetException(new InvalidOperationException("editor gone"));

        EditAndSave();

        WorkDir.WaitFor(() => Notifications.Messages.Any(m => m.Summary == "Not Saved"));
        Assert.Equal("FIXFSRA.xml", new ConfigHandler().AppDataDictionary);
        // No numbered file is written when the editor text cannot be read.
        Assert.False(File.Exists("FIXFSRA1.xml"));
        // The acceptor that the save stopped is started again.
        WorkDir.WaitFor(() => WorkDir.Listening(WorkDir.FixPort));
    }

    [Fact]
    public void NextFileNameIsOneAboveTheHighestNumber()
    {
        // The fresh directory has no numbered copy, so numbering starts at 1.
        Assert.Equal("FIXFSRA1.xml", XmlEditor.GetNextFileName("FIXFSRA"));

        // FIXFSRA_old.xml has no number and FIXFSRA9.txt is not .xml, so neither counts. The
        // highest is 4, giving 5.
        foreach (var name in new[] { "FIXFSRA1.xml", "FIXFSRA4.xml", "FIXFSRA_old.xml", "FIXFSRA9.txt" })
        {
            File.WriteAllText(name, "");
        }
        Assert.Equal("FIXFSRA5.xml", XmlEditor.GetNextFileName("FIXFSRA"));
    }
}
