/*
 * Lists the current user's packages through PackageManager and matches them by family name, either
 * to report whether a package is present or to launch its first app list entry. Each public call
 * rescans the full package list, and Launch blocks on the async WinRT calls so that callers get a
 * plain bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MIRIVO.Cross.Logging;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace MIRIVO.Bg.BiosWmiEventHandler
{
    public static class UwpPackageHelper
    {
        internal static IEnumerable<Package> GetUserPackages()
        {
            // ToArray enumerates the whole result here, so each caller iterates a finished list.
            return new PackageManager().FindPackagesForUser(string.Empty).ToArray();
        }

        public static bool IsInstalled(string packageFamilyName)
        {
            bool result = false;
            foreach (var uwp in GetUserPackages())
            {
                // Matching is by substring, so any family name that contains the given text
                // counts; the loop continues after a match without changing the result.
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
                    BgLoggingHelper.Log($"uwp.Id.FamilyName.Contains {packageFamilyName}");
                    var getAppListEntriesTask = Task.Run(async () =>
                    {
                        return await uwp.GetAppListEntriesAsync();
                    });
                    // Blocks until the entries arrive; a failure is rethrown here as
                    // AggregateException to the caller.
                    getAppListEntriesTask.Wait();

                    var appListEntries = getAppListEntriesTask.Result.ToArray();
                    BgLoggingHelper.Log($"appListEntries.First.DisplayInfo {appListEntries.FirstOrDefault()?.DisplayInfo.DisplayName}");
                    // A matching package with no entries ends the search and returns false;
                    // otherwise only the first matching package is tried and its launch result is
                    // returned.
                    if (appListEntries.Length == 0)
                    {
                        break;
                    }

                    Task<bool> launchTask = Task.Run(async () =>
                    {
                        return await appListEntries.First().LaunchAsync();
                    });
                    launchTask.Wait();

                    BgLoggingHelper.Log($"launchTask.Result {launchTask.Result}");
                    return launchTask.Result;
                }
            }

            return false;
        }
    }
}
