/*
 * Lists the FileData rows held in App.CurrentApp.ModernizerApp.Files, lets the user add .rosera
 * files and choose backup options, and runs the update. On activation it may append the custom
 * settings file and copies the stored options into the controls; the toggle and folder handlers
 * write changes back through ModernizerApp setters. Update_Click makes two passes over the list:
 * first it copies backups of files that are not current, then it runs the registered modernizers
 * on each Outdated file and marks it Current. Any failed step goes through NukeItFromOrbit, which
 * reports the error and shuts the application down.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Modernizer.Models;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using ReactiveUI;
using Serilog;
using Serilog.Events;
using Splat;
using System.Reactive.Disposables;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows;
using System;
using WpfApp = System.Windows.Application;
using SystemWindows = System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Modernizer.Wpf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IViewFor<MainViewModel>
    {
        /// <summary>
        /// Cancel is set before the await because the Closing event completes as soon as the
        /// handler yields. After that, only the Shutdown calls below can end the app, so choosing
        /// the negative button leaves the window open.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;

            var metroDialogSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Close the Modernizer Tool",
                NegativeButtonText = "Return to the Modernizer Tool",
                AnimateShow = true,
                AnimateHide = false
            };

            var dialogResult = await DialogManager.ShowMessageAsync(
                this,
                "Exiting...",
                $"Are you sure that you want to close the Modernizer Tool?",
                MessageDialogStyle.AffirmativeAndNegative,
                metroDialogSettings);

            bool proceedWithClosing = dialogResult == MessageDialogResult.Affirmative;
            bool cancelClosing = dialogResult == MessageDialogResult.FirstAuxiliary;

            if (proceedWithClosing)
            {
                System.Windows.Application.Current.Shutdown();
            }

            if (cancelClosing)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        public MainViewModel ViewModel
        {
            get { return (MainViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(MainViewModel), typeof(MainWindow), new PropertyMetadata(null));

        /// <summary>
        /// Assigning an object that is not a MainViewModel throws InvalidCastException in the cast.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (MainViewModel)value;
        }

        public MainWindow()
        {
            this.InitializeComponent();
            // Gets the single MainViewModel instance that App registered as a constant, so each
            // MainWindow shares it.
            this.ViewModel = Locator.Current.GetService<MainViewModel>();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                try
                {
                    // The custom settings file is listed only when it exists and
                    // Helpers.ShouldUpdate reports it as outdated; it is then added with status
                    // Outdated.
                    if (File.Exists(App.CurrentApp.ModernizerApp.CustomConfigFilePath))
                    {
                        if (Helpers.ShouldUpdate(App.CurrentApp.ModernizerApp.CustomConfigFilePath, FileType.CustomConfig))
                        {
                            // OldVersion is read from the settings file and NewVersion is the
                            // running app's version, so the row shows both.
                            App.CurrentApp.ModernizerApp.Files.Add(new FileData
                            {
                                Name = "Custom Config",
                                OldVersion = Files.GetVersionFromFile_Config(App.CurrentApp.ModernizerApp.CustomConfigFilePath).ToString(),
                                NewVersion = App.CurrentApp.Version,
                                Path = new FileInfo(App.CurrentApp.ModernizerApp.CustomConfigFilePath).FullName,
                                Status = UpdateStatus.Outdated,
                                Type = FileType.CustomConfig
                            });
                        }
                    }

                    // The grid shows the shared collection directly, so it includes the files that
                    // App.OnStartup added from command-line arguments.
                    this.FilesDataGrid.ItemsSource = App.CurrentApp.ModernizerApp.Files;
                    this.BackupDirectoryTextBlock.Text = App.CurrentApp.ModernizerApp.BackupDirectoryPath;
                    this.SaveOriginalToggle.IsChecked = App.CurrentApp.ModernizerApp.BackupFiles;
                    this.InsertVersionToggle.IsChecked = App.CurrentApp.ModernizerApp.BackupWithVersion;

                    if (this.SaveOriginalToggle.IsChecked == true)
                    {
                        this.BackupOptionsPanel.Visibility = SystemWindows.Visibility.Visible;
                    }
                    else
                    {
                        this.BackupOptionsPanel.Visibility = SystemWindows.Visibility.Collapsed;
                    }
                }

                catch (Exception ex)
                {
                    // A failure while reading the settings file or setting up the controls is
                    // shown in a message box and is not passed on; the window stays open.
                    SystemWindows.MessageBox.Show($"Error initializing Modernizer.WPF{Environment.NewLine}{Environment.NewLine}{ex.Message}", "Error", MessageBoxButton.OK);
                }
            });
        }

        /// <summary>
        /// Each selected path becomes a FileData through Files.GetFileData and is added to the
        /// shared list; cancelling the dialog adds nothing.
        /// </summary>
        private void AddFiles_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog();
            fileDialog.Filter = "RoseRA Files | *.rosera";
            fileDialog.Multiselect = true;
            fileDialog.Title = "Open RoseRA Files";

            var dialogResult = fileDialog.ShowDialog();

            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                foreach (var fileName in fileDialog.FileNames)
                {
                    App.CurrentApp.ModernizerApp.Files.Add(Files.GetFileData(fileName));
                }
            }

            // The refresh runs even when the dialog was cancelled.
            System.Windows.Data.CollectionViewSource.GetDefaultView(FilesDataGrid.ItemsSource).Refresh();
        }

        /// <summary>
        /// Backups are made only when SaveOriginalToggle is checked, and only for prospect and
        /// custom settings files that are not Current. Files are handled in list order, so an abort
        /// partway leaves the earlier files already updated and the later ones untouched.
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            if (SaveOriginalToggle.IsChecked == true)
            {
                foreach (FileData file in App.CurrentApp.ModernizerApp.Files)
                {
                    if (file.Status != UpdateStatus.Current)
                    {
                        if (file.Type == FileType.ProspectFile || file.Type == FileType.CustomConfig)
                        {
                            string fileName = Path.GetFileName(file.Path);
                            int lastIndexOfPeriod = fileName.LastIndexOf('.');
                            // A '•' in the name shows that the name already carries a version
                            // suffix.
                            bool isVersioned = fileName.Contains("•");
                            string backupPath = App.CurrentApp.ModernizerApp.BackupDirectoryPath;

                            // The name is cut at its last period and the old version is added,
                            // with dots replaced by underscores. For example, Site.rosera at
                            // version 1.2.3 becomes Site•v1_2_3.BAK.
                            if (App.CurrentApp.ModernizerApp.BackupWithVersion)
                            {
                                if (!isVersioned)
                                {
                                    string newFileName = $"{fileName.Substring(0, lastIndexOfPeriod)}•v{file.OldVersion.Replace(".", "_")}.BAK";
                            
                                    file.BackupPath = Path.Combine(backupPath, newFileName);
                                }

                                else
                                {
                                    // Keeps everything up to and including the first '•' and
                                    // replaces the rest. For example, Site•v1_0.rosera at version
                                    // 1.2.3 becomes Site•v1_2_3.BAK, so version suffixes do not
                                    // pile up.
                                    int lengthToKeep = fileName.IndexOf('•') + 1;
                                    string newFileName = $"{fileName.Substring(0, lengthToKeep)}v{file.OldVersion.Replace(".", "_")}.BAK";
                            
                                    file.BackupPath = Path.Combine(backupPath, newFileName);
                                }
                            }
                    
                            else
                            {
                                // Without versioning the backup keeps the original name, so a
                                // later backup of the same file overwrites this one.
                                file.BackupPath = Path.Combine(backupPath, fileName);
                            }

                            // This happens when the backup folder is the file's own folder and no
                            // version is added; the copy is skipped and only a log entry is
                            // written.
                            if (file.Path == file.BackupPath)
                            {
                                App.CurrentApp.ModernizerApp.Log.Write(LogEventLevel.Information, $"Unable to save backup of {file.Path} to {file.BackupPath}");
                            }

                            else
                            {
                                try
                                {
                                    System.IO.File.Copy(file.Path, file.BackupPath, true);
                                    App.CurrentApp.ModernizerApp.Log.Write(LogEventLevel.Information, $"Saved backup of {file.Path} to {file.BackupPath}");
                                }

                                catch (Exception ex)
                                {
                                    // Yes skips this backup and goes on with the other files. No
                                    // stops the update before any file has been modernized,
                                    // because backups all run before the second pass.
                                    var messageBoxResult = System.Windows.MessageBox.Show(
                                        "Unable to save a backup. Check Log for details. Do you want to continue anyway?", 
                                        "Error", 
                                        MessageBoxButton.YesNo);

                                    App.CurrentApp.ModernizerApp.Log.Write(LogEventLevel.Error, ex.Message);

                                    if (messageBoxResult == SystemWindows.MessageBoxResult.No)
                                    {
                                        NukeItFromOrbit();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Second pass: an Outdated file of any type other than the three handled below is
            // simply marked Current.
            foreach (FileData file in App.CurrentApp.ModernizerApp.Files)
            {
                if (file.Status == UpdateStatus.Outdated)
                {
                    if (file.Type == FileType.CustomConfig)
                    {
                        // Each registered settings modernizer is invoked as a static method with
                        // no arguments and must return a bool. They run in the registry's
                        // enumeration order, and the first false result aborts the whole update.
                        foreach ((var targetVersion, var modernizeConfigMethod) in Registrations_ConfigModernizer.ConfigModernizers)
                        {
                            var successful = (bool)modernizeConfigMethod.Invoke(null, null);
                            if (!successful) { NukeItFromOrbit(); return; }
                        }

                        // OldVersion is read again so that the row shows the version now stored in
                        // the settings file.
                        file.OldVersion = Files.GetVersionFromFile_Config(App.CurrentApp.ModernizerApp.CustomConfigFilePath).ToString();
                    }

                    if (file.Type == FileType.ProspectFile)
                    {
                        // A false result aborts the update, just as a failed modernizer does.
                        var userChoseUpdate = Modernizers_RoseRA.FirstRun.Update(file);

                        if (!userChoseUpdate)
                        {
                            NukeItFromOrbit();
                            return;
                        }

                        foreach ((var targetVersion, var modernizeProspectMethod) in Registrations_ProspectModernizer.ProspectModernizers)
                        {
                            var successful = (bool)modernizeProspectMethod.Invoke(null, new object[] { file });
                            if (!successful) { NukeItFromOrbit(); return; }
                        }

                        // The app version is written into the file and then read back, so
                        // NewVersion and OldVersion both hold the version stored in the file.
                        Files.InsertVersionIntoFile(file.Path, App.CurrentApp.Version);
                        file.NewVersion = Files.GetVersionFromFile_Prospect(file.Path).ToString();
                        file.OldVersion = Files.GetVersionFromFile_Prospect(file.Path).ToString();

                        if (Path.GetFileName(file.Path).Contains("•"))
                        {
                            // For C:\d\Site•v1_0.rosera, the folder part is 21 - 16 = 5 characters
                            // and '•' is at index 4, so 10 characters (C:\d\Site•) are kept. With
                            // NewVersion 2.0 the new path is C:\d\Site•v2_0.rosera.
                            int lengthToKeep = file.Path.Length - Path.GetFileName(file.Path).Length + Path.GetFileName(file.Path).IndexOf('•') + 1;
                            string newFilePath = $"{file.Path.Substring(0, lengthToKeep)}v{file.NewVersion.Replace(".", "_")}.rosera";

                            // The file is renamed by copying and then deleting it; a file already
                            // at the new path is overwritten. file.Path then points to the new
                            // name.
                            if (file.Path != newFilePath)
                            {
                                System.IO.File.Copy(file.Path, newFilePath, true);
                                System.IO.File.Delete(file.Path);
                                file.Path = newFilePath;
                                App.CurrentApp.ModernizerApp.Log.Write(LogEventLevel.Information, $"Updated version in File Name to {file.Path}");
                            }
                        }
                    }

                    // The prospect stored inside the archive is extracted to a temporary file in
                    // the working directory, modernized there, and saved back into the archive.
                    // Results files get no backup, no FirstRun step and no version insertion.
                    if (file.Type == FileType.ResultsFile)
                    {
                        // The check finds .zip anywhere in the path, not only at the end.
                        if (file.Path.Contains(".zip"))
                        {
                            string tempPath = "TempProspect.rosera";
                            string oldPath = file.Path;

                            Files.ExtractProspectToFile(tempPath, file.Path);
                            // The modernizers receive this FileData, so it points at the temporary
                            // file while they run; the original path is restored afterwards.
                            file.Path = tempPath;

                            foreach ((var targetVersion, var modernizeProspectMethod) in Registrations_ProspectModernizer.ProspectModernizers)
                            {
                                var successful = (bool)modernizeProspectMethod.Invoke(null, new object[] { file });
                                if (!successful) { NukeItFromOrbit(); return; }
                            }

                            Files.SaveProspectToResultsFile(tempPath, oldPath);
                            file.Path = oldPath;

                            // The version is read from the temporary copy before that copy is
                            // deleted.
                            file.OldVersion = Files.GetVersionFromFile_Prospect(tempPath).ToString();

                            System.IO.File.Delete(tempPath);
                        }
                        else
                        {
                            // The file is skipped with a warning, but control still reaches the
                            // Status assignment below.
                            System.Windows.MessageBox.Show(
                                "Results files must be in zip format. Skipping.", 
                                "Warning", 
                                MessageBoxButton.OK);
                        }
                    }

                    // A file marked Current is left out of both passes on a later Update click.
                    file.Status = UpdateStatus.Current;
                }
            }

            System.Windows.Data.CollectionViewSource.GetDefaultView(FilesDataGrid.ItemsSource).Refresh();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            App.CurrentApp.Shutdown();
        }

        /// <summary>
        /// The bare file name is resolved against the current working directory. The tool shuts
        /// down only if the editor was found and started; otherwise it stays open.
        /// </summary>
        private void CloseAndOpenConfig_Click(object sender, RoutedEventArgs e)
        {
            string fileName = "ZenmeTix.Volumetrics.ConfigEditor.Wpf.exe";

            if (System.IO.File.Exists(fileName))
            {
                System.Diagnostics.Process.Start(fileName);
                App.CurrentApp.Shutdown();
            }

            else
            {
                System.Windows.MessageBox.Show(
                    $"Could not find {fileName}. Close and open Config Editor manually.",
                    "Error",
                    MessageBoxButton.OK);
            }
        }

        private void CloseAndOpenRoseRA_Click(object sender, RoutedEventArgs e)
        {
            string fileName = "ZenmeTix.Volumetrics.Wpf.exe";

            if (System.IO.File.Exists(fileName))
            {
                System.Diagnostics.Process.Start(fileName);
                App.CurrentApp.Shutdown();
            }

            else
            {
                System.Windows.MessageBox.Show(
                    $"Could not find {fileName}. Close and open RoseRA manually.",
                    "Error",
                    MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Cancelling the dialog keeps the previous backup folder.
        /// </summary>
        private void OpenDirectory_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    App.CurrentApp.ModernizerApp.SetBackupPath(dialog.SelectedPath);
                    this.BackupDirectoryTextBlock.Text = dialog.SelectedPath;
                }
            }
        }

        private void InsertVersionToggle_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate toggle state is ignored, so the stored setting stays unchanged.
            if (this.InsertVersionToggle.IsChecked == null) return;
            bool isChecked = this.InsertVersionToggle.IsChecked ?? true;
            App.CurrentApp.ModernizerApp.SetBackupWithVersion(isChecked);
        }

        private void SaveOriginalToggle_Click(object sender, RoutedEventArgs e)
        {
            if (this.SaveOriginalToggle.IsChecked == null) return;
            bool isChecked = this.SaveOriginalToggle.IsChecked ?? true;

            if (isChecked)
            {
                this.BackupOptionsPanel.Visibility = SystemWindows.Visibility.Visible;
            }
            else
            {
                this.BackupOptionsPanel.Visibility = SystemWindows.Visibility.Collapsed;
            }

            App.CurrentApp.ModernizerApp.SetBackupFiles(isChecked);
        }

        /// <summary>
        /// The shared abort path. Callers return right after calling it, because Shutdown does not
        /// stop the code that is still running in the handler.
        /// </summary>
        private void NukeItFromOrbit()
        {
            System.Windows.MessageBox.Show("There was an error. Check the log for details", "Error", MessageBoxButton.OK);
            System.Windows.Application.Current.Shutdown();
        }
    }
}
