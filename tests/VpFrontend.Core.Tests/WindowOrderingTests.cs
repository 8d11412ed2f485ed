/*
 * Checks VpxWindowOrdering with FakeWin32 windows of a running process. The editor is repositioned
 * first, then the playfield is shown and repositioned, and the frontend window comes last, while
 * the hidden window is left alone. Without a frontend handle, nothing at all is moved.
 */
using VpFrontend.Core.Launch;
using Xunit;

namespace VpFrontend.Core.Tests;

public class WindowOrderingTests
{
    private const nint Frontend = 99;

    private static FakeWin32 SimulatorWindows(int pid)
    {
        // 10 is the editor, 20 the larger playfield, 30 a hidden window that is left alone.
        var win32 = new FakeWin32 { Windows = p => p == pid ? new nint[] { 10, 20, 30 } : Array.Empty<nint>() };
        win32.Sizes[10] = (800, 600);
        win32.Sizes[20] = (1920, 1080);
        win32.Hidden.Add(30);
        return win32;
    }

    [Fact]
    public async Task Ordering_SendsEditorThenPlayfieldToTheBottomAndRaisesTheFrontend()
    {
        var process = StandIn.Launch();
        try
        {
            var win32 = SimulatorWindows(process.Id);

            await new VpxWindowOrdering(win32).ApplyLaunchWindowOrderingAsync(process, Frontend);

            // Each string records a recorded call, so this also checks that the hidden window 30
            // gets no call.
            Assert.Equal(
                new[] { "Pos 10 after 1", "Show 20 9", "Pos 20 after 1", "Pos 99 after 0" },
                win32.Calls);
        }
        finally
        {
            StandIn.Stop(process);
        }
    }

    [Fact]
    public async Task Ordering_WithoutFrontendHandle_MovesNothing()
    {
        var process = StandIn.Launch();
        try
        {
            var win32 = SimulatorWindows(process.Id);

            // A zero handle means no frontend window is known, and the test expects the simulator
            // windows to be left untouched as well.
            await new VpxWindowOrdering(win32).ApplyLaunchWindowOrderingAsync(process, 0);

            Assert.Empty(win32.Calls);
        }
        finally
        {
            StandIn.Stop(process);
        }
    }
}
