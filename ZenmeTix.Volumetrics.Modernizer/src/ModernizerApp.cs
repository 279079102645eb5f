/*
 * Sets up the modernizer's shared state: the static Current instance, the app serializer and
 * config paths, user backup settings and a file logger. The constructor runs three independent try
 * blocks, and a failure in one shows a message box while the rest still run, so Serializer, the
 * paths or Log can be left null. Other code reaches these values through ModernizerApp.Current,
 * and the Set methods persist a backup option to user settings before updating the matching
 * property.
 */
using ZenmeTix.Licensing;
using ZenmeTix.Volumetrics.Modernizer.Models;
using ZenmeTix.Wpf;
using Newtonsoft.Json;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ZenmeTix.Volumetrics.Modernizer
{
    public class ModernizerApp
    {
        #region Properties

        // What is the current application?
        public static ModernizerApp Current { get; private set; }

        // master list of all configs or prospects to modernize
        public List<FileData> Files { get; set; } =
            new List<FileData>();

        // settings in the app that will get passed to modernizers etc.
        public string DefaultConfigFilePath {get; private set;}
        public string CustomConfigFilePath { get; private set; }
        public string BackupDirectoryPath { get; private set; }
        public bool BackupFiles { get; private set; }
        public bool BackupWithVersion { get; private set; }

        // serializers and loggers
        public Logger Log {get; private set;}
        public JsonSerializer Serializer { get; private set; }

        #endregion

        #region Constructors

        public ModernizerApp()
        {
            // Current is set before any step that can fail, so it is available even when
            // initialization is partial.
            Current = this;

            try
            {
                var app = new App(
                    name: "RoseRA",
                    version: "v0.0.0",
                    license: ForeverLicense.Default
                    );

                ZenmeTixApp.Initialize(app);
                ZenmeTixApp.FinishInitialization();

                // Serializer and config paths are read from app only after both initialization
                // calls have returned.
                Serializer = app.Serializer;
                DefaultConfigFilePath = app.DefaultConfigFilePath;
                CustomConfigFilePath = app.CustomConfigFilePath;
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Error loading Configuration."
                    + Environment.NewLine + Environment.NewLine
                    + ex2.Message, "Error", MessageBoxButton.OK);
            }

            // Under a debugger the user settings return to their defaults each run, so BackupPath
            // is back to "default" and is recomputed below.
            if (Debugger.IsAttached)
            {
                Properties.Settings.Default.Reset();
            }

            // Try to load the settings from the appdata of the user
            // If they don't exist, create them
            try
            {
                // "default" is the designer's default value; it is replaced by a Backup folder
                // beside the executable, using the parent when that folder ends in lib:
                // ...\app\lib gives ...\app\Backup. SetBackupPath saves it, so this runs once per
                // user.
                if (Properties.Settings.Default.BackupPath.ToString() == "default")
                {
                    // Path to look for files to modernize and back up in
                    var roseraLocation = Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().Location);

                    if (roseraLocation.EndsWith("lib"))
                    {
                        roseraLocation = Directory.GetParent(roseraLocation).ToString();
                    }
                    var bkupPath = Path.Combine(roseraLocation, "Backup");
                    SetBackupPath(bkupPath);
                }

                // Because any default path was saved just above, BackupDirectoryPath never holds
                // "default" once this block succeeds.
                BackupDirectoryPath = Properties.Settings.Default.BackupPath.ToString();
                BackupFiles = Properties.Settings.Default.BackupFiles;
                BackupWithVersion = Properties.Settings.Default.BackupWithVersion;
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Error loading Modernizer Settings from [user]\\AppData."
                    + Environment.NewLine + Environment.NewLine
                    + ex2.Message, "Error", MessageBoxButton.OK);
            }

            try
            {
                // The log path is relative, so it resolves against the current working directory,
                // and the daily rolling interval puts the date into each log file's name.
                Log = new LoggerConfiguration().WriteTo.File(
                    "Logs/Modernizer/ModernizerLog.txt",
                    rollingInterval: RollingInterval.Day
                    ).CreateLogger();
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Error creating Logs/Modernizer/ModernizerLog.txt"
                    + Environment.NewLine + Environment.NewLine
                    + ex2.Message, "Error", MessageBoxButton.OK);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Each setter saves to user settings before updating the property, so a failed Save leaves
        /// the property unchanged.
        /// </summary>
        public void SetBackupFiles(bool value)
        {
            Properties.Settings.Default.BackupFiles = value;
            Properties.Settings.Default.Save();
            BackupFiles = value;
        }
        public void SetBackupWithVersion(bool value)
        {
            Properties.Settings.Default.BackupWithVersion = value;
            Properties.Settings.Default.Save();
            BackupWithVersion = value;
        }
        public void SetBackupPath(string backupPath)
        {
            Properties.Settings.Default.BackupPath = backupPath;
            Properties.Settings.Default.Save();
            BackupDirectoryPath = backupPath;
        }
        #endregion
    }
}
