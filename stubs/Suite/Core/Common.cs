// Stand-ins for the suite's logging (lines to standard error), string encoding and password quality rule.
using System;
using System.Globalization;
using System.Linq;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    public static class Log<T>
    {
        public static void Debug(IFormatProvider provider, string message) => Write("DEBUG", message, null);
        public static void Info(IFormatProvider provider, string message) => Write("INFO", message, null);
        public static void Info(IFormatProvider provider, string message, Exception exception) => Write("INFO", message, exception);
        public static void Info(IFormatProvider provider, string format, params object[] args) => Write("INFO", string.Format(provider, format, args), null);
        public static void Warn(IFormatProvider provider, string message) => Write("WARN", message, null);
        public static void Error(string message) => Write("ERROR", message, null);
        public static void Error(string message, Exception exception) => Write("ERROR", message, exception);
        public static void Error(IFormatProvider provider, string message) => Write("ERROR", message, null);
        public static void Error(IFormatProvider provider, string message, Exception exception) => Write("ERROR", message, exception);
        public static void Error(IFormatProvider provider, string format, params object[] args) => Write("ERROR", string.Format(provider, format, args), null);

        private static void Write(string level, string message, Exception exception)
        {
            Console.Error.WriteLine("{0:HH:mm:ss} {1} {2}: {3}{4}", DateTime.Now, level, typeof(T).Name, message, exception == null ? string.Empty : " " + exception.Message);
        }
    }

    public static class LogManager
    {
        public static Logger GetCurrentClassLogger() => new Logger();
    }

    public class Logger
    {
        public void Error(string message) => Log<Logger>.Error(message);
    }
}

namespace Tallatix.Common
{
    public static class Encryption
    {
        public static string EncodeString(string plain) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plain));
    }
}

namespace Lannetra.Components.BalloonControls
{
    /// <summary>The minimum rule: at least 8 characters, at least one letter and at least one digit.</summary>
    public class PasswordQuality
    {
        public bool LannetraMinimumRequirementsMet { get; private set; }

        public void Calculate(string password)
        {
            password = password ?? string.Empty;
            LannetraMinimumRequirementsMet = password.Length >= 8 && password.Any(char.IsLetter) && password.Any(char.IsDigit);
        }
    }
}
