using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Brimerix.Geometry;
using Brimerix.Input;
using Brimerix.UiCommon;
using Xunit;

namespace Brimerix.Input.Tests
{
    public class AlgorithmTests
    {
        [Fact]
        public void FunctionAlgorithmScalesByThePieceThatHoldsTheLength()
        {
            var algorithm = new FunctionCursorAlgorithm(new List<IMathFunction<double, double>>
            {
                new ParabolicFunction { A = 0, B = 1, C = 0, XMin = 0, XMax = 4 },
                new ParabolicFunction { A = 0, B = 2, C = 0, XMin = 4, XMax = 10 },
            });

            algorithm.CalcLogicalDelta(-3, 4, out double dx, out double dy);
            Assert.Equal(-6, dx, 6);
            Assert.Equal(8, dy, 6);

            algorithm.CalcLogicalDelta(30, 40, out dx, out dy);
            Assert.Equal(0, dx);
            Assert.Equal(0, dy);
        }

        private static SampledCursorReversedAlgorithm ReversedAlgorithm(RemoteCursorPlane plane)
        {
            // dx, dy, logical x, logical y: single-axis samples of 10, 50 and 300 logical units.
            var samples = new List<double> { 2, 0, 10, 0, 8, 0, 50, 0, 40, 0, 300, 0, 5, 5, 20, 20 };
            return new SampledCursorReversedAlgorithm(plane, SampledCursorReversedAlgorithm.FormatSamplesToSingleAxisMap(samples), 500);
        }

        [Fact]
        public void ReversedAlgorithmPlansLongMovesInLargestStepsThenTheNearestSample()
        {
            var plane = new RemoteCursorPlane();
            plane.Update(1920, 1080, 1, 1920, 1080, 10);
            var algorithm = ReversedAlgorithm(plane);

            var moves = algorithm.CalculateRequiredMoves(new Point(1000, 500), new Point(0, 455), RectangleEdge.BottomLeft, 5);

            // 1000 left: three steps of 300, the 100 left over by the nearest sample, 50; 45 up by 50.
            Assert.Equal(new[] { "(-40,0)", "(-40,0)", "(-40,0)", "(-8,0)", "(0,-8)" },
                moves.Select(m => $"({m.Dx},{m.Dy})"));
        }

        [Fact]
        public void ReversedAlgorithmFirstJumpsToTheResetCornerFromAnUnknownPosition()
        {
            var plane = new RemoteCursorPlane();
            plane.Update(1920, 1080, 1, 1920, 1080, 10);
            var algorithm = ReversedAlgorithm(plane);

            var moves = algorithm.CalculateRequiredMoves(null, new Point(1910, 20), RectangleEdge.TopRight, 5);

            // 1920 / 500 + 1 jumps to the top right, the last one waiting, then 10 down from the inset.
            int max = PassthroughConfig.MAX_HID_DELTA;
            Assert.Equal(4, algorithm.GetMaxJumpsForWholeScreen());
            Assert.All(moves.Take(4), m => Assert.Equal((max, -max), (m.Dx, m.Dy)));
            Assert.Equal(new[] { 0, 0, 0, 200 }, moves.Take(4).Select(m => m.DelayAfter));
            Assert.Equal(new[] { "(0,2)" }, moves.Skip(4).Select(m => $"({m.Dx},{m.Dy})"));
        }
    }
}
