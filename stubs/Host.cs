// Stand-in for the background service that loads the module and for its libraries that the module
// calls: the entry's base, logging to standard output, and the observers that publish to its parts.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MIRIVO.Cross.Logging;
using MIRIVO.Cross.SystemControl.Edna;
using Stubs;

namespace MIRIVO.Cross.Logging
{
    public enum LoggingLevel
    {
        Verbose,
        Normal,
        Important
    }

    public static class BgLoggingHelper
    {
        public static void Log(string message, LoggingLevel level = LoggingLevel.Normal)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
        }
    }
}

namespace MIRIVO.Cross.SystemControl.Edna
{
    public enum ShutterDoorStatus
    {
        Open,
        Close
    }

    /// <summary>
    /// Numbered as the BIOS reports the shape.
    /// </summary>
    public enum NotebookShape
    {
        Unknown,
        Clamshell,
        Tent,
        Stand,
        Tablet
    }
}

namespace MIRIVO.Bg.CommonHelper
{
    public static class ShutterDoorObserver
    {
        public static event Action<ShutterDoorStatus> Published;

        public static void Publish(ShutterDoorStatus status)
        {
            Published?.Invoke(status);
        }
    }

    public static class NotebookShapeObserver
    {
        public static event Action<NotebookShape> Published;

        public static void Publish(NotebookShape shape)
        {
            Published?.Invoke(shape);
        }

        public static Task<NotebookShape> GetShapeAsync()
        {
            return Task.FromResult((NotebookShape)Bios.Shape);
        }
    }
}

namespace MIRIVO.Bg.BackgroundBasic
{
    public abstract class BaseEntry
    {
        protected BaseEntry(object initObj)
        {
        }

        public virtual void UserLogon() => LogCall();
        public virtual void UserLogout() => LogCall();
        public virtual void UserLock() => LogCall();
        public virtual void UserUnlock() => LogCall();
        public virtual void Terminated() => LogCall();
        public virtual void ModernStandbyResume() => LogCall();
        public virtual void ModernStandbySuspend() => LogCall();

        private void LogCall([CallerMemberName] string name = null)
        {
            BgLoggingHelper.Log($"{GetType().Name}: {name}");
        }
    }
}
