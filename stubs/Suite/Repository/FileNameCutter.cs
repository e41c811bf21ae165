// Stands in for the suite's FileNameCutter (shortens a file name to 60 characters, keeping its extension).
using System.IO;

namespace Lannetra.AbsentTimes.ComponentsBridge.RepairCode
{
    public static class FileNameCutter
    {
        public static string ShortenFileName60(string fileName)
        {
            const int max = 60;
            if (fileName == null || fileName.Length <= max)
                return fileName;
            string extension = Path.GetExtension(fileName);
            if (extension.Length >= max)
                return fileName.Substring(0, max);
            return fileName.Substring(0, max - extension.Length) + extension;
        }
    }
}
