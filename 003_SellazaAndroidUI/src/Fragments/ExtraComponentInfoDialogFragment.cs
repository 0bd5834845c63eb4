/*
 * Shows a non-cancelable alert with a title, a message and an optional image, set up through the
 * fragment's arguments bundle. Each NewInstance overload stores either string values or resource
 * ids under fixed keys, and OnCreateDialog reads them back, preferring resource ids over strings.
 * The dialog has a single OK button. Pressing OK dismisses the dialog and then raises the static
 * Dismissed event, so every subscriber hears about any instance closing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Sellaza.AndroidUI.Fragments
{
    public class ExtraComponentInfoDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public ExtraComponentInfoDialogFragment()
        {
            // With Cancelable false, back presses and outside taps do not close the dialog; only
            // the OK button closes it and raises Dismissed.
            Cancelable = false;
        }

        /// <summary>
        /// Static, so it is shared by all instances, and subscribers stay attached until they
        /// unsubscribe; it is raised with a null sender.
        /// </summary>
        public static event EventHandler Dismissed;

        private static void OnDismissed()
        {
            // Copying to a local first means an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            EventHandler handler = Dismissed;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        public static ExtraComponentInfoDialogFragment NewInstance(string title, string message)
        {
            var args = new Bundle();
            args.PutString("title", title);
            args.PutString("message", message);
            return new ExtraComponentInfoDialogFragment {Arguments = args};
        }

        public static ExtraComponentInfoDialogFragment NewInstance(string title, string message, int imageRes)
        {
            var args = new Bundle();
            args.PutString("title", title);
            args.PutString("message", message);
            args.PutInt("imageRes", imageRes);
            return new ExtraComponentInfoDialogFragment {Arguments = args};
        }

        public static ExtraComponentInfoDialogFragment NewInstance(int titleRes, int messageRes)
        {
            var args = new Bundle();
            args.PutInt("titleRes", titleRes);
            args.PutInt("messageRes", messageRes);
            return new ExtraComponentInfoDialogFragment {Arguments = args};
        }

        public static ExtraComponentInfoDialogFragment NewInstance(int titleRes, int messageRes, int imageRes)
        {
            var args = new Bundle();
            args.PutInt("titleRes", titleRes);
            args.PutInt("messageRes", messageRes);
            args.PutInt("imageRes", imageRes);
            return new ExtraComponentInfoDialogFragment { Arguments = args };
        }

        public override Dialog OnCreateDialog(Bundle p0)
        {
            var builder = new SellazaAlertDialogBuilder(Activity, 0);
            // A missing key reads as 0, so 0 means no resource, and any positive id wins over the
            // string form of the same field; titleRes 0 with a non-empty title uses the string.
            var titleRes = Arguments.GetInt("titleRes", 0);
            var messageRes = Arguments.GetInt("messageRes", 0);
            var imageRes = Arguments.GetInt("imageRes", 0);
            var title = Arguments.GetStringSafe("title", string.Empty);
            var message = Arguments.GetStringSafe("message", string.Empty);

            if (titleRes > 0)
            {
                builder.SetTitle(titleRes);
            }
            else if (!string.IsNullOrEmpty(title))
            {
                builder.SetTitle(title);
            }

            if (messageRes > 0)
            {
                builder.SetMessage(messageRes);
            }
            else if (!string.IsNullOrEmpty(message))
            {
                builder.SetMessage(message);
            }

            // The image fills the dialog's width and height, and CenterInside shrinks it to fit
            // without cropping, keeping its aspect ratio.
            if (imageRes > 0)
            {
                using (var imageView = new ImageView(Activity))
                {
                    imageView.SetImageResource(imageRes);
                    imageView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent);
                    imageView.SetScaleType(ImageView.ScaleType.CenterInside);

                    builder.AddView(imageView);
                }
            }
            // Dismiss runs before OnDismissed, so handlers are called after the dialog has begun
            // closing.
            builder.SetPositiveButton(Resource.String.ok, (o, e) =>
            {
                Dismiss();
                OnDismissed();
            });

            return builder.Create();
        }
    }
}
