/*
 * Receives app-service messages over a duplex IPC pipe and dispatches them by their "function"
 * string to set up and control remote cursor analysis. SetCursorPlane updates a shared remote
 * cursor plane in place. SetCursorAlgorithm sets the mouse clip and builds the forward cursor-move
 * algorithm, and for sampled input also installs a reversed algorithm on the mouse transitioner
 * that holds that same plane. StartCursorAnalyzer hands the most recently built algorithm to the
 * position analyzer, so it should follow SetCursorAlgorithm; otherwise null is passed. Both
 * StopCursorAnalyzer and a pipe disconnect stop the analyzer.
 */
using global::Windows.Foundation.Collections;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Brimerix.Input
{
    /// <summary>
    /// Message handler bound to the pipe through the base class; all state changes happen in
    /// response to messages or pipe connection events.
    /// </summary>
    public class CursorAnalyzerProxy : BaseAppServiceMessageHandler
    {
        private readonly IIpcConnectableDuplexPipe _pipe;
        private readonly RemoteCursorPositionAnalyzer _remoteCursorPositionAnalyzer;
        private readonly MouseMoveModifier _mouseModifier;
        /// <summary>
        /// Stays null until a SetCursorAlgorithm message with selector 0 or 1 parses completely,
        /// and each later successful one replaces it; other selector values leave it unchanged.
        /// </summary>
        private ICursorMoveAlgorithm _algorithm = null;
        private IMouseTransitioner _mouseTransitioner;
        /// <summary>
        /// Passed by reference into the reversed sampled algorithm, so ParseCursorPlane's in-place
        /// Update changes the object that algorithm holds.
        /// </summary>
        private RemoteCursorPlane _remoteCursorPlane;

        public CursorAnalyzerProxy(
                IIpcConnectableDuplexPipe pipe, 
                RemoteCursorPositionAnalyzer remoteCursorPositionAnalyzer,
                MouseMoveModifier mouseModifier,
                RemoteCursorPlane remoteCursorPlane,
                IMouseTransitioner mouseTransitioner
            ) : base(pipe, "RemoteCursorAnalyzer")
        {
            _pipe = pipe;
            _remoteCursorPositionAnalyzer = remoteCursorPositionAnalyzer;
            _mouseModifier = mouseModifier;

            // Subscribed here so that a dropped connection stops analysis even when no
            // StopCursorAnalyzer message arrives.
            _pipe.ConnectionStateChanged += Pipe_ConnectionStateChanged;
            _remoteCursorPlane = remoteCursorPlane;
            _mouseTransitioner = mouseTransitioner;
        }

        protected async override Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            string function;
            // A message with no string "function" entry is dropped without any response.
            if (!message.TryGetValueTyped("function", out function))
            {
                return;
            }

            Logger.Log($"func={function}");

            // Unrecognised function names fall through with no response. Each known name always
            // replies with result 0, even when parsing failed and only an error was logged.
            switch (function)
            {
                case "StartCursorAnalyzer":
                    Start(message);
                    await response(new ValueSet { { "result", 0 } });
                    break;
                case "StopCursorAnalyzer":
                    Stop();
                    await response(new ValueSet { { "result", 0 } });
                    break;
                case "SetCursorPlane":
                    ParseCursorPlane(message);
                    await response(new ValueSet { { "result", 0 } });
                    break;
                case "SetCursorAlgorithm":
                    ParseCursorAlgorithm(message);
                    await response(new ValueSet { { "result", 0 } });
                    break;
            }
        }

        /// <summary>
        /// Reads param1 (int selector), param3 (int clip) and param4 (double maximum jump), each
        /// wrapped in a ValueSet under "value". Returns on the first missing one before changing
        /// anything.
        /// </summary>
        private void ParseCursorAlgorithm(ValueSet message)
        {
            ValueSet param1;
            if (!message.TryGetValueTyped("param1", out param1))
            {
                Logger.Log(level_enum.error, "No param1");
                return;
            }

            int algorithm;
            if (!param1.TryGetValueTyped("value", out algorithm))
            {
                Logger.Log(level_enum.error, "No param1  value");
                return;
            }

            ValueSet param3;
            if (!message.TryGetValueTyped("param3", out param3))
            {
                Logger.Log(level_enum.error, "No param3");
                return;
            }

            int clip;
            if (!param3.TryGetValueTyped("value", out clip))
            {
                Logger.Log(level_enum.error, "No param3 value");
                return;
            }

            ValueSet param4;
            if (!message.TryGetValueTyped("param4", out param4))
            {
                Logger.Log(level_enum.error, "No param4");
                return;
            }

            double absoluteMaxJump;
            if (!param4.TryGetValueTyped("value", out absoluteMaxJump))
            {
                Logger.Log(level_enum.error, "No param4 value");
                return;
            }

            // The clip is applied before param2 is checked. A message that then lacks param2
            // therefore leaves the new clip in place alongside the previous algorithm.
            _mouseModifier.Clip = clip;

            if (algorithm == 0) // "sampled"
            {
                ValueSet param2;
                if (!message.TryGetValueTyped("param2", out param2))
                {
                    Logger.Log(level_enum.error, "No param2");
                    return;
                }

                IReadOnlyList<double> value;
                if (!param2.TryGetValueTyped("value", out value))
                {
                    Logger.Log(level_enum.error, "No param2 value");
                    return;
                }

                // The flat sample list is materialised once and fed to both formatters, so the
                // forward and reversed algorithms come from identical samples.
                var valuesList = value.ToList();

                // first algorithm: pixel to coordinate
                Dictionary<SamplesKey, Point> pixelToCoordinatesMap = SampledCursorAlgorithm.FormatSamples(valuesList);
                // The forward pixel-to-coordinate algorithm is only stored here; it takes effect
                // at the next Start.
                _algorithm = new SampledCursorAlgorithm(pixelToCoordinatesMap, absoluteMaxJump);

                // second algorithm: coordinate to pixel
                SortedDictionary<double, int> pixelToCoordinatesReversedMap = SampledCursorReversedAlgorithm.FormatSamplesToSingleAxisMap(valuesList);
                var algorithmReversed = new SampledCursorReversedAlgorithm(_remoteCursorPlane, pixelToCoordinatesReversedMap, absoluteMaxJump);
                // Unlike the forward algorithm, the reversed one goes straight to the
                // transitioner, so it takes effect without a Start.
                _mouseTransitioner.SetAlgorithm(algorithmReversed);
            }
            else if (algorithm == 1) // "function"
            {
                ValueSet param2;
                if (!message.TryGetValueTyped("param2", out param2))
                {
                    Logger.Log(level_enum.error, "No param2");
                    return;
                }

                IReadOnlyList<object> coefs;
                if (!param2.TryGetValueTyped("value", out coefs))
                {
                    Logger.Log(level_enum.error, "No value");
                    return;
                }

                // Each coefficient entry that has all five doubles yields one parabola. Entries
                // missing any key are skipped silently, so an input with none valid still replaces
                // the algorithm with an empty function list.
                List<IMathFunction<double, double>> funcs = new List<IMathFunction<double, double>>();
                // The foreach casts each element to ValueSet, so an element of another type throws
                // InvalidCastException rather than being skipped.
                foreach (ValueSet coef in coefs)
                {
                    double aCoeff, bCoeff, cCoeff, xMin, xMax;
                    if (coef.TryGetValueTyped("ACoeff", out aCoeff) &&
                        coef.TryGetValueTyped("BCoeff", out bCoeff) &&
                        coef.TryGetValueTyped("CCoeff", out cCoeff) &&
                        coef.TryGetValueTyped("XMin", out xMin) &&
                        coef.TryGetValueTyped("XMax", out xMax))
                    {
                        var func = new ParabolicFunction
                        {
                            A = aCoeff,
                            B = bCoeff,
                            C = cCoeff,
                            XMin = xMin,
                            XMax = xMax
                        };

                        funcs.Add(func);
                    }
                }

                // This branch does not touch the transitioner, so a reversed algorithm installed
                // by an earlier sampled message stays active.
                _algorithm = new FunctionCursorAlgorithm(funcs);
            }
        }

        /// <summary>
        /// Needs all four parameters. Any missing one returns before Update, leaving the plane
        /// exactly as it was.
        /// </summary>
        private void ParseCursorPlane(ValueSet message)
        {
            ValueSet param1;
            int width;
            if (!message.TryGetValueTyped("param1", out param1) ||
                !param1.TryGetValueTyped("value", out width))
            {
                Logger.Log(level_enum.error, "No param1");
                return;
            }

            ValueSet param2;
            int height;
            if (!message.TryGetValueTyped("param2", out param2) ||
                !param2.TryGetValueTyped("value", out height))
            {
                Logger.Log(level_enum.error, "No param2");
                return;
            }

            ValueSet param3;
            double scale;
            if (!message.TryGetValueTyped("param3", out param3) ||
                !param3.TryGetValueTyped("value", out scale))
            {
                Logger.Log(level_enum.error, "No param3");
                return;
            }

            ValueSet param4;
            int eventsClip;
            if (!message.TryGetValueTyped("param4", out param4) ||
                !param4.TryGetValueTyped("value", out eventsClip))
            {
                Logger.Log(level_enum.error, "No param4");
                return;
            }

            // Because scale is a double, the sizes are divided as doubles and then truncated. With
            // width 1920, height 1080, scale 1.5 and eventsClip 30, this gives 1280 by 720 and a
            // clip of 20.0. With scale 0, the double division gives infinity, and the int cast of
            // that result is not a usable size.
            _remoteCursorPlane.Update(width, height, scale, (int)(width / scale), (int)(height / scale), eventsClip / scale);
            Logger.Log($"RemoteCursorPlane={_remoteCursorPlane}");
        }

        private void Start(ValueSet message)
        {
            Logger.LogFunction();

            // A null start point means one of the coordinates was absent; the analyzer is still
            // started.
            Point? startPoint = ParseStartPoint(message);

            // Uses whatever algorithm the last SetCursorAlgorithm left, including null if none has
            // succeeded yet.
            _remoteCursorPositionAnalyzer.Start(_algorithm, startPoint);
        }

        /// <summary>
        /// X comes from param1 and Y from param2, and both are required. For example, param1 value
        /// 12.5 and param2 value 40 give Point(12.5, 40). Missing values are logged at the default
        /// level rather than as errors.
        /// </summary>
        private Point? ParseStartPoint(ValueSet message)
        {
            ValueSet param1;
            double startX;
            if (!message.TryGetValueTyped("param1", out param1) ||
                !param1.TryGetValueTyped("value", out startX))
            {
                Logger.Log("No param1");
                return null;
            }

            ValueSet param2;
            double startY;
            if (!message.TryGetValueTyped("param2", out param2) ||
                !param2.TryGetValueTyped("value", out startY))
            {
                Logger.Log("No param2");
                return null;
            }

            return new Point(startX, startY);
        }

        private void Stop()
        {
            Logger.LogFunction();
            // Shared by the StopCursorAnalyzer message and the disconnect handler; only the
            // analyzer is stopped, while the algorithm, clip and plane are kept for a later Start.
            _remoteCursorPositionAnalyzer.Stop();
        }

        private void Pipe_ConnectionStateChanged(bool connected)
        {
            Logger.Log($"Connect = {connected}");
            // Reconnection does nothing by itself; analysis resumes only when a new
            // StartCursorAnalyzer message arrives.
            if (!connected)
            {
                Stop();
            }
        }
    }
}
