/*
 * Listens for WMI events and turns each event into an action. A matching hotkey launches the UWP
 * app through MirivoLaunchHelper. Camera shutter door events are published to ShutterDoorObserver.
 * Transform events trigger a shape lookup whose result is published to NotebookShapeObserver. The
 * constructor creates and starts the shared WmiEventWatcher with WmiEventCallBack as its callback,
 * Terminated stops it, and the other session overrides only forward to BaseEntry.
 */
using System;
using MIRIVO.Cross.Logging;
using MIRIVO.Bg.BackgroundBasic;
using System.Management;
using MIRIVO.Bg.CommonHelper;
using MIRIVO.Cross.SystemControl.Edna;

namespace MIRIVO.Bg.BiosWmiEventHandler
{
    public class Entry : BaseEntry
    {
        const int _transformEvent = 0x24;
        const int _hotKeyEvent = 0x1D;
        const int _mirivoHotKeyCode = 0x21A6;
        const int _cameraShutterDoorEvent = 0x1a;
        const int _cameraShutterDoorOpen = 0xfe;
        const int _cameraShutterDoorClose = 0xff;

        /// <summary>
        /// Static, so it is shared by every Entry instance; the constructor sets it and Terminated
        /// stops whichever watcher it last held.
        /// </summary>
        private static WmiEventWatcherAsync WmiEventWatcher { get; set; }

        public Entry(object initObj) : base(initObj)
        {
            BgLoggingHelper.Log($"MIRIVO.Bg.BiosWmiEventHandler loading", LoggingLevel.Important);
            WmiEventWatcher = new WmiEventWatcherAsync(WmiEventCallBack);
            // Start logs and swallows its own connection failures, so construction still completes
            // and "Loaded" is logged even when no events will arrive.
            WmiEventWatcher.Start();
            BgLoggingHelper.Log($"MIRIVO.Bg.BiosWmiEventHandler Loaded", LoggingLevel.Important);
        }

        private void WmiEventCallBack(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Convert.ToInt32 maps a null property value to 0; any exception here ends
                // handling of this event through the catch below.
                int eventId = Convert.ToInt32(e.NewEvent.Properties["EventId"].Value);
                int eventData = Convert.ToInt32(e.NewEvent.Properties["EventData"].Value);
                BgLoggingHelper.Log($"WmiEventCallBack Event ID={eventId}, Event Data={eventData}", LoggingLevel.Important);
                // The hotkey acts only when both ID and data match; an _hotKeyEvent with any other
                // data matches no branch and is only logged above.
                if (eventId == _hotKeyEvent && eventData == _mirivoHotKeyCode)
                {
                    BgLoggingHelper.Log($"Launching Command Center by MIRIVO hotkey", LoggingLevel.Important);
                    // The bool returned by Launch is ignored, so the "Launched" line is logged
                    // even if LaunchAsync reported false.
                    if (MirivoLaunchHelper.IsInstalled())
                    {
                        MirivoLaunchHelper.Launch();
                        BgLoggingHelper.Log($"Launched Command Center by MIRIVO hotkey", LoggingLevel.Important);
                    }
                }
                else if (eventId == _cameraShutterDoorEvent)
                {
                    CameraShutterDoorEventAction(eventData);
                }
                else if (eventId == _transformEvent)
                {
                    TransformEventAction();
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the property reads and from the blocking waits in
                // TransformEventAction and UwpPackageHelper.Launch, which surface as
                // AggregateException, and logs their full text so they do not escape the event
                // handler.
                BgLoggingHelper.Log($"{ex}", LoggingLevel.Important);
            }
        }

        private void TransformEventAction()
        {
            var task = NotebookShapeObserver.GetShapeAsync();
            // Blocks the event thread until the lookup finishes, so Publish always receives a
            // completed shape; a fault in the lookup is rethrown here.
            task.Wait();
            var shape = task.Result;
            NotebookShapeObserver.Publish(shape);
            BgLoggingHelper.Log($"TransformEventAction() {shape}", LoggingLevel.Important);
        }

        private void CameraShutterDoorEventAction(int eventData)
        {
            // Only the two door codes publish a status; any other data under
            // _cameraShutterDoorEvent is ignored apart from the caller's log line.
            switch (eventData)
            {
                case _cameraShutterDoorOpen:
                    ShutterDoorObserver.Publish(ShutterDoorStatus.Open);
                    BgLoggingHelper.Log($"CameraShutterDoorEventAction, {ShutterDoorStatus.Open}", LoggingLevel.Important);
                    break;
                case _cameraShutterDoorClose:
                    ShutterDoorObserver.Publish(ShutterDoorStatus.Close);
                    BgLoggingHelper.Log($"CameraShutterDoorEventAction, {ShutterDoorStatus.Close}", LoggingLevel.Important);
                    break;
                default:
                    break;
            }
        }

        public override void UserLogon()
        {
            base.UserLogon();
        }

        public override void UserLogout()
        {
            base.UserLogout();
        }

        public override void UserLock()
        {
            base.UserLock();
        }

        public override void UserUnlock()
        {
            base.UserUnlock();
        }

        public override void Terminated()
        {
            // Stops event delivery before BaseEntry termination; Stop does nothing if Start never
            // created a watcher.
            WmiEventWatcher.Stop();
            base.Terminated();
        }

        public override void ModernStandbyResume()
        {
            base.ModernStandbyResume();
        }

        public override void ModernStandbySuspend()
        {
            base.ModernStandbySuspend();
        }
    }
}
