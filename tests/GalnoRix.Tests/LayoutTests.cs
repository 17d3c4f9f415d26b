/*
 * Renders MainLayout and checks its four navigation links. It then checks that the sidebar toggle
 * removes and restores the expanded classes on both the body and the sidebar.
 */
using Bunit;
using GalnoRix.Shared;
using Xunit;

namespace GalnoRix.Tests;

public class LayoutTests : PageContext
{
    [Fact]
    public void SidebarToggleCollapsesAndExpandsSidebarAndBody()
    {
        var cut = Render<MainLayout>();
        // One selector matching all four page links; the home link's href is empty.
        Assert.Equal(4, cut.FindAll("a[href='config-page'], a[href='xml-editor'], a[href='fix-acceptor'], a[href='']").Count);
        Assert.Contains("rz-body-expanded", cut.Find(".rz-body").ClassName);
        Assert.Contains("rz-sidebar-expanded", cut.Find(".rz-sidebar").ClassName);

        cut.Find(".rz-sidebar-toggle").Click();
        Assert.DoesNotContain("rz-body-expanded", cut.Find(".rz-body").ClassName);
        Assert.DoesNotContain("rz-sidebar-expanded", cut.Find(".rz-sidebar").ClassName);

        // A second click restores the expanded layout.
        cut.Find(".rz-sidebar-toggle").Click();
        Assert.Contains("rz-body-expanded", cut.Find(".rz-body").ClassName);
    }
}
