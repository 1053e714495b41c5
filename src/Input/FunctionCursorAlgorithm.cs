/*
 * Turns a raw integer mouse delta into a scaled logical delta. The delta's length is passed
 * through the first function in the list whose input range contains it, and the direction is kept.
 * SamplesKey is a value-equality key for an integer (Dx, Dy) pair.
 */
using Brimerix.UiCommon;
using System;
using System.Collections.Generic;

namespace Brimerix.Input
{
    public class FunctionCursorAlgorithm: ICursorMoveAlgorithm
    {
        private readonly List<IMathFunction<double, double>> _funcs =
                new List<IMathFunction<double, double>>();
        
        public FunctionCursorAlgorithm(List<IMathFunction<double, double>> funcs)
        {
            Logger.Log($"funcs count={funcs.Count}");
            _funcs = funcs;
        }

        /// <summary>
        /// Scales the vector so its new length is the function's output. For example, dx=3, dy=4
        /// gives a length of 5; if the first matching function returns 10, the factor is 2 and the
        /// result is (6, 8). Range bounds are inclusive at both ends, and list order decides which
        /// function wins when ranges overlap.
        /// </summary>
        public void CalcLogicalDelta(int dx, int dy, out double logicalDx, out double logicalDy)
        {
            logicalDx = 0;
            logicalDy = 0;
            double vecSize = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
            // A zero move returns (0, 0) early, which also avoids dividing by zero below.
            if (vecSize == 0)
            {
                return;
            }

            double valueVecSize = 0;
            bool valueFound = false;
            foreach (IMathFunction<double, double> func in _funcs)
            {
                if (vecSize >= func.XMin && vecSize <= func.XMax)
                {
                    valueFound = true;
                    valueVecSize = func.Calc(vecSize);
                    break;
                }
            }
            // A length outside every function's range leaves both outputs at zero, so the move is
            // dropped and only logged.
            if (!valueFound)
            {
                Logger.Log(level_enum.error, $"No value for vecSize {vecSize}");
                return;
            }
            
            double unitVecSize = valueVecSize / vecSize;
            logicalDx = unitVecSize * dx;
            logicalDy = unitVecSize * dy;
        }
    }

    public class SamplesKey
    {
        public int Dx;
        public int Dy;

        /// <summary>
        /// Two keys are equal exactly when both coordinates match, and GetHashCode mixes the same
        /// two fields, so equal keys hash alike in dictionaries and sets.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SamplesKey key &&
                   Dx == key.Dx &&
                   Dy == key.Dy;
        }

        public override int GetHashCode()
        {
            var hashCode = 1275494903;
            hashCode = hashCode * -1521134295 + Dx.GetHashCode();
            hashCode = hashCode * -1521134295 + Dy.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return $"({Dx},{Dy})";
        }
    }
}
