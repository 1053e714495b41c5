using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Brimerix.UiCommon
{
    /// <summary>
    /// Writes one line a call to standard output: time, level, calling class and member, message.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(level_enum.info, message, member, file);
        }

        public static void Log(level_enum level, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(level, message, member, file);
        }

        public static void LogFunction([CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(level_enum.debug, "", member, file);
        }

        public static void Error(string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            Write(level_enum.error, message, member, file);
        }

        private static void Write(level_enum level, string message, string member, string file)
        {
            // The caller's file is named after its class in this project.
            string className = Path.GetFileNameWithoutExtension(file.Replace('\\', '/'));
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {className}.{member}: {message}");
        }
    }
}
