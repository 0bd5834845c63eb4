/*
 * Shows and edits one receiver, found by the "snr" string passed in the intent, in a
 * ReceiverInfoFragment held under a fixed tag. The options menu offers rename, remove and help;
 * rename and remove open dialogs whose results come back through OnNameEntered and
 * OnPositiveClick. Removing deletes the component and returns to the zone settings screen for the
 * zone id from the intent. Pending changes are saved through the fragment on every pause unless
 * the receiver was deleted.
 */
using System;
using Android.App;
using Android.OS;
using Sellaza.AndroidUI.Fragments;
using Android.Util;
using SharedUtils;
using static SharedUtils.Shared;
using System.Linq;
using Sellaza.AndroidUI.Interfaces;
using static BusinessLogic.Globals;
using System.Threading;
using Android.Widget;
using Android.Content;
using Android.Views;
using Common;

namespace Sellaza.AndroidUI
{
    [Activity()]
    public class ReceiverInfoFragmentActivity : SellazaFragmentActivity, INameChangeDialogHandler
    {
        private const string TAG = "SellazaEnergy.ReceiverInfo";
        /// <summary>
        /// Tag used by save and OnNameEntered to find the info fragment again.
        /// </summary>
        private const string FragTagInfo = "frag_receiverInfo";
        /// <summary>
        /// Lets OnPositiveClick tell the remove confirmation apart from other dialogs.
        /// </summary>
        private const string FragTagRemove = "remove_fragment";
        private const string FragTagChangeName = "dialog_fragment";

        /// <summary>
        /// Compared with each component's Snr to find this receiver in the store.
        /// </summary>
        private string snr;

        /// <summary>
        /// Passed back to the zone settings screen after a delete.
        /// </summary>
        private Guid zoneId;

        // Set once the receiver is deleted, so leaving the screen saves nothing for it.
        private bool deleted;

        /// <summary>
        /// Layout, menu, title and home action are set before the snr check; without an snr the
        /// main activity is started and nothing is logged.
        /// </summary>
        protected override void ConditionalOnCreate(Bundle bundle)
        {
            base.ConditionalOnCreate(bundle);

            SetContentView(Resource.Layout.receiverinfolayout);
            MenuId = Resource.Menu.receiverinfomenu;
            SetActionBarTitle(Resource.String.ActionBar_Text_ReceiverInfo);

            AddHomeAction(onHomeButtonClick);

            snr = Intent.GetStringExtra("snr");
            zoneId = Intent.GetGuidExtra("zoneId");
            if (string.IsNullOrEmpty(snr))
            {
                StartMainActivity(false);
                return;
            }

            Log.Info(TAG, "snr=" + snr);
        }

        protected override void ConditionalOnResume()
        {
            base.ConditionalOnResume();
        }

        /// <summary>
        /// Receiver changes are saved on every pause but the one after a delete, on a thread-pool
        /// thread, so leaving the screen does not wait for the save to finish.
        /// </summary>
        protected override void OnPause()
        {
            if (!deleted)
                save();

            base.OnPause();
        }

        /// <summary>
        /// If no component matches the snr, an error is shown and the user is sent to the main
        /// activity. Otherwise the info fragment is placed under FragTagInfo.
        /// </summary>
        protected override void OnFrameworkReady()
        {
            base.OnFrameworkReady();
            var component = CurrentComponentLogic.ItemStore.Items.FirstOrDefault(c => c.Snr == snr);
            if (component == null)
            {
                Toast.MakeText(this, Resource.String.ErrorLoadingData, ToastLength.Short).Show();
                var switchActivityIntent = new Intent(this, typeof(MainActivity));
                StartActivity(switchActivityIntent);
                Finish();
                return;
            }

            Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            var infoFragment = ReceiverInfoFragment.NewInstance(snr);
            transaction.Replace(Resource.Id.fragment_place, infoFragment, FragTagInfo);
            transaction.Commit();

            Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));
        }

        #region Options menu

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The rename dialog starts with the component's current name.
                case Resource.Id.rename:
                    Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
                    var comp = CurrentComponentLogic.ItemStore.Items.FirstOrDefault(c=>c.Snr == snr);
                    var changeNameDialog = ChangeNameDialogFragment.NewInstance(Resource.String.renameReceiver, Resource.String.NameReceiver, comp.Name);
                    changeNameDialog.Show(transaction, FragTagChangeName);
                    return true;
                // Confirmation with delete as the positive button and "don't delete" as the
                // neutral one; OnNeutralClick does nothing here.
                case Resource.Id.remove:
                    Android.Support.V4.App.FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                    SellazaAlertDialogFragment removeWarningFragment = SellazaAlertDialogFragment.NewInstance(Resource.String.confirmDelecteReceiverHeader,
                                                                                                        Resource.String.confirmDelectReceiver,
                                                                                                        Resource.String.DeleteReceiverButton,
                                                                                                        negativeButtonTextRes: 0,
                                                                                                        neutralButtonTextRes: Resource.String.DontDeleteReceiverButton);

                    removeWarningFragment.Show(ft, FragTagRemove);
                    return true;
                case Resource.Id.menu_help:
                    var helpIntent = new Intent(this, typeof(HelpActivity));
                    helpIntent.PutExtra("url", UserGuideUrls.UnitInfo);
                    StartActivity(helpIntent);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion Options menu

        #region handlers

        private void onHomeButtonClick()
        {
            Finish();
        }

        #endregion

        /// <summary>
        /// The fragment is looked up on the calling thread, then SaveSettings runs on a thread-pool
        /// thread. Business-logic errors show ErrorSaveData, any other error ErrorUpdateSingleData;
        /// both are logged, and toasts are posted to the UI thread.
        /// </summary>
        private void save()
        {
            var frag = SupportFragmentManager.FindFragmentByTag(FragTagInfo) as ReceiverInfoFragment;
            ThreadPool.QueueUserWorkItem(a =>
            {
                try
                {
                    frag.SaveSettings();
                }
                catch (SellazaBusinessLogicException e)
                {
                    RunOnUiThread(() => Toast.MakeText(this, Resource.String.ErrorSaveData, ToastLength.Short).Show());
                    Log.Info(TAG, "Error while trying to save: " + e);
                }
                catch (Exception e)
                {
                    RunOnUiThread(() => Toast.MakeText(this, Resource.String.ErrorUpdateSingleData, ToastLength.Short).Show());
                    Log.Info(TAG, "Error while trying to save: " + e);
                }
            });
        }

        #region INameChangeDialogHandler implementation

        /// <summary>
        /// The new name is applied by the info fragment.
        /// </summary>
        public void OnNameEntered(string name)
        {
            var frag = SupportFragmentManager.FindFragmentByTag(FragTagInfo) as ReceiverInfoFragment;
            frag.ChangeName(name);
        }

        #endregion
        /// <summary>
        /// For the remove dialog the component is looked up again; if it is gone nothing happens. A
        /// failed delete shows an error and keeps the screen open. On success, deleted is set so
        /// OnPause skips the save, and zone settings are started with ClearTop, which removes
        /// activities above an existing instance. Other dialogs go to the base handler.
        /// </summary>
        public override void OnPositiveClick(SellazaAlertDialogFragment sender, string tag)
        {
            if (tag == FragTagRemove)
            {
                var component = CurrentComponentLogic.ItemStore.Items.FirstOrDefault(c => c.Snr == snr);
                if (component == null)
                    return;
                try
                {
                    CurrentComponentLogic.Delete(component);
                    deleted = true;
                }
                catch (Exception)
                {
                    Toast.MakeText(this, Resource.String.ErrorUpdateSingleData, ToastLength.Short).Show();
                    return;
                }
                Intent switchActivityIntent = new Intent(this, typeof(ZoneSettingsActivity));
                switchActivityIntent.PutExtra("zoneId", zoneId);
                switchActivityIntent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(switchActivityIntent);
                Finish();
            }
            else
            {
                base.OnPositiveClick(sender, tag);
            }
        }

        /// <summary>
        /// Negative and neutral clicks do nothing here, and the base handlers are not called.
        /// </summary>
        public override void OnNegativeClick(SellazaAlertDialogFragment sender, string tag)
        {
        }

        public override void OnNeutralClick(SellazaAlertDialogFragment sender, string tag)
        {
        }
    }
}
