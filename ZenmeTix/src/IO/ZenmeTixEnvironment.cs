using System;
using System.IO;

namespace ZenmeTix.IO
{
    /// <summary>
    /// The folders an application works with.
    /// </summary>
    public interface IEnvironment
    {
        /// <summary>
        /// The application's own folder for temporary files.
        /// </summary>
        string TempPath { get; }

        string DesktopPath { get; }

        void EnsureTempPath();

        void DeleteTempFiles();
    }

    /// <summary>
    /// Folders of the application named appName: temporary files go to a folder of that name
    /// under the user's temporary folder.
    /// </summary>
    public class ZenmeTixEnvironment : IEnvironment
    {
        private static IEnvironment _current;

        public ZenmeTixEnvironment(string appName)
        {
            AppName = string.IsNullOrWhiteSpace(appName) ? "ZenmeTix" : appName;
        }

        /// <summary>
        /// The environment of the running application; unless set, that of the current app.
        /// </summary>
        public static IEnvironment Current
        {
            get => _current ?? (_current = new ZenmeTixEnvironment(_LognormalApp.Current?.Name));
            set => _current = value;
        }

        public string AppName { get; }

        public virtual string TempPath => Path.Combine(Path.GetTempPath(), AppName);

        public virtual string DesktopPath => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        public void EnsureTempPath()
        {
            Directory.CreateDirectory(TempPath);
        }

        /// <summary>
        /// Deletes the files and folders in the temporary folder; ones still in use are left.
        /// </summary>
        public void DeleteTempFiles()
        {
            var directory = new DirectoryInfo(TempPath);
            if (!directory.Exists)
                return;

            foreach (var file in directory.GetFiles())
            {
                try { file.Delete(); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }

            foreach (var folder in directory.GetDirectories())
            {
                try { folder.Delete(true); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
