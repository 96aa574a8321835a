/*
 * AppSettings keeps a dictionary cache of key/value settings that are read and written through the
 * owning Model's DBHelper. It can only be created once that helper has been created and connected.
 * When a stored value starts with the data directory path, it is treated as a file path, and the
 * setting's value is the first line of that file. SetSettingExternal writes such files, and
 * LoadSettings reads them back through LoadSettingFromExternalFile.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Helper;

namespace AldaLix
{
    public class AppSettings
    {
        private Dictionary<string, string> m_SettingsDic;
        private Model m_Model;
        public AppSettings(Model M)
        {
            m_SettingsDic = new Dictionary<string, string>();
            m_Model = M;
        }

        /// <summary>
        /// Reads the first row with ReadFirst and every later row with Read. Dictionary.Add throws
        /// on a duplicate key, so calling this twice on the same instance, or a repeated key in the
        /// data, raises an exception here.
        /// </summary>
        public void LoadSettings()
        {
            m_Model.DBHelperObj.ClearParameters();
            m_Model.DBHelperObj.QueryDataStore(QueryTypeEnum.READ, "LoadSettings", false);
            if (m_Model.DBHelperObj.HasRows())
            {
                m_Model.DBHelperObj.ReadFirst();
                int SettingColumn = m_Model.DBHelperObj.GetOrdinal("setting");
                int SettingValueColumn = m_Model.DBHelperObj.GetOrdinal("settingvalue");

                string Setting = m_Model.DBHelperObj.GetString(SettingColumn);
                string SettingValue = m_Model.DBHelperObj.GetString(SettingValueColumn);
                SettingValue = LoadSettingFromExternalFile(SettingValue);

                m_SettingsDic.Add(Setting, SettingValue);

                while (m_Model.DBHelperObj.Read())
                {
                    Setting = m_Model.DBHelperObj.GetString(SettingColumn);
                    SettingValue = m_Model.DBHelperObj.GetString(SettingValueColumn);
                    SettingValue = LoadSettingFromExternalFile(SettingValue);

                    m_SettingsDic.Add(Setting, SettingValue);
                }
            }
        }

        /// <summary>
        /// Only values starting with the data path are read from a file. A read failure is logged
        /// and gives an empty string. Only the first line of the file is returned, so a multi-line
        /// value is cut to its first line.
        /// </summary>
        private string LoadSettingFromExternalFile(string DBSettingValue)
        {
            if (DBSettingValue.StartsWith(Helper.Helper.FilesPaths[(int)FilePathEnum.DataFilePath]))
            {
                try
                {
                    using (StreamReader SR = new StreamReader(DBSettingValue))
                    {
                        return SR.ReadLine();
                    }
                }
                catch(Exception e)
                {
                    Helper.Helper.WriteLine(String.Format("Failed to read external setting file: [{0}]", DBSettingValue));
                    Helper.Helper.WriteLine(e.ToString());
                    return "";
                }
            }
            else
            { return DBSettingValue; }
        }

        /// <summary>
        /// An unknown key throws KeyNotFoundException. CTT depends on its own catch for this.
        /// </summary>
        public string GetSetting(string Setting)
        { return m_SettingsDic[Setting]; }

        /// <summary>
        /// The cache is updated only after the database update returns without throwing. A failure
        /// is logged, and the cache keeps its old value.
        /// </summary>
        public void SetSetting(string Setting, string SettingValue)
        {
            try
            {
                m_Model.DBHelperObj.ClearParameters();
                m_Model.DBHelperObj.AddParameters("settingkey", Setting);
                m_Model.DBHelperObj.AddParameters("settingvalue", SettingValue);
                m_Model.DBHelperObj.QueryDataStore(QueryTypeEnum.UPDATE, "UpdateSetting", false);

                m_SettingsDic[Setting] = SettingValue;
            }
            catch (Exception)
            {
                Helper.Helper.WriteLine(String.Format("Failed to set setting {0} - {1}", Setting, SettingValue));
            }
        }

        /// <summary>
        /// The file is named after the setting (Setting + ".dat") inside the data directory and is
        /// overwritten. The database stores the path while the cache stores the value itself, which
        /// matches what LoadSettings would rebuild from the file.
        /// </summary>
        public void SetSettingExternal(string Setting, string SettingValue)
        {
            string FilePath = "";
            try
            {
                FilePath = Helper.Helper.FilesPaths[(int)FilePathEnum.DataFilePath] + @"\" + Setting + ".dat";

                using (StreamWriter SW = new StreamWriter(FilePath, false))
                {
                    SW.WriteLine(SettingValue);
                }

                m_Model.DBHelperObj.ClearParameters();
                m_Model.DBHelperObj.AddParameters("settingkey", Setting);
                m_Model.DBHelperObj.AddParameters("settingvalue", FilePath);
                m_Model.DBHelperObj.QueryDataStore(QueryTypeEnum.UPDATE, "UpdateSetting", false);

                m_SettingsDic[Setting] = SettingValue;
            }
            catch (Exception e)
            {
                Helper.Helper.WriteLine(String.Format("Failed to set external setting {0} - {1}", Setting, SettingValue));
                Helper.Helper.WriteLine(String.Format("External setting file [{0}]", FilePath));
                Helper.Helper.WriteLine(e.ToString());
            }
        }
    }
}
