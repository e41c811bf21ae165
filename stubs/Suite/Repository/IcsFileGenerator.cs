// Stands in for the suite's IcsFileGenerator (iCalendar file of an all-day appointment).
using System;
using System.Globalization;
using System.Text;

namespace Lannetra.AbsentTimes.ComponentsBridge.IcsFiles
{
    public static class IcsFileGenerator
    {
        /// <summary>All-day event from the day of <paramref name="start"/> through the day of <paramref name="end"/>.</summary>
        public static byte[] CreateIcsForFullTimeAppointment(string subject, string location, DateTime start, DateTime end)
        {
            var sb = new StringBuilder();
            sb.Append("BEGIN:VCALENDAR\r\n")
              .Append("VERSION:2.0\r\n")
              .Append("PRODID:-//StandIn//Fehlzeiten//DE\r\n")
              .Append("BEGIN:VEVENT\r\n")
              .Append("UID:").Append(Guid.NewGuid().ToString("D")).Append("\r\n")
              .Append("DTSTAMP:").Append(DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n")
              .Append("DTSTART;VALUE=DATE:").Append(start.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append("\r\n")
              .Append("DTEND;VALUE=DATE:").Append(end.Date.AddDays(1).ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append("\r\n")
              .Append("SUMMARY:").Append(Escape(subject)).Append("\r\n")
              .Append("TRANSP:OPAQUE\r\n")
              .Append("END:VEVENT\r\n")
              .Append("END:VCALENDAR\r\n");
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        private static string Escape(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
