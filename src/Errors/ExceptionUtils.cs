using System;
using System.Text;

namespace Brimerix.Errors
{
    public static class ExceptionUtils
    {
        /// <summary>
        /// The type and message of the exception and of each inner one, without stack traces.
        /// </summary>
        public static string ToStringNoStack(Exception exception)
        {
            var text = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (text.Length > 0)
                {
                    text.Append(" ---> ");
                }
                text.Append(e.GetType().FullName).Append(": ").Append(e.Message);
            }
            return text.ToString();
        }
    }
}
