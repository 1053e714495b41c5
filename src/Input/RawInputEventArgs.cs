/*
 * Wraps one raw input record so it can travel through a standard EventArgs-based event.
 */
using Linearstar.Windows.RawInput;
using System;

namespace Brimerix.Input
{
    public class RawInputEventArgs : EventArgs
    {
        public RawInputEventArgs(RawInputData data)
        {
            Data = data;
        }
        public RawInputData Data { get; }
    }
}
