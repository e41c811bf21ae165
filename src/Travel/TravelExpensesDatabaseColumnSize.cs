using System.Collections.Generic;
using System.Runtime.Serialization;
using Lannetra.TravelExpenses.Interfaces;

namespace Lannetra.Service.Intranet.Travel
{
    /// <summary>
    /// Only members marked DataMember are serialized, so a new property stays invisible to service
    /// clients until it gets the attribute.
    /// </summary>
    [DataContract]
    public class TravelExpensesDatabaseColumnSize
    {
        /// <summary>
        /// Constructor of the class based on the internal model.
        /// </summary>
        /// <param name="databaseColumnSize"> 
        /// Internal model of the database column size.
        /// </param>
        internal TravelExpensesDatabaseColumnSize(IDatabaseColumnSize databaseColumnSize)
        {
            DatabaseFieldName = databaseColumnSize.TableColumnName;
            DatabaseFieldSize = databaseColumnSize.TableColumnSize;
            // The model name comes from the fixed table below, so a column missing from that table
            // is still sent with its name and size but with a null ModelFieldName.
            ModelFieldName = GetModelFieldName(databaseColumnSize.TableColumnName);
        }

        [DataMember]
        public string ModelFieldName { get; set; }

        [DataMember]
        public string DatabaseFieldName { get; set; }

        [DataMember]
        public int DatabaseFieldSize { get; set; }

        /// <summary>
        /// This method return the UI Model Key stored in a dictionary based on the database field name.
        /// </summary>
        /// <param name="databaseFieldNameKey">
        /// The database field name Key.
        /// </param>
        private static string GetModelFieldName(string databaseFieldNameKey)
        {
            string modelFieldName;
            // TryGetValue sets modelFieldName to null when the column is not in the table, so
            // unmapped columns yield a null model name; a null key throws ArgumentNullException
            // instead.
            dbToUiMappingDict.TryGetValue(databaseFieldNameKey, out modelFieldName);
            return modelFieldName;
        }

        /// <summary>
        /// This dictionary contains all the Database fields that got the size restriction
        /// parameter in the TR3 database.
        /// The Dictionary contains: (Database Field Name, UI Field Name).
        /// </summary>
        private static readonly Dictionary<string, string> dbToUiMappingDict =
            new Dictionary<string, string>()
            {
                {"RK_REISE_SZABFAHRTSORT","Trip.Departure"},
                {"RK_REISE_SZZWISCHENORT","Trip.CrossingLocation"},
                {"RK_REISE_SZZIELORT","Trip.Destination"},
                {"RK_REISE_SZZWECK","Trip.Reason"},
                {"RK_BELEG_SZBEMERKUNG","Receipt.Remarks"},
                {"RK_BELEG_SZBELEGNUMMER","Receipt.Number"},
                {"RK_TAG_SZMINIBARNAME","DailyCalculation.MinibarName"},
            };
    }
}
