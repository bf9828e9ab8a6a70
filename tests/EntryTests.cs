/*
 * Drives the module through one Entry made in the static constructor. That constructor also points
 * the package stub at a file in a new temporary folder, so every test shares this Entry and this
 * file. Tests raise events through the BIOS stub, then check what the observers publish, what
 * reaches standard output, or whether a launched command created a mark file. Parallel runs are
 * disabled for the assembly because the tests share the packages file, the static observer events
 * and Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using MIRIVO.Bg.BiosWmiEventHandler;
using MIRIVO.Bg.CommonHelper;
using MIRIVO.Cross.SystemControl.Edna;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the module's jobs through one Entry, created once as the service creates it, with events
    /// raised through the BIOS stand-in.
    /// </summary>
    public class EntryTests
    {
        private static readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        private static readonly string PackagesFile = Path.Combine(Folder, "packages");

        static EntryTests()
        {
            // The stub rereads this file at every lookup, so tests change what counts as installed
            // by rewriting or deleting it.
            Environment.SetEnvironmentVariable("STUB_PACKAGES", PackagesFile);
            new Entry(null);
        }

        /// <summary>
        /// Swaps Console.Out only while the action runs and restores it in finally, even if the
        /// action throws. Anything written by any thread during that window is captured.
        /// </summary>
        private static string CaptureLog(Action action)
        {
            var log = new StringWriter();
            TextWriter output = Console.Out;
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
            }
            return log.ToString();
        }

        [Fact]
        public void HotkeyLaunchesTheInstalledAppOnly()
        {
            string mark = Path.Combine(Folder, "launched");
            File.Delete(PackagesFile);
            // With no packages file, hotkey data 0x21A6 must not log a launch.
            Assert.DoesNotContain("Launched", CaptureLog(() => Bios.RaiseEvent(0x1D, 0x21A6)));

            File.WriteAllText(PackagesFile, $"{MirivoLaunchHelper._mirivoUwpName}\tApp\ttouch {mark}\n");
            // With the app installed, data 0x21A7 must log nothing containing "Launch", so it does
            // not act as the launch key.
            Assert.DoesNotContain("Launch", CaptureLog(() => Bios.RaiseEvent(0x1D, 0x21A7)));

            Bios.RaiseEvent(0x1D, 0x21A6);
            // The launch may complete on another thread, so the test polls up to 100 times at 50
            // ms each, about five seconds, for the touch command to create the mark.
            for (int i = 0; i < 100 && !File.Exists(mark); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(File.Exists(mark));
        }

        [Fact]
        public void ShutterDoorEventPublishesItsStatus()
        {
            var published = new List<ShutterDoorStatus>();
            Action<ShutterDoorStatus> observer = published.Add;
            ShutterDoorObserver.Published += observer;
            // 0xFE must publish Open and 0xFF Close, while 0xFD publishes nothing, giving exactly
            // two entries.
            Bios.RaiseEvent(0x1A, 0xFE);
            Bios.RaiseEvent(0x1A, 0xFF);
            Bios.RaiseEvent(0x1A, 0xFD);
            // Unsubscribing keeps later tests' events out of this list.
            ShutterDoorObserver.Published -= observer;
            Assert.Equal(new[] { ShutterDoorStatus.Open, ShutterDoorStatus.Close }, published);
        }

        [Fact]
        public void TransformEventPublishesTheBiosShape()
        {
            var published = new List<NotebookShape>();
            Action<NotebookShape> observer = published.Add;
            NotebookShapeObserver.Published += observer;
            // The stub stores 4 (Tablet) as its shape before raising the event.
            Bios.RaiseEvent(0x24, (int)NotebookShape.Tablet);
            NotebookShapeObserver.Published -= observer;
            Assert.Equal(new[] { NotebookShape.Tablet }, published);
        }

        [Fact]
        public void WatcherLogsABadNamespaceAndHearsNothingAfterStopOrTermination()
        {
            int heard = 0;
            var unknown = new WmiEventWatcherAsync((sender, e) => heard++, @"root\nowhere");
            // This namespace does not exist in the WMI stub, so Start must log its name rather
            // than let the failure escape.
            Assert.Contains(@"root\nowhere", CaptureLog(unknown.Start));

            var watcher = new WmiEventWatcherAsync((sender, e) => heard++);
            watcher.Start();
            Bios.RaiseEvent(0x1A, 0);
            watcher.Stop();
            Bios.RaiseEvent(0x1A, 0);
            // Only the event raised while the watcher was started counts. The static Entry also
            // hears both events but does not touch heard.
            Assert.Equal(1, heard);

            var terminated = new Entry(null);
            terminated.Terminated();
            // Exactly one callback is logged, meaning the terminated Entry's handlers no longer
            // react while the static Entry's still do.
            Assert.Single(Regex.Matches(CaptureLog(() => Bios.RaiseEvent(0x1A, 0)), "WmiEventCallBack"));
        }

        [Fact]
        public void LaunchAnswersFalseForAPackageWithoutAppListEntry()
        {
            File.WriteAllText(PackagesFile, $"{MirivoLaunchHelper._mirivoUwpName}\n");
            // The line holds only the family name, so the package has no app list entry and Launch
            // must answer false.
            Assert.False(UwpPackageHelper.Launch(MirivoLaunchHelper._mirivoUwpName));
        }
    }
}
