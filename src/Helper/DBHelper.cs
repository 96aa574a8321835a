/*
 * Wraps one SQLite file that holds a settings table. CheckSchema opens or creates the file and
 * compares its user_version with Helper.StoreVersion; CreateDatabase and UpgradeDatabase apply the
 * schema and stamp the version; ConnectToDataStore reopens the file read-write. Named queries run
 * through QueryDataStore, using parameters gathered beforehand with ClearParameters and
 * AddParameters. A READ leaves an open reader that HasRows, Read, GetOrdinal and GetString then
 * walk. Every open first closes the previous connection, so an instance holds one connection and
 * one reader at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Helper
{
    public enum SchemaResult
    {
        OK = 0,
        NO_SCHEMA,
        UPGRADE_REQUIRED,
        STORE_NEWER_THAN_PROGRAM,
    }

    public enum QueryTypeEnum
    {
        READ = 0,
        UPDATE,
    }

    // The store: one SQLite file. No encryption: every caller passes an empty password.
    public class DBHelper
    {
        public string StoreLocation { get { return m_StoreLocation; } }
        public int CurrentVersion { get { return m_CurrentVersion; } }

        /// <summary>
        /// Queries are looked up by name, so an unknown name makes QueryDataStore throw
        /// KeyNotFoundException. Because setting is the primary key, UpdateSetting's INSERT OR
        /// REPLACE both adds new keys and overwrites existing ones.
        /// </summary>
        private static readonly Dictionary<string, string> m_Queries = new Dictionary<string, string>
        {
            { "LoadSettings", "SELECT setting, settingvalue FROM settings" },
            { "UpdateSetting", "INSERT OR REPLACE INTO settings (setting, settingvalue) VALUES (@settingkey, @settingvalue)" },
        };
        /// <summary>
        /// CREATE TABLE IF NOT EXISTS and INSERT OR IGNORE let this script run again on an existing
        /// store without error. The three keys get an empty value only when they are absent, so
        /// values already set survive an upgrade.
        /// </summary>
        private const string m_Schema = "CREATE TABLE IF NOT EXISTS settings (setting TEXT PRIMARY KEY, settingvalue TEXT NOT NULL DEFAULT '');" +
            "INSERT OR IGNORE INTO settings (setting) VALUES ('licensekey'), ('idb'), ('idbe');";

        private string m_StoreLocation;
        private int m_CurrentVersion = 0;
        private SqliteConnection m_Connection = null;
        private SqliteDataReader m_Reader = null;
        private Dictionary<string, string> m_Parameters = new Dictionary<string, string>();

        public DBHelper(string DataFilePath, string KeyPath, string Password)
            : this(DataFilePath, false, KeyPath, Password)
        { }

        // IsStoreFile: StoreFile is the store file itself, not the data folder that holds it.
        public DBHelper(string StoreFile, bool IsStoreFile, string KeyPath, string Password)
        {
            // With IsStoreFile false the path is a folder, and bookmarks.db is appended to it.
            // KeyPath and Password are not used here.
            m_StoreLocation = IsStoreFile ? StoreFile : Path.Combine(StoreFile, "bookmarks.db");
        }

        public void ConnectToDataStore()
        {
            // ReadWrite mode does not create the file, so a missing store fails to open. The count
            // query fails on a file that is not a SQLite database or has no settings table; the
            // connection is then closed and the original exception rethrown.
            Open(SqliteOpenMode.ReadWrite);
            try
            { Execute("SELECT count(*) FROM settings"); }
            catch (Exception)
            {
                CloseDataStore();
                throw;
            }
        }

        public void CloseDataStore()
        {
            if (m_Connection != null)
            { m_Connection.Close(); }
        }

        public SchemaResult CheckSchema()
        {
            // ReadWriteCreate makes an empty file when none exists, so a new store reads
            // user_version 0 and has nothing in sqlite_master.
            Open(SqliteOpenMode.ReadWriteCreate);
            m_CurrentVersion = Convert.ToInt32(Execute("PRAGMA user_version"));
            // An empty sqlite_master is checked before any version comparison. For example, a
            // fresh file at version 0 gives NO_SCHEMA, not UPGRADE_REQUIRED.
            if (Convert.ToInt32(Execute("SELECT count(*) FROM sqlite_master")) == 0)
            { return SchemaResult.NO_SCHEMA; }
            // For example, a store at 1 with StoreVersion 2 gives UPGRADE_REQUIRED, and a store at
            // 2 with StoreVersion 1 gives STORE_NEWER_THAN_PROGRAM.
            if (m_CurrentVersion < Helper.StoreVersion)
            { return SchemaResult.UPGRADE_REQUIRED; }
            if (m_CurrentVersion > Helper.StoreVersion)
            { return SchemaResult.STORE_NEWER_THAN_PROGRAM; }
            return SchemaResult.OK;
        }

        /// <summary>
        /// Creating and upgrading run the same script, which works on both an empty and an existing
        /// store.
        /// </summary>
        public SchemaResult CreateDatabase()
        { return UpgradeDatabase(); }

        public SchemaResult UpgradeDatabase()
        {
            Execute(m_Schema + "PRAGMA user_version = " + Helper.StoreVersion);
            m_CurrentVersion = Helper.StoreVersion;
            return SchemaResult.OK;
        }

        public void ClearParameters()
        { m_Parameters.Clear(); }

        /// <summary>
        /// Names are given without the @, which QueryDataStore adds. A repeated name overwrites the
        /// earlier value, and all values persist across queries until ClearParameters is called.
        /// </summary>
        public void AddParameters(string Name, string Value)
        { m_Parameters[Name] = Value; }

        // Flag: false at every call; it has no meaning here.
        public void QueryDataStore(QueryTypeEnum QueryType, string QueryName, bool Flag)
        {
            // This needs a connection already opened by ConnectToDataStore or CheckSchema. Every
            // gathered parameter is bound to the command.
            SqliteCommand Command = m_Connection.CreateCommand();
            Command.CommandText = m_Queries[QueryName];
            foreach (KeyValuePair<string, string> Parameter in m_Parameters)
            { Command.Parameters.AddWithValue("@" + Parameter.Key, Parameter.Value); }

            // A READ keeps its reader in m_Reader for the accessors below. An UPDATE runs at once
            // and leaves any earlier reader in place.
            if (QueryType == QueryTypeEnum.READ)
            { m_Reader = Command.ExecuteReader(); }
            else
            { Command.ExecuteNonQuery(); }
        }

        public bool HasRows()
        { return m_Reader.HasRows; }

        /// <summary>
        /// ReadFirst and Read advance the same reader, so ReadFirst yields the first row only if it
        /// is called before any Read.
        /// </summary>
        public bool ReadFirst()
        { return m_Reader.Read(); }

        public bool Read()
        { return m_Reader.Read(); }

        public int GetOrdinal(string Column)
        { return m_Reader.GetOrdinal(Column); }

        public string GetString(int Column)
        { return m_Reader.GetString(Column); }

        private void Open(SqliteOpenMode Mode)
        {
            CloseDataStore();
            // With pooling off, closing the connection releases the file instead of keeping it in
            // a pool.
            m_Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = m_StoreLocation, Mode = Mode, Pooling = false }.ToString());
            m_Connection.Open();
        }

        private object Execute(string Sql)
        {
            using (SqliteCommand Command = m_Connection.CreateCommand())
            {
                Command.CommandText = Sql;
                // ExecuteScalar returns the first column of the first row, or null if there is
                // none; Convert.ToInt32 turns null into 0 for the callers.
                return Command.ExecuteScalar();
            }
        }
    }
}
