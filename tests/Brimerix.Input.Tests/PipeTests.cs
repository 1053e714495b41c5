/*
 * End-to-end tests send requests through PipeClient and check their effects on the Rig's doubles
 * and InputParts. They cover capture start and stop with a keyboard shortcut, mouse sending across
 * the right edge, cursor tracking from sampled deltas, the HID driver lookup in the registry, and
 * the typing of JSON values that pass through the server. Requests whose reply is not needed go
 * out with Send, so the tests poll with WaitUntil or make a Call before checking what such a
 * request did.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Brimerix.Geometry;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using WebphoneBtPwa.WebObjects.Drivers;
using Windows.Foundation.Collections;
using Xunit;
using static InputPassthrough.VirtualVkKeyboard;

namespace Brimerix.Input.Tests
{
    public class PipeTests
    {
        private const int Right = 4;
        private const int Left = 1;

        [Fact]
        public void InputCapturerStartsAndStopsCapturingAndKeepsAValidShortcut()
        {
            using (var client = new PipeClient())
            {
                var rig = client.Rig;
                // Without a fourth parameter the request is refused with -1 and no window is
                // created; adding 0 makes it succeed and create the window on the right edge.
                Assert.Equal(-1, (int)client.Call("InputCapturer", "StartCapturing", false, Right, Left)["result"]);
                Assert.Null(rig.Window.CreatedAt);

                Assert.Equal(0, (int)client.Call("InputCapturer", "StartCapturing", false, Right, Left, 0)["result"]);
                Assert.Equal(RectangleEdge.Right, rig.Window.CreatedAt);
                Assert.True(rig.MouseHook.Installed && rig.KeyboardHook.Installed);

                int activations = 0;
                rig.Parts.Capturer.ShortcutActivated += () => Interlocked.Increment(ref activations);
                Action pressCtrlK = () =>
                {
                    rig.KeyboardHook.Down(SC_LCONTROL, VK_LCONTROL);
                    rig.KeyboardHook.Down(0x25, 0x4B);
                    rig.KeyboardHook.Up(SC_LCONTROL, VK_LCONTROL);
                };
                client.Send("InputCapturer", "SetKeyboardShortcut", new JObject { { "Control", true }, { "KeyCode", 0x4B } });
                // Send does not wait for the shortcut to be set, so Ctrl+K is pressed again on
                // each poll until one press activates it.
                PipeClient.WaitUntil(() =>
                {
                    pressCtrlK();
                    return activations > 0;
                });
                // A shortcut with KeyCode 0 must not replace Ctrl+K: after it, one press still
                // activates exactly once. The StopCursorAnalyzer Call's reply is waited for before
                // that press is made.
                client.Send("InputCapturer", "SetKeyboardShortcut", new JObject { { "KeyCode", 0 } });
                client.Call("RemoteCursorAnalyzer", "StopCursorAnalyzer");
                activations = 0;
                pressCtrlK();
                Assert.Equal(1, activations);

                client.Send("InputCapturer", "StopCapturing");
                // The window goes away only once the server handles the request, not when Send
                // returns, hence the polling.
                PipeClient.WaitUntil(() => rig.Window.CreatedAt == null);
                Assert.False(rig.MouseHook.Installed);
            }
        }

        [Fact]
        public void InputSenderAllowsSendingAndTellsTheAppWhenTheMouseGoesAndComesBack()
        {
            using (var client = new PipeClient())
            {
                var rig = client.Rig;
                client.Call("InputCapturer", "StartCapturing", false, Right, Left, 0);
                // Sent rather than called so that the id is kept for the later check that no
                // second reply carries it.
                int allowing = client.Send("InputSender", "AllowSending");
                Assert.Equal(0, (int)client.Take(json => (int?)json["id"] == allowing)["response"]["result"]);
                Assert.True(rig.Parts.Sender.Started);

                rig.CrossRightEdge();
                Assert.True((bool)client.TakeEvent("SendingMouseChanged")["Sending"]);

                // The test expects the cursor put back on the last column at 0.25 of the height:
                // 0.25 × 1080 = 270.
                Assert.Equal(0, (int)client.Call("InputSender", "StopSendingMouse", 0.25)["result"]);
                Assert.Equal((1919, 270), (rig.Api.Cursor.x, rig.Api.Cursor.y));
                Assert.Equal(new JObject { { "class", "InputSender" }, { "event", "SendingMouseChanged" }, { "Sending", false } },
                    client.TakeEvent("SendingMouseChanged"), JToken.EqualityComparer);
                // AllowSending replied once: no second reply with its id came in the meantime.
                Assert.False(client.Holds(json => (int?)json["id"] == allowing));
            }
        }

        [Fact]
        public void RemoteCursorAnalyzerTracksTheSentDeltasBySamplesUntilTheAppDisconnects()
        {
            // Not in a using block, because the client is disposed midway to make the server see
            // the app disconnect.
            var client = new PipeClient();
            var parts = client.Rig.Parts;
            client.Call("RemoteCursorAnalyzer", "SetCursorPlane", 1920, 1080, 1.5, 30);
            // 1920 divided by the scale 1.5 gives 1280.
            Assert.Equal(1280, parts.CursorPlane.LogicalWidth);
            // dx, dy, logical x, logical y.
            var samples = new[] { 2.0, 0, 10, 0, 8, 0, 50, 0, 5, 5, 20, 20 };
            // The samples are read in fours: (2, 0) → (10, 0), (8, 0) → (50, 0), (5, 5) → (20,
            // 20).
            client.Call("RemoteCursorAnalyzer", "SetCursorAlgorithm", 0, samples, 20, 500.0);
            client.Call("RemoteCursorAnalyzer", "StartCursorAnalyzer", 640.0, 360.0);

            parts.Sender.SendRawMove(8, 0);
            parts.Sender.SendRawMove(0, -2);
            parts.Sender.SendRawMove(-5, 5);
            // Each component follows the sample of its size with its sign kept: 8 → 50, 2 → 10, 5
            // → 20. So x = 640 + 50 − 20 = 670 and y = 360 − 10 + 20 = 370.
            Assert.Equal(new Point(670, 370), parts.PositionAnalyzer.RemoteLogicalPos);

            var disconnected = new ManualResetEventSlim();
            client.Server.ConnectionStateChanged += connected => disconnected.Set();
            client.Dispose();
            // Any change of connection state sets the event; the move after it must leave the
            // position where it was.
            Assert.True(disconnected.Wait(5000));
            parts.Sender.SendRawMove(8, 0);
            Assert.Equal(new Point(670, 370), parts.PositionAnalyzer.RemoteLogicalPos);
        }

        [Fact]
        public void DriverVerifierRepliesTheHidDriversPathAndCheck()
        {
            string key = DriverVerifierConstants.HID_DRIVER_REG_PATH;
            using (var client = new PipeClient())
            {
                try
                {
                    // Passing false keeps the delete from throwing when the key is absent; with no
                    // key, HID verification answers 2.
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                    Assert.Equal(2, (int)client.Call("DriverVerifier", "VerifyDriver", "Hid")["result"]);

                    using (var driver = Registry.LocalMachine.CreateSubKey(key))
                    {
                        driver.SetValue("ImagePath", @"\SystemRoot\System32\drivers\bthid.sys");
                    }
                    string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    // The test expects the \SystemRoot prefix of ImagePath to be replaced by the
                    // Windows folder.
                    Assert.Equal(windows + @"\System32\drivers\bthid.sys", (string)client.Call("DriverVerifier", "GetBuildVersion", "Hid")["result"]);
                    // Once the key exists, HID verifies with 0, while the Usb name gets -1.
                    Assert.Equal(0, (int)client.Call("DriverVerifier", "VerifyDriver", "Hid")["result"]);
                    Assert.Equal(-1, (int)client.Call("DriverVerifier", "VerifyDriver", "Usb")["result"]);
                }
                finally
                {
                    // Runs even when an assertion fails, so the test key does not stay in the
                    // machine's registry.
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
            }
        }

        [Fact]
        public void JsonValuesComeThroughARoundTripWithTheirTypes()
        {
            using (var client = new PipeClient())
            {
                ValueSet received = null;
                // This handler echoes each message straight back as its reply and keeps the
                // ValueSet it was converted to.
                client.Server.MessageReceived += (message, reply) =>
                {
                    received = message;
                    reply(message);
                };
                var sent = JObject.Parse(@"{""class"":""Echo"",""int"":7,""double"":1.5,""bool"":true,""text"":""2026-12-14"",
                    ""set"":{""inner"":-2},""numbers"":[1.5,2.5],""sets"":[{""a"":1},{""b"":""c""}]}");

                int id = client.SendMessage(sent);
                var echoed = client.Take(json => (int?)json["id"] == id)["response"];

                // The echo must equal the sent JSON, and the ValueSet must hold whole numbers as
                // int, fractions as double, the text as a string, nested objects as ValueSet and
                // arrays as arrays.
                Assert.True(JToken.DeepEquals(sent, echoed), echoed.ToString());
                Assert.IsType<int>(received["int"]);
                Assert.IsType<double>(received["double"]);
                Assert.IsType<bool>(received["bool"]);
                Assert.IsType<string>(received["text"]);
                Assert.IsType<int>(((ValueSet)received["set"])["inner"]);
                Assert.Equal(new[] { 1.5, 2.5 }, received["numbers"]);
                Assert.IsType<ValueSet>(((object[])received["sets"]).Last());
            }
        }
    }
}
