// Stand-in for the suite's setup: registry values, data folder and SQLite databases of a sample installation.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Mono.Data.Sqlite;

namespace StandIn
{
    public static class Installation
    {
        private const string ProductKey = @"SOFTWARE\Tallatix\Tallatix professional";

        /// <summary>Writes the registry values under root and creates what is missing: data folder, global and company databases.</summary>
        public static void EnsureCreated(string root, string sqlFolder)
        {
            root = Path.GetFullPath(root);
            string databasePath = Path.Combine(root, "Datenbank");
            string dataPath = Path.Combine(root, "Daten");
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.SetValue("EngineName", "LXDBEZ");
            }
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey + @"\Verzeichnisse"))
            {
                key.SetValue("Datenbank", databasePath);
                key.SetValue("Daten", dataPath);
            }
            Directory.CreateDirectory(Path.Combine(dataPath, "service_repository"));
            string dasiFile = Path.Combine(dataPath, "LX_Dasi.dat");
            if (!File.Exists(dasiFile))
            {
                File.WriteAllText(dasiFile, "[Dasi]\r\nAktiv=0\r\n");
            }
            string globalFile = Path.Combine(databasePath, "LEXGLOBAL.db");
            if (File.Exists(globalFile))
            {
                return;
            }
            Directory.CreateDirectory(databasePath);
            var companyIds = new List<long>();
            using (var connection = Run(globalFile, sqlFolder, "global*.sql"))
            using (var command = new SqliteCommand("SELECT ID FROM COMPANY", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read()) companyIds.Add(reader.GetInt64(0));
            }
            foreach (long id in companyIds)
            {
                Directory.CreateDirectory(Path.Combine(databasePath, "F" + id));
                Run(Path.Combine(databasePath, "F" + id, "LxCompany.db"), sqlFolder, "company*.sql").Dispose();
            }
        }

        private static SqliteConnection Run(string file, string sqlFolder, string pattern)
        {
            var connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            foreach (string script in Directory.GetFiles(sqlFolder, pattern).OrderBy(Path.GetFileNameWithoutExtension, System.StringComparer.Ordinal))
            {
                using (var command = new SqliteCommand(File.ReadAllText(script), connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            return connection;
        }

        /// <summary>The suite's data folder (registry value Daten).</summary>
        public static string DataPath => (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ProductKey + @"\Verzeichnisse", "Daten", null);

        /// <summary>The suite's database folder (registry value Datenbank).</summary>
        public static string DatabasePath => (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ProductKey + @"\Verzeichnisse", "Datenbank", null);
    }
}
