using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Brimerix.Geometry;
using Brimerix.UiCommon;
using Linearstar.Windows.RawInput.Native;
using Xunit;
using static InputPassthrough.VirtualVkKeyboard;

namespace Brimerix.Input.Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// What StartCapturing and AllowSending do: a phone to the right of the PC, entered at its
        /// left edge, 1280×720 logical units.
        /// </summary>
        private static Rig Started(bool isIos = false, int wakeupTimeout = 0)
        {
            var rig = new Rig();
            var parts = rig.Parts;
            // 1920×1080 at scale 1.5 gives the 1280×720 logical plane passed alongside.
            parts.CursorPlane.Update(1920, 1080, 1.5, 1280, 720, 20);
            parts.Transitioner.LocalEdge = RectangleEdge.Right;
            parts.Transitioner.RemoteEdge = RectangleEdge.Left;
            parts.AutoExiter.Start(RectangleEdge.Left);
            parts.Sender.Init(isIos, wakeupTimeout);
            Assert.True(parts.Capturer.Start(RectangleEdge.Right));
            // The crossing tests depend on this having succeeded; the failed-start test calls it
            // again before its next crossing.
            Assert.True(parts.Transitioner.AllowTransitionToRemote());
            return rig;
        }

        [Fact]
        public void CrossingTheEdgeLocksAndHidesTheCursorAndForwardsTheMouse()
        {
            var rig = Started();
            // Away from the edge a relative move is not forwarded.
            rig.MouseHook.Move(1000, 540);
            rig.Window.Raise(dx: 5);
            Assert.False(rig.Parts.Sender.SendingMouse);

            rig.CrossRightEdge(540);

            // The clip's left equals the left of the window rectangle the fake reports, so the
            // cursor is held in that 10-unit strip.
            Assert.Equal(1910, rig.Api.Clip.Value.left);
            // A negative display count means the cursor is hidden.
            Assert.True(rig.Api.ShowCount < 0);
            // To the phone's left edge, half way down.
            Assert.Equal("HID mouse move -1280,360", rig.Reports.Last());
            Assert.True(rig.Parts.Sender.SendingMouse);
            Assert.True(rig.MouseHook.BlockInput);
        }

        [Fact]
        public void AFailedStartOfSendingLeavesTheCursorFreeAndTheNextCrossingTriesAgain()
        {
            var rig = Started();
            // With the sender stopped, the crossing cannot start sending, so the cursor must be
            // neither clipped nor hidden.
            rig.Parts.Sender.Stop();
            Assert.False(rig.Parts.Transitioner.TransitionToRemote(1, 0.5));
            Assert.Null(rig.Api.Clip);
            Assert.True(rig.Api.ShowCount >= 0);

            Assert.True(rig.Parts.Transitioner.AllowTransitionToRemote());
            rig.CrossRightEdge();
            Assert.True(rig.Parts.Sender.SendingMouse);
        }

        [Fact]
        public void WhileForwardingMovesClicksWheelAndKeysArriveAsHidReports()
        {
            var rig = Started(isIos: true);
            // Moves are scaled so their larger component is 20: 30,10 becomes 20,6.67, reported as
            // 6.
            rig.Parts.MouseModifier.Clip = 20;
            rig.CrossRightEdge();

            rig.Window.Raise(30, 10);
            rig.Window.Click(RawMouseButtonFlags.LeftButtonDown);
            rig.Window.Click(RawMouseButtonFlags.RightButtonDown);
            rig.Window.Raise(wheel: 120);
            rig.KeyboardHook.Down(SC_LCONTROL, VK_LCONTROL);
            rig.KeyboardHook.Up(0x2E, 0x43);

            // Starts at the last report beginning with this move, which leaves out the move sent
            // on crossing.
            Assert.Equal(new[]
            {
                "HID mouse move 20,6",
                "HID mouse left down", "HID mouse left up",
                "HID mouse right down", "HID mouse right up",
                // Bounded by the 5 scroll lines, reversed for iOS.
                "HID mouse scroll -5",
                // Ctrl reaches iOS as Command.
                "HID key 0xE05B down", "HID key 0x2E up",
            }, rig.ReportsFrom("HID mouse move 20,6"));
        }

        [Fact]
        public void AClickOnThePhoneTakesTheKeyboardThereAndAClickBackOnThePcReturnsIt()
        {
            var rig = Started();
            rig.CrossRightEdge();
            // Crossing alone moves only the mouse, not the keyboard.
            Assert.False(rig.Parts.Sender.SendingKeyboard);

            rig.Window.Click(RawMouseButtonFlags.LeftButtonDown);
            Assert.True(rig.Parts.Sender.SendingKeyboard);
            Assert.True(rig.KeyboardHook.BlockInput);

            // Returning the mouse alone leaves the keyboard on the phone.
            rig.Parts.Transitioner.TransitionToLocal(0.5);
            Assert.True(rig.Parts.Sender.SendingKeyboard);
            // Any button pressed on the PC side, here the middle one, takes the keyboard back.
            rig.Window.Click(RawMouseButtonFlags.MiddleButtonDown);
            Assert.False(rig.Parts.Sender.SendingKeyboard);
            Assert.False(rig.KeyboardHook.BlockInput);
        }

        [Fact]
        public void TheCursorComesBackAtTheMatchingPointWhenThePhoneCursorReachesItsEdgeOrOnTheShortcut()
        {
            var rig = Started();
            var identity = new List<IMathFunction<double, double>> { new ParabolicFunction { B = 1, XMin = 0, XMax = 100000 } };
            rig.Parts.PositionAnalyzer.Start(new FunctionCursorAlgorithm(identity), new Point(640, 360));
            rig.CrossRightEdge();

            rig.Window.Raise(100, -180);
            Assert.True(rig.Parts.Sender.SendingMouse);
            // This move takes the phone cursor past its left edge.
            rig.Window.Raise(-150, 0);

            // Left the phone at 540 of 720, so back at 810 of 1080 on the PC's right edge.
            Assert.Equal((1919, 810), (rig.Api.Cursor.x, rig.Api.Cursor.y));
            Assert.Null(rig.Api.Clip);
            Assert.True(rig.Api.ShowCount >= 0);
            Assert.False(rig.Parts.Sender.SendingMouse);
            Assert.False(rig.MouseHook.BlockInput);

            // The flags ask for Ctrl and Alt held with key 0x4B, as pressed below.
            rig.Parts.Capturer.SetKeyboardShortcut(false, true, true, 0x4B);
            rig.CrossRightEdge(270);
            Assert.True(rig.Parts.Sender.SendingMouse);
            rig.KeyboardHook.Down(SC_LCONTROL, VK_LCONTROL);
            rig.KeyboardHook.Down(0x38, VK_LMENU);
            rig.KeyboardHook.Down(0x25, 0x4B);

            Assert.False(rig.Parts.Sender.SendingMouse);
            // With no moves on the phone, the cursor returns at the height where it crossed.
            Assert.Equal((1919, 270), (rig.Api.Cursor.x, rig.Api.Cursor.y));
        }

        [Fact]
        public void AnIdleStartedSenderNudgesThePhoneToKeepItAwake()
        {
            var rig = Started(wakeupTimeout: 50);
            var watch = Stopwatch.StartNew();
            // Polls for up to five seconds until the move that follows the last 1,0 move has
            // arrived.
            while (rig.ReportsFrom("HID mouse move 1,0").Count < 2 && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            // The sender is stopped right after, so it sends no further nudges while the test
            // checks.
            var nudge = rig.ReportsFrom("HID mouse move 1,0").Take(2).ToList();
            rig.Parts.Sender.Stop();

            // A one-unit move and its undo, so the phone cursor ends where it started.
            Assert.Equal(new[] { "HID mouse move 1,0", "HID mouse move -1,0" }, nudge);
        }

        [Fact]
        public void TheShortcutNeedsExactlyItsModifiersHeld()
        {
            // No crossing or sender is needed; the shortcut is watched as soon as capturing has
            // started.
            var rig = new Rig();
            var capturer = rig.Parts.Capturer;
            int activations = 0;
            capturer.ShortcutActivated += () => activations++;
            capturer.Start(RectangleEdge.Right);
            capturer.SetKeyboardShortcut(false, true, false, 0x4B);

            // An extra Shift held means no activation, even with Ctrl and K pressed.
            rig.KeyboardHook.Down(0x2A, VK_LSHIFT);
            // Right Ctrl counts as the Ctrl the shortcut asks for.
            rig.KeyboardHook.Down(SC_RCONTROL, VK_RCONTROL);
            rig.KeyboardHook.Down(0x25, 0x4B);
            Assert.Equal(0, activations);

            rig.KeyboardHook.Up(0x2A, VK_LSHIFT);
            // Right Ctrl is still down, so releasing only Shift is enough for K to fire.
            rig.KeyboardHook.Down(0x25, 0x4B);
            Assert.Equal(1, activations);
        }
    }
}
