// Stands in for the suite's absence manager: registration of request attachments (documents) in the company database.
using StandIn;

namespace Tallatix.BusinessComponents.AbsentTimes.Objects
{
    public partial interface IAbsentTimesManager
    {
        void RegisterDocumentByItemId(string path, string antragId, string guid, string fileName);
    }

    public partial class AbsentTimesManager
    {
        public void RegisterDocumentByItemId(string path, string antragId, string guid, string fileName)
        {
            Db.Execute("Company", "INSERT INTO ABSENCE_DOCUMENT (ITEM_ID, ANTRAG_ID, PATH, FILE_NAME) VALUES (@p0, @p1, @p2, @p3)", guid, antragId, path, fileName);
        }
    }
}
