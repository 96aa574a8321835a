/*
 * Tests the model against real SQLite files in a temporary folder that is new for each test. Open
 * sets XDG_CONFIG_HOME to that folder, builds a model with a chosen version and debug flag,
 * asserts the CheckModelData result, and loads data only on DataFine. WithInstallDate stores a
 * date in idb and the Base64 of that date, or of another one, in idbe. The tests cover first use,
 * settings persistence, backup and restore, trial day counting, version handling and trace output.
 */
using System;
using System.IO;
using AldaLix;
using Helper;
using Xunit;

// One class: xunit runs its tests one at a time, as the static Helper.FilesPaths needs.
public class ModelTests
{
    /// <summary>
    /// xunit creates a new class instance for each test, so each test gets its own GUID folder.
    /// </summary>
    private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "aldalix-" + Guid.NewGuid());

    private Model Open(int Version = 1, bool bDebug = false, ModelDataStatus Expected = ModelDataStatus.DataFine)
    {
        // This is set on every call because environment variables are process-wide.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_Folder);
        Model M = new Model(Products.Bookmarks, Version, bDebug);
        Assert.Equal(Expected, M.CheckModelData());
        if (Expected == ModelDataStatus.DataFine) { M.LoadModelData(); }
        return M;
    }

    private Model WithInstallDate(DateTime Date, string Encoded = null)
    {
        Model M = Open();
        string IDB = Date.ToString("yyyyMMdd");
        M.AppSettingsObj.SetSetting("idb", IDB);
        // Passing Encoded makes idbe disagree with idb; by default both hold the same date.
        M.AppSettingsObj.SetSetting("idbe", Helper.Helper.EncodeTo64(Encoded ?? IDB));
        return M;
    }

    [Fact]
    public void NewFolderGetsAStoreWithTheSettings()
    {
        Model M = Open();
        Assert.True(File.Exists(M.DBHelperObj.StoreLocation));
        Assert.Equal("", M.AppSettingsObj.GetSetting("licensekey"));
        Assert.Equal("", M.AppSettingsObj.GetSetting("idb"));
        Assert.Equal("", M.AppSettingsObj.GetSetting("idbe"));
    }

    [Fact]
    public void SettingsAreKeptAcrossANewModel()
    {
        Model M = Open();
        M.AppSettingsObj.SetSetting("theme", "dark");
        M.AppSettingsObj.SetSettingExternal("notes", "kept outside");
        M.ShutdownModel();

        Model Reloaded = Open();
        Assert.Equal("dark", Reloaded.AppSettingsObj.GetSetting("theme"));
        Assert.Equal("kept outside", Reloaded.AppSettingsObj.GetSetting("notes"));
    }

    [Fact]
    public void RestoreBringsBackTheBackup()
    {
        Model M = Open();
        string Backup = Path.Combine(m_Folder, "backup.db");
        M.AppSettingsObj.SetSetting("theme", "dark");
        Assert.True(M.BackupStore(Backup));
        M.AppSettingsObj.SetSetting("theme", "light");
        // The backup is checked after the live value changed to light. Restoring it brings back
        // dark once LoadModelData runs again.
        Assert.True(M.QuickStoreCheck(Backup));

        Assert.True(M.RestoreStore(Backup));
        M.LoadModelData();
        Assert.Equal("dark", M.AppSettingsObj.GetSetting("theme"));
    }

    [Fact]
    public void FirstCTTStartsTheTrial()
    {
        Model M = Open();
        int DaysLeft = -1;
        Assert.True(M.CTT(ref DaysLeft, 0, 0));
        Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), M.AppSettingsObj.GetSetting("idb"));
        Assert.Equal(M.AppSettingsObj.GetSetting("idb"), Helper.Helper.DecodeFrom64(M.AppSettingsObj.GetSetting("idbe")));
    }

    [Fact]
    public void DebugModelWritesTheTraceFile()
    {
        Model M = Open(1, true);
        Helper.Helper.WriteLine("trace check");
        Assert.Contains("trace check", File.ReadAllText(Path.Combine(Helper.Helper.FilesPaths[(int)FilePathEnum.DataFilePath], "trace.log")));
    }

    [Fact]
    public void CTTCountsDaysAndRefusesBadDates()
    {
        int DaysLeft = 0;
        // Ten days after install, 20 days are left, which implies a 30-day window.
        Assert.True(WithInstallDate(DateTime.Now.AddDays(-10)).CTT(ref DaysLeft, 0, 0));
        Assert.Equal(20, DaysLeft);
        // Each of these returns false: an install 31 days ago, a future date, an idbe that does
        // not match idb, and the arguments 5 and 6.
        Assert.False(WithInstallDate(DateTime.Now.AddDays(-31)).CTT(ref DaysLeft, 0, 0));
        Assert.False(WithInstallDate(DateTime.Now.AddDays(1)).CTT(ref DaysLeft, 0, 0));
        Assert.False(WithInstallDate(DateTime.Now, "20000101").CTT(ref DaysLeft, 0, 0));
        Assert.False(Open().CTT(ref DaysLeft, 5, 6));
    }

    [Fact]
    public void CheckModelDataUpgradesOldStoresAndRefusesOthers()
    {
        // A store stamped 0, reopened with version 1, is upgraded, and idb then holds today's
        // date.
        Open(0).ShutdownModel();
        Model Upgraded = Open(1);
        Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), Upgraded.AppSettingsObj.GetSetting("idb"));
        Upgraded.ShutdownModel();

        // A store stamped 2, opened by a program wanting 1, gives DateFailure.
        Open(2).ShutdownModel();
        Open(1, false, ModelDataStatus.DateFailure);

        // Overwriting the store file with plain text makes CheckModelData report GeneralException.
        File.WriteAllText(Upgraded.DBHelperObj.StoreLocation, "not a store");
        Open(1, false, ModelDataStatus.GeneralException);
    }

    [Fact]
    public void QuickStoreCheckRefusesOtherFiles()
    {
        Model M = Open();
        string NotAStore = Path.Combine(m_Folder, "notes.txt");
        File.WriteAllText(NotAStore, "not a store");
        Assert.False(M.QuickStoreCheck(NotAStore));
        // Both a text file and a path that does not exist are refused.
        Assert.False(M.QuickStoreCheck(Path.Combine(m_Folder, "missing.db")));
    }
}
