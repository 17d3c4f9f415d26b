/*
 * Shows the FIX messages held by the quick-fix service in a paged grid, with the connection state
 * above it and a detail pane beside it that breaks the selected message into tag, name and value
 * rows. OnInitialized copies the service's messages in sequence order and subscribes to its
 * message and connection events, and Dispose unsubscribes both. The event handlers pass their work
 * through InvokeAsync so that the list is reloaded and re-rendered on the component's dispatcher.
 * Selecting a row stores the message, and each render then re-parses that message's content
 * through messageDetail, getting tag and message-type names from the dictionary service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalnoRix.FIXCode;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace GalnoRix.Pages
{
    /// <summary>
    /// Makes the component a routable page at /fix-acceptor. Its markup is built in code by
    /// BuildRenderTree rather than from a template.
    /// </summary>
    [Route("/fix-acceptor")]
    public class FixAcceptor : ComponentBase, IDisposable
    {
        /// <summary>
        /// Turns message-type codes and numeric tags into readable names for the detail pane,
        /// through GetFullMessageType and GetFullTagName.
        /// </summary>
        [Inject]
        private FixDictionaryService fixDictionaryService { get; set; }
        /// <summary>
        /// Supplies the message list, the IsConnected flag, both change events and the CSV export.
        /// The page subscribes to this service in OnInitialized and unsubscribes in Dispose.
        /// </summary>
        [Inject]
        private QuickFixService quickFixService { get; set; }
        [Inject]
        private NotificationService NotificationService { get; set; }
        [Inject]
        private TooltipService TooltipService { get; set; }
        [Inject]
        private ContextMenuService ContextMenuService { get; set; }
        [Inject]
        private DialogService DialogService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// A list copied from the service, ordered by sequence number. It is replaced as a whole on
        /// every message event rather than changed in place, and the grid receives the new list on
        /// the next render. OnInitialized fills it before the first render, so the grid never
        /// starts with null.
        /// </summary>
        private List<QuickFixMessage> messages;
        /// <summary>
        /// Holds the row last chosen in the grid, and only OnRowSelected sets it. Null makes the
        /// detail pane show its prompt. After a refresh it still refers to the object from the
        /// earlier list, so the pane keeps showing that message.
        /// </summary>
        private QuickFixMessage selectedMessage;

        /// <summary>
        /// Computed on every read, with no cache. Each render that shows the detail grid parses the
        /// selected message's content again. With no selection it yields an empty list.
        /// </summary>
        private List<InnerMessage> messageDetail
        {
            get
            {
                if (selectedMessage != null)
                {
                    return ParseMessageToTags(selectedMessage.Content);
                }
                return new List<InnerMessage>();
            }
        }

        /// <summary>
        /// Every frame gets a constant sequence number that rises through the method, and the
        /// nested lambdas carry the same numbering on. Blazor's diffing matches frames by these
        /// numbers, so any new element needs its own unused constant. Numbers that are reused or
        /// computed at run time can make the diff match the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Sets the browser tab title through PageTitle. The heading below repeats the same
            // text as static markup.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "FIX Message Validator")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");
            builder.AddMarkupContent(4, "<h3>FIX Message Validator</h3>\n\n");

            // Connection card. The whole status line is a single full-width column.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "no-gap-row");
            builder.OpenComponent<RadzenCard>(7);
            builder.AddComponentParameter(8, "class", "no-gap-row");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenRow>(10);
                card.AddComponentParameter(11, "class", "no-gap-row");
                card.AddAttribute(12, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(13);
                    row.AddComponentParameter(14, "Size", (int?)12);
                    row.AddAttribute(15, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenElement(16, "p");
                        column.AddMarkupContent(17, "\n                Connection Status:\n");
                        // IsConnected is read only while rendering. The label changes only when a
                        // render runs, which OnConnectionStatusChanged requests.
                        if (quickFixService.IsConnected)
                        {
                            column.AddMarkupContent(18, "<span style=\"color: green;\">Connected</span>");
                        }
                        else
                        {
                            column.AddMarkupContent(19, "<span style=\"color: red;\">Disconnected</span>");
                        }
                        column.CloseElement();
                    }));
                    row.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n\n");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "no-gap-row");
            builder.OpenComponent<RadzenRow>(23);
            builder.AddComponentParameter(24, "class", "no-gap-row");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(26);
                row.AddComponentParameter(27, "Size", (int?)8);
                row.AddAttribute(28, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(29);
                    column.AddAttribute(30, "ChildContent", (RenderFragment)(card =>
                    {
                        card.AddMarkupContent(31, "<h4>Messages</h4>\n");
                        // Main message grid. Its Data is the messages list, shown 15 rows per
                        // page, with sorting and filtering turned off on the grid and on every
                        // column.
                        card.OpenComponent<RadzenDataGrid<QuickFixMessage>>(32);
                        card.AddComponentParameter(33, "Data", (IEnumerable<QuickFixMessage>)messages);
                        card.AddComponentParameter(34, "AllowPaging", true);
                        card.AddComponentParameter(35, "AllowColumnResize", true);
                        card.AddComponentParameter(36, "AllowSorting", false);
                        card.AddComponentParameter(37, "PageSize", 15);
                        // The callback is created with this component as its receiver. Blazor
                        // therefore re-renders the page after OnRowSelected runs, and that is what
                        // makes the detail pane appear without an explicit StateHasChanged.
                        card.AddComponentParameter(38, "RowSelect", EventCallback.Factory.Create<QuickFixMessage>(this, OnRowSelected));
                        card.AddComponentParameter(39, "AllowPickAllColumns", false);
                        card.AddComponentParameter(40, "ShowColumnTitleAsTooltip", false);
                        card.AddComponentParameter(41, "ShowExpandColumn", false);
                        card.AddComponentParameter(42, "ShowCellDataAsTooltip", false);
                        card.AddComponentParameter(43, "ShowEmptyMessage", false);
                        card.AddComponentParameter(44, "EditMode", DataGridEditMode.Single);
                        card.AddComponentParameter(45, "FilterMode", FilterMode.Simple);
                        card.AddAttribute(46, "Columns", (RenderFragment)(columns =>
                        {
                            // Sequence-number column, held narrow by a Width and MinWidth of "5"
                            // and not resizable.
                            columns.OpenComponent<RadzenDataGridColumn<QuickFixMessage>>(47);
                            columns.AddComponentParameter(48, "Property", "SequenceNumber");
                            columns.AddComponentParameter(49, "Title", "Seq");
                            columns.AddComponentParameter(50, "Pickable", false);
                            columns.AddComponentParameter(51, "Resizable", false);
                            columns.AddComponentParameter(52, "Filterable", false);
                            columns.AddComponentParameter(53, "Groupable", false);
                            columns.AddComponentParameter(54, "Sortable", false);
                            columns.AddComponentParameter(55, "AllowCheckBoxListVirtualization", false);
                            columns.AddComponentParameter(56, "Reorderable", false);
                            columns.AddComponentParameter(57, "Width", "5");
                            columns.AddComponentParameter(58, "MinWidth", "5");
                            columns.CloseComponent();
                            columns.AddMarkupContent(59, "\n");

                            columns.OpenComponent<RadzenDataGridColumn<QuickFixMessage>>(60);
                            columns.AddComponentParameter(61, "Property", "MessageSource");
                            columns.AddComponentParameter(62, "Title", "Source");
                            columns.AddComponentParameter(63, "Pickable", false);
                            columns.AddComponentParameter(64, "Reorderable", false);
                            columns.AddComponentParameter(65, "Filterable", false);
                            columns.AddComponentParameter(66, "Groupable", false);
                            columns.AddComponentParameter(67, "Sortable", false);
                            columns.AddComponentParameter(68, "AllowCheckBoxListVirtualization", false);
                            columns.CloseComponent();
                            columns.AddMarkupContent(69, "\n");

                            columns.OpenComponent<RadzenDataGridColumn<QuickFixMessage>>(70);
                            columns.AddComponentParameter(71, "Property", "SenderCompID");
                            columns.AddComponentParameter(72, "Title", "SenderCompID");
                            columns.AddComponentParameter(73, "Pickable", false);
                            columns.AddComponentParameter(74, "Reorderable", false);
                            columns.AddComponentParameter(75, "Resizable", false);
                            columns.AddComponentParameter(76, "Filterable", false);
                            columns.AddComponentParameter(77, "Groupable", false);
                            columns.AddComponentParameter(78, "Sortable", false);
                            columns.AddComponentParameter(79, "AllowCheckBoxListVirtualization", false);
                            columns.CloseComponent();
                            columns.AddMarkupContent(80, "\n");

                            columns.OpenComponent<RadzenDataGridColumn<QuickFixMessage>>(81);
                            columns.AddComponentParameter(82, "Property", "TargetCompID");
                            columns.AddComponentParameter(83, "Title", "TargetCompID");
                            columns.AddComponentParameter(84, "Pickable", false);
                            columns.AddComponentParameter(85, "Resizable", false);
                            columns.AddComponentParameter(86, "Filterable", false);
                            columns.AddComponentParameter(87, "Groupable", false);
                            columns.AddComponentParameter(88, "Sortable", false);
                            columns.AddComponentParameter(89, "AllowCheckBoxListVirtualization", false);
                            columns.CloseComponent();
                            columns.AddMarkupContent(90, "\n");

                            // Type column. The template overrides the default cell text to add
                            // colour.
                            columns.OpenComponent<RadzenDataGridColumn<QuickFixMessage>>(91);
                            columns.AddComponentParameter(92, "Property", "MessageTypeDesc");
                            columns.AddComponentParameter(93, "Title", "Msg Type");
                            columns.AddComponentParameter(94, "Pickable", false);
                            columns.AddComponentParameter(95, "Reorderable", false);
                            columns.AddComponentParameter(96, "Resizable", false);
                            columns.AddComponentParameter(97, "Filterable", false);
                            columns.AddComponentParameter(98, "Groupable", false);
                            columns.AddComponentParameter(99, "Sortable", false);
                            columns.AddComponentParameter(100, "AllowCheckBoxListVirtualization", false);
                            columns.AddAttribute(101, "Template", (RenderFragment<QuickFixMessage>)(data => cell =>
                            {
                                cell.OpenElement(102, "span");
                                // Only the exact string "MessageReject" is coloured red. Any other
                                // description, including null, is green.
                                cell.AddAttribute(103, "style", "color: " + (data.MessageTypeDesc == "MessageReject" ? "red" : "green"));
                                cell.AddContent(104, data.MessageTypeDesc);
                                cell.CloseElement();
                            }));
                            columns.CloseComponent();
                            columns.AddMarkupContent(105, "\n");

                            columns.OpenComponent<RadzenDataGridColumn<QuickFixMessage>>(106);
                            columns.AddComponentParameter(107, "Property", "Content");
                            columns.AddComponentParameter(108, "Title", "Content");
                            columns.AddComponentParameter(109, "Pickable", false);
                            columns.AddComponentParameter(110, "Reorderable", false);
                            columns.AddComponentParameter(111, "Resizable", false);
                            columns.AddComponentParameter(112, "Filterable", false);
                            columns.AddComponentParameter(113, "Groupable", false);
                            columns.AddComponentParameter(114, "Sortable", false);
                            columns.AddComponentParameter(115, "AllowCheckBoxListVirtualization", false);
                            // Raw content column. The wrap-text div lets long messages wrap rather
                            // than widen the grid.
                            columns.AddAttribute(116, "Template", (RenderFragment<QuickFixMessage>)(message => cell =>
                            {
                                cell.OpenElement(117, "div");
                                cell.AddAttribute(118, "class", "wrap-text");
                                cell.AddContent(119, message.Content);
                                cell.CloseElement();
                            }));
                            columns.CloseComponent();
                            columns.AddMarkupContent(120, "\n");

                            // Untitled, right-aligned action column with one copy button per row.
                            columns.OpenComponent<RadzenDataGridColumn<QuickFixMessage>>(121);
                            columns.AddComponentParameter(122, "TextAlign", TextAlign.Right);
                            columns.AddComponentParameter(123, "Title", "");
                            columns.AddComponentParameter(124, "Filterable", false);
                            columns.AddComponentParameter(125, "Groupable", false);
                            columns.AddComponentParameter(126, "Sortable", false);
                            columns.AddComponentParameter(127, "AllowCheckBoxListVirtualization", false);
                            columns.AddComponentParameter(128, "Reorderable", false);
                            columns.AddAttribute(129, "Template", (RenderFragment<QuickFixMessage>)(message => cell =>
                            {
                                cell.OpenComponent<RadzenButton>(130);
                                cell.AddComponentParameter(131, "Icon", "content_copy");
                                cell.AddComponentParameter(132, "Style", "padding: 2px 5px;");
                                // The lambda captures this row's message, so each button copies
                                // its own row and not the selected one. Because the callback also
                                // targets this component, a click triggers a re-render as well.
                                cell.AddComponentParameter(133, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Copy(message)));
                                cell.AddComponentParameter(134, "ButtonStyle", ButtonStyle.Primary);
                                cell.CloseComponent();
                            }));
                            columns.CloseComponent();
                        }));
                        card.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(135, "\n\n");

                row.OpenComponent<RadzenColumn>(136);
                row.AddComponentParameter(137, "Size", (int?)4);
                row.AddAttribute(138, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(139);
                    column.AddAttribute(140, "ChildContent", (RenderFragment)(card =>
                    {
                        card.AddMarkupContent(141, "<h4>Message Details</h4>");
                        // The detail block is built only while a message is selected. The else
                        // branch shows a prompt instead.
                        if (selectedMessage != null)
                        {
                            card.OpenElement(142, "div");
                            card.OpenElement(143, "p");
                            card.AddMarkupContent(144, "<strong>Sequence Number:</strong> ");
                            card.AddContent(145, selectedMessage.SequenceNumber);
                            card.CloseElement();
                            card.AddMarkupContent(146, "\n");
                            card.OpenElement(147, "p");
                            card.AddMarkupContent(148, "<strong>Message Type:</strong> ");
                            // Looks up the readable name for the message's type code in the
                            // dictionary service on each render.
                            card.AddContent(149, GetFullMessageType(selectedMessage));
                            card.CloseElement();
                            card.AddMarkupContent(150, "\n");
                            card.AddMarkupContent(151, "<h5>Message Content</h5>\n");
                            card.OpenComponent<RadzenDataGrid<InnerMessage>>(152);
                            // Reading messageDetail here runs ParseMessageToTags. That happens
                            // once per render of this pane.
                            card.AddComponentParameter(153, "Data", (IEnumerable<InnerMessage>)messageDetail);
                            // The detail grid allows sorting by column header, unlike the main
                            // grid. Its rows are rebuilt on each render, so a new list is passed
                            // in each time.
                            card.AddComponentParameter(154, "AllowSorting", true);
                            card.AddAttribute(155, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDataGridColumn<InnerMessage>>(156);
                                columns.AddComponentParameter(157, "Property", "Tag");
                                columns.AddComponentParameter(158, "Title", "Tag");
                                columns.AddComponentParameter(159, "Width", "50px");
                                columns.CloseComponent();
                                columns.AddMarkupContent(160, "\n");
                                columns.OpenComponent<RadzenDataGridColumn<InnerMessage>>(161);
                                columns.AddComponentParameter(162, "Property", "Name");
                                columns.AddComponentParameter(163, "Title", "Name");
                                columns.AddComponentParameter(164, "Width", "120px");
                                columns.CloseComponent();
                                columns.AddMarkupContent(165, "\n");
                                columns.OpenComponent<RadzenDataGridColumn<InnerMessage>>(166);
                                columns.AddComponentParameter(167, "Property", "Value");
                                columns.AddComponentParameter(168, "Title", "Value");
                                columns.AddComponentParameter(169, "Width", "120px");
                                columns.CloseComponent();
                            }));
                            card.CloseComponent();
                            // The rejection line is added below the tag grid only for messages
                            // flagged as rejected, and it shows the service's reason text in red.
                            if (selectedMessage.IsRejected)
                            {
                                card.OpenElement(170, "p");
                                card.AddAttribute(171, "style", "color: red;");
                                card.AddMarkupContent(172, "<strong>Rejection Reason:</strong> ");
                                card.AddContent(173, selectedMessage.RejectionReason);
                                card.CloseElement();
                            }
                            card.CloseElement();
                        }
                        else
                        {
                            card.AddMarkupContent(174, "<p>Select a message to see details</p>");
                        }
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(175, "\n\n");

            // Export button. The click goes straight to SaveMessagesToCsv and gives no feedback on
            // the page.
            builder.OpenComponent<RadzenButton>(176);
            builder.AddComponentParameter(177, "Text", "Save Messages to CSV");
            builder.AddComponentParameter(178, "Icon", "save");
            builder.AddComponentParameter(179, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SaveMessagesToCsv));
            builder.AddComponentParameter(180, "Style", "margin-top: 15px;");
            builder.AddComponentParameter(181, "ButtonStyle", ButtonStyle.Success);
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once before the first render. It loads the current messages first, then subscribes,
        /// so later arrivals trigger a full reload. ToList makes a separate list, so the grid does
        /// not enumerate the service's own collection.
        /// </summary>
        protected override void OnInitialized()
        {
            messages = quickFixService.GetMessagesOrderedBySequence().ToList();
            quickFixService.OnMessageReceived += OnMessageReceived;
            quickFixService.OnConnectionStatusChanged += OnConnectionStatusChanged;
        }

        // Blazor disposes the page when the user leaves it; the service outlives it, so the page
        // lets go of the service's events.
        public void Dispose()
        {
            quickFixService.OnMessageReceived -= OnMessageReceived;
            quickFixService.OnConnectionStatusChanged -= OnConnectionStatusChanged;
        }

        /// <summary>
        /// The event may be raised outside the component's dispatcher. InvokeAsync moves both the
        /// reload and StateHasChanged onto it, because calling StateHasChanged from another thread
        /// throws. The list is re-read in full rather than having the one new message appended. The
        /// returned task is not awaited, so the handler returns at once.
        /// </summary>
        private void OnMessageReceived()
        {
            InvokeAsync(() =>
            {
                messages = quickFixService.GetMessagesOrderedBySequence().ToList();
                StateHasChanged();
            });
        }

        /// <summary>
        /// No state is stored here. The next render reads IsConnected from the service directly, so
        /// only a re-render is requested, through the dispatcher for the same reason as above.
        /// </summary>
        private void OnConnectionStatusChanged()
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only stores the choice. The re-render comes from the EventCallback created in
        /// BuildRenderTree.
        /// </summary>
        private void OnRowSelected(QuickFixMessage message)
        {
            selectedMessage = message;
        }

        /// <summary>
        /// Copies a row's raw content with TextCopy's static ClipboardService. A null message does
        /// nothing. Any exception is written to the console and swallowed, so a failed copy leaves
        /// the page working but shows the user no message.
        /// </summary>
        private void Copy(QuickFixMessage message)
        {
            try
            {
                if (message != null)
                {
                    TextCopy.ClipboardService.SetText(message.Content);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the message's type code through the dictionary service. The pane shows whatever
        /// name that lookup returns.
        /// </summary>
        private string GetFullMessageType(QuickFixMessage message)
        {
            return fixDictionaryService.GetMessageTypeName(message.MessageType);
        }

        private string GetFullTagName(string tagType)
        {
            // int.Parse throws for a non-numeric tag or one beyond int range, so ParseMessageToTags
            // passes only tags that parse.
            return fixDictionaryService.GetTagName(int.Parse(tagType));
        }

        /// <summary>
        /// Splits content on the two-character text "^A" (a caret followed by A), not on a control
        /// character. For "49=AB^A56=CD^A" the segments are "49=AB", "56=CD" and an empty string,
        /// which gives two rows. Content delimited in any other way stays one segment, and if it
        /// holds more than one '=' it gives no rows. Rows keep the order in which tags appear, and
        /// repeated tags each get their own row.
        /// </summary>
        private List<InnerMessage> ParseMessageToTags(string messageContent)
        {
            var tags = new List<InnerMessage>();
            var tagValuePairs = messageContent.Split("^A");
            foreach (var pair in tagValuePairs)
            {
                var keyValue = pair.Split('=');
                // Only segments with exactly one '=' and a numeric tag become rows. Empty segments
                // are skipped, and so are values that themselves contain '=', and pieces such as
                // "x=1" cut from a value that holds "^A". For "35=D" the row is Tag "35", its
                // dictionary name and Value "D".
                if (keyValue.Length == 2 && int.TryParse(keyValue[0], out _))
                {
                    tags.Add(new InnerMessage(keyValue[0], GetFullTagName(keyValue[0]), keyValue[1]));
                }
            }
            return tags;
        }

        /// <summary>
        /// Hands the export to the service with the fixed name "messages.csv". Where the file
        /// lands, and whether an earlier file is overwritten, depends on the service.
        /// </summary>
        private void SaveMessagesToCsv()
        {
            quickFixService.SaveMessagesToCsv("messages.csv");
        }
    }
}
