/*
 * Wraps every routed page in a Radzen layout. The layout has a header with a sidebar toggle and an
 * appearance toggle, a body that renders the current page through Body, and a sidebar with
 * branding, navigation menus and a footer. The only mutable state is sidebarExpanded. The header
 * toggle flips it, and the following render passes the new value to both RadzenBody and
 * RadzenSidebar so the two stay in step. RadzenComponents is emitted ahead of the layout as the
 * host for the popups that the injected dialog, tooltip, context-menu and notification services
 * drive.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace GalnoRix.Shared;

/// <summary>
/// LayoutComponentBase supplies the Body parameter, which holds the routed page's content and is
/// rendered inside the body column.
/// </summary>
public class MainLayout : LayoutComponentBase
{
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
    /// The sidebar starts expanded on first render. The flag lives on this component instance, so a
    /// fresh layout instance starts expanded again.
    /// </summary>
    private bool sidebarExpanded = true;
    
    /// <summary>
    /// This dependency is resolved when the layout is created, so its registration must exist at
    /// startup for any page wrapped by this layout to render.
    /// </summary>
    [Inject]
    private CookieThemeService CookieThemeService { get; set; } = null!;
    
    /// <summary>
    /// The method only flips the flag. Because the callback is created with this component as
    /// receiver, the framework re-renders the layout after the handler returns, so no explicit
    /// StateHasChanged is needed.
    /// </summary>
    private void SidebarToggleClick()
    {
        sidebarExpanded = !sidebarExpanded;
    }

    /// <summary>
    /// The same sequence-number rule as in the page components applies here: literal, rising values
    /// that the diff uses to match frames. RadzenComponents is opened and closed with no content
    /// before the layout starts.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenComponents>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n\r\n");
        builder.OpenComponent<RadzenLayout>(2);
        // The grid areas place the sidebar in the left column across both rows, with the header
        // above the body in the right column. For that reason the sidebar is emitted last in the
        // tree yet still appears on the left.
        builder.AddComponentParameter(3, "style", "grid-template-areas: 'rz-sidebar rz-header' 'rz-sidebar rz-body';");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<RadzenHeader>(5);
            layout.AddAttribute(6, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<RadzenRow>(7);
                header.AddComponentParameter(8, "JustifyContent", JustifyContent.Start);
                header.AddComponentParameter(9, "AlignItems", AlignItems.Center);
                header.AddComponentParameter(10, "Gap", "0");
                header.AddAttribute(11, "ChildContent", (RenderFragment)(headerRow =>
                {
                    headerRow.OpenComponent<RadzenColumn>(12);
                    // The column sizes 5 and 7 add up to the 12-unit grid, so the toggle column
                    // and the theme column together fill the header width.
                    headerRow.AddComponentParameter(13, "Size", 5);
                    headerRow.AddAttribute(14, "ChildContent", (RenderFragment)(toggleColumn =>
                    {
                        toggleColumn.OpenComponent<RadzenSidebarToggle>(15);
                        // The generic EventArgs overload wraps the parameterless handler, and
                        // passing this as receiver is what triggers the re-render after a click.
                        toggleColumn.AddComponentParameter(16, "Click", EventCallback.Factory.Create<EventArgs>(this, SidebarToggleClick));
                        toggleColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();
                    headerRow.AddMarkupContent(17, "\r\n            ");
                    headerRow.OpenComponent<RadzenColumn>(18);
                    headerRow.AddComponentParameter(19, "Size", 7);
                    headerRow.AddAttribute(20, "ChildContent", (RenderFragment)(themeColumn =>
                    {
                        themeColumn.OpenComponent<RadzenStack>(21);
                        themeColumn.AddComponentParameter(22, "AlignItems", AlignItems.Center);
                        themeColumn.AddComponentParameter(23, "Orientation", Orientation.Horizontal);
                        // JustifyContent.End pushes the appearance toggle to the right edge of its
                        // column. The rz-px-2 class keeps it off the border.
                        themeColumn.AddComponentParameter(24, "JustifyContent", JustifyContent.End);
                        themeColumn.AddComponentParameter(25, "Gap", "0.5rem");
                        themeColumn.AddComponentParameter(26, "class", "rz-px-2");
                        themeColumn.AddAttribute(27, "ChildContent", (RenderFragment)(themeStack =>
                        {
                            themeStack.OpenComponent<RadzenAppearanceToggle>(28);
                            themeStack.CloseComponent();
                        }));
                        themeColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();
                }));
                header.CloseComponent();
            }));
            layout.CloseComponent();
            layout.AddMarkupContent(29, "\r\n    ");
            layout.OpenComponent<RadzenBody>(30);
            // The body receives the same flag as the sidebar, so both update from a single toggle
            // click.
            layout.AddComponentParameter(31, "Expanded", sidebarExpanded);
            layout.AddAttribute(32, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenComponent<RadzenRow>(33);
                // Responsive rz-pt and rz-pb classes grow the top and bottom padding at wider
                // breakpoints. rz-mx-auto centres the row once the 1440px max-width caps it.
                body.AddComponentParameter(34, "class", "rz-mx-auto rz-px-4 rz-pt-2 rz-pt-md-4 rz-pt-lg-6 rz-pt-xl-12 rz-pb-2 rz-pb-lg-12");
                body.AddComponentParameter(35, "Style", "max-width: 1440px;");
                body.AddAttribute(36, "ChildContent", (RenderFragment)(bodyRow =>
                {
                    bodyRow.OpenComponent<RadzenColumn>(37);
                    bodyRow.AddComponentParameter(38, "Size", 12);
                    bodyRow.AddAttribute(39, "ChildContent", (RenderFragment)(bodyColumn =>
                    {
                        // Body carries the current page, for example Index at the root route. A
                        // null fragment adds no frames.
                        bodyColumn.AddContent(40, Body);
                    }));
                    bodyRow.CloseComponent();
                }));
                body.CloseComponent();
            }));
            layout.CloseComponent();
            layout.AddMarkupContent(41, "\r\n    ");
            layout.OpenComponent<RadzenSidebar>(42);
            layout.AddComponentParameter(43, "Expanded", sidebarExpanded);
            // z-index 2 stacks the sidebar above body content wherever the two overlap.
            layout.AddComponentParameter(44, "style", "z-index: 2");
            layout.AddAttribute(45, "ChildContent", (RenderFragment)(sidebar =>
            {
                sidebar.OpenComponent<RadzenStack>(46);
                sidebar.AddComponentParameter(47, "AlignItems", AlignItems.Center);
                sidebar.AddComponentParameter(48, "class", "rz-py-4 rz-py-lg-6");
                sidebar.AddComponentParameter(49, "Style", "padding: var(--rz-panel-menu-item-padding); border-bottom: var(--rz-panel-menu-item-border);");
                sidebar.AddAttribute(50, "ChildContent", (RenderFragment)(brand =>
                {
                    brand.OpenComponent<RadzenImage>(51);
                    // The image path has no leading slash, so it resolves against the app's base
                    // URI.
                    brand.AddComponentParameter(52, "Path", "images/logo.png");
                    brand.AddComponentParameter(53, "style", "width: 48px; height: 48px;");
                    brand.AddComponentParameter(54, "AlternateText", "FIX ");
                    brand.CloseComponent();
                    brand.AddMarkupContent(55, "\r\n            ");
                    brand.OpenComponent<RadzenText>(56);
                    brand.AddComponentParameter(57, "Text", "SYDALIA FIX Message Validator");
                    brand.AddComponentParameter(58, "TextStyle", TextStyle.Subtitle1);
                    brand.AddComponentParameter(59, "class", "rz-mb-0");
                    brand.AddComponentParameter(60, "style", "color: var(--rz-sidebar-color);");
                    brand.CloseComponent();
                }));
                sidebar.CloseComponent();
                sidebar.AddMarkupContent(61, "\r\n        ");
                sidebar.OpenComponent<RadzenPanelMenu>(62);
                sidebar.AddAttribute(63, "ChildContent", (RenderFragment)(homeMenu =>
                {
                    homeMenu.OpenComponent<RadzenPanelMenuItem>(64);
                    homeMenu.AddComponentParameter(65, "Text", "Home");
                    // An empty Path points at the base URI, which is the route Index serves.
                    homeMenu.AddComponentParameter(66, "Path", "");
                    homeMenu.AddComponentParameter(67, "Icon", "home_app_logo");
                    homeMenu.CloseComponent();
                }));
                sidebar.CloseComponent();
                sidebar.AddMarkupContent(68, "\r\n");
                sidebar.OpenComponent<RadzenPanelMenu>(69);
                sidebar.AddAttribute(70, "ChildContent", (RenderFragment)(configMenu =>
                {
                    configMenu.OpenComponent<RadzenPanelMenuItem>(71);
                    configMenu.AddComponentParameter(72, "Text", "Configuration");
                    configMenu.AddComponentParameter(73, "Path", "config-page");
                    configMenu.AddComponentParameter(74, "Icon", "manufacturing");
                    configMenu.CloseComponent();
                    configMenu.AddMarkupContent(75, "\r\n");
                    // The dictionary menu is opened inside the configuration menu's content after
                    // its item, and the validator menu sits inside the dictionary menu in the same
                    // way. Each later menu is therefore a sibling of the previous item, not a
                    // child item, and none of the items holds children of its own.
                    configMenu.OpenComponent<RadzenPanelMenu>(76);
                    configMenu.AddAttribute(77, "ChildContent", (RenderFragment)(dictionaryMenu =>
                    {
                        dictionaryMenu.OpenComponent<RadzenPanelMenuItem>(78);
                        dictionaryMenu.AddComponentParameter(79, "Text", "Edit FIX Dictionary");
                        dictionaryMenu.AddComponentParameter(80, "Path", "xml-editor");
                        dictionaryMenu.AddComponentParameter(81, "Icon", "checkbook");
                        dictionaryMenu.CloseComponent();
                        dictionaryMenu.AddMarkupContent(82, "\r\n");
                        dictionaryMenu.OpenComponent<RadzenPanelMenu>(83);
                        dictionaryMenu.AddAttribute(84, "ChildContent", (RenderFragment)(validatorMenu =>
                        {
                            validatorMenu.OpenComponent<RadzenPanelMenuItem>(85);
                            validatorMenu.AddComponentParameter(86, "Text", "FIX Message Validator");
                            // The Path values here (config-page, xml-editor, fix-acceptor) must
                            // match the routes declared on their page components for navigation to
                            // land on them.
                            validatorMenu.AddComponentParameter(87, "Path", "fix-acceptor");
                            validatorMenu.AddComponentParameter(88, "Icon", "rule_folder");
                            validatorMenu.CloseComponent();
                        }));
                        dictionaryMenu.CloseComponent();
                    }));
                    configMenu.CloseComponent();
                }));
                sidebar.CloseComponent();
                sidebar.AddMarkupContent(89, "\r\n        ");
                // The footer stack uses Gap 0 and renders the two caption lines as <p> elements
                // through TagName.P. rz-mb-0 on the second line removes its bottom margin.
                sidebar.OpenComponent<RadzenStack>(90);
                sidebar.AddComponentParameter(91, "AlignItems", AlignItems.Center);
                sidebar.AddComponentParameter(92, "Gap", "0");
                sidebar.AddComponentParameter(93, "class", "rz-py-4 rz-py-lg-6");
                sidebar.AddComponentParameter(94, "Style", "padding: var(--rz-panel-menu-item-padding);");
                sidebar.AddAttribute(95, "ChildContent", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<RadzenText>(96);
                    footer.AddComponentParameter(97, "Text", "SYDALIA FIX Message Validator v1.0.0");
                    footer.AddComponentParameter(98, "TextStyle", TextStyle.Caption);
                    footer.AddComponentParameter(99, "TagName", TagName.P);
                    footer.AddComponentParameter(100, "TextAlign", TextAlign.Center);
                    footer.CloseComponent();
                    footer.AddMarkupContent(101, "\r\n            ");
                    footer.OpenComponent<RadzenText>(102);
                    footer.AddComponentParameter(103, "Text", "Copyright Ⓒ 2024");
                    footer.AddComponentParameter(104, "TextStyle", TextStyle.Caption);
                    footer.AddComponentParameter(105, "class", "rz-mb-0");
                    footer.AddComponentParameter(106, "TagName", TagName.P);
                    footer.AddComponentParameter(107, "TextAlign", TextAlign.Center);
                    footer.CloseComponent();
                }));
                sidebar.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
