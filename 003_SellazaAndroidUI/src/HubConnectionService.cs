/*
 * Keeps a service running that, when the app's activity leaves the foreground, waits briefly to
 * confirm the app stayed in the background. It then waits, with a limit of 7000, for the core's
 * message queue to empty, and posts a notification when the result calls for one. On Android O and
 * later it runs as a foreground service with a low-importance channel. Clients reach it through
 * the binder built in OnCreate and report foreground state through IsActivityInForeground. The
 * first OnStartCommand also runs the same check on its own thread. The volatile flags are shared
 * between that setter and the background polling loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Util;
using Communication;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Sellaza.AndroidUI.Classes;

namespace Sellaza.AndroidUI
{
    [Service]
    public class HubConnectionService : Service
    {
        /// <summary>
        /// Replaced each time the flag is set to false; earlier tasks are neither awaited nor
        /// cancelled.
        /// </summary>
        private Task potentiallyNotifyTask;
        /// <summary>
        /// Volatile because CheckIsAppReallyInBackground polls it from a worker thread while the UI
        /// side sets it.
        /// </summary>
        private volatile bool isActivityInForeground;
        private IBinder binder;
        /// <summary>
        /// Makes sure only the first OnStartCommand starts a queue thread; nothing shown resets it.
        /// </summary>
        private volatile bool isServiceAlreadyStarted;

        public bool IsActivityInForeground
        {
            get => isActivityInForeground;
            set
            {
                Log.Info("HubConnectionService", "HubConnectionService.IsActivityInForeground SET = " + value);
                isActivityInForeground = value;

                // Only a change to background starts a check; returning to the foreground just
                // ends any running poll.
                if (isActivityInForeground)
                {
                    return;
                }

                // Created cold and started on the next line, so Start queues it on the current
                // task scheduler and the setter returns at once.
                potentiallyNotifyTask = new Task(() =>
                {
                    TryToEmptyMessageQueue(App.Instance.Core);
                });

                potentiallyNotifyTask.Start();
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Log.Info("HubConnectionService", "HubMessageQueueService.OnCreate()");

            binder = new HubConnectionServiceBinder(this);

            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                const string channelId = "foreground_service";

                var channel = new NotificationChannel(channelId,
                    "Foreground Service",
                    NotificationImportance.Low);

                var manager = (NotificationManager) GetSystemService(NotificationService);
                manager.CreateNotificationChannel(channel);

                var notification =
                    new NotificationCompat.Builder(this, channelId)
                        .SetContentTitle("")
                        .SetContentText("")
                        .Build();

                // Id 1 differs from the id 0 used by CreateAndShowNotification, so an error
                // notification never replaces this one.
                StartForeground(1, notification);
            }
        }

        public override bool StopService(Intent name)
        {
            StopForeground(true);
            return base.StopService(name);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Console.WriteLine("HubConnectionService.OnStartCommand()");

            if (!isServiceAlreadyStarted)
            {
                isServiceAlreadyStarted = true;
                Console.WriteLine("Starting TryToEmptyMessageQueue() from service OnStartCommand()");
                new Thread(doTryToEmptyMessageQueue).Start(App.Instance.Core);
            }

            // Asks the system, in the compatibility form of sticky, to recreate the service if it
            // is killed.
            return StartCommandResult.StickyCompatibility;
        }

        /// <summary>
        /// Thread.Start passes its argument as object, so it is cast back to AppCore here.
        /// </summary>
        private void doTryToEmptyMessageQueue(object appCore)
        {
            TryToEmptyMessageQueue((AppCore)appCore);
        }

        public override void OnDestroy()
        {
            StopForeground(true);
            base.OnDestroy();
            Log.Info("HubConnectionService", "HubMessageQueueService.OnDestroy()");
            Console.WriteLine("HubMessageQueueService.OnDestroy()");
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            Log.Info("HubConnectionService", "HubMessageQueueService.OnLowMemory()");
            Console.WriteLine("HubMessageQueueService.OnLowMemory()");
        }

        public override IBinder OnBind(Intent intent)
        {
            Log.Info("HubConnectionService", "HubMessageQueueService.OnBind()");
            return binder;
        }

        private void TryToEmptyMessageQueue(AppCore core)
        {
            Log.Info("HubConnectionService", "HubMessageQueueService.TryToEmptyMessageQueue() starting");

            // Gives the activity up to about three seconds to come back, for example during an
            // activity switch, before treating the app as backgrounded.
            if (!CheckIsAppReallyInBackground())
            {
                Console.WriteLine("App is NOT in background. Finished TryToEmptyMessageQueue");
                return;
            }

            Console.WriteLine("App is now entering background.");
            // Set before the queue wait, so it is already true while the wait runs.
            App.Instance.AppHasBeenInBackground = true;
            var messageQueueHelper = new MessageQueueHelper(core);
            NotificationTypeEnum notificationType = messageQueueHelper.WaitForEmptyMessageQueue(7000);

            // None means the queue result needs no user-visible warning.
            if (notificationType != NotificationTypeEnum.None)
            {
                Console.WriteLine("Calling CreateAndShowNotification()");
                CreateAndShowNotification(notificationType);
            }

            Console.WriteLine("Finished trying to empty message queue.");
        }

        private void CreateAndShowNotification(NotificationTypeEnum notificationType)
        {
            string warningString;
            // SevereError takes the app_warning title; every other non-None type takes app_error.
            if (notificationType == NotificationTypeEnum.SevereError)
            {
                warningString = Resources.GetString(Resource.String.app_warning);
            }
            else
            {
                warningString = Resources.GetString(Resource.String.app_error);
            }

            var messageString = Resources.GetString(Resource.String.app_error_message);

            // Falls back to MainActivity when no activity has been recorded as started.
            var activityType = App.Instance.LastStartedActivityType ?? typeof(MainActivity);
            var activityIntent = new Intent(this, activityType);
            // ClearTop with SingleTop brings an existing instance of the activity forward instead
            // of stacking a new one.
            activityIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            var pendingIntent = PendingIntent.GetActivity(this, 0, activityIntent, PendingIntentFlags.UpdateCurrent);

            var notification = new NotificationCompat.Builder(this)
                .SetContentTitle(warningString)
                .SetContentText(messageString)
                .SetTicker($"{warningString} {messageString}")
                .SetContentIntent(pendingIntent)
                .SetSmallIcon(Resource.Drawable.icon_small)
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate | (int)NotificationDefaults.Lights)
                .Build();

            var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

            // A fixed id means each new warning replaces the previous one instead of adding
            // another.
            const int notificationId = 0;

            notificationManager.Notify(notificationId, notification);
        }

        /// <summary>
        /// Polls every 100 ms until the activity returns or sleptTime exceeds 3000. Sleeping at
        /// 100, 200 … 3000 is not enough, so the loop stops after the 31st sleep, about 3100 ms in.
        /// </summary>
        private bool CheckIsAppReallyInBackground()
        {
            var timedOut = false;

            const int sleepTime = 100;
            var sleptTime = 0;
            while (!isActivityInForeground && !timedOut)
            {
                Thread.Sleep(sleepTime);
                sleptTime += sleepTime;

                if (sleptTime > 3000)
                {
                    timedOut = true;
                }
            }

            // Reads the flag again after the loop, so a return to the foreground during the last
            // sleep still counts.
            return !IsActivityInForeground;
        }
    }
}
