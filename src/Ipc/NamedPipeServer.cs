/*
 * Accepts one companion-app client at a time on a named pipe and exchanges JSON lines with it.
 * ServeAsync makes a fresh pipe for each connection, and ServeConnectionAsync publishes that
 * connection's writer, reads requests until the client closes, then clears the writer.
 * HandleRequest hands each message to MessageReceived with a reply callback bound to its own
 * connection. Every reply and event goes through WriteAsync under one lock.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brimerix.Errors;
using Brimerix.UiCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Foundation.Collections;

namespace Brimerix.Ipc
{
    /// <summary>
    /// The pipe to the companion app, this program being the server: one JSON object a line, in
    /// UTF-8. A request {"id":1,"message":{...}} gets {"id":1,"response":{...}} for each call of
    /// its reply callback; SendMessageSafe writes the event {"message":{...}}.
    /// </summary>
    public class NamedPipeServer : IIpcConnectableDuplexPipe
    {
        /// <summary>
        /// No byte order mark is written, so the first bytes the client reads belong to the first
        /// JSON object.
        /// </summary>
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        /// <summary>
        /// Keeps date-like strings in requests as strings instead of turning them into dates.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private readonly string _pipeName;
        // Guards _writer, so that writes never interleave.
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The current connection's writer, or null between connections; SendMessageSafe writes
        /// here, and a reply is written only while its own writer is still this one.
        /// </summary>
        private StreamWriter _writer;

        public NamedPipeServer(string pipeName)
        {
            _pipeName = pipeName;
        }

        public event Action<bool> ConnectionStateChanged;
        public event Action<ValueSet, Func<ValueSet, Task>> MessageReceived;

        /// <summary>
        /// Serves one connection after another, in the background.
        /// </summary>
        public void Start()
        {
            Logger.Log($"pipe={_pipeName}");
            Task.Run(ServeAsync);
        }

        public async Task SendMessageSafe(ValueSet message)
        {
            await WriteAsync(null, new JObject { { "message", ValueSetJson.ToJson(message) } });
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                try
                {
                    // With one instance allowed, a second client cannot connect until this
                    // connection ends and the loop makes the next pipe.
                    using (var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await pipe.WaitForConnectionAsync();
                        await ServeConnectionAsync(pipe);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(ExceptionUtils.ToStringNoStack(e));
                    // The pause keeps a failure that repeats at once from spinning the loop.
                    await Task.Delay(1000);
                }
            }
        }

        private async Task ServeConnectionAsync(Stream pipe)
        {
            // AutoFlush pushes each line to the client as soon as WriteLineAsync finishes.
            var writer = new StreamWriter(pipe, Utf8) { AutoFlush = true };
            await SetWriterAsync(writer);
            Logger.Log("Connected");
            ConnectionStateChanged?.Invoke(true);
            try
            {
                var reader = new StreamReader(pipe, Utf8);
                string line;
                // Null means the client closed its end.
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    HandleRequest(line, writer);
                }
            }
            catch (IOException e)
            {
                // A broken pipe only ends this connection; other exceptions reach ServeAsync,
                // after the finally below has run.
                Logger.Log(level_enum.warning, ExceptionUtils.ToStringNoStack(e));
            }
            finally
            {
                // Cleared before the event, so sends made from disconnect handlers and later are
                // dropped.
                await SetWriterAsync(null);
                Logger.Log("Disconnected");
                ConnectionStateChanged?.Invoke(false);
            }
        }

        /// <summary>
        /// Hands the request to the handlers without waiting for it, so a request never waits for
        /// an earlier one.
        /// </summary>
        private void HandleRequest(string line, StreamWriter writer)
        {
            JObject request;
            try
            {
                request = JsonConvert.DeserializeObject<JObject>(line, JsonSettings);
            }
            catch (JsonException e)
            {
                Logger.Error($"Bad request: {ExceptionUtils.ToStringNoStack(e)}");
                return;
            }
            // The line "null" parses to a null object and also ends up here.
            if (!(request?["message"] is JObject message))
            {
                Logger.Error("Request without a message");
                return;
            }

            // Copied into each reply so the client can match replies to this request.
            JToken id = request["id"];
            ValueSet valueSet = ValueSetJson.ToValueSet(message);
            Func<ValueSet, Task> reply = response =>
                WriteAsync(writer, new JObject { { "id", id }, { "response", ValueSetJson.ToJson(response) } });
            // Run off the read loop, so a slow handler does not hold up reading the next line.
            Task.Run(() => MessageReceived?.Invoke(valueSet, reply));
        }

        private async Task SetWriterAsync(StreamWriter writer)
        {
            await _writeLock.WaitAsync();
            _writer = writer;
            _writeLock.Release();
        }

        /// <summary>
        /// Writes one line on the given connection, or on the current one when none is given;
        /// without a connection it logs and returns.
        /// </summary>
        private async Task WriteAsync(StreamWriter writer, JObject json)
        {
            await _writeLock.WaitAsync();
            try
            {
                // A reply passes its own connection's writer; an event passes null and takes the
                // current one.
                writer = writer ?? _writer;
                // A reply whose connection has ended is dropped, even if a new client has
                // connected since, so it never reaches the wrong client.
                if (writer == null || writer != _writer)
                {
                    Logger.Log(level_enum.warning, $"Not connected, dropped {json.ToString(Formatting.None)}");
                    return;
                }
                await writer.WriteLineAsync(json.ToString(Formatting.None));
            }
            catch (IOException e)
            {
                Logger.Log(level_enum.warning, ExceptionUtils.ToStringNoStack(e));
            }
            finally
            {
                // Released even after a failed write, so later writes are not blocked.
                _writeLock.Release();
            }
        }
    }
}
