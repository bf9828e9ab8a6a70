using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;

namespace MIRIVO.Bg.BiosWmiEventHandler
{
    public static class UwpPackageHelper
    {
        internal static IEnumerable<Package> GetUserPackages()
        {
            // Passing an empty user security identifier to FindPackagesForUser asks for the
            // packages of the user this process runs as. ToArray takes a snapshot so callers can
            // enumerate it more than once.
            var uwps = new Windows.Management.Deployment.PackageManager().FindPackagesForUser(string.Empty).ToArray();
            return uwps;
        }

        public static bool IsInstalled(string packageFamilyName)
        {
            bool result = false;
            // The loop does not stop at the first match; the result is true if any package
            // matched.
            foreach (var uwp in GetUserPackages())
            {
                // Substring match, not equality: any family name containing the given text counts,
                // so a partial name also matches.
                if (uwp.Id.FamilyName.Contains(packageFamilyName))
                {
                    result = true;
                }
            }

            return result;
        }

        public static bool Launch(string packageFamilyName)
        {
            foreach (var uwp in GetUserPackages())
            {
                if (uwp.Id.FamilyName.Contains(packageFamilyName))
                {
                    MIRIVO.Cross.Logging.BgLoggingHelper.Log($"uwp.Id.FamilyName.Contains {packageFamilyName}");
                    // The WinRT async call runs on a thread-pool task and is waited on
                    // synchronously, so the caller blocks until the entry list arrives.
                    var getAppListEntriesTask = System.Threading.Tasks.Task.Run(async () =>
                    {
                        return await uwp.GetAppListEntriesAsync();
                    });
                    getAppListEntriesTask.Wait();

                    var appListEntries = getAppListEntriesTask.Result.ToArray();
                    MIRIVO.Cross.Logging.BgLoggingHelper.Log($"appListEntries.First.DisplayInfo {appListEntries.FirstOrDefault()?.DisplayInfo.DisplayName}");
                    // A package with no app list entries ends the search and returns false, even
                    // if a later package would also match.
                    if (appListEntries.Length == 0)
                    {
                        break;
                    }

                    System.Threading.Tasks.Task<bool> launchTask = System.Threading.Tasks.Task.Run(async () =>
                    {
                        // Only the first app list entry is launched; the method returns on the
                        // first matching package.
                        return await appListEntries.First().LaunchAsync();
                    });
                    launchTask.Wait();

                    MIRIVO.Cross.Logging.BgLoggingHelper.Log($"launchTask.Result {launchTask.Result}");
                    return launchTask.Result;
                }
            }

            return false;
        }
    }
}
