/*
 * Reads commands from standard input until the input ends. A line of two numbers is raised as a
 * BIOS event through the stub. A line naming a session call invokes that method on the single
 * Entry. Any other line is reported and skipped. Whatever either observer publishes is printed as
 * it arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MIRIVO.Bg.BiosWmiEventHandler;
using MIRIVO.Bg.CommonHelper;
using Stubs;

namespace Example
{
    /// <summary>
    /// Plays the background service's part: creates the module's Entry, prints what it publishes,
    /// and turns each input line into a BIOS event or a session call.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Events raised before the Entry exists reach no handler, so it is created before any
            // input is read.
            var entry = new Entry(null);
            ShutterDoorObserver.Published += status => Console.WriteLine($"ShutterDoorObserver published {status}");
            NotebookShapeObserver.Published += shape => Console.WriteLine($"NotebookShapeObserver published {shape}");
            // Keys must match the whole word exactly, case included; "userlogon" falls through to
            // the skipped branch.
            var sessionCalls = new Dictionary<string, Action>
            {
                ["UserLogon"] = entry.UserLogon,
                ["UserLogout"] = entry.UserLogout,
                ["UserLock"] = entry.UserLock,
                ["UserUnlock"] = entry.UserUnlock,
                ["ModernStandbySuspend"] = entry.ModernStandbySuspend,
                ["ModernStandbyResume"] = entry.ModernStandbyResume
            };
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Example: "0x24 4" gives event 0x24 with data 4, and the BIOS stub also records 4
                // as the current shape before delivering the event.
                if (words.Length == 2 && TryParseNumber(words[0], out int eventId) && TryParseNumber(words[1], out int eventData))
                {
                    Bios.RaiseEvent(eventId, eventData);
                }
                else if (words.Length == 1 && sessionCalls.TryGetValue(words[0], out Action call))
                {
                    call();
                }
                else
                {
                    Console.WriteLine($"Not understood, skipped: {line}");
                }
            }
            // Runs only once the input ends, never after a skipped line.
            entry.Terminated();
        }

        /// <summary>
        /// Reads a decimal or 0x-hex number.
        /// </summary>
        private static bool TryParseNumber(string text, out int value)
        {
            // The prefix is matched in either case and the rest is read as hex, so "0x1D" gives
            // 29. "0xFFFFFFFF" parses to -1, and a bare "0x" fails, skipping the line.
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
            }
            // NumberStyles.None accepts digits only, so "-1", " 5" and "1,000" fail. Values beyond
            // int.MaxValue also fail.
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }
    }
}
