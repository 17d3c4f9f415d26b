/*
 * Renders a static help page at the application root. It sets the browser tab title, then builds
 * one full-width Radzen row containing five titled panels. Each panel wraps a card of fixed HTML
 * covering, in order: connecting as a FIX initiator, sending messages, reading messages, editing
 * the config file and editing the data dictionary. Every value in the tree is a literal, so each
 * render produces the same frames and re-renders find nothing to change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Text.Json;
using System.Linq;

namespace GalnoRix.Pages {
    /// <summary>
    /// This route serves the empty path, which is also the target of the sidebar's Home item in
    /// MainLayout (its Path is the empty string).
    /// </summary>
    [Route("/")]
    public class Index : ComponentBase {
        /// <summary>
        /// Each [Inject] property is set by the dependency injection container before the first
        /// render. The null! initializer only quiets nullable warnings until then.
        /// </summary>
        [Inject]
        protected IJSRuntime JSRuntime { get; set; } = null!;

        [Inject]
        protected NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        protected DialogService DialogService { get; set; } = null!;

        [Inject]
        protected TooltipService TooltipService { get; set; } = null!;

        [Inject]
        protected ContextMenuService ContextMenuService { get; set; } = null!;

        [Inject]
        protected NotificationService NotificationService { get; set; } = null!;

        /// <summary>
        /// Every Open call is paired with a Close on the same builder, nested in order. Sequence
        /// numbers are constant literals that rise through the whole method, including inside the
        /// nested fragments. The renderer matches frames by these numbers when diffing, so
        /// computing or reusing them would pair the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle takes its title from its ChildContent fragment, so the tab text comes from
            // the single AddContent inside it.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => {
                title.AddContent(2, "Index");
            }));
            builder.CloseComponent();
            // Raw markup frames like this one keep the line breaks between sibling elements in the
            // emitted HTML.
            builder.AddMarkupContent(3, "\r\n");
            // Gap and RowGap are passed as strings. Because the only column has Size 12, it spans
            // the full 12-unit grid, so the panels stack vertically in the order they are opened.
            builder.OpenComponent<RadzenRow>(4);
            builder.AddComponentParameter(5, "Gap", "5");
            builder.AddComponentParameter(6, "RowGap", "5");
            // Each nested RenderFragment receives its own builder parameter (row, column,
            // connectPanel and so on). Its frames must be written through that parameter so they
            // land under the component whose ChildContent it is.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(row => {
                row.OpenComponent<RadzenColumn>(8);
                row.AddComponentParameter(9, "Size", 12);
                row.AddAttribute(10, "ChildContent", (RenderFragment)(column => {
                    // The panel's Text parameter supplies its header; the card beneath it carries
                    // the body.
                    column.OpenComponent<RadzenPanel>(11);
                    column.AddComponentParameter(12, "Text", "1. How to Connect to This Application Using FIX");
                    column.AddAttribute(13, "ChildContent", (RenderFragment)(connectPanel => {
                        connectPanel.OpenComponent<RadzenCard>(14);
                        connectPanel.AddAttribute(15, "ChildContent", (RenderFragment)(connectCard => {
                            // AddMarkupContent inserts the string as raw HTML without encoding.
                            // Tags such as <code> therefore render as elements, and any literal <
                            // or & added here must be escaped by hand.
                            connectCard.AddMarkupContent(16, "<p>This FIX application acts as an acceptor, meaning it listens for connections from initiators. To connect to this application using FIX:</p>\r\n        ");
                            connectCard.AddMarkupContent(17, "<ul><li>Ensure that the connection settings in the config file (e.g., <code>SocketAcceptPort</code>, <code>SenderCompID</code>, and <code>TargetCompID</code>) match your FIX client settings.</li>\r\n            <li>Use a FIX client or an API to establish a connection to the configured IP address and port.</li></ul>\r\n        ");
                            connectCard.AddMarkupContent(18, "<p><strong>Example connection configuration for a FIX client:</strong></p>\r\n        ");
                            // The <pre> element keeps the embedded \r\n breaks, so each setting in
                            // the example appears on its own line.
                            connectCard.AddMarkupContent(19, "<pre>\r\nSocketConnectPort=7150\r\nSenderCompID=YOUR_SENDER_COMP_ID\r\nTargetCompID=YOUR_TARGET_COMP_ID\r\nTargetHost=localhost\r\n        </pre>");
                        }));
                        connectPanel.CloseComponent();
                    }));
                    column.CloseComponent();
                    // Blank-line markup separates consecutive panels in the HTML output.
                    column.AddMarkupContent(20, "\r\n\r\n");
                    column.OpenComponent<RadzenPanel>(21);
                    column.AddComponentParameter(22, "Text", "2. How to Send Messages");
                    column.AddAttribute(23, "ChildContent", (RenderFragment)(sendPanel => {
                        sendPanel.OpenComponent<RadzenCard>(24);
                        sendPanel.AddAttribute(25, "ChildContent", (RenderFragment)(sendCard => {
                            sendCard.AddMarkupContent(26, "<p>Once connected, you can send FIX messages using a FIX client or a manual FIX message generator. Make sure to include:</p>\r\n        ");
                            sendCard.AddMarkupContent(27, "<ul><li><strong>SenderCompID:</strong> This should match the value configured in the config file.</li>\r\n            <li><strong>TargetCompID:</strong> This should match the value expected by the application.</li>\r\n            <li>Ensure the message type (e.g., <code>MsgType=D</code> for a New Order Single) is correctly set in the message.</li></ul>\r\n        ");
                            sendCard.AddMarkupContent(28, "<p><strong>Example FIX message format:</strong></p>\r\n        ");
                            // The ^A sequences appear as literal text, not as control characters.
                            // The same message string is repeated in the third panel, so editing
                            // one copy without the other makes the two examples differ.
                            sendCard.AddMarkupContent(29, "<pre>\r\n8=FIX.4.2^A9=0128^A35=D^A49=SENDER^A56=TARGET^A11=12345^A21=1^A40=2^A55=AAPL^A54=1^A38=100^A44=145.67^A10=000^A\r\n        </pre>\r\n        ");
                            sendCard.AddMarkupContent(30, "<p>The above message represents a New Order Single (MsgType=D) with an order for 100 shares of AAPL.</p>");
                        }));
                        sendPanel.CloseComponent();
                    }));
                    column.CloseComponent();
                    column.AddMarkupContent(31, "\r\n\r\n");
                    column.OpenComponent<RadzenPanel>(32);
                    column.AddComponentParameter(33, "Text", "3. How to Read and Parse Messages");
                    column.AddAttribute(34, "ChildContent", (RenderFragment)(readPanel => {
                        readPanel.OpenComponent<RadzenCard>(35);
                        readPanel.AddAttribute(36, "ChildContent", (RenderFragment)(readCard => {
                            readCard.AddMarkupContent(37, "<p>After sending messages, you can view them in the Message List section of this application. To manually parse the FIX message content, you can use external online tools like:</p>\r\n        ");
                            // target="_blank" opens each external tool in a new browser tab, which
                            // leaves this page open.
                            readCard.AddMarkupContent(38, "<ul><li><a href=\"https://fixparser.online\" target=\"_blank\">FIX Parser</a> - Parse the raw FIX message and view each tag with its description.</li>\r\n            <li><a href=\"https://fiximate.fixtrading.org\" target=\"_blank\">FIXimate</a> - Search and understand the meaning of individual FIX tags.</li></ul>\r\n        ");
                            readCard.AddMarkupContent(39, "<p><strong>Example:</strong></p>\r\n        ");
                            readCard.AddMarkupContent(40, "<pre>\r\n8=FIX.4.2^A9=0128^A35=D^A49=SENDER^A56=TARGET^A11=12345^A21=1^A40=2^A55=AAPL^A54=1^A38=100^A44=145.67^A10=000^A\r\n        </pre>\r\n        ");
                            readCard.AddMarkupContent(41, "<p>This message can be pasted into these tools to see what each tag represents.</p>");
                        }));
                        readPanel.CloseComponent();
                    }));
                    column.CloseComponent();
                    column.AddMarkupContent(42, "\r\n\r\n");
                    column.OpenComponent<RadzenPanel>(43);
                    column.AddComponentParameter(44, "Text", "4. How to Modify the Config File");
                    column.AddAttribute(45, "ChildContent", (RenderFragment)(configPanel => {
                        configPanel.OpenComponent<RadzenCard>(46);
                        configPanel.AddAttribute(47, "ChildContent", (RenderFragment)(configCard => {
                            configCard.AddMarkupContent(48, "<p>The config file controls the settings of the FIX acceptor, such as port number, connection settings, and logging options. To modify the configuration:</p>\r\n        ");
                            // The config card has only two markup frames, so its sequence numbers
                            // stop at 49 and the next panel resumes at 50.
                            configCard.AddMarkupContent(49, "<ul><li>Open the Config Editor embedded in this application.</li>\r\n            <li>Edit fields like <code>SocketAcceptPort</code>, <code>SenderCompID</code>, and <code>TargetCompID</code> to match your setup.</li>\r\n            <li>Click Save to apply the changes. The service may need to be restarted for some changes to take effect.</li></ul>");
                        }));
                        configPanel.CloseComponent();
                    }));
                    column.CloseComponent();
                    column.AddMarkupContent(50, "\r\n\r\n");
                    column.OpenComponent<RadzenPanel>(51);
                    column.AddComponentParameter(52, "Text", "5. How to Update the Dictionary (Data Dictionary)");
                    column.AddAttribute(53, "ChildContent", (RenderFragment)(dictionaryPanel => {
                        dictionaryPanel.OpenComponent<RadzenCard>(54);
                        dictionaryPanel.AddAttribute(55, "ChildContent", (RenderFragment)(dictionaryCard => {
                            dictionaryCard.AddMarkupContent(56, "<p>The FIX data dictionary defines the structure of the messages that the application accepts. To update the dictionary:</p>\r\n        ");
                            // The dictionary file name inside <code> is example text only; nothing
                            // in this component reads or checks it.
                            dictionaryCard.AddMarkupContent(57, "<ul><li>Go to the Dictionary Editor embedded in this application.</li>\r\n            <li>Upload or modify the dictionary file (e.g., <code>FIX50SP2.xml</code>) to include any custom tags or new message types you need.</li>\r\n            <li>After updating, save the file and restart the application for changes to take effect.</li></ul>");
                        }));
                        dictionaryPanel.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            // This Close ends the outer RadzenRow opened at the start, balancing the tree.
            builder.CloseComponent();
        }
    }
}
