/*
 * Runs the bookmarks model end to end, using the first command-line argument as the backup path.
 * It checks and loads the model's data, asks CTT for the days left, then writes and reads back a
 * setting. Finally it backs up, checks and restores the store, and shuts the model down.
 */
using System;
using AldaLix;
using Helper;

// The library's start: dotnet run --project example -- BACKUP_FILE
Model BookmarksModel = new Model(Products.Bookmarks, 1, false);
Console.WriteLine("CheckModelData: " + BookmarksModel.CheckModelData());
BookmarksModel.LoadModelData();

int DaysLeft = 0;
// DaysLeft is passed by ref so CTT can fill it in; its starting zero is only a placeholder.
Console.WriteLine("CTT: " + BookmarksModel.CTT(ref DaysLeft, 0, 0) + ", days left: " + DaysLeft);

BookmarksModel.AppSettingsObj.SetSetting("lastrun", DateTime.Now.ToString("s"));
Console.WriteLine("lastrun: " + BookmarksModel.AppSettingsObj.GetSetting("lastrun"));
Console.WriteLine("BackupStore: " + BookmarksModel.BackupStore(args[0]));
Console.WriteLine("QuickStoreCheck: " + BookmarksModel.QuickStoreCheck(args[0]));
Console.WriteLine("RestoreStore: " + BookmarksModel.RestoreStore(args[0]));
BookmarksModel.ShutdownModel();
Console.WriteLine("Store closed: " + BookmarksModel.DBHelperObj.StoreLocation);
