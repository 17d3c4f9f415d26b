/*
 * Shows an XML dictionary file in a Monaco code editor, lets the user edit it, and saves the
 * result as a new numbered file. The render tree builds a card with a Save button above the
 * editor. The editor's construction callback reads the file that configHandler points to. Its
 * content-change callback sets isModified, which enables the button. Saving reads the text back
 * out of the editor, writes it under the next free FIXFSRA number in the working directory, passes
 * that name to configHandler, and restarts the quickFixService acceptor, which stays stopped while
 * the save runs.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BlazorMonaco;
using BlazorMonaco.Editor;
using GalnoRix;
using GalnoRix.FIXCode;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Range = BlazorMonaco.Range;

#nullable enable
namespace GalnoRix.Pages
{
    [Route("/xml-editor")]
    public class XmlEditor : ComponentBase
    {
        private StandaloneCodeEditor editor = null!;
        /// <summary>
        /// Holds the text last read from disk or taken from the editor; it is set in
        /// EditorConstructionOptions, LoadFile and SaveFile.
        /// </summary>
        private string xmlContent = null!;

        /// <summary>
        /// Set by OnEditorContentChanged and cleared after a successful load or save; the Save
        /// button is disabled while it is false.
        /// </summary>
        private bool isModified = false;

        [Inject]
        private ConfigHandler configHandler { get; set; } = null!;

        [Inject] 
        private QuickFixService quickFixService { get; set; } = null!;
        
        [Inject] 
        private NotificationService NotificationService { get; set; } = null!;

        [Inject]
        // ReSharper disable once InconsistentNaming
        private TooltipService TooltipService { get; set; } = null!;

        [Inject]
        // ReSharper disable once InconsistentNaming
        private ContextMenuService ContextMenuService { get; set; } = null!;

        [Inject]
        // ReSharper disable once InconsistentNaming
        private DialogService DialogService { get; set; } = null!;

        [Inject]
        // ReSharper disable once InconsistentNaming
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        // ReSharper disable once InconsistentNaming
        private IJSRuntime JSRuntime { get; set; } = null!;

        /// <summary>
        /// Sequence numbers are fixed literals that the renderer uses to match frames between
        /// renders, so each call site keeps its own number; gaps such as 3, 13 and 25 are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "SYDALIA FIX Dictionary");
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenCard>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                // Header row: description and save button
                cardBuilder.OpenComponent<RadzenRow>(6);
                cardBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<RadzenColumn>(8);
                    rowBuilder.AddAttribute(9, "Size", (int?)10);
                    rowBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(columnBuilder =>
                    {
                        columnBuilder.OpenComponent<RadzenText>(11);
                        columnBuilder.AddAttribute(12, "Text", "Edit and save changes to the FIX dictionary XML file.");
                        columnBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();

                    rowBuilder.OpenComponent<RadzenColumn>(14);
                    rowBuilder.AddAttribute(15, "Size", (int?)2);
                    rowBuilder.AddAttribute(16, "Class", "text-right");
                    rowBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(columnBuilder =>
                    {
                        columnBuilder.OpenComponent<RadzenButton>(18);
                        columnBuilder.AddAttribute(19, "Icon", "save");
                        columnBuilder.AddAttribute(20, "Text", "Save");
                        // Read on every render; the click and content-change callbacks are created
                        // with this component as receiver, so the component re-renders after each
                        // one and the button's state follows isModified.
                        columnBuilder.AddAttribute(21, "Disabled", !isModified);
                        columnBuilder.AddAttribute(22, "ButtonStyle", ButtonStyle.Primary);
                        columnBuilder.AddAttribute(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SaveFile));
                        columnBuilder.AddAttribute(24, "Style", "float:right; margin-right: 10px; margin-bottom: 20px;");
                        columnBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();

                // Editor row
                cardBuilder.OpenComponent<RadzenRow>(26);
                cardBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<RadzenColumn>(28);
                    rowBuilder.AddAttribute(29, "Size", (int?)12);
                    rowBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(columnBuilder =>
                    {
                        columnBuilder.OpenComponent<StandaloneCodeEditor>(31);
                        columnBuilder.AddAttribute(32, "Id", "sample-code-editor-123");
                        // The editor calls this delegate when it builds its instance, which is the
                        // point where the dictionary file is first read.
                        columnBuilder.AddAttribute(33, "ConstructionOptions", new Func<StandaloneCodeEditor, StandaloneEditorConstructionOptions>(EditorConstructionOptions));
                        columnBuilder.AddAttribute(34, "OnDidInit", EventCallback.Factory.Create(this, EditorOnDidInit));
                        columnBuilder.AddAttribute(35, "OnDidChangeModelContent", EventCallback.Factory.Create<ModelContentChangedEvent>(this, OnEditorContentChanged));
                        // EditorOnDidInit and SaveFile call methods on this field, so they rely on
                        // the reference being captured here before they run.
                        columnBuilder.AddComponentReferenceCapture(36, value =>
                        {
                            editor = (StandaloneCodeEditor)value;
                        });
                        columnBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Reads the file synchronously on each call and seeds xmlContent with the same text that
        /// becomes the editor's initial Value.
        /// </summary>
        private StandaloneEditorConstructionOptions EditorConstructionOptions(StandaloneCodeEditor editor)
        {
            xmlContent = System.IO.File.ReadAllText(configHandler.AppDataDictionary);

            return new StandaloneEditorConstructionOptions
            {
                AutomaticLayout = true,
                Language = "xml",
                Value = xmlContent
            };
        }

        private bool isEditorLoaded = false;

        private string[] decorationIds = Array.Empty<string>();
        /// <summary>
        /// Runs after the editor instance exists, so the captured editor field can already be used.
        /// </summary>
        private async Task EditorOnDidInit()
        {
            // Add an initial command
            await editor.AddCommand((int)KeyMod.CtrlCmd | (int)KeyCode.KeyH, (_) =>
            {
                // KeyMod.CtrlCmd OR-ed with KeyCode.KeyH forms a single keybinding, Ctrl+H, or
                // Cmd+H on macOS; the handler only writes to the console.
                System.Console.WriteLine("Ctrl+H : Initial editor command is triggered.");
            });

            // Adding a decoration programmatically
            var decorations = new ModelDeltaDecoration[] {
                new()
            {
                Range = new(3,1,3,1),
                Options =  new()
                {
                    IsWholeLine = true,
                    ClassName = "decorationContentClass",
                    GlyphMarginClassName = "decorationGlyphMarginClass"
                }
            }};

            // Passing null as the old ids removes nothing; the returned ids are kept so that a
            // later call can replace or remove this decoration.
            decorationIds = await editor.DeltaDecorations(null, decorations);
        }

        /// <summary>
        /// Replaces the editor text with a fresh read of the configured file and clears isModified;
        /// a read or editor failure is only logged, and the earlier text and flags stay as they
        /// were.
        /// </summary>
        private async System.Threading.Tasks.Task LoadFile()
        {
            try
            {
                string content = await System.IO.File.ReadAllTextAsync(configHandler.AppDataDictionary);
                xmlContent = content;
                await editor.SetValue(xmlContent);
                isEditorLoaded = true;
                isModified = false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Error loading file: {ex.Message}");
            }
        }


        /// <summary>
        /// Returns the name after the highest numbered match in the working directory. With
        /// FIXFSRA.xml, FIXFSRA2.xml and FIXFSRA7.xml present, the maximum is 7 and the result is
        /// FIXFSRA8.xml; with no numbered match it is FIXFSRA1.xml.
        /// </summary>
        public static string GetNextFileName(string baseFileName)
        {
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
    
            // Create a regex to match file names: baseFileName + optional number + .xml
            var pattern = $"^({Regex.Escape(baseFileName)})(\\d+)?(\\.xml)$";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
    
            // Find all files in the directory that match the base file name pattern
            var matchingFiles = System.IO.Directory.GetFiles(currentDirectory, $"{baseFileName}*.xml");
    
            int maxNumber = 0;
    
            // The wildcard can match names such as FIXFSRA_old.xml; the anchored regex then
            // rejects anything that is not the base name, optional digits, and .xml.
            foreach (var file in matchingFiles)
            {
                var filename = System.IO.Path.GetFileName(file);
                Match match = regex.Match(filename);
        
                if (match.Success)
                {
                    // Check if a number is present in the name
                    if (int.TryParse(match.Groups[2].Value, out int number))
                    {
                        // An un-numbered base file leaves group 2 empty, so TryParse fails and the
                        // file is ignored; digit runs too large for int are skipped in the same
                        // way.
                        maxNumber = Math.Max(maxNumber, number);
                    }
                }
            }
    
            // The next number will be the max number + 1
            int nextNumber = maxNumber + 1;
    
            // The name has no directory part, so relative file calls such as the write in SaveFile
            // resolve it against the same working directory that was scanned.
            return $"{baseFileName}{nextNumber}.xml";
        }

        private async System.Threading.Tasks.Task SaveFile()
        {
            try
            {
                // The acceptor is stopped before anything is read or written; if any later step
                // throws, the catch block below starts it again.
                quickFixService.StopAcceptor();

                // Get the content from the editor
                string content = await editor.GetValue();
                xmlContent = content;

                // Write the content to a new numbered file
                string filename = GetNextFileName("FIXFSRA");
                
                // Every save creates a new file; the file the editor was loaded from is left
                // untouched.
                await System.IO.File.WriteAllTextAsync(filename, xmlContent);

                // The new file name is handed over before the acceptor is restarted, so the
                // restart comes after configHandler has received it.
                configHandler.UpdateAppDataDictionary(filename);

                // Cleared only after the write succeeds; if any earlier step throws, the flag
                // stays true and Save remains enabled for a retry.
                isModified = false;

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Saved",
                    Detail = "XML file saved successfully!"
                });

                quickFixService.ReinitializeAcceptor();
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Not Saved",
                    Detail = "XML file issue!"
                });

                System.Console.WriteLine($"Error saving file: {ex.Message}");

                // Start the acceptor again on the settings as they stand; when that start was the
                // step that failed, it fails again here and is only written to the console.
                try
                {
                    quickFixService.ReinitializeAcceptor();
                }
                catch (Exception restartEx)
                {
                    System.Console.WriteLine($"Error restarting acceptor: {restartEx.Message}");
                }
            }
        }

        // Called when the editor content changes
        private async System.Threading.Tasks.Task OnEditorContentChanged()
        {
            // Any edit, including a single keystroke, marks the document as modified; the
            // re-render that follows this callback enables the Save button.
            isModified = true;
        }
    }
}
