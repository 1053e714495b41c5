/*
 * Serves a fresh Rig's InputParts on a named pipe and connects a client to it, so tests use the
 * same line-per-message JSON protocol an app would. Requests go out as envelopes holding an id and
 * a message, with ids counted from 1. A background task parses each incoming line into a shared
 * list under its lock and pulses any waiters. Take and its wrappers remove the first matching line
 * and block for up to five seconds, which pairs replies with requests by id and events by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brimerix.Ipc;
using Brimerix.Swig.bluetooth;
using Brimerix.Windows;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brimerix.Input.Tests
{
    /// <summary>
    /// The program's classes served on a real pipe, and a client that speaks the protocol to it.
    /// </summary>
    public sealed class PipeClient : IDisposable
    {
        public readonly Rig Rig = new Rig();
        public readonly NamedPipeServer Server;
        private readonly NamedPipeClientStream _pipe;
        private readonly StreamWriter _writer;
        private readonly List<JObject> _received = new List<JObject>();
        private int _nextId;

        public PipeClient()
        {
            MainThreadDispatcher.Initialize(new SynchronizationContext());
            // A new GUID per instance keeps pipe names apart between tests.
            string name = "Brimerix.Input.Tests." + Guid.NewGuid().ToString("N");
            Server = new NamedPipeServer(name);
            Rig.Parts.Serve(Server, new BluetoothPeerManager());
            Server.Start();

            _pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            _pipe.Connect(5000);
            // UTF8Encoding(false) writes no byte order mark, which would otherwise precede the
            // first JSON line; AutoFlush sends each line at once.
            _writer = new StreamWriter(_pipe, new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(_pipe, new UTF8Encoding(false));
            Task.Run(() =>
            {
                string line;
                // Runs until ReadLine returns null when the pipe closes; PulseAll wakes any Take
                // waiting on the list.
                while ((line = reader.ReadLine()) != null)
                {
                    lock (_received)
                    {
                        _received.Add(JObject.Parse(line));
                        Monitor.PulseAll(_received);
                    }
                }
            });
        }

        /// <summary>
        /// A request of the class and function with the values as param1, param2, ….
        /// </summary>
        public int Send(string className, string function, params object[] values)
        {
            var message = new JObject { { "class", className }, { "function", function } };
            for (int i = 0; i < values.Length; i++)
            {
                // For example, Send("InputSender", "StopSendingMouse", 0.25) adds "param1":
                // {"value": 0.25}.
                message.Add($"param{i + 1}", new JObject { { "value", JToken.FromObject(values[i]) } });
            }
            return SendMessage(message);
        }

        public int SendMessage(JObject message)
        {
            int id = Interlocked.Increment(ref _nextId);
            // Formatting.None keeps the whole envelope on one line, as the line-per-message
            // framing needs.
            _writer.WriteLine(new JObject { { "id", id }, { "message", message } }.ToString(Newtonsoft.Json.Formatting.None));
            return id;
        }

        /// <summary>
        /// The first reply to the request.
        /// </summary>
        public JObject Call(string className, string function, params object[] values)
        {
            int id = Send(className, function, values);
            return (JObject)Take(json => (int?)json["id"] == id)["response"];
        }

        /// <summary>
        /// Takes the first received line that matches, waiting up to five seconds for it.
        /// </summary>
        public JObject Take(Func<JObject, bool> match)
        {
            var watch = Stopwatch.StartNew();
            lock (_received)
            {
                while (true)
                {
                    var found = _received.FirstOrDefault(match);
                    if (found != null)
                    {
                        _received.Remove(found);
                        return found;
                    }
                    Assert.True(watch.ElapsedMilliseconds < 5000, "nothing came in time");
                    // Wait releases the lock for up to 100 ms so the reader can add lines; the
                    // assertion above fails the test once five seconds have passed without a
                    // match.
                    Monitor.Wait(_received, 100);
                }
            }
        }

        /// <summary>
        /// Whether a received line that matches is there, not taken yet.
        /// </summary>
        public bool Holds(Func<JObject, bool> match)
        {
            lock (_received)
            {
                return _received.Any(match);
            }
        }

        /// <summary>
        /// Lines with no message yield null through ?[] and do not match; the message object is
        /// returned without its envelope.
        /// </summary>
        public JObject TakeEvent(string name) => (JObject)Take(json => (string)json["message"]?["event"] == name)["message"];

        public static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "the condition did not hold in time");
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // Closing the client end is what lets the server see a disconnection; the server
            // itself is not disposed here.
            _pipe.Dispose();
        }
    }
}
