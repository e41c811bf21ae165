/*
 * Keeps one process-wide encryption record, made of an AES key, an HMAC key and a version, in a
 * static cache backed by the global database options. EnsureEncryptionKeyCreated asks
 * TryGetEncryptionData, which checks the cache before loading from the database, and calls
 * CreateEncryptionData only when nothing is found. CreateEncryptionData generates both keys,
 * registers them for a tenant through ConnectionInfo, and calls PersistEncryptionData only when
 * registration succeeds. PersistEncryptionData writes the record and then replaces the cached
 * copy, so later reads skip the database.
 */
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.AbsentTimes.Bo.Objects.Lx.v3.Manual;
using Lannetra.AbsentTimes.Internal.Generated.Lx;
using Lannetra.Service.Intranet.Absence;
using Tallatix.BusinessComponents.Core.Objects;
using System;
using System.Globalization;
using System.Linq;

namespace Lannetra.Service.Intranet.Connection.Encryption
{
    public class EncryptionDataPersister
    {
        /// <summary>
        /// Resolved once, when the type is initialized; every load and save in this class goes
        /// through this manager.
        /// </summary>
        private static readonly ILexglobaldboptionsEntityManager _lexglobaldboptionsEntityManager = SessionInstance.Instance.GetManager<ILexglobaldboptionsEntityManager>();

        /// <summary>
        /// Null means nothing has been found yet, so a load that returns nothing is tried again on
        /// the next call.
        /// </summary>
        private static MyCenterEncryptionData _cachedEncryptionData;

        public static void EnsureEncryptionKeyCreated(string tenantId)
        {
            MyCenterEncryptionData _;
            // Only whether a record exists matters here; the out value is discarded.
            var encryptionKeyExists = TryGetEncryptionData(out _);
            if (!encryptionKeyExists)
            {
                CreateEncryptionData(tenantId);
            }
        }

        public static void CreateEncryptionData(string tenantId)
        {
            // Key encrypts and AuthKey signs; see SymmetricEncrypter. The version counts down from
            // the largest tick value, so data created later gets a smaller version.
            var encryptionDataToPersist = new MyCenterEncryptionData
            {
                Key = SymmetricEncrypter.CreateNewAesKey(),
                AuthKey = SymmetricEncrypter.CreateNewAesKey(),
                Version = DateTime.MaxValue.Ticks - DateTime.UtcNow.Ticks
            };

            // When registration fails, nothing is written and the cache keeps its old value.
            var success = ConnectionInfo.RegisterEncryptionData(tenantId, encryptionDataToPersist);
            if (success)
            {
                PersistEncryptionData(encryptionDataToPersist);
            }
        }

        public static void PersistEncryptionData(MyCenterEncryptionData myCenterEncryptionData)
        {
            // The same scope as LoadEncryptionData, so reads and writes run under equal
            // conditions.
            using (new GlobalOnlyThreadScope())
            {
                Log<EncryptionDataPersister>.Info(CultureInfo.InvariantCulture, "Persisting encryption data... version={0}", myCenterEncryptionData.Version);

                _lexglobaldboptionsEntityManager.SetMyCenterEncryptionData(myCenterEncryptionData);
                // Set only after the write returns; if the write throws, the cache keeps its
                // previous record.
                _cachedEncryptionData = myCenterEncryptionData;
                
                Log<EncryptionDataPersister>.Info(CultureInfo.InvariantCulture, "Persisting encryption data succeeded. version={0}", myCenterEncryptionData.Version);
            }
        }

        /// <summary>
        /// Laed Verschluesselungsinformationen, falls vorhanden.
        /// </summary>
        /// <param name="encryptionData">Verschluesselungsinformation falls vorhanden.</param>
        /// <returns>True, wenn Verschluesselungsinformationen vorhanden waren.</returns>
        public static bool TryGetEncryptionData(out MyCenterEncryptionData encryptionData)
        {
            if (_cachedEncryptionData != null)
            {
                encryptionData = _cachedEncryptionData;
                Log<EncryptionDataPersister>.Info(CultureInfo.InvariantCulture, "Retrieved encryption data from cache. version={0}", _cachedEncryptionData.Version);
                return true;
            }

            Log<EncryptionDataPersister>.Info(CultureInfo.InvariantCulture, "Loading encryption data from database...");
            // A null result is stored as well, which keeps the cache empty and lets the next call
            // reach the database again.
            _cachedEncryptionData = LoadEncryptionData();
            encryptionData = _cachedEncryptionData;

            if (_cachedEncryptionData == null)
            {
                Log<EncryptionDataPersister>.Info(CultureInfo.InvariantCulture, "Loading encryption data from database resulted in: No encryption data found on database.");
                return false;
            }

            Log<EncryptionDataPersister>.Info(CultureInfo.InvariantCulture, "Loading encryption data from database succeeded. version={0}", _cachedEncryptionData.Version);
            return true;
        }

        /// <summary>
        /// Laedt die Verschluesselungsinformationen frisch aus der Datenbank.
        /// </summary>
        /// <returns>Null, falls nicht vorhanden.</returns>
        private static MyCenterEncryptionData LoadEncryptionData()
        {
            using (new GlobalOnlyThreadScope())
            {
                return _lexglobaldboptionsEntityManager.GetMyCenterEncryptionData();
            }
        }
    }
}
