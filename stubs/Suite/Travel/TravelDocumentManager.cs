// Stand-in for the travel-expense module's document store: files of a trip under <data folder>/Reisekosten/F<company>/<trip number>/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lannetra.TravelExpenses.Interfaces;
using Tallatix.BusinessComponents.Core.Objects;
using Valvavel.Core.Persistence;

namespace StandIn.Travel
{
    public class TravelDocumentManager : ITravelDocumentManager
    {
        /// <summary>The names of the trip's files; the company is the one of the current scope.</summary>
        public IEnumerable<string> GetDocumentNamesByTravelId(int travelId)
        {
            string number = (string)Db.Scalar("Company", "SELECT NUMBER FROM RK_REISE WHERE ID = @p0", travelId);
            string folder = number == null ? null : Folder(SessionInstance.Instance.Context.GetProviderInstance("Company")[DatabaseParameter.DatabaseName], number);
            return folder != null && Directory.Exists(folder)
                ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList()
                : new List<string>();
        }

        public string SaveDocument(string fileName, string companyId, int travelId, string travelNumber, string contents)
        {
            string folder = Folder("F" + companyId, travelNumber);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(fileName)), Convert.FromBase64String(contents));
            return "Das Dokument " + Path.GetFileName(fileName) + " wurde zur Reise " + travelNumber + " gespeichert";
        }

        /// <summary>The file's contents in base64, null when it is not there.</summary>
        public string LoadDocumentFromDisk(string companyId, string travelNumber, string fileName)
        {
            string file = Path.Combine(Folder("F" + companyId, travelNumber), Path.GetFileName(fileName));
            return File.Exists(file) ? Convert.ToBase64String(File.ReadAllBytes(file)) : null;
        }

        public string DeleteDocument(string fileName, string companyId, int travelId, string travelNumber)
        {
            string file = Path.Combine(Folder("F" + companyId, travelNumber), Path.GetFileName(fileName));
            if (!File.Exists(file))
            {
                return "Das Dokument " + Path.GetFileName(fileName) + " ist zur Reise " + travelNumber + " nicht vorhanden";
            }
            File.Delete(file);
            return "Das Dokument " + Path.GetFileName(fileName) + " wurde gelöscht";
        }

        private static string Folder(string companyFolder, string travelNumber) => Path.Combine(Installation.DataPath, "Reisekosten", companyFolder, travelNumber);
    }
}
