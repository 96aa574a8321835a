/*
 * Opens, checks, backs up and restores a local database store, and runs a trial-period check from
 * values stored in settings. CheckModelData must run first because it creates m_DBHelper, and
 * every other member uses that object. LoadModelData then connects, loads AppSettings through this
 * Model, and records an install date when the schema was upgraded from version 0. CTT reads that
 * date back through AppSettings to count the days left. Backup and restore copy the store file
 * while its connection is closed.
 */
using System;
using System.IO;
using Helper;

namespace AldaLix
{
    /// <summary>
    /// Result of CheckModelData: DataFine when the schema is already OK or was created or upgraded
    /// with an OK result, DateFailure for any other schema outcome, and GeneralException when the
    /// check throws.
    /// </summary>
    public enum ModelDataStatus
    {
        DataFine = 0,
        DateFailure,
        GeneralException,
    }

    public class Model
    {
        /// <summary>
        /// AppSettings runs its queries through this property, so settings share the model's open
        /// connection.
        /// </summary>
        public DBHelper DBHelperObj { get { return m_DBHelper; } }
        public AppSettings AppSettingsObj { get { return m_AppSettingsObj;  } }

        /// <summary>
        /// Set in CheckModelData but used in LoadModelData, because writing the install date needs
        /// m_AppSettingsObj, which exists only after settings are loaded.
        /// </summary>
        bool m_WriteGP = false;
        protected DBHelper m_DBHelper;
        protected AppSettings m_AppSettingsObj = null;

        public Model(Products ProductToInitialise, int Version, bool bDebug)
        {
            Helper.Helper.LoadProductData(ProductToInitialise, Version);
            if (bDebug) { Helper.Helper.OutputTraceListenerToFile(); }
        }

        /// <summary>
        /// Precondition: CheckModelData has set m_DBHelper. The connection must be open before
        /// LoadSettings, and settings must be loaded before WriteInitialInstallDate, which writes
        /// through them.
        /// </summary>
        public virtual void LoadModelData()
        {
            m_DBHelper.ConnectToDataStore();
            m_AppSettingsObj = new AppSettings(this);
            m_AppSettingsObj.LoadSettings();
            if (m_WriteGP)
            { WriteInitialInstallDate(); }
        }
        
        public void ShutdownModel()
        {
            m_DBHelper.CloseDataStore();
        }

        /// <summary>
        /// The store is closed before the copy and reopened afterwards even if the copy failed, so
        /// the model stays usable. An existing backup file is overwritten. A failed close skips
        /// both the copy and the reopen. The method returns false if any step throws.
        /// </summary>
        public bool BackupStore(string FullPathToBackup)
        {
            bool bSucceed = true;
            try
            {
                m_DBHelper.CloseDataStore();
                try
                {
                    File.Copy(m_DBHelper.StoreLocation, FullPathToBackup, true);
                }
                catch (Exception)
                {
                    Helper.Helper.WriteLine(String.Format("Failed to backup [{0}] to [{1}].", m_DBHelper.StoreLocation, FullPathToBackup));
                    bSucceed = false;
                }
                try
                {
                    m_DBHelper.ConnectToDataStore();
                }
                catch (Exception)
                {
                    Helper.Helper.WriteLine("Failed to open bookmarks store.");
                    bSucceed = false;
                }

            }
            catch (Exception)
            {
                Helper.Helper.WriteLine("Failed to close bookmarks store. Cannot backup bookmarks.");
                bSucceed = false;
            }


            return bSucceed;
        }
        
        /// <summary>
        /// Closes the store and overwrites its file with the backup. The connection is not reopened
        /// here, so the store stays closed after this returns.
        /// </summary>
        public bool RestoreStore(string FullPathToBackup)
        {
            bool bSucceed = true;

            try
            {
                if (m_DBHelper != null)
                {   m_DBHelper.CloseDataStore(); }

                try
                {
                    File.Copy(FullPathToBackup, m_DBHelper.StoreLocation, true);
                }
                catch (Exception)
                {
                    Helper.Helper.WriteLine("Failed to restore bookmarks.");
                    bSucceed = false;
                }
            }
            catch (Exception)
            {
                Helper.Helper.WriteLine("Failed to close bookmarks store. Cannot restore bookmarks.");
                bSucceed = false;
            } 
            return bSucceed;
        }

        /// <summary>
        /// Uses a separate DBHelper on the candidate file with the default key path, so m_DBHelper
        /// is untouched. The file passes when it can be opened and closed without an exception.
        /// </summary>
        public bool QuickStoreCheck(string FullPathToBackup)
        {
            DBHelper Database = null;

            Database = new DBHelper(FullPathToBackup, true, Helper.Helper.FilesPaths[(int)FilePathEnum.DefKeyPath], "");

            try
            {
                Database.ConnectToDataStore();
                Database.CloseDataStore();
            }
            catch(Exception)
            {
                Helper.Helper.WriteLine("The file selected is not a valid [PRODUCT_NAME] backup file.");
                return false;
            }
            return true;
        }
        
        public ModelDataStatus CheckModelData()
        {
            if (!System.IO.Directory.Exists(Helper.Helper.FilesPaths[(int)FilePathEnum.DataFilePath]))
            {
                System.IO.Directory.CreateDirectory(Helper.Helper.FilesPaths[(int)FilePathEnum.DataFilePath]);
            }

            // A new helper is created on every call, replacing any earlier one.
            m_DBHelper = new DBHelper(Helper.Helper.FilesPaths[(int)FilePathEnum.DataFilePath], Helper.Helper.FilesPaths[(int)FilePathEnum.DefKeyPath], "");
            try
            {
                SchemaResult SchemaCheck = m_DBHelper.CheckSchema();
                if (SchemaCheck == SchemaResult.UPGRADE_REQUIRED)
                {
                    // CurrentVersion is read before UpgradeDatabase, so this is true only when
                    // upgrading from version 0.
                    m_WriteGP = (0 == m_DBHelper.CurrentVersion);
                    Helper.Helper.WriteLine(String.Format("Upgrading database - initial version {0}.", m_DBHelper.CurrentVersion));
                    // A result other than OK from the upgrade or the create falls through to the
                    // DateFailure return at the end.
                    if (m_DBHelper.UpgradeDatabase() == SchemaResult.OK)
                    { return ModelDataStatus.DataFine; }
                }
                else if (SchemaCheck == SchemaResult.NO_SCHEMA)
                {
                    Helper.Helper.WriteLine("Creating database.");
                    //if we get here we've got a blank schema
                    if (m_DBHelper.CreateDatabase() == SchemaResult.OK)
                    { return ModelDataStatus.DataFine; }
                }
                else if (SchemaCheck == SchemaResult.OK)
                {
                    return ModelDataStatus.DataFine;
                }
                else
                {
                    Helper.Helper.WriteLine(String.Format("Schema failure: {0}", SchemaCheck));
                    return ModelDataStatus.DateFailure;
                }
            }
            catch (Exception e)
            {
                Helper.Helper.WriteLine(String.Format("General exception: {0}", e.ToString()));
                return ModelDataStatus.GeneralException;
            }
            Helper.Helper.WriteLine("Check model data failed.");
            return ModelDataStatus.DateFailure;
        }

        /// <summary>
        /// Returns true at once when the stored license key is valid. Otherwise "idb" must equal
        /// the base64-decoded "idbe" and must not be in the future, and fewer than 31 whole days
        /// may have passed. Any exception, such as a missing setting key or a badly formed date,
        /// returns false.
        /// </summary>
        public bool CTT(ref int DaysLeft, int RecordsOnInstall, int CurrentRecordCount)
        {
            try
            {
                // Reset first, so DaysLeft is 0 on every path that does not compute it.
                DaysLeft = 0;
                string Key = m_AppSettingsObj.GetSetting("licensekey");
                if (!Helper.Helper.IsLicenseKeyValid(Key))
                {
                    string InstallValueEnc = Helper.Helper.DecodeFrom64(m_AppSettingsObj.GetSetting("idbe"));
                    string InstallValue = m_AppSettingsObj.GetSetting("idb");

                    if (InstallValue.Length > 0)
                    {
                        if (InstallValueEnc.CompareTo(InstallValue) != 0)
                        { return false; }

                        // "idb" is laid out as four year digits followed by two month digits and
                        // two day digits, as WriteInitialInstallDate writes it.
                        int Year = Convert.ToInt32(InstallValue.Substring(0, 4));
                        int Month = Convert.ToInt32(InstallValue.Substring(4, 2));
                        int Day = Convert.ToInt32(InstallValue.Substring(6, 2));

                        DateTime InitialInstall = new DateTime(Year, Month, Day);

                        if (InitialInstall.CompareTo(DateTime.Now) > 0)
                        { return false; }

                        // The fractional days are cut off. For example, 20.25 days elapsed gives
                        // 20, so DaysLeft is 10. After 31 days DaysLeft is -1, and the method
                        // returns false.
                        DaysLeft = 30 - (int)DateTime.Now.Subtract(InitialInstall).TotalDays;
                        if (DaysLeft < 0) { return false; }
                    }
                    else
                    {
                        // No install date is recorded yet. The check passes only if the record
                        // count has not grown past its install-time value, and then the current
                        // date is stored as the start of the trial.
                        if (CurrentRecordCount > RecordsOnInstall)
                        { return false; }

                        WriteInitialInstallDate();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                Helper.Helper.WriteLine("Exceptions in CTT.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes today's date as a zero-padded year (4 digits), month (2) and day (2), matching
        /// the Substring offsets in CTT. The base64 copy is written before the plain copy.
        /// </summary>
        private void WriteInitialInstallDate()
        {
            DateTime Now = DateTime.Now;
            string IDB = Now.Year.ToString("D4") + Now.Month.ToString("D2") + Now.Day.ToString("D2");

            m_AppSettingsObj.SetSetting("idbe", Helper.Helper.EncodeTo64(IDB));
            m_AppSettingsObj.SetSetting("idb", IDB);
        }
    }
}
