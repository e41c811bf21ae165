/*
 * Stores and retrieves per-company and per-employee files under one repository folder below the
 * data path, and returns them as text, Base64 payloads or deserialized inbox items. Every entry
 * point resolves its target through SpecificRepositoryPath, which rejects any relative path that
 * leads out of the chosen company or employee folder, and most entry points call
 * ConnectionManager.CheckRights before touching disk. Content is kept in one of three forms:
 * Base64 text of a DES stream from GetDESCryptoServiceProvider, raw DES cipher bytes (written by
 * CopyReportToRepository and read by GetReport), or a plain file that CryptorCom re-encrypts into
 * a sibling ending in .crypted. Inbox items are DataContract XML, DES-encrypted and stored as guid
 * plus .v1 under inbox, domain and area folders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security;
using System.Runtime.Serialization;
using System.Text;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.Components.Encryption;

namespace Lannetra.Service.Intranet.Connection
{
    /// <summary>
    /// Tools to access the service repository
    /// </summary>
    public static class RepositoryTools
    {
        /// <summary>
        /// Cache for RepositoryPath. It is filled on first access and never reset, so a later
        /// change of DatabaseSessionManager.DataPath is not picked up.
        /// </summary>
        private static string _repositoryPath;

        private static string RepositoryPath
        {
            get { return _repositoryPath ?? (_repositoryPath = Path.Combine(DatabaseSessionManager.DataPath, "service_repository")); }
        }

        /// <summary>
        /// get the full path for the subpath
        /// </summary>
        /// <param name="companyId">company whose folder is used within the repository</param>
        /// <param name="employeeId">employee whose folder is used within the company folder</param>
        /// <param name="subPath">path within the company or employee folder</param>
        /// <returns></returns>
        public static string SpecificRepositoryPath(string companyId, string employeeId, string subPath)
        {
            // The path is built from the root, then F plus companyId, then MA plus employeeId. An
            // employee folder is added only when a company folder is, and a null, empty or "0" id
            // means no folder at that level. Example: companyId "12" with employeeId "7" gives
            // root\F12\MA7, while companyId "0" with employeeId "7" gives the root itself.
            StringBuilder sb = new StringBuilder();
            sb.Append(RepositoryPath);
            if (!string.IsNullOrEmpty(companyId) && !companyId.Equals("0"))
            {
                sb  .Append(@"\")
                    .Append("F").Append(companyId);
                if (!string.IsNullOrEmpty(employeeId) &&  !employeeId.Equals("0"))
                {
                    sb  .Append(@"\")
                        .Append("MA").Append(employeeId);
                }
            }
            // Normalizing the base first lets the prefix test below compare two paths in the same
            // canonical form.
            string specificRepositoryPath = Path.GetFullPath(sb.ToString());
            // An absolute subPath makes Path.Combine return it unchanged, so only the prefix test
            // below keeps such a path inside the base.
            var result = Path.GetFullPath(Path.Combine(specificRepositoryPath, subPath));
            // The trailing separator on both sides stops a sibling such as F123 from passing as
            // inside F12, and still lets subPath resolve to the base itself. Example: base
            // root\F12 with subPath ..\F13\a resolves to root\F13\a and fails. The comparison
            // ignores case.
            if (!(result + Path.DirectorySeparatorChar).StartsWith(specificRepositoryPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                // Any path that leaves the base folder surfaces to callers as a SecurityException
                // whose message is just the parameter name.
                throw new SecurityException("subPath");
            }
            return result;
        }

        /// <summary>
        /// Checks rights, then lists only the files directly in the folder (no subfolders), each
        /// with its last write time and its name without the .crypted suffix. A missing folder
        /// gives an empty list rather than an error.
        /// </summary>
        public static IList<FileInfo> StaticGetDirectoryContents(string token, string companyId, string employeeId, string path)
        {
            ConnectionManager.CheckRights(token, companyId, employeeId);
            List<FileInfo> result = new List<FileInfo>();
            string specificRepositoryPath = SpecificRepositoryPath(companyId, employeeId, path);
            if (!Directory.Exists(specificRepositoryPath))
            {
                return result;
            }

            foreach (string s in Directory.GetFiles(specificRepositoryPath))
            {
                // Stripping the suffix makes a stored a.pdf.crypted appear as a.pdf, which is the
                // name GetPlainReport expects.
                string fileName = FromCryptedName(s);
                result.Add(new FileInfo(File.GetLastWriteTime(s), Path.GetFileName(fileName)));
            }
            return result;
        }



        /// <summary>
        /// Appends .crypted unless the text already contains it anywhere, not only at the end, so
        /// calling this twice never doubles the suffix.
        /// </summary>
        private static string ToCryptedName(string path)
        {
            if (path.LastIndexOf(".crypted", StringComparison.Ordinal) >= 0) return path;
            return path + ".crypted";
        }

        /// <summary>
        /// Cuts at the last occurrence of .crypted and drops anything after it; without it the path
        /// comes back unchanged. Example: x.pdf.crypted gives x.pdf.
        /// </summary>
        private static string FromCryptedName(string path)
        {
            if (path.LastIndexOf(".crypted", StringComparison.Ordinal) < 0) return path;
            return path.Substring(0, path.LastIndexOf(".crypted", StringComparison.Ordinal));
        }

        private static void DecryptFile(string pathCrypted, string pathOut)
        {
            string key, iv;
            CryptorCom crypter = GetCrypter(out key, out iv);

            crypter.DecryptFileToFile(pathCrypted, pathOut, key, iv);
        }

        private static void EncryptFile(string pathIn, string pathCrypted)
        {
            string key, iv;
            CryptorCom crypter = GetCrypter(out key, out iv);

            crypter.EncryptFileToFile(pathIn, pathCrypted, key, iv);
        }

        /// <summary>
        /// Derives key and IV from constant passphrases through CryptorCom. Every call therefore
        /// yields the same pair, so files written by EncryptFile can be read back by DecryptFile.
        /// </summary>
        private static CryptorCom GetCrypter(out string key, out string iv)
        {
            CryptorCom crypter = new CryptorCom();
            key = crypter.GenerateKey("KEY_PASSPHRASE_PLACEHOLDER");
            iv = crypter.GenerateIV("IV_PASSPHRASE_PLACEHOLDER");
            return crypter;
        }

        /// <summary>
        /// Reads the whole file as text. With encrypt set, the text must be the Base64 DES form
        /// that WriteFileContents writes; otherwise Decrypt throws a FormatException or a
        /// CryptographicException. A missing file makes StreamReader throw.
        /// </summary>
        public static string ReadFileContents(string token, string companyId, string employeeId,
            string path, bool encrypt)
        {
            ConnectionManager.CheckRights(token, companyId, employeeId);
            string specificRepositoryPath = SpecificRepositoryPath(companyId, employeeId, path);
            string result;
            if (encrypt)
            {
                string cipherText;
                using (var reader = new StreamReader(specificRepositoryPath))
                {
                    cipherText= reader.ReadToEnd();
                }
                result = Decrypt(cipherText);
            }
            else
            {
                using (StreamReader reader = new StreamReader(specificRepositoryPath))
                {
                    result = reader.ReadToEnd();
                }
            }
            return result;
        }

        /// <summary>
        /// Reverses the encrypt blocks in WriteFileContents, WriteBinaryFileContents and
        /// AddToInbox: it Base64-decodes, DES-decrypts with the fixed provider, then reads the
        /// result as UTF-8 text.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            string result;

            using (DESCryptoServiceProvider desCryptoServiceProvider = GetDESCryptoServiceProvider())
            using (StreamReader sr = new StreamReader(new CryptoStream(new MemoryStream(Convert.FromBase64String(cipherText)), desCryptoServiceProvider.CreateDecryptor(), CryptoStreamMode.Read), Encoding.UTF8))
            {
                result = sr.ReadToEnd();
            }
            return result;
        }

        public static void WriteFileContents(string token, string companyId, string employeeId,
            string path, string contents, bool encrypt)
        {
            // Rights are checked at company level only, with employeeId passed as null, while the
            // file itself may still be placed in an employee folder.
            ConnectionManager.CheckRights(token, companyId, null);
            //super user access
            string specificRepositoryPath = SpecificRepositoryPath(companyId, employeeId, path);
            // Creates any missing parent folders; an existing file at the target is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(specificRepositoryPath));
            if (encrypt)
            {
                string cipherText;
                using (var desCryptoServiceProvider = GetDESCryptoServiceProvider())
                using (var encrypted = new MemoryStream())
                using (CryptoStream cryptoStream = new CryptoStream(encrypted, desCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write))
                using (var writer = new StreamWriter(cryptoStream, Encoding.UTF8))
                {
                    writer.Write(contents);
                    // Closing the writer, and with it the crypto stream, before reading the
                    // MemoryStream forces out the final padded DES block; reading earlier would
                    // give truncated ciphertext. ToArray still works after the chained Close calls
                    // have closed the MemoryStream.
                    writer.Close();
                    cryptoStream.Flush();
                    cryptoStream.Close();
                    cipherText = Convert.ToBase64String(encrypted.ToArray());
                }
                File.WriteAllText(specificRepositoryPath, cipherText);
            }
            else
            {
                // The plain branch writes with StreamWriter's default UTF-8 encoding and replaces
                // any existing file.
                using (StreamWriter writer = new StreamWriter(specificRepositoryPath))
                {
                    writer.Write(contents);
                }
            }
        }

        /// <summary>
        /// Takes contents as Base64 text. With encrypt set, that Base64 text itself (not the
        /// decoded bytes) is DES-encrypted and stored as WriteFileContents would. Without it, the
        /// decoded bytes are written to the path, copied through CryptorCom to path.crypted, and
        /// the plain file is removed, leaving the .crypted file for GetPlainReport.
        /// </summary>
        public static void WriteBinaryFileContents(string token, string companyId, string employeeId,
            string path, string contents, bool encrypt)
        {
            ConnectionManager.CheckRights(token, companyId, null);

            string specificRepositoryPath = SpecificRepositoryPath(companyId, employeeId, path);
            Directory.CreateDirectory(Path.GetDirectoryName(specificRepositoryPath));
            if (encrypt)
            {
                string cipherText;

                using (DESCryptoServiceProvider desCryptoServiceProvider = GetDESCryptoServiceProvider())
                using (var encrypted = new MemoryStream())
                using (CryptoStream cryptoStream = new CryptoStream(encrypted, desCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write))
                using (var writer = new StreamWriter(cryptoStream, Encoding.UTF8))
                {
                    writer.Write(contents);
                    writer.Close();
                    cryptoStream.Flush();
                    cryptoStream.Close();
                    cipherText = Convert.ToBase64String(encrypted.ToArray());
                }
                File.WriteAllText(specificRepositoryPath, cipherText);
            }
            else
            {
                // Invalid Base64 throws a FormatException here, before the target file is created;
                // its folder has already been made.
                byte[] data = Convert.FromBase64String(contents);

                using (FileStream fs = new FileStream(specificRepositoryPath, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(data, 0, data.Length);
                }

                //crypt file with backend key
                EncryptFile(specificRepositoryPath, ToCryptedName(specificRepositoryPath));

                //delete decrypted path
                try
                {
                    // Only an IOException is swallowed here, so a locked plain file stays beside
                    // its .crypted copy, while other exceptions still propagate.
                    File.Delete(specificRepositoryPath);
                }
                catch(IOException) {}
            }
        }

        /// <summary>
        /// Returns a new DES provider with a fixed 8-byte key and IV, so every caller encrypts and
        /// decrypts compatibly. The caller owns the provider and disposes it.
        /// </summary>
        private static DESCryptoServiceProvider GetDESCryptoServiceProvider()
        {
            var provider = new DESCryptoServiceProvider();

            byte[] key = new byte[8];
            byte[] iv = new byte[8];

            // placeholder key material
            key[0] = 0x01;
            key[1] = 0x02;
            key[2] = 0x03;
            key[3] = 0x04;
            key[4] = 0x05;
            key[5] = 0x06;
            key[6] = 0x07;
            key[7] = 0x08;

            iv[0] = 0x01;
            iv[1] = 0x02;
            iv[2] = 0x03;
            iv[3] = 0x04;
            iv[4] = 0x05;
            iv[5] = 0x06;
            iv[6] = 0x07;
            iv[7] = 0x08;

            // DES needs exactly 8 bytes for both Key and IV; any other length makes these setters
            // throw.
            provider.Key = key;
            provider.IV = iv;
            return provider;
        }

        /// <summary>
        /// Performs no rights check. The target comes from the item's own CompanyId, EmployeeIdTo,
        /// Domain and Area, with Domain and Area lowercased into the inbox folders. A null Domain
        /// or Area throws on ToLowerInvariant. A file with the same Guid is replaced.
        /// </summary>
        public static void AddToInbox(InboxItemV1 item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            //create inbox directory with company and employee and domain and area
            string inboxTargetPath = SpecificRepositoryPath(item.CompanyId, item.EmployeeIdTo, System.IO.Path.Combine(System.IO.Path.Combine("inbox", item.Domain.ToLowerInvariant()), item.Area.ToLowerInvariant()));
            System.IO.Directory.CreateDirectory(inboxTargetPath);
            // inboxTargetPath is already absolute, so Path.Combine keeps it, and this second call
            // only repeats the containment check with the file name appended.
            string targetFilePath = SpecificRepositoryPath(item.CompanyId, item.EmployeeIdTo, System.IO.Path.Combine(inboxTargetPath, item.Guid + ".v1"));
            if (System.IO.File.Exists(targetFilePath))
            {
                System.IO.File.Delete(targetFilePath);
            }

            //write inbox item with guid as v1
            string serializedItem;
            using (MemoryStream itemStream = new MemoryStream())
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof (InboxItemV1));
                serializer.WriteObject(itemStream, item);
                itemStream.Seek(0, SeekOrigin.Begin);
                // The serializer writes UTF-8 XML, which StreamReader reads back with its default
                // UTF-8 encoding.
                serializedItem = new StreamReader(itemStream).ReadToEnd();
            }

            string cipherText;
            using (var desCryptoServiceProvider = GetDESCryptoServiceProvider())
            using (var encrypted = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(encrypted, desCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write))
            using (var writer = new StreamWriter(cryptoStream, Encoding.UTF8))
            {
                writer.Write(serializedItem);
                // Uses the same closing order as WriteFileContents, so the last DES block is
                // flushed before ToArray runs.
                writer.Close();
                cryptoStream.Flush();
                cryptoStream.Close();
                cipherText = Convert.ToBase64String(encrypted.ToArray());
            }
            // Stored as Base64 text, which InboxItemFromFile reads back through Decrypt.
            File.WriteAllText(targetFilePath, cipherText);
        }

        /// <summary>
        /// Lists the area folder through StaticGetDirectoryContents, which checks rights again,
        /// then deserializes each file and sorts the list with InboxItemV1's default comparison. A
        /// file that cannot be read is logged and skipped instead of failing the whole list.
        /// </summary>
        public static IList<InboxItemV1> GetInboxContents(string token, string companyId, string employeeId, string domain, string area)
        {
            if (area == null)
                throw new ArgumentNullException("area");

            ConnectionManager.CheckRights(token, companyId, employeeId);
            List<InboxItemV1> result = new List<InboxItemV1>();

            // Example: domain central with area Startseite gives inbox\central\startseite when the
            // separator is a backslash.
            var path = "inbox" + Path.DirectorySeparatorChar + domain + Path.DirectorySeparatorChar + area.ToLowerInvariant();
            var specificRepositoryPath = SpecificRepositoryPath(companyId, employeeId, path);

            //get all files of the directorystructure
            foreach (var fileInfo in StaticGetDirectoryContents(token, companyId, employeeId, path))
            {
                try
                {
                    // A file with any extension other than .v1 throws in InboxItemFromFile and is
                    // then logged by the catch below.
                    InboxItemV1 item = InboxItemFromFile(Path.Combine(specificRepositoryPath, fileInfo.FileName));

                    result.Add(item);
                }
                catch (Exception ex)
                {
                    Log<ConnectionManager>.Error(CultureInfo.InvariantCulture, "Error while reading file: " + fileInfo.FileName + ", Exception: " + ex);
                }
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// static InboxItem getter
        /// </summary>
        /// <param name="companyId">the employees company id</param>
        /// <param name="employeeId">the employee this inbox item belongs to</param>
        /// <param name="domain">should be "central"</param>
        /// <param name="area">the area this item belongs to</param>
        /// <param name="itemId">guid of inbox item</param>
        /// <returns></returns>
        public static InboxItemV1 StaticGetInboxItem(
            string companyId, string employeeId, string domain, string area, string itemId)
        {
            // Performs no rights check. It looks for a file named itemId with any extension in the
            // area folder and parses the first match, returning null when there is none. A missing
            // folder makes Directory.GetFiles throw DirectoryNotFoundException.
            if (area == null)
                throw new ArgumentNullException("area");

            var path = "inbox" + Path.DirectorySeparatorChar + domain + Path.DirectorySeparatorChar + area.ToLowerInvariant();
            string specificRepositoryPath = SpecificRepositoryPath(companyId, employeeId, path);

            //get all files of the directorystructure
            var contentPath = System.IO.Directory.GetFiles(specificRepositoryPath, itemId + ".*", SearchOption.TopDirectoryOnly);

            if (contentPath.Length == 0)
                return null;

            // When several extensions exist for one id, which file comes first depends on the
            // order the file system returns.
            return InboxItemFromFile(contentPath[0]);
        }

        /// <summary>
        /// Reads the Base64 text, decrypts it, then deserializes it. The extension is checked only
        /// after decryption, so a non-.v1 file still goes through Decrypt before being rejected.
        /// </summary>
        public static InboxItemV1 InboxItemFromFile(string filePath)
        {
            string cipherText;
            using (StreamReader textStreamReader = new StreamReader(filePath))
            {
                cipherText = textStreamReader.ReadToEnd();
            }

            //decrypt
            string text = Decrypt(cipherText);

            // deserialize
            InboxItemV1 result;
            DataContractSerializer serializer;
            // The comparison is exact and case-sensitive, so .V1 is rejected.
            if (Path.GetExtension(filePath) == ".v1")
            {
                serializer = new DataContractSerializer(typeof (InboxItemV1));
            }
            else
            {
                throw new ArgumentException("The inbox item suffix is not recognized");
            }

            using (MemoryStream itemStream = new MemoryStream())
            {
                // Decrypt returns a string but the serializer reads bytes, so the text is
                // re-encoded as UTF-8.
                byte[] data = Encoding.UTF8.GetBytes(text);
                itemStream.Write(data, 0, data.Length);
                itemStream.Seek(0, SeekOrigin.Begin);
                result = (InboxItemV1)serializer.ReadObject(itemStream);
                // A Modification that deserializes to DateTime.MinValue is turned into null, so
                // callers see only null for a value that was not set.
                if (result.Modification == DateTime.MinValue) result.Modification = null;
            }
            return result;
        }

        /// <summary>
        /// Performs no rights check. It deletes only the first file matching itemId with any
        /// extension and does nothing when none matches; a missing folder throws from
        /// Directory.GetFiles.
        /// </summary>
        public static void DeleteInboxItem(string companyId, string employeeId, string domain, string area, string itemId)
        {
            if (area == null)
                throw new ArgumentNullException("area");

            var path = "inbox" + Path.DirectorySeparatorChar + domain + Path.DirectorySeparatorChar + area.ToLowerInvariant();
            string specificRepositoryPath = SpecificRepositoryPath(companyId, employeeId, path);

            //get all files of the directorystructure
            var contentPath = Directory.GetFiles(specificRepositoryPath, itemId + ".*", SearchOption.TopDirectoryOnly);
            if (contentPath.Length > 0)
                File.Delete(contentPath[0]);
        }

        /// <summary>
        /// Copies a file into the repository as raw DES cipher bytes, not Base64, which is the form
        /// GetReport reads when encrypted is true. Performs no rights check. A source that is still
        /// missing after the correction below is logged and the method returns without an
        /// exception.
        /// </summary>
        public static void CopyReportToRepository(string sourcePath, string companyId, string employeeId, string path)
        {
            if (sourcePath == null)
                throw new ArgumentNullException("sourcePath");
            if (path == null)
                throw new ArgumentNullException("path");
            Log<ConnectionManager>.Debug(CultureInfo.InvariantCulture, "CopyReportToRepository: sourcePath=" + sourcePath + ", targetPath=" + path);
            string targetPath = SpecificRepositoryPath(companyId, employeeId, path);
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));

            if (!File.Exists(sourcePath))
            {
                // because the use-case which came first was in the Intranet and the produced report is in the cache
                // we only verify the existence of the report in the temp folder so switch on that here
                int index = sourcePath.IndexOf("\\temp\\", StringComparison.OrdinalIgnoreCase);
                // Using index > 0 requires something before \temp\, and Substring(index + 1) keeps
                // temp\ and what follows, which is then rooted at DataPath. Example:
                // C:\cache\temp\r.pdf becomes DataPath\temp\r.pdf.
                if (index > 0)
                {
                    sourcePath = sourcePath.Substring(index + 1);
                    //DataPath uses a backslash so we do not need Map.Path.Seperator here
                    sourcePath = Path.Combine(DatabaseSessionManager.DataPath, sourcePath);
                }
                Log<ConnectionManager>.Debug(CultureInfo.InvariantCulture, "source path corrected to: " + sourcePath);
            }

            if (!File.Exists(sourcePath))
            {
                Log<ConnectionManager>.Error(CultureInfo.InvariantCulture, "Error in CopyReportToRepository: source file not found");
                return;
            }

            //read of source file
            byte[] dataToWrite = File.ReadAllBytes(sourcePath);

            // FileMode.Create truncates any existing target. Disposing the CryptoStream writes the
            // final padded block and closes the FileStream.
            using (DESCryptoServiceProvider desCryptoServiceProvider = GetDESCryptoServiceProvider())
            {
                using (FileStream fs = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                {
                    var encryptor = desCryptoServiceProvider.CreateEncryptor();
                    using (var cryptoStream = new CryptoStream(fs, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(dataToWrite, 0, dataToWrite.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a report stored as raw DES bytes, as CopyReportToRepository writes it.
        /// </summary>
        public static string GetReport(string token, string companyId, string employeeId, string path)
        {
            return GetReport(token, companyId, employeeId, path, true);
        }

        /// <summary>
        /// Reads a report stored as a CryptorCom .crypted file, which WriteBinaryFileContents
        /// leaves when called without encrypt.
        /// </summary>
        public static string GetPlainReport(string token, string companyId, string employeeId, string path)
        {
            return GetReport(token, companyId, employeeId, path, false);
        }

        /// <summary>
        /// Returns a tagged string: binary: plus MIME type plus Base64 for pdf, ics and all other
        /// types, or direct: plus UTF-8 text for htm and html. The choice follows the extension of
        /// path, not the file on disk. A file missing at the read step gives a fixed direct: HTML
        /// message instead of an exception.
        /// </summary>
        private static string GetReport(string token, string companyId, string employeeId, string path, bool encrypted)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            ConnectionManager.CheckRights(token, companyId, employeeId);

            string sourcePath = SpecificRepositoryPath(companyId, employeeId, path);
            string result;

            if (!encrypted)
            {
                //Path decrypted
                string decPath = FromCryptedName(sourcePath);

                // Removes any existing plain copy first; a failure to delete is ignored.
                try
                {
                    if (File.Exists(decPath))
                    {
                        File.Delete(decPath);
                    }
                }
                catch (Exception)
                {}

                //Decrypt with backend key
                DecryptFile(ToCryptedName(sourcePath), decPath);
                // From here on, the temporary plain file is read like any unencrypted report and
                // then removed at the end.
                sourcePath = decPath;
            }

            if (File.Exists(sourcePath))
            {
                byte[] outputData;
                if(encrypted)
                {
                    // decrypt
                    byte[] buffer = new byte[4096];
                    byte[] resultBuffer = new byte[0];
                    int bytesRead = 0;
                    using (DESCryptoServiceProvider desCryptoServiceProvider = GetDESCryptoServiceProvider()) 
                    {
                        // fs has no using of its own; disposing the CryptoStream closes it.
                        FileStream fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read);
                        ICryptoTransform decryptor = desCryptoServiceProvider.CreateDecryptor();
                        using (CryptoStream cryptoStream = new CryptoStream(fs, decryptor, CryptoStreamMode.Read))
                        {
                            while (true)
                            {
                                int read = cryptoStream.Read(buffer, 0, buffer.Length);
                                if (read == 0)
                                    break;
                                Array.Resize(ref resultBuffer, bytesRead + read);
                                Array.Copy(buffer, 0, resultBuffer, bytesRead, read);
                                bytesRead += read;
                            }
                        }
                        outputData = resultBuffer;
                    }
                }
                else
                {
                    outputData = File.ReadAllBytes(sourcePath);
                }
                // The extension tests look at the caller's path and ignore case, so .PDF and .HTML
                // also match.
                if (path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    // serialized into JSON, so see the client code for explanation about the used prefix
                    result = "binary:application/pdf:";
                    result += Convert.ToBase64String(outputData);
                }
                else if (path.EndsWith(".htm", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
                {
                    UTF8Encoding utf8Encoding = new UTF8Encoding();
                    // A default UTF8Encoding does not throw on invalid bytes; it replaces them
                    // with replacement characters.
                    result = "direct:" + utf8Encoding.GetString(outputData);
                }
                else if (path.EndsWith(".ics", StringComparison.OrdinalIgnoreCase))
                {
                    result = "binary:text/calendar:";
                    result += Convert.ToBase64String(outputData);
                }
                else
                {
                    result = "binary:application/octet-stream:";
                    result += Convert.ToBase64String(outputData);
                }
            }
            else
            {
                result = @"direct:<html><head><body style='font-family:Calibri'><div align='center'>Der angeforderte Bericht ist nicht vorhanden.</div></body></head></html>";
            }

            try
            {
                //delete decrypted path
                if (!encrypted)
                {
                    // Only the temporary decrypted file of plain mode is removed; any error while
                    // deleting it is ignored.
                    File.Delete(sourcePath);
                }
            }
            catch (Exception)
            {}

            return result;
        }

        /// <summary>
        /// check whether an entry for that "Abwesenheitsantrag" already exists in the respective inboxes
        /// of the betroffener and his genehmiger(s)
        /// </summary>
        /// <param name="firmaId">the company id of the betroffener Mitarbeiter, because it could differ from the current user's (anfragender)</param>
        /// <param name="betroffenerMitarbeiterId">the id of the employee for which the antrag shall be checked</param>
        /// <param name="anfragenderMitarbeiterId">the id of the person asking whether the antrag exists</param>
        /// <param name="guid">the guid of the antrag</param>
        /// <param name="includeAsGenehmiger">if the antrag is also valid if it only exists in the genehmiger's inbox but not in the betroffenen's</param>
        /// <returns></returns>
        public static bool DoesAbwesenheitsantragExistForEmployee(string firmaId, string betroffenerMitarbeiterId, string anfragenderMitarbeiterId, string guid, bool includeAsGenehmiger)
        {
            // First checks the central startseite inbox of betroffenerMitarbeiterId. If that file
            // exists, the answer is true when both ids are equal, and otherwise only when the
            // stored item's EmployeeIdFrom is the asker. Only when that file is missing and
            // includeAsGenehmiger is set is the asker's own absence antraegebearbeiten inbox
            // checked.
            string fileName = guid + ".v1";
            var pathForBetroffenen = SpecificRepositoryPath(firmaId, betroffenerMitarbeiterId, System.IO.Path.Combine(_subPathsAsGenehmiger[false], fileName));
            if (System.IO.File.Exists(pathForBetroffenen))
            {
                // Equals compares ordinally, so "07" and "7" count as different ids.
                if (betroffenerMitarbeiterId.Equals(anfragenderMitarbeiterId))
                {
                    return true;
                }
                return InboxItemFromFile(pathForBetroffenen).EmployeeIdFrom.Equals(anfragenderMitarbeiterId);
            }
            else if (includeAsGenehmiger)
            {
                var pathForGenehmiger = SpecificRepositoryPath(firmaId, anfragenderMitarbeiterId, System.IO.Path.Combine(_subPathsAsGenehmiger[true], fileName));
                return System.IO.File.Exists(pathForGenehmiger);
            }
            return false;
        }

        /// <summary>
        /// Maps the includeAsGenehmiger side to its inbox subfolder: true gives the asker's absence
        /// antraegebearbeiten folder, and false gives the betroffener's central startseite folder.
        /// As a static readonly field it is initialized before its first use.
        /// </summary>
        private static readonly Dictionary<bool, string> _subPathsAsGenehmiger = new Dictionary<bool, string>()
        {
            {true, Path.Combine("inbox", "absence", "antraegebearbeiten")},
            {false, Path.Combine("inbox", "central", "startseite")}
        };
    }
}
