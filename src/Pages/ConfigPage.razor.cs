/*
 * Shows the key/value lines of an INI-style text file in an editable Radzen grid and writes the
 * edited values back to the same file. OnInitialized calls LoadConfig, which parses the file into
 * configData, one ConfigItem per key. The grid binds to that same list, so edits change the items
 * in place. Editing a value or saving a row sets isModified, which enables the Save button.
 * SaveConfig keeps the lines before the first section header, rebuilds everything after them from
 * configData, and then clears the flag.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen.Blazor;
using Radzen;
using GalnoRix.Data;

namespace GalnoRix.Pages
{
    // Define the route for the page.
    [Microsoft.AspNetCore.Components.Route("/config-page")]
    public class ConfigPage : ComponentBase
    {
        // The path to the configuration file.
        private string configFilePath = "simpleacc.cfg";
        // List of configs in config file
        private List<ConfigItem> configData = new List<ConfigItem>();
        // Flag to track if the grid has been modified.
        private bool isModified = false;
        

        // Dependency injection for various services.
        [Inject]
        private NotificationService NotificationService { get; set; }

        [Inject]
        private TooltipService TooltipService { get; set; }

        [Inject]
        private ContextMenuService ContextMenuService { get; set; }

        [Inject]
        private DialogService DialogService { get; set; }

        [Inject]
        private Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; }

        [Inject]
        private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        // Build the page layout: title, heading, save button and the editable grid.
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integer passed to each builder call is a fixed sequence number that Blazor uses
            // to diff renders, so each number must stay tied to its position in the code rather
            // than being generated at run time.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Config Page")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenComponent<RadzenRow>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(6);
                row.AddComponentParameter(7, "Size", (int?)12);
                row.AddAttribute(8, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(9);
                    column.AddComponentParameter(10, "Text", "Configuration Settings");
                    column.AddComponentParameter(11, "TextStyle", TextStyle.H3);
                    column.AddComponentParameter(12, "TagName", TagName.H1);
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\r\n\r\n");

            builder.OpenComponent<RadzenCard>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenButton>(16);
                card.AddComponentParameter(17, "Text", "Save Changes");
                card.AddComponentParameter(18, "Icon", "save");
                // Re-evaluated on each render: the button stays disabled until MarkAsModified
                // runs, and again after each save.
                card.AddComponentParameter(19, "Disabled", !isModified);
                card.AddComponentParameter(20, "Style", "margin-top: 15px;");
                card.AddComponentParameter(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SaveConfig));
                card.AddComponentParameter(22, "ButtonStyle", ButtonStyle.Primary);
                card.CloseComponent();
                card.AddMarkupContent(23, "\r\n    ");

                card.OpenComponent<RadzenDataGrid<ConfigItem>>(24);
                // Passes the live list rather than a copy, so values written by the edit template
                // land directly in configData.
                card.AddComponentParameter(25, "Data", (IEnumerable<ConfigItem>)configData);
                // Single edit mode allows only one row to be in edit mode at a time.
                card.AddComponentParameter(26, "EditMode", DataGridEditMode.Single);
                card.AddComponentParameter(27, "AllowFiltering", false);
                card.AddComponentParameter(28, "AllowSorting", false);
                card.AddComponentParameter(29, "AllowPaging", true);
                card.AddComponentParameter(30, "PageSize", 15);
                card.AddComponentParameter(31, "RowUpdate", EventCallback.Factory.Create<ConfigItem>(this, OnRowUpdate));
                card.AddAttribute(32, "Columns", (RenderFragment)(columns =>
                {
                    // Section column (read only).
                    columns.OpenComponent<RadzenDataGridColumn<ConfigItem>>(33);
                    columns.AddComponentParameter(34, "Property", "Section");
                    columns.AddComponentParameter(35, "Title", "Section");
                    columns.AddComponentParameter(36, "Width", "150px");
                    columns.AddAttribute(37, "Template", (RenderFragment<ConfigItem>)(data => cell =>
                    {
                        cell.OpenComponent<RadzenLabel>(38);
                        cell.AddComponentParameter(39, "Text", data.Section);
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                    columns.AddMarkupContent(40, "\r\n\r\n            ");

                    // Key column (read only).
                    columns.OpenComponent<RadzenDataGridColumn<ConfigItem>>(41);
                    columns.AddComponentParameter(42, "Property", "Key");
                    columns.AddComponentParameter(43, "Title", "Key");
                    columns.AddComponentParameter(44, "Width", "150px");
                    columns.AddAttribute(45, "Template", (RenderFragment<ConfigItem>)(data => cell =>
                    {
                        cell.OpenComponent<RadzenLabel>(46);
                        cell.AddComponentParameter(47, "Text", data.Key);
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                    columns.AddMarkupContent(48, "\r\n\r\n            ");

                    // Value column (editable).
                    columns.OpenComponent<RadzenDataGridColumn<ConfigItem>>(49);
                    columns.AddComponentParameter(50, "Property", "Value");
                    columns.AddComponentParameter(51, "Title", "Value");
                    columns.AddComponentParameter(52, "Width", "300px");
                    // Used only while the row is in edit mode; otherwise the Template below shows
                    // the value as a plain label.
                    columns.AddAttribute(53, "EditTemplate", (RenderFragment<ConfigItem>)(data => cell =>
                    {
                        cell.OpenComponent<RadzenTextBox>(54);
                        cell.AddComponentParameter(55, "Style", "width:100%");
                        // Change raises the modified flag as soon as the text box commits a new
                        // value, without waiting for the row's save button.
                        cell.AddComponentParameter(56, "Change", EventCallback.Factory.Create<string>(this, (string args) => MarkAsModified()));
                        cell.AddComponentParameter(57, "Value", data.Value);
                        // Writes straight into the ConfigItem, so the new value is already in
                        // configData even if the row is never saved through the grid.
                        cell.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => data.Value = value));
                        cell.AddComponentParameter(59, "ValueExpression", (Expression<Func<string>>)(() => data.Value));
                        cell.CloseComponent();
                    }));
                    columns.AddAttribute(60, "Template", (RenderFragment<ConfigItem>)(data => cell =>
                    {
                        cell.OpenComponent<RadzenLabel>(61);
                        cell.AddComponentParameter(62, "Text", data.Value);
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                    columns.AddMarkupContent(63, "\r\n\r\n            ");

                    // Edit and save buttons for each row.
                    columns.OpenComponent<RadzenDataGridColumn<ConfigItem>>(64);
                    columns.AddComponentParameter(65, "Width", "100px");
                    columns.AddAttribute(66, "Template", (RenderFragment<ConfigItem>)(data => cell =>
                    {
                        cell.OpenComponent<RadzenButton>(67);
                        cell.AddComponentParameter(68, "Icon", "edit");
                        // configGrid is set by the reference capture below during rendering, so
                        // these handlers can only run after the grid has rendered once.
                        cell.AddComponentParameter(69, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => configGrid.EditRow(data)));
                        cell.AddComponentParameter(70, "Style", "margin-right: 5px;");
                        cell.CloseComponent();
                        cell.AddMarkupContent(71, "\r\n                    ");
                        cell.OpenComponent<RadzenButton>(72);
                        cell.AddComponentParameter(73, "Icon", "save");
                        // UpdateRow takes the row out of edit mode and raises the grid's RowUpdate
                        // event, which reaches OnRowUpdate.
                        cell.AddComponentParameter(74, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => configGrid.UpdateRow(data)));
                        cell.AddComponentParameter(75, "ButtonStyle", ButtonStyle.Primary);
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                }));
                // Stores the rendered grid instance in configGrid so the per-row Edit and Save
                // buttons can call its methods.
                card.AddComponentReferenceCapture(76, value => configGrid = (RadzenDataGrid<ConfigItem>)value);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // Called when the page is initialized.
        protected override void OnInitialized()
        {
            // Runs synchronously before the first render, so the grid starts with the full file
            // contents.
            LoadConfig();
        }

        // Load the configuration from the file and populate the grid.
        private void LoadConfig()
        {
            var lines = File.ReadAllLines(configFilePath); // Read all lines from the config file.
            var currentSection = string.Empty; // Track the current section.
            // For example, "[db]", "[web]", "[db]" get numbers 1, 2 and 3, so the two "db" blocks
            // stay separate when saved.
            var sectionNumber = 0; // Count the section headers, so sections of the same name stay apart.

            foreach (var line in lines)
            {
                // Skip empty lines and comments.
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;

                // Check if the line defines a new section.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Trim removes every leading and trailing bracket, so "[[db]]" also yields
                    // "db". A header such as "[]" yields an empty section, so the keys under it
                    // are skipped while the number still advances.
                    currentSection = line.Trim('[', ']');
                    sectionNumber++;
                }
                else if (!string.IsNullOrEmpty(currentSection))
                {
                    // Split the key-value pair by the first equals sign.
                    var parts = line.Split(new[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        configData.Add(new ConfigItem
                        {
                            Section = currentSection,
                            SectionNumber = sectionNumber,
                            Key = parts[0].Trim(),
                            Value = parts[1].Trim()
                        });
                    }
                }
            }
        }

        // Called when a row is updated in the grid.
        private void OnRowUpdate(ConfigItem item)
        {
            // Reached through the grid's RowUpdate event after UpdateRow, so saving a row enables
            // the Save button even if the value was not changed.
            MarkAsModified(); // Mark the grid as modified.
        }

        // Save the modified configuration back to the file.
        private void SaveConfig()
        {
            // Keep the lines before the first section header, which the grid does not hold.
            var lines = File.ReadLines(configFilePath).TakeWhile(line => !(line.StartsWith("[") && line.EndsWith("]"))).ToList();
            // Section numbers start at 1 in LoadConfig, so the first item always differs from 0
            // and gets a header. A section with no keys has no items, so its header is not
            // written.
            var lastSectionNumber = 0; // Track the last written section.

            foreach (var item in configData)
            {
                // Write the section header at the first item of each section.
                if (item.SectionNumber != lastSectionNumber)
                {
                    lines.Add($"[{item.Section}]");
                    lastSectionNumber = item.SectionNumber;
                }

                // Write the key-value pair.
                lines.Add($"{item.Key}={RemoveLineBreaks(item.Value)}");
            }

            // Write all lines to the file.
            File.WriteAllLines(configFilePath, lines);

            // Reset the modified flag.
            isModified = false;

            // Show a success notification.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Success,
                Summary = "Saved",
                Detail = "Configuration saved successfully!"
            });
        }

        // Mark the grid as modified.
        private void MarkAsModified()
        {
            // Only raises the flag; the button picks up the new state on the render that follows
            // the event callback.
            isModified = true;
        }

        // A value occupies a single line of the config file.
        private static string RemoveLineBreaks(string value)
        {
            // Removing the line breaks keeps each value on one line, so the next load reads it
            // back as one entry: "a\r\nb" becomes "ab". A null value stays null, which the
            // interpolation in SaveConfig writes as "key=".
            return value?.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        // Reference to the grid component.
        RadzenDataGrid<ConfigItem> configGrid;
    }
}
