using System;
using Brimerix.UiCommon;

namespace Brimerix
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Logger.Log($"{Version.ProductName} {Version.FullVersion}");
        }
    }
}
