/*
 * Static helpers shared by the Android UI. They apply the bundled MavenPro fonts to view trees,
 * detect a two-pane layout and convert dp to pixels. Others read an "Instance" property by
 * reflection and build localized text for the override kinds. The rest map framework-unavailable
 * reasons to string resources and show a component info dialog that blocks its background task
 * until it is dismissed. The two font fields are loaded once and then shared by every later
 * ChangeFonts call.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Common;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Sellaza.AndroidUI.Fragments;

namespace Sellaza.AndroidUI
{
    public static class Util
    {
        private const string TAG = "SellazaEnergy.Util";

        /// <summary>
        /// Loaded lazily, together with tfBold, on the first non-group view passed to ChangeFonts.
        /// </summary>
        public static Typeface tf;
        public static Typeface tfBold;

        /// <summary>
        /// Walks the tree depth first: child groups recurse here and leaf views go to the View
        /// overload. Returns the same root for chaining.
        /// </summary>
        public static ViewGroup ChangeFonts(ViewGroup root)
        {
            for (var i = 0; i < root.ChildCount; i++)
            {
                var v = root.GetChildAt(i);
                var group = v as ViewGroup;
                if (group != null)
                {
                    ChangeFonts(group);
                }
                else
                {
                    ChangeFonts(v);
                }
            }

            return root;
        }

        /// <summary>
        /// Fonts load before the cast, so even a non-text leaf triggers the first load. The cast
        /// then throws for views that are not TextViews, and the catch leaves them unchanged.
        /// </summary>
        public static View ChangeFonts(this View v)
        {
            var group = v as ViewGroup;
            if (group != null)
            {
                ChangeFonts(group);
            }
            else
            {
                try
                {
                    if (tf == null)
                    {
                        tf = Typeface.CreateFromAsset(v.Resources.Assets, "fonts/MavenPro-Medium.ttf");
                        tfBold = Typeface.CreateFromAsset(v.Resources.Assets, "fonts/MavenPro-Bold.ttf");
                    }

                    var tv = (TextView) v;
                    // Keeps bold text bold; all other styles, italic included, get the medium face
                    // with normal style.
                    if (tv.Typeface != null && tv.Typeface.IsBold)
                    {
                        tv.SetTypeface(tfBold, TypefaceStyle.Bold);
                    }
                    else
                    {
                        tv.SetTypeface(tf, TypefaceStyle.Normal);
                    }
                }
                catch (InvalidCastException)
                {
                }
            }

            return v;
        }

        /// <summary>
        /// True only in landscape on screens of the normal size class or larger; portrait or small
        /// screens give one pane.
        /// </summary>
        public static bool IsDualPane(Android.Content.Context c)
        {
            var twoPane = false;
            // SizeMask keeps just the size bits of ScreenLayout, so other layout flags don't
            // affect the comparison.
            if (c.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape &&
                (c.Resources.Configuration.ScreenLayout & Android.Content.Res.ScreenLayout.SizeMask) >= Android.Content.Res.ScreenLayout.SizeNormal)
            {
                twoPane = true;
            }

            return twoPane;
        }

        public static int DpToPx(Android.Content.Context context, int dp)
        {
            var scale = context.Resources.DisplayMetrics.Density;
            // Adding 0.5 before truncating rounds to the nearest pixel; dp 3 at density 1.5 gives
            // 4.5 + 0.5 = 5, where plain truncation would give 4.
            return (int) ((dp * scale) + 0.5f);
        }

        /// <summary>
        /// Looks up a property named Instance on the runtime type; returns null when there is none
        /// or its value is not a T.
        /// </summary>
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propInfo = obj.GetType().GetProperty("Instance");
            return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
        }

        /// <summary>
        /// Checks run in order and the first matching interface wins; an override matching none of
        /// them gives an empty string.
        /// </summary>
        public static string GetOverrideText(Android.Content.Context c, IOverride or)
        {
            if (or is INowOverride) 
            {
                return c.Resources.GetString(Resource.String.now_text);
            }

            if ((or is IConstantOverride)) 
            {
                return c.Resources.GetString(Resource.String.constant_text);
            }

            var timerOverride = or as ITimerOverride;
            if (timerOverride != null) 
            {
                // Remaining time until the end; with at least one whole day it shows days and
                // hours, otherwise hours and minutes. For example, 1 day 3 h 20 min shows 1 and 3,
                // while 2 h 5 min shows 2 and 5.
                var t = timerOverride.EndTime - DateTime.Now;
                if (t.Days > 0) 
                {
                    return string.Format (c.Resources.GetString (Resource.String.timer_text_large), t.Days, t.Hours);
                } 

                return string.Format (c.Resources.GetString (Resource.String.timer_text_small), t.Hours, t.Minutes);
            }

            var ft = or as IFromToOverride;
            if (ft != null) 
            {
                // A start still in the future picks the prefixed format; both times use the "HH:mm
                // d/M" pattern in the current culture.
                return string.Format (ft.From <= DateTime.Now ? c.Resources.GetString (Resource.String.fromto_text_noprefix) : c.Resources.GetString (Resource.String.fromto_text_prefix), ft.From.ToString ("HH:mm d/M"), ft.To.ToString ("HH:mm d/M"));
            }

            return string.Empty;
        }

        /// <summary>
        /// Same branching as GetOverrideText, but it returns the local_* variants of each string.
        /// </summary>
        public static string GetLocalOverrideText(Android.Content.Context c, IOverride or)
        {
            if (or is INowOverride)
            {
                return c.Resources.GetString(Resource.String.local_now_text);
            }

            if ((or is IConstantOverride))
            {
                return c.Resources.GetString(Resource.String.local_constant_text);
            }

            if (or is ITimerOverride)
            {
                var t = (or as ITimerOverride).EndTime - DateTime.Now;
                if (t.Days > 0)
                {
                    return string.Format(c.GetString(Resource.String.local_timer_text_large), t.Days, t.Hours);
                }

                return string.Format(c.GetString(Resource.String.local_timer_text_small), t.Hours, t.Minutes);
            }

            var ft = or as IFromToOverride;
            if (ft != null)
            {
                var formatResId = ft.From <= DateTime.Now 
                    ? Resource.String.local_fromto_text_noprefix 
                    : Resource.String.local_fromto_text_prefix;
                return string.Format(c.Resources.GetString(formatResId), ft.From.ToString("HH:mm d/M"), ft.To.ToString("HH:mm d/M"));
            }

            return string.Empty;
        }

        /// <summary>
        /// Reasons not listed, like NotBluetoothLE, map to missing_ble through the default case.
        /// </summary>
        public static int GetFrameworkUnavailableStringResourceId(FrameworkUnavailableReason reason)
        {
            switch (reason)
            {
                // The app's own reasons: the hub could not be reached, or the handshake failed.
                case FrameworkUnavailableReason.HandshakeCommandSetMismatch:
                case FrameworkUnavailableReason.HandshakeSerialNumberMismatch:
                case FrameworkUnavailableReason.HandshakeGarbageReply:
                case FrameworkUnavailableReason.HandshakeRejectByHub:
                case FrameworkUnavailableReason.HandshakeRejectByClient:
                case FrameworkUnavailableReason.ConnectionUnavailable:
                case FrameworkUnavailableReason.Unknown:
                    return Resource.String.could_not_connect;
                case FrameworkUnavailableReason.NotBluetoothLE:
                    return Resource.String.missing_ble;
                case FrameworkUnavailableReason.BluetoothNotAvailable:
                    return Resource.String.no_bluetooth;
                case FrameworkUnavailableReason.BluetoothNotPowered:
                    return Resource.String.bluetooth_not_powered;
                case FrameworkUnavailableReason.LocationPermissionNotGranted:
                    return Resource.String.location_permission;
                case FrameworkUnavailableReason.NoSellazaHubComponent:
                    return Resource.String.no_sellaza_hub_component;
                case FrameworkUnavailableReason.LocationNotPowered:
                    return Resource.String.location_not_enabled;
                default:
                    return Resource.String.missing_ble;
            }
        }

        /// <summary>
        /// Runs on a task, so the caller is not blocked. Two bridge product groups get a placement
        /// description and five TXB/TCU products get a usage description. Title stays empty and
        /// imageResId stays 0 in every branch, so only the description decides whether a dialog
        /// appears. When one is shown, the task thread waits until a dialog dismissal is signalled.
        /// </summary>
        public static Task ShowComponentExtraInfoDialogIfNeeded(SellazaBaseFragmentActivity context, IComponent component)
        {
            return Task.Factory.StartNew(() =>
            {
                var imageResId = 0;
                var description = string.Empty;
                var title = string.Empty;

                switch (component.ProductName)
                {
                    case ComponentProductName.BridgeAIn:
                    case ComponentProductName.BridgeBIn:
                        var roomName = string.Empty;
                        var zigBeeRoomName = string.Empty;
                        var zigBeeSensorName = string.Empty;

                        if (component.ProductName == ComponentProductName.BridgeAIn)
                        {
                            roomName = "Safir";
                            zigBeeRoomName = "Safir";
                            zigBeeSensorName = "TCU700/TXB700";
                        }
                        else if (component.ProductName == ComponentProductName.BridgeBIn)
                        {
                            roomName = "R80-TXF700";
                            zigBeeRoomName = "R80-TXF700";
                            zigBeeSensorName = "TCU700/TXB700";
                        }

                        description = string.Format(context.GetString(Resource.String.component_extra_info_within_12m), roomName, zigBeeRoomName, zigBeeSensorName);
                        break;

                    case ComponentProductName.TxbClassic:
                    case ComponentProductName.TxbKitNewProduct:
                    case ComponentProductName.TxbKitExistingProduct:
                    case ComponentProductName.TcuClassic:
                    case ComponentProductName.TxbReplacement:
                        // Only TxbReplacement names TXB700; the other four products in this group
                        // name TCU700.
                        var zigBeeDeviceName = component.ProductName == ComponentProductName.TxbReplacement 
                            ? "TXB700"
                            : "TCU700";
                        var transmitterName = "R80-TXF700/Safir";
                        description = string.Format(context.GetString(Resource.String.component_extra_info_usage), zigBeeDeviceName, transmitterName);
                        break;
                }

                // Components with no title and no text show no dialog, and the task ends at once.
                if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(description))
                {
                    return;
                }

                // Starts unsignalled, so WaitOne below blocks until the dismissal handler sets it.
                var waitDismissResetEvent = new System.Threading.ManualResetEvent(false);

                var fragment = ExtraComponentInfoDialogFragment.NewInstance(title, description, imageResId);

                var transaction = context.SupportFragmentManager.BeginTransaction();
                EventHandler dialogDismissedHandler = (a, c) => waitDismissResetEvent.Set();
                // Dismissed is static, so the dismissal of any ExtraComponentInfoDialogFragment
                // releases the wait. Subscribing before Show means a quick dismissal cannot be
                // missed.
                ExtraComponentInfoDialogFragment.Dismissed += dialogDismissedHandler;

                fragment.Show(transaction, "asdf");

                // Blocks the task's thread, not the caller's; anyone awaiting the returned task
                // resumes after the dialog is dismissed.
                waitDismissResetEvent.WaitOne();
                // Unsubscribing keeps handlers from piling up on the static event across repeated
                // calls.
                ExtraComponentInfoDialogFragment.Dismissed -= dialogDismissedHandler;
            });
        }
    }
}
