// Stand-in for Windows' app package manager: the installed packages are read at each call from the
// text file that STUB_PACKAGES names, one a line: family name[<tab>display name<tab>command line].
// Launching an app list entry starts its command line as a process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        /// <summary>
        /// In this stub userSecurityId is ignored and packages come from the text file. Windows
        /// instead returns the packages installed for that user, or for the current user when the
        /// id is an empty string.
        /// </summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            var packages = new List<Package>();
            string file = Environment.GetEnvironmentVariable("STUB_PACKAGES");
            if (file != null && File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] fields = line.Split('\t');
                    if (fields[0].Length > 0)
                    {
                        packages.Add(new Package(fields));
                    }
                }
            }
            return packages;
        }
    }
}

namespace Windows.ApplicationModel
{
    public class PackageId
    {
        public string FamilyName { get; internal set; }
    }

    public class Package
    {
        private readonly List<AppListEntry> entries = new List<AppListEntry>();

        internal Package(string[] fields)
        {
            Id = new PackageId { FamilyName = fields[0] };
            if (fields.Length > 2)
            {
                entries.Add(new AppListEntry(fields[1], fields[2]));
            }
        }

        public PackageId Id { get; }

        public Task<IReadOnlyList<AppListEntry>> GetAppListEntriesAsync()
        {
            return Task.FromResult<IReadOnlyList<AppListEntry>>(entries);
        }
    }

    public class AppDisplayInfo
    {
        public string DisplayName { get; internal set; }
    }
}

namespace Windows.ApplicationModel.Core
{
    public class AppListEntry
    {
        private readonly string commandLine;

        internal AppListEntry(string displayName, string commandLine)
        {
            DisplayInfo = new AppDisplayInfo { DisplayName = displayName };
            this.commandLine = commandLine.Trim();
        }

        public AppDisplayInfo DisplayInfo { get; }

        /// <summary>
        /// Answers whether the command line's program started.
        /// </summary>
        public Task<bool> LaunchAsync()
        {
            string[] parts = commandLine.Split(' ', 2);
            try
            {
                using (Process.Start(new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : string.Empty)))
                {
                    return Task.FromResult(true);
                }
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }
    }
}
