/*
 * Checks that a freshly started panel offers a button, found by its text, for each of six windows
 * and dialogs.
 */
using FenreDex.PanelUI;
using Xunit;

namespace FenreDex.Tests;

public class StartTests
{
    [Fact]
    public void PanelOpensWithItsWindowButtons()
    {
        var panel = Host.Start();
        foreach (var text in new[] { "Hull Design", "Design Grid", "Hydrostatic", "Balance && Stability", "Settings", "Terms && Conditions" })
            Assert.NotNull(panel.Button(text));
    }
}
