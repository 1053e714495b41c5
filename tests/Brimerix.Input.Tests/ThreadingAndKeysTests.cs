/*
 * Unit tests of the threading helpers and of two small input converters, run without the pipe.
 * They check that BtThreading runs posted async work in order on one thread and hands exceptions
 * back to the caller. They also check that a quit DedicatedDispatcher fails late work, that
 * ScanCodeConverter prefixes extended keys and swaps the Control and Windows keys once SetOs(true)
 * is called, and that CursorAdjuster clamps onto the screen edge.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Brimerix.Bluetooth.Threading;
using Brimerix.Geometry;
using Brimerix.Threading;
using Xunit;
using static InputPassthrough.VirtualVkKeyboard;

namespace Brimerix.Input.Tests
{
    public class ThreadingAndKeysTests
    {
        [Fact]
        public async Task BtThreadingRunsPostedWorkInOrderOnOneThreadAlsoAfterAnAwait()
        {
            var order = new List<string>();
            var threads = new HashSet<int>();
            var first = BtThreading.PostAsync(async () =>
            {
                order.Add("first");
                threads.Add(Thread.CurrentThread.ManagedThreadId);
                await Task.Delay(10);
                threads.Add(Thread.CurrentThread.ManagedThreadId);
                return 1;
            });
            var second = BtThreading.PostAsync(async () =>
            {
                order.Add("second");
                threads.Add(Thread.CurrentThread.ManagedThreadId);
            });

            Assert.Equal(1, await first);
            await second;
            // The first delegate yields at its await, yet only one thread id is recorded, so the
            // code after Task.Delay resumes on that same thread, which is not the test's own.
            Assert.Equal(new[] { "first", "second" }, order);
            Assert.Single(threads);
            Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, threads);

            var error = await Assert.ThrowsAsync<InvalidOperationException>(
                () => BtThreading.PostAsync(async () => throw new InvalidOperationException("boom")));
            Assert.Equal("boom", error.Message);

            // Work posted after a shut-down fails rather than never finishing.
            var dispatcher = new DedicatedDispatcher("Test", serializeInvocations: true);
            await dispatcher.Quit();
            var late = dispatcher.InvokeAsync(async () => 1);
            // WhenAny returns late only if it completes within five seconds, and it must complete
            // faulted.
            Assert.Same(late, await Task.WhenAny(late, Task.Delay(5000)));
            Assert.True(late.IsFaulted);
        }

        [Fact]
        public void ScanCodeConverterPrefixesExtendedKeysAndSwapsCtrlAndCommandForIos()
        {
            var converter = new ScanCodeConverter();
            // An extended key gets 0xE0 put before its scan code; a non-extended one keeps its
            // scan code unchanged.
            Assert.Equal(0xE04Bu, converter.Convert(VK_LEFT, 0x4B));
            Assert.Equal(0x1Eu, converter.Convert(0x41, 0x1E));
            Assert.Equal(SC_LCONTROL, converter.Convert(VK_LCONTROL, SC_LCONTROL));

            converter.SetOs(true);
            // With the flag set, left Control maps to left Windows and right Windows maps to right
            // Control.
            Assert.Equal(SC_LWIN, converter.Convert(VK_LCONTROL, SC_LCONTROL));
            Assert.Equal(SC_RCONTROL, converter.Convert(VK_RWIN, 0x5C));
            Assert.Equal(0x1Eu, converter.Convert(0x41, 0x1E));
        }

        private class Screen : INeighboringScreen
        {
            public Rectangle ScreenRectangle => new Rectangle(0, 0, 1920, 1080);
        }

        [Fact]
        public void CursorAdjusterClampsACoordinatePastTheScreenOntoTheEdge()
        {
            var adjuster = new CursorAdjuster(new Screen());
            // On the right edge x is 1920 and 1200 is clamped to 1080. On the bottom edge −5
            // becomes x 0 with y 1080. On the left edge, 500 is in range and kept.
            Assert.Equal(new Point(1920, 1080), adjuster.AdjustOnPc(RectangleEdge.Right, 1200));
            Assert.Equal(new Point(0, 1080), adjuster.AdjustOnPc(RectangleEdge.Bottom, -5));
            Assert.Equal(new Point(0, 500), adjuster.AdjustOnPc(RectangleEdge.Left, 500));
        }
    }
}
