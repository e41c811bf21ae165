-- myCenter connection data of the global database (options of the suite): relay credentials ('old' / 'new') and encryption keys.
CREATE TABLE RELAY_CREDENTIALS (KIND TEXT PRIMARY KEY, TENANT_ID TEXT);
CREATE TABLE MYCENTER_ENCRYPTION_DATA (ID INTEGER PRIMARY KEY, ENC_KEY TEXT NOT NULL, AUTH_KEY TEXT NOT NULL, VERSION INTEGER NOT NULL);
