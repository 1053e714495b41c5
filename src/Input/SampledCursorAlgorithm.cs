/*
 * Converts a raw mouse delta into a logical cursor delta by looking it up in a table of measured
 * samples. FormatSamples builds that table from a flat list, and CalcLogicalDelta reads it, using
 * a fixed jump size for deltas at the HID limit.
 */
using Brimerix.UiCommon;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Brimerix.Input
{
    public class SampledCursorAlgorithm : ICursorMoveAlgorithm
    {
        /// <summary>
        /// These are the positions inside each group of SamplesStride values in the flat list: raw
        /// dx, raw dy, then the measured logical x and y.
        /// </summary>
        public const int DxOffset = 0;
        public const int DyOffset = 1;
        public const int LogicalXOffset = 2;
        public const int LogicalYOffset = 3;
        public const int SamplesStride = 4;

        public static Dictionary<SamplesKey, Point> FormatSamples(List<double> samples)
        {
            var samplesDict = new Dictionary<SamplesKey, Point>();
            if (samples.Count % SamplesStride != 0)
            {
                Logger.Error($"Invalid samples count {samples.Count}");
                return samplesDict;
            }

            // Each group of four becomes one entry; the raw deltas are truncated to int, and a
            // repeated (dx, dy) pair makes Dictionary.Add throw.
            for (int i = 0; i < samples.Count; i += SamplesStride)
            {
                var key = new SamplesKey()
                {
                    Dx = (int)samples[i + DxOffset],
                    Dy = (int)samples[i + DyOffset],
                };
                var value = new Point()
                {
                    X = samples[i + LogicalXOffset],
                    Y = samples[i + LogicalYOffset],
                };
                samplesDict.Add(key, value);
                
            }
            return samplesDict;
        }

        private Dictionary<SamplesKey, Point> _logicalMap = new Dictionary<SamplesKey, Point>();
        private readonly double _absoluteMaxJump;

        public SampledCursorAlgorithm(Dictionary<SamplesKey, Point> logicalMap, double absoluteMaxJump)
        {
            Logger.Log($"map size={logicalMap.Count}");
            _logicalMap = logicalMap;
            _absoluteMaxJump = absoluteMaxJump;
        }

        public void CalcLogicalDelta(int dx, int dy, out double logicalDx, out double logicalDy)
        {
            logicalDx = 0;
            logicalDy = 0;
            int xAbs = Math.Abs(dx);
            int yAbs = Math.Abs(dy);
            int xDir = dx < 0 ? -1 : 1;
            int yDir = dy < 0 ? -1 : 1;

            // An axis at the HID limit moves by _absoluteMaxJump in the direction of its sign, and
            // the other axis moves by zero unless it is also at the limit.
            if (xAbs == PassthroughConfig.MAX_HID_DELTA || yAbs == PassthroughConfig.MAX_HID_DELTA)
            {
                // cursor move reached edge of screen
                logicalDx = xAbs == PassthroughConfig.MAX_HID_DELTA ? xDir * _absoluteMaxJump : 0;
                logicalDy = yAbs == PassthroughConfig.MAX_HID_DELTA ? yDir * _absoluteMaxJump : 0;
                return;
            }

            // Keys store the larger magnitude first, so one sample serves both axis orders and all
            // signs: dx=-1, dy=3 looks up (3,1) and yields (-sample.Y, sample.X).
            bool isXDominant = xAbs >= yAbs;
            var key = isXDominant ? new SamplesKey() { Dx = xAbs, Dy = yAbs } : new SamplesKey() { Dx = yAbs, Dy = xAbs };
            Point samples;
            if (!_logicalMap.TryGetValue(key, out samples))
            {
                Logger.Error($"No value for {key}");
                // With no matching key both outputs stay zero, so the move goes untracked.
                return;
            }

            logicalDx = xDir * (isXDominant ? samples.X : samples.Y);
            logicalDy = yDir * (isXDominant ? samples.Y : samples.X);
            if (PassthroughConfig.DEBUG_COORDS)
            {
                Logger.Log($"delta={dx},{dy} logical delta={logicalDx},{logicalDy}");
            }
        }
    }
}
