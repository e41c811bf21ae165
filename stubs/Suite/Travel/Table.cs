// Stand-in helper of the travel-expense module: reads and writes the rows of one company table as objects (columns named after properties).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace StandIn.Travel
{
    /// <summary>A table with an INTEGER PRIMARY KEY "ID"; each column is "COLUMN" (the property of the same name, ignoring '_')
    /// or "COLUMN=Property".</summary>
    internal sealed class Table<T> where T : new()
    {
        private readonly string _name;
        private readonly List<KeyValuePair<string, PropertyInfo>> _columns = new List<KeyValuePair<string, PropertyInfo>>();

        public Table(string name, params string[] columns)
        {
            _name = name;
            foreach (string column in columns)
            {
                string[] parts = column.Split('=');
                string property = parts.Length > 1 ? parts[1] : parts[0].Replace("_", string.Empty);
                _columns.Add(new KeyValuePair<string, PropertyInfo>(parts[0], typeof(T).GetProperties().Single(p => string.Equals(p.Name, property, StringComparison.OrdinalIgnoreCase))));
            }
        }

        public List<T> Select(string where, params object[] args) => Db.Query<T>("Company",
            "SELECT ID, " + string.Join(", ", _columns.Select(c => c.Key + " AS " + c.Value.Name)) + " FROM " + _name + " " + where, args);

        public int Insert(T item)
        {
            Db.Execute("Company", "INSERT INTO " + _name + " (" + string.Join(", ", _columns.Select(c => c.Key)) + ") VALUES ("
                + string.Join(", ", _columns.Select((c, i) => "@p" + i.ToString(CultureInfo.InvariantCulture))) + ")", Values(item).ToArray());
            return Convert.ToInt32(Db.Scalar("Company", "SELECT last_insert_rowid()"), CultureInfo.InvariantCulture);
        }

        public void Update(T item, int id)
        {
            var args = Values(item);
            args.Add(id);
            Db.Execute("Company", "UPDATE " + _name + " SET " + string.Join(", ", _columns.Select((c, i) => c.Key + " = @p" + i.ToString(CultureInfo.InvariantCulture)))
                + " WHERE ID = @p" + _columns.Count.ToString(CultureInfo.InvariantCulture), args.ToArray());
        }

        public void Delete(int id) => Db.Execute("Company", "DELETE FROM " + _name + " WHERE ID = @p0", id);

        private List<object> Values(T item) => _columns.Select(c => c.Value.GetValue(item)).ToList();
    }
}
