/*
 * Holds static per-product data. LoadProductData places the product's data folder under the user's
 * application-data folder, puts the key file path inside it, and records the store version the
 * program needs. OutputTraceListenerToFile sends Trace output to trace.log in that folder.
 * WriteLine and the two Base64 helpers are thin wrappers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Helper
{
    public enum Products
    {
        Bookmarks,
    }

    public enum FilePathEnum
    {
        DataFilePath = 0,
        DefKeyPath,
    }

    public static partial class Helper
    {
        /// <summary>
        /// Indexed by FilePathEnum and shared by all callers. Both entries stay null until
        /// LoadProductData runs.
        /// </summary>
        public static string[] FilesPaths = new string[2];
        // The store version that the program needs.
        public static int StoreVersion { get; private set; }

        public static void LoadProductData(Products Product, int Version)
        {
            // DoNotVerify returns the path even when the folder does not exist yet.
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            // For example, Bookmarks gives AppData/AldaLix/Bookmarks, and its key path is
            // AppData/AldaLix/Bookmarks/Bookmarks.key.
            FilesPaths[(int)FilePathEnum.DataFilePath] = Path.Combine(AppData, "AldaLix", Product.ToString());
            FilesPaths[(int)FilePathEnum.DefKeyPath] = Path.Combine(FilesPaths[(int)FilePathEnum.DataFilePath], Product + ".key");
            StoreVersion = Version;
        }

        public static void OutputTraceListenerToFile()
        {
            // The folder is created first so the log file can be written inside it.
            Directory.CreateDirectory(FilesPaths[(int)FilePathEnum.DataFilePath]);
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(FilesPaths[(int)FilePathEnum.DataFilePath], "trace.log")));
            // AutoFlush writes each line straight through, so trace.log can be read while the
            // listener stays open.
            Trace.AutoFlush = true;
        }

        public static void WriteLine(string Line)
        { Trace.WriteLine(Line); }

        public static string EncodeTo64(string Text)
        { return Convert.ToBase64String(Encoding.UTF8.GetBytes(Text)); }

        /// <summary>
        /// Throws FormatException on text that is not valid Base64.
        /// </summary>
        public static string DecodeFrom64(string Encoded)
        { return Encoding.UTF8.GetString(Convert.FromBase64String(Encoded)); }
    }
}
