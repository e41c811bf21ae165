/*
 * Serves an employee's inbox from the file repository through URI templates. GetInboxContent lists
 * one inbox folder: it reads each stored item file, rewrites one escape sequence and deserializes
 * the request JSON. It then adds the file names found in the item's import folder and returns the
 * sorted list as JSON. The attachment handlers fetch one item by guid after an access check and
 * return it in an older or newer shape. Files that cannot be read are logged and skipped, and a
 * failure for a single item returns a fixed string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using VALVAVEL.Core.Diagnostics;
using LoggingV4 = VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Lannetra.Service.Intranet.Connection.Templates
{
    class InboxHandlers
	{

        /// <summary>
        /// The private constructor keeps the class from being instantiated; all of its members are
        /// static.
        /// </summary>
        private InboxHandlers() { }

        internal static void Register()
		{
            // The template with area and area2 is registered before the plain inbox template, and
            // both templates route to GetInboxContent.
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/inbox?area={area}&area2={area2}", GetInboxContent));
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/inboxWithAttachment?", GetInboxItemWithAttachments));
          
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/inbox?", GetInboxContent));
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/inboxWithAttachment?", GetInboxItemWithAttachments));
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/inboxWithAttachment2?", GetInboxItemWithAttachments2));
        }

        /// <summary>
        /// Der Escape-Mechanismus von Repository-Dateien scheint nicht vollständig zu sein
        /// The content.ToString() of repository files gets escaped to json, but json only allows for json-escape-sequences. On the other hand we produce for the file transfer dotNet escape sequences, which are not legal within json.
        /// Problem now persists for more than 12 month and no one reported that these two escape mechanism don't work well with each other
        /// Fix for 2013 in that we encode legacy files which end up with \~ to \"
        /// </summary>
        /// <param name="contents"></param>
        private static void HandleFailureFromChangeset511649(ref string contents)
        {
            // Every backslash followed by a tilde becomes a backslash and a double quote; for
            // example, the characters \~hi\~ become \"hi\", which the JSON reader accepts as
            // escaped quotes.
            contents = contents.Replace("\\~", "\\\"");
        }


        /// <summary>
        /// Inbox item with attachments
        /// </summary>
        /// <param name="match"></param>
        /// <param name="boundVariables"></param>
        /// <returns></returns>
        private static string GetInboxItemWithAttachments(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            return GetInboxItemWithAttachmentsImpl(match, boundVariables, false);
        }

        private static string GetInboxItemWithAttachments2(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            return GetInboxItemWithAttachmentsImpl(match, boundVariables, true);
        }

        /// <summary>
        /// is2020OrLater selects the response shape: true adds the AbsenceRequestItem view and
        /// returns InboxItemV2Content, while false returns InboxItemV2.
        /// </summary>
        private static string GetInboxItemWithAttachmentsImpl(UriTemplateMatch match, NameValueCollection boundVariables, bool is2020OrLater)
        {
            try
            {
                TokenComanyEmployee tce = new TokenComanyEmployee(match);
                // The domain and area come from the readThat1 and readThat2 values, and the item
                // is identified by guid.
                string domain = boundVariables["readThat1"];
                string area = boundVariables["readThat2"];
                string guid = boundVariables["guid"];

                // Access is validated for the guid before the repository is read.
                ConnectionManager.ValidateUserAccessForAbsenceRequest(tce.token, tce.company, guid, true, tce.usersEmployee);

				InboxItemV1 item1 = RepositoryTools.StaticGetInboxItem(tce.company, tce.usersEmployee, domain, area, guid);

                string contents = item1.Contents;
                HandleFailureFromChangeset511649(ref contents);
                // The same contents string is deserialized once as RequestListItem and, for the
                // newer shape, a second time as AbsenceRequestItem.
                RequestListItem request = Deserialize<RequestListItem>(contents);

                //im Json Date.minvalue als "0001-01-01T00:00:00" und nicht als xsi:nil="true" übertragen. !
                if (request.written == DateTime.MinValue)
                {
                    // Unset written and changed dates are both set to 1 January 1999.
                    request.written = new DateTime(1999, 1, 1);
                }

                if (request.changed == DateTime.MinValue)
                {
                    request.changed = new DateTime(1999, 1, 1);
                }

                if (is2020OrLater)
                {
                    AbsenceRequestItem absenceRequestItem = Deserialize<AbsenceRequestItem>(contents);
                    InboxItemV2Content inboxItem = new InboxItemV2Content(item1, request, absenceRequestItem)
                    {
                        AttachmentList = GetAttachmentList(tce.token, tce.company, guid)
                    };
                    return SecureHttp.SecureHttpImpl.SerializeToJson(inboxItem);
                }
                else
                {
                    InboxItemV2 inboxItem = new InboxItemV2(item1, request)
                                            {AttachmentList = GetAttachmentList(tce.token, tce.company, guid)};
                    return SecureHttp.SecureHttpImpl.SerializeToJson(inboxItem);
                }
            }
            catch (Exception ex)
            {
                // ersatzlos Datei ignoriert.
                Console.WriteLine(ex);
                // Any exception from the steps above yields the JSON string could_nor_read instead
                // of propagating.
                return SecureHttp.SecureHttpImpl.SerializeToJson("could_nor_read");
            }
        }

        /// <summary>
        /// Inbox Contents
        /// </summary>
        /// <param name="match"></param>
        /// <param name="boundVariables"></param>
        /// <returns></returns>
        private static string GetInboxContent(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            TokenComanyEmployee tce = new TokenComanyEmployee(match);
            string area = boundVariables["area"];
            string area2 = boundVariables["area2"];

            ConnectionManager.CheckRights(tce.token, tce.company, tce.usersEmployee);

            // If either area is null, "." or "..", or contains invalid file name characters, an
            // empty list is returned instead of a folder lookup.
            if (!IsFolderName(area) || !IsFolderName(area2))
            {
                return SecureHttp.SecureHttpImpl.SerializeToJson(new List<InboxItemV2>());
            }

			// Both area names are lowercased; the full path is used to open each file, while the
			// same relative path is passed to StaticGetDirectoryContents for the listing.
			string repositoryPath = RepositoryTools.SpecificRepositoryPath(tce.company, tce.usersEmployee, "inbox" + Path.DirectorySeparatorChar + area.ToLowerInvariant() + Path.DirectorySeparatorChar + area2.ToLowerInvariant());
			
            IList<FileInfo> fileInfos = RepositoryTools.StaticGetDirectoryContents(
                                                        tce.token, 
                                                        tce.company, 
                                                        tce.usersEmployee, 
                                                        "inbox" + Path.DirectorySeparatorChar + area.ToLowerInvariant() + Path.DirectorySeparatorChar + area2.ToLowerInvariant());
            List<InboxItemV2> inboxItems = new List<InboxItemV2>();

            foreach (FileInfo fileInfo in fileInfos)
            {
                // path starts empty, so the error log still has a value if Combine itself throws.
                string path = String.Empty;
                try
                {
                    path = System.IO.Path.Combine(repositoryPath, fileInfo.FileName);

                    InboxItemV1 item1 = RepositoryTools.InboxItemFromFile(path);
                    // In the startseite folder, items whose sender id is "0" are shown as sent by
                    // the requesting employee; tce itself comes back unchanged.
                    tce = TweakEmployeeIdFromForAngularFilter(tce, area2, item1);
                    string contents = item1.Contents;
                    HandleFailureFromChangeset511649(ref contents);
                    RequestListItem request = Deserialize<RequestListItem>(contents);

                    // wenn mittendrin ein Fehler passiert, den aktuellen Schleifenablauf weiter machen lassen
                    InboxItemV2 inboxItem = new InboxItemV2(item1, request);
                    // A trial serialization catches items that cannot be turned into JSON; such
                    // items are logged and left out, and their attachments are never looked up.
                    try
                    {
                        SecureHttp.SecureHttpImpl.SerializeToJson(inboxItem);
                    }
                    catch (Exception ex)
                    {
                        LoggingV4.Log<ConnectionManager>.Error(CultureInfo.InvariantCulture, path, ex);
                        continue;
                    }

                    inboxItem.AttachmentList = GetAttachmentList(tce.token, tce.company, inboxItem.Guid);
                    inboxItems.Add(inboxItem);

                    request.Specifier = inboxItem.Specifier;
                    request.Guid = inboxItem.Guid;
                    request.Area = inboxItem.Area;

                    //im Json Date.minvalue als "0001-01-01T00:00:00" und nicht als xsi:nil="true" übertragen. !

                    if (request.written == DateTime.MinValue)
                    {
                        request.written = new DateTime(1999, 1, 1);
                    }

                    if (request.changed == DateTime.MinValue)
                    {
                        request.changed = new DateTime(1999, 1, 1);
                    }
                }
                catch (Exception ex)
                {
                    // ersatzlos Datei ignoriert.
                    Console.WriteLine(ex);
                    LoggingV4.Log<ConnectionManager>.Error(CultureInfo.InvariantCulture, path, ex);
                }
            }
            // Sort relies on InboxItemV2's own comparison; with no items, an empty JSON array is
            // returned.
            inboxItems.Sort();
            return SecureHttp.SecureHttpImpl.SerializeToJson(inboxItems);
        }

        private static bool IsFolderName(string name)
        {
            if (name == null)
            {
                return false;
            }
            // For example "2023" passes, while "..", "." and "a/b" fail; an empty string also
            // passes.
            return name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private static TokenComanyEmployee TweakEmployeeIdFromForAngularFilter(TokenComanyEmployee tce, string area2, InboxItemV1 item1)
        {
            // The sender id is rewritten on the item itself, and only when it is "0" and area2 is
            // exactly "startseite", compared case-sensitively.
            if (item1.EmployeeIdFrom == "0" && area2 == "startseite")
            {
                item1.EmployeeIdFrom = tce.usersEmployee;
            }

            return tce;
        }

        internal static T Deserialize<T>(string json)
        {
            // The JSON text is encoded as UTF-16 little-endian bytes before reading, and the
            // stream is disposed after ReadObject.
            using (MemoryStream ms = new MemoryStream(UnicodeEncoding.Unicode.GetBytes(json)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                

                return (T)serializer.ReadObject(ms);
            }
        }

        private static IList<string> GetAttachmentList(string token, string companyId, string itemId)
        {
            // Rights are checked for the company only, with no employee, and the listing then
            // reads under employee id "0".
            ConnectionManager.CheckRights(token, companyId, null);

            List<string> attachmentList = new List<string>();

            // Attachments are stored in fehlzeiten/import/<itemId> with the platform's separator;
            // for item abc the folder is fehlzeiten/import/abc.
            string path = "fehlzeiten" + Path.DirectorySeparatorChar + "import" + Path.DirectorySeparatorChar + itemId;

            IList<FileInfo> fileInfos = RepositoryTools.StaticGetDirectoryContents(
                                                                            token,        
                                                            companyId,
                                                            "0",
                                                            path);

            foreach (FileInfo info in fileInfos)
            {
                // Only file names are returned, not paths or contents; an empty folder gives an
                // empty list.
                attachmentList.Add(info.FileName);
            }

            return attachmentList;
        }


    }
}
