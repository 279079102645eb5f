/*
 * Describes one file handled by the modernizer: where it lives and where its backup is, its
 * version before and after the update, its parsed JSON, what kind of file it is, and how far its
 * update got. StatusStr turns the status into display text with a symbol.
 */
using Newtonsoft.Json.Linq;
using System;

namespace ZenmeTix.Volumetrics.Modernizer.Models
{
    public enum UpdateStatus
    {
        Outdated,
        Updated,
        Error,
        Current,
    }

    public enum FileType
    {
        CustomConfig,
        ProspectFile,
        ResultsFile,
        Unknown
    }
    public class FileData
    {

        public string Name { get; set; }
        public string Path { get; set; }
        public string BackupPath { get; set; }
        public string OldVersion { get; set; }
        public string NewVersion { get; set; }
        public JObject OriginalJSON { get; set; }

        public FileType Type { get; set; }
        public UpdateStatus Status { get; set; }
        public string StatusStr
        {
            get
            {
                if (Status == UpdateStatus.Outdated)
                    return "Outdated ⭯";
                else if (Status == UpdateStatus.Error)
                    return "Error ❌";
                else if (Status == UpdateStatus.Updated)
                    return "Updated ✓";
                else if (Status == UpdateStatus.Current)
                    return "Current ✓";
                // Any status value outside the four named ones yields an empty string.
                return "";
            }
        }

    }
}
