using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Support.V4.App;
using Plugin.CurrentActivity;

namespace Sellaza.AndroidUI.Fragments
{
  /// <summary>
  /// Blocking wait dialog with an optional title and optional message next to an indeterminate
  /// spinner.
  /// </summary>
  public class ProgressDialogFragment : Android.Support.V4.App.DialogFragment
  {

    public static ProgressDialogFragment newInstance(int titleRes, int messageRes)
    {
      var f = new ProgressDialogFragment();
      
      var args = new Bundle();
      args.PutInt("titleRes", titleRes);
      args.PutInt("messageRes", messageRes);
      f.Arguments = args;
      
      return f;
    }

    public override Dialog OnCreateDialog(Bundle p0)
    {
      // A missing argument reads as 0, and 0 means "none" in both checks below.
      var titleRes = Arguments.GetInt("titleRes", 0);
      var messageRes = Arguments.GetInt("messageRes", 0);

      // messages get rendered next to the progress bar, so they need a little more attention
      
      var linearLayout = new LinearLayout(this.Activity)
      {
        Orientation = Orientation.Horizontal,
        LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
      };
      linearLayout.SetVerticalGravity(GravityFlags.Center);

      var progressBar = new ProgressBar(Activity, null, Android.Resource.Attribute.ProgressBarStyleLarge)
      {
        Indeterminate = true,
        LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
      };
      linearLayout.AddView(progressBar);

      // Only positive values count as resource ids here, so 0 leaves out the message text.
      if (messageRes > 0)
      {
        var messageText = new TextView(this.Activity);
        messageText.SetText(messageRes);
        linearLayout.AddView(messageText);
      }
      
      var dialogBuilder = new SellazaAlertDialogBuilder(this.Activity, 0)
        .AddView(linearLayout);

      if (titleRes > 0)
      {
        dialogBuilder.SetTitle(titleRes);
      }
      
      var dialog = dialogBuilder.Create();
      // Both calls are needed to block: one stops taps outside, the other stops the back key, so
      // only code can close it. The fragment's own flag is set, as it is applied to the dialog.
      dialog.SetCanceledOnTouchOutside(false);
      Cancelable = false;
      return dialog;
    }
  }
}
