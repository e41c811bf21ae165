// Stand-in helper of the suite stand-in: runs SQL on the provider the current scope hands out and maps rows to objects.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Tallatix.BusinessComponents.Core.Objects;

namespace StandIn
{
    public static class Db
    {
        /// <summary>A command on the provider named "Global" or "Company"; args are bound as @p0, @p1, …</summary>
        public static IDbCommand Command(string providerName, string sql, params object[] args)
        {
            var command = SessionInstance.Instance.Context.GetProviderInstance(providerName).NewCommand(sql);
            for (int i = 0; i < args.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i.ToString(CultureInfo.InvariantCulture);
                parameter.Value = ToDb(args[i]);
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public static int Execute(string providerName, string sql, params object[] args)
        {
            using (var command = Command(providerName, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string providerName, string sql, params object[] args)
        {
            using (var command = Command(providerName, sql, args))
            {
                var value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        /// <summary>Maps each row to a new T: a column fills the property of the same name, ignoring case and '_'.</summary>
        public static List<T> Query<T>(string providerName, string sql, params object[] args) where T : new()
        {
            var result = new List<T>();
            var properties = typeof(T).GetProperties().Where(p => p.CanWrite).ToDictionary(p => Key(p.Name));
            using (var command = Command(providerName, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (properties.TryGetValue(Key(reader.GetName(i)), out var property) && !reader.IsDBNull(i))
                        {
                            property.SetValue(item, Convert(reader.GetValue(i), property.PropertyType));
                        }
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        private static string Key(string name) => name.Replace("_", string.Empty).ToUpperInvariant();

        private static object ToDb(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DateTime date: return date.TimeOfDay == TimeSpan.Zero ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case bool flag: return flag ? 1 : 0;
                case Enum e: return System.Convert.ToInt32(e, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        private static object Convert(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, System.Convert.ToInt32(value, CultureInfo.InvariantCulture));
            if (type == typeof(DateTime)) return DateTime.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return System.Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            if (type == typeof(string)) return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
