/*
 * Exercises the absence service's repository URLs end to end through TestBackend.Absence.WebGet,
 * with one login shared by every test through a lazily created token. Each test writes data
 * through one URL, such as a file, an inbox item, an attachment or a report copy. It then reads
 * the data back through another URL, or checks the stored file on disk under the
 * service_repository folder of the data path. Requests made by NewRequest are the starting data
 * for the status, attachment and list tests. Refusals from the service surface as HttpException.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using Lannetra.Service.Intranet.Absence;
using Lannetra.Service.Intranet.Connection;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Repository jobs (issue 4): files, inbox, request status, reports, attachments, calendar entry, example handlers.</summary>
    public class RepositoryTests
    {
        /// <summary>
        /// The login runs only once, on the first read of Value, so every test in the class shares
        /// one session; if the login fails, the first test that touches the token fails.
        /// </summary>
        private static readonly Lazy<string> Token = new Lazy<string>(() => TestBackend.Login(TestBackend.Absence, "anna", "Anna2024"));

        /// <summary>
        /// The token becomes the first path segment, so urls passed in must start with a slash:
        /// "/file/1/1/x" becomes "/&lt;token&gt;/file/1/1/x".
        /// </summary>
        private static string Get(string url) => TestBackend.Absence.WebGet("/" + Token.Value + url);

        /// <summary>
        /// Binary uploads and binary answers carry Base64 of the UTF-8 bytes, so tests build both
        /// the upload and the expected answer with this.
        /// </summary>
        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Builds an on-disk path below the repository folder: ("F1", "MA1", "akte", "bild.png")
        /// gives &lt;DataPath&gt;/service_repository/F1/MA1/akte/bild.png.
        /// </summary>
        private static string Repository(params string[] parts) => Path.Combine(TestBackend.DataPath, "service_repository", Path.Combine(parts));

        /// <summary>An absence request of anna (employee 1) in her start page, superior employee 2; returns its id.</summary>
        private static string NewRequest()
        {
            // A fresh Guid per call keeps tests and repeated runs from writing over the same inbox
            // item.
            string id = Guid.NewGuid().ToString();
            // antragId repeats the item id inside the contents; status and replyComments are the
            // values that the status test later rewrites through its placeholders.
            string contents = "{\"absenceType\":\"Urlaub\",\"status\":\"offen\",\"superiorId\":\"2\",\"replyComments\":\"bitte\",\"antragId\":\"" + id + "\"}";
            // With the id given in the path, the service stores the item under that id and answers
            // with the id as a JSON string.
            Assert.Equal("\"" + id + "\"", Get($"/inbox/1/1/central/startseite/{id}?specifier=Abwesenheitsantrag&from=1&contents={Uri.EscapeDataString(contents)}"));
            return id;
        }

        [Fact]
        public void FilesAreWrittenEncryptedPlainOrBinaryAndReadBack()
        {
            // Without a format the file is stored encrypted, so a plain read returns text without
            // "Hallo", and only format=encrypted returns the decrypted contents.
            Assert.Equal("\"ok\"", Get("/file/1/1/notiz.txt?contents=Hallo%20Welt"));
            Assert.DoesNotContain("Hallo", Get("/file/1/1/notiz.txt"));
            Assert.Equal("\"Hallo Welt\"", Get("/file/1/1/notiz.txt?format=encrypted"));

            // %5C is a backslash, so the file lands in subfolder akte of the employee folder;
            // format=text stores and returns it as given.
            Get("/file/1/1/akte%5Cklar.txt?contents=Klartext&format=text");
            Assert.Equal("Klartext", Get("/file/1/1/akte%5Cklar.txt?format=text"));

            // format=binary takes Base64 contents; the file on disk still gets the .crypted suffix
            // and no plain copy is written, as the next two asserts check.
            Get("/file/1/1/akte%5Cbild.png?contents=" + Uri.EscapeDataString(Base64("PNG-Daten")) + "&format=binary");
            Assert.NotEqual("PNG-Daten", File.ReadAllText(Repository("F1", "MA1", "akte", "bild.png.crypted")));
            Assert.False(File.Exists(Repository("F1", "MA1", "akte", "bild.png")));

            // The listing reports the names without the .crypted suffix, for both the binary and
            // the text file.
            string listing = Get("/files/1/1/akte");
            Assert.Contains("\"FileName\":\"bild.png\"", listing);
            Assert.Contains("\"FileName\":\"klar.txt\"", listing);
        }

        [Fact]
        public void AbsolutePathIsRefused()
        {
            // A rooted path is refused with code 500 for reading, and writing to one throws
            // without creating the file.
            Assert.Equal(500, Assert.Throws<HttpException>(() => Get("/file/1/1/%2Fetc%2Fhostname?format=text")).GetHttpCode());
            Assert.Throws<HttpException>(() => Get("/file/1/1/%2Ftmp%2Fx.txt?contents=x&format=text"));
            Assert.False(File.Exists("/tmp/x.txt"));
            // A ..\ step that would climb into employee folder MA2 is refused as well, and nothing
            // appears there.
            Assert.Throws<HttpException>(() => Get("/file/1/1/..%5CMA2%5Cfremd.txt?contents=x&format=text"));
            Assert.False(File.Exists(Repository("F1", "MA2", "fremd.txt")));
        }

        [Fact]
        public void InboxItemsAreStoredReadListedNewestFirstAndDeleted()
        {
            // Without an id in the path the service creates one and returns it as a 36-character
            // Guid.
            string contents = Uri.EscapeDataString("{\"absenceType\":\"Urlaub\",\"status\":\"offen\",\"superiorId\":\"2\"}");
            string newId = Get($"/inbox/1/1/central/startseite?specifier=Abwesenheitsantrag&from=1&contents={contents}").Trim('"');
            Assert.Matches("^[0-9a-f-]{36}$", newId);
            string oldId = NewRequest();
            // The dateCreated segment sets the creation date; writing oldId again with 2020-05-04
            // makes it older than newId, which sets up the newest-first order checked below.
            Assert.Equal("\"" + oldId + "\"", Get($"/inbox/1/1/central/startseite/{oldId}/dateCreated/2020-05-04?specifier=Abwesenheitsantrag&from=1&contents={contents}"));

            Assert.Contains("\"Guid\":\"" + newId + "\"", Get($"/inbox/1/1/central/startseite/{newId}"));
            string old = Get($"/inbox/1/1/central/startseite/{oldId}");
            // Creation is written in the JSON date form /Date(milliseconds); the expected
            // milliseconds come from local midnight of 2020-05-04, the date given in the URL.
            Assert.Contains("\"Creation\":\"\\/Date(" + new DateTimeOffset(new DateTime(2020, 5, 4)).ToUnixTimeMilliseconds(), old);

            // Without area filters the list is empty; the items show up only with area=central and
            // area2=startseite.
            Assert.Equal("[]", Get("/1/1/inbox"));
            string list = Get("/1/1/inbox?area=central&area2=startseite");
            // newId comes before oldId because the list is sorted by creation date, newest first.
            Assert.True(list.IndexOf(newId, StringComparison.Ordinal) < list.IndexOf(oldId, StringComparison.Ordinal));
            Assert.Contains("\"AttachmentList\":[]", list);

            // inboxWithAttachment wraps the stored contents as a Request object; the second
            // variant gives superiorId as the number 2, not the stored string "2".
            string withAttachments = Get($"/1/1/inboxWithAttachment?readThat1=central&readThat2=startseite&guid={oldId}");
            Assert.Contains("\"Request\":{", withAttachments);
            Assert.Contains("\"status\":\"offen\"", withAttachments);
            Assert.Contains("\"superiorId\":2", Get($"/1/1/inboxWithAttachment2?readThat1=central&readThat2=startseite&guid={oldId}"));

            // After delete=true a read of the same id throws.
            Assert.Equal("\"ok\"", Get($"/inbox/1/1/central/startseite/{newId}?delete=true"));
            Assert.Throws<HttpException>(() => Get($"/inbox/1/1/central/startseite/{newId}"));
        }

        [Fact]
        public void OtherEmployeesRequestIsRefused()
        {
            string id = Guid.NewGuid().ToString();
            // Stored directly through RepositoryTools rather than through a URL; the file check
            // below shows that the item sits in employee folder MA2.
            RepositoryTools.AddToInbox(new InboxItemV1(id, DateTime.Now, DateTime.Now, "central", "startseite", "Abwesenheitsantrag", "1", "2", "2", "{\"status\":\"offen\"}"));

            // Employee 1's session asks for employee 2's item: reading and deleting throw, the
            // attachment variant answers "could_nor_read", and the file stays on disk.
            Assert.Throws<HttpException>(() => Get($"/inbox/1/2/central/startseite/{id}"));
            Assert.Throws<HttpException>(() => Get($"/inbox/1/2/central/startseite/{id}?delete=true"));
            Assert.Equal("\"could_nor_read\"", Get($"/1/2/inboxWithAttachment?readThat1=central&readThat2=startseite&guid={id}"));
            Assert.True(File.Exists(Repository("F1", "MA2", "inbox", "central", "startseite", id + ".v1")));

            // a request that only the approver (employee 2) still holds is his to see
            string approvers = Guid.NewGuid().ToString();
            // The last argument of DoesAbwesenheitsantragExistForEmployee decides the answer for
            // this item: with true it is found for employee 2, with false it is not.
            RepositoryTools.AddToInbox(new InboxItemV1(approvers, DateTime.Now, DateTime.Now, "absence", "AntraegeBearbeiten", "Abwesenheitsantrag", "1", "2", "1", "{}"));
            Assert.True(RepositoryTools.DoesAbwesenheitsantragExistForEmployee("1", "1", "2", approvers, true));
            Assert.False(RepositoryTools.DoesAbwesenheitsantragExistForEmployee("1", "1", "2", approvers, false));
        }

        [Fact]
        public void RequestStatusIsRewrittenForEmployeeAndSuperiorThroughWcf()
        {
            string id = NewRequest();
            // The status change goes through the IAbsenceManager WCF contract; the lambda returns
            // 0 only to fill the generic result type.
            TestBackend.Wcf<IAbsenceManager, int>(client =>
            {
                // %s% and %c% are replaced with the old status and the old reply comment, so
                // "offen" and "bitte" become "genehmigt (vorher offen)" and "Gern, zu: bitte".
                client.UpdateAbsenceApplicationStatus("1", "1", id, "genehmigt (vorher %s%)", "Gern, zu: %c%");
                return 0;
            });

            // Both copies are rewritten: the employee's start page item and the superior's
            // antraegebearbeiten item. The contents sit in the item as an escaped JSON string,
            // hence the \" in the expected text.
            foreach (string item in new[] { Get($"/inbox/1/1/central/startseite/{id}"), Get($"/inbox/1/2/absence/antraegebearbeiten/{id}") })
            {
                Assert.Contains("\\\"status\\\":\\\"genehmigt (vorher offen)\\\"", item);
                Assert.Contains("\\\"replyComments\\\":\\\"Gern, zu: bitte\\\"", item);
            }

            // a request without status and comment keeps its contents
            string bare = Guid.NewGuid().ToString();
            // These contents have neither status nor replyComments, so nothing is there to
            // rewrite.
            Get($"/inbox/1/1/central/startseite/{bare}?specifier=Abwesenheitsantrag&from=1&contents={Uri.EscapeDataString("{\"absenceType\":\"Urlaub\",\"superiorId\":\"2\"}")}");
            // Called directly on the service rather than through WCF; the contents must survive
            // the call.
            TestBackend.Absence.UpdateAbsenceApplicationStatus("1", "1", bare, "genehmigt", "");
            Assert.Contains("Urlaub", Get($"/inbox/1/1/central/startseite/{bare}"));
        }

        [Fact]
        public void ReportCopiedToRepositoryIsReturnedByItsExtension()
        {
            // One source file is copied under four extensions, to show that the kind of answer
            // depends only on the extension.
            string source = Path.Combine(TestBackend.Root, "bericht");
            File.WriteAllText(source, "<p>Bericht</p>");
            string data = Base64("<p>Bericht</p>");
            foreach (string name in new[] { "b.pdf", "b.html", "b.ics", "b.dat" })
            {
                RepositoryTools.CopyReportToRepository(source, "1", "1", "berichte\\" + name);
            }

            // pdf, ics and unknown extensions come back as binary:<mime type>:<Base64>, html comes
            // back as direct:<text>, and a missing report gives a message text instead of an
            // exception.
            Assert.Equal("binary:application/pdf:" + data, Get("/report/1/1/berichte%5Cb.pdf"));
            Assert.Equal("direct:<p>Bericht</p>", Get("/report/1/1/berichte%5Cb.html"));
            Assert.Equal("binary:text/calendar:" + data, Get("/report/1/1/berichte%5Cb.ics"));
            Assert.Equal("binary:application/octet-stream:" + data, Get("/report/1/1/berichte%5Cb.dat"));
            Assert.Contains("Der angeforderte Bericht ist nicht vorhanden.", Get("/report/1/1/berichte%5Cfehlt.pdf"));
        }

        [Fact]
        public void AttachmentIsStoredRegisteredListedAndRead()
        {
            string id = NewRequest();
            // 70 letters plus ".pdf" make 74 characters; the service stores the name cut to a
            // 56-letter stem, 60 characters with the extension.
            string longName = new string('a', 70) + ".pdf", shortName = new string('a', 56) + ".pdf";
            // The 4711 segment ends up as ANTRAG_ID of the registered document, as the query below
            // shows.
            Assert.Equal("\"ok\"", Get($"/attachment/1/1/{id}/4711/{longName}?contents={Uri.EscapeDataString(Base64("PDF-Anhang"))}"));

            Assert.Equal("binary:application/pdf:" + Base64("PDF-Anhang"), Get($"/attachment/1/{id}/{shortName}"));
            // RequestScope opens company 1's database context for this token, which the scalar
            // query needs to read ABSENCE_DOCUMENT.
            using (new RequestScope(Token.Value, "1"))
            {
                Assert.Equal(shortName, StandIn.Db.Scalar("Company", "SELECT FILE_NAME FROM ABSENCE_DOCUMENT WHERE ITEM_ID = @p0 AND ANTRAG_ID = '4711'", id));
            }
            Assert.Contains(shortName, Get($"/1/1/inboxWithAttachment?readThat1=central&readThat2=startseite&guid={id}"));

            // Employee 0 in the file URL writes below fehlzeiten\import\<id>\scans, which is the
            // folder that /attachments lists for this request.
            Get($"/file/1/0/fehlzeiten%5Cimport%5C{id}%5Cscans%5Cscan.png?contents={Uri.EscapeDataString(Base64("Scan"))}&format=binary");
            Assert.Equal("[\"scan.png\"]", Get($"/attachments/1/{id}/scans"));
            Assert.Equal("binary:application/octet-stream:" + Base64("Scan"), Get($"/attachment/1/{id}/scans/scan.png"));

            // Paths with .. steps out of the request's folder throw, both for reading a file and
            // for listing a folder.
            Assert.Throws<HttpException>(() => Get($"/attachment/1/{id}/..%5C..%5CMA1%5Cnotiz.txt"));
            Assert.Throws<HttpException>(() => Get($"/attachments/1/{id}/..%5C.."));
        }

        [Fact]
        public void CalendarEntryIsAnAllDayEvent()
        {
            // The path carries the first and last day, the summary text and the file name; the
            // answer is binary:text/calendar: followed by Base64.
            string answer = Get("/1/ics/2024-07-01/2024-07-05/Urlaub%20Anna/OutlookKalenderEntry.ics");
            Assert.StartsWith("binary:text/calendar:", answer);
            string ics = Encoding.UTF8.GetString(Convert.FromBase64String(answer.Substring("binary:text/calendar:".Length)));
            Assert.StartsWith("BEGIN:VCALENDAR\r\n", ics);
            // DTEND is the day after the last day (20240706 for an end of 2024-07-05), because an
            // all-day entry uses an exclusive end date.
            Assert.Contains("\r\nDTSTART;VALUE=DATE:20240701\r\nDTEND;VALUE=DATE:20240706\r\nSUMMARY:Urlaub Anna\r\n", ics);
        }

        [Fact]
        public void ExampleHandlersAnswer()
        {
            // tiere is reached through a token path, while pflanzen answers without any token.
            Assert.Equal("[ \"Hund\", \"Katze\", \"Maus\" ]", Get("/1/1/tiere"));
            Assert.Equal("[ \"Blume\", \"Baum\", \"Moos\" ]", TestBackend.Absence.WebGet("/pflanzen"));
        }
    }
}
