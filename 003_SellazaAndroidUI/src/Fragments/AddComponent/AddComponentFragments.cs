/*
 * Implements the steps of adding units inside AddComponentActivity as four fragments. The start
 * dialog forwards the user's choice between automatic search and manual entry to its host through
 * IOnAddMethodChosenListener. The searching fragment asks the current hub logic to search, runs a
 * 30-second countdown and lists new serial numbers from the discovery data store. The manual
 * fragment collects a serial typed across four boxes or read from a QR or Data Matrix code. Both
 * list fragments build a NewComponentSearchResultListAdapter over the parent's SerialNumbers with
 * the parent's DataSetObserver, in OnBecomingActive and OnBecomingInactive methods guarded by an
 * m_isActive flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using BusinessLogic;
using Common;
using ZXing.Mobile;
using SharedUtils;
using Android.Text;
using Android.Util;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Android.Views.InputMethods;

namespace Sellaza.AndroidUI.Fragments.AddComponent
{
    // Show start view. Buttons to start adding new units.
    internal class AddComponentStartFragment : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Implemented by the hosting activity; OnAttach casts the activity to it.
        /// </summary>
        public interface IOnAddMethodChosenListener
        {
            void OnAutoSearchChosen();
            void OnManualAddChosen();
        };

        IOnAddMethodChosenListener callback;

        public static AddComponentStartFragment NewInstance()
        {
            return new AddComponentStartFragment();
        }

        public override void OnAttach(Android.App.Activity p0)
        {
            base.OnAttach(p0);
            // A host that does not implement IOnAddMethodChosenListener makes this cast throw
            // InvalidCastException when the fragment attaches.
            callback = (IOnAddMethodChosenListener)p0;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Cleared on detach; the button handlers call it without a null check, so they expect
            // the fragment to be attached.
            callback = null;
        }

        public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
        {
            // Enables OnCreateOptionsMenu and OnOptionsItemSelected for this fragment.
            HasOptionsMenu = true;

            View inflatedView = p0.Inflate(Resource.Layout.AddComponentStartFragment, p1, false);

            //Event handler for "auto search" button
            inflatedView.FindViewById<Button>(Resource.Id.startBtn).Click += (sender, args) =>
            {
                callback.OnAutoSearchChosen();
            };

            //Event handler for "manual" button
            inflatedView.FindViewById<Button>(Resource.Id.manualBtn).Click += (sender, args) =>
            {
                callback.OnManualAddChosen();
            };

            return Util.ChangeFonts(inflatedView);
        }

        public override void OnCreateOptionsMenu(IMenu p0, MenuInflater p1)
        {
            // Inflates the shared options menu, then lets the activity's FrameworkStateHandler
            // adjust it; the cast below requires the host to be the base fragment activity type
            // named there.
            p1.Inflate(Resource.Menu.SellazaOptionsMenu, p0);
            ((SellazaBaseFragmentActivity)Activity).FrameworkStateHandler.OnCreateOptionsMenu(p0);
            base.OnCreateOptionsMenu(p0, p1);
        }

        public override bool OnOptionsItemSelected(IMenuItem p0)
        {
            // Only the help item is handled here: it opens HelpActivity with this step's
            // user-guide URL in the "url" extra, and other items go to the base class.
            if (p0.ItemId == Resource.Id.help)
            {
                Intent intent = new Intent(Activity, typeof(HelpActivity));
                intent.PutExtra("url", UserGuideUrls.AddingUnits);
                this.StartActivity(intent);

                return true;
            }

            return base.OnOptionsItemSelected(p0);
        }
    }

    // Wait while switching on receivers. Show instructions.
    internal class AddComponentSwitchOnReceiversFragment : Android.Support.V4.App.Fragment
    {
        public static AddComponentSwitchOnReceiversFragment newInstance()
        {
            return new AddComponentSwitchOnReceiversFragment();
        }

        public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
        {
            return Util.ChangeFonts(p0.Inflate(Resource.Layout.AddComponentSwitchOnReceiversFragment, p1, false));
        }
    }

    // Automatically search for receivers / components
    internal class AddComponentSearchingForReceiversFragment : Android.Support.V4.App.Fragment
    {
        private const string TAG = "SellazaEnergy.AutosearchComponent";
        /// <summary>
        /// Length of the countdown in seconds; it is also the progress bar's maximum and the first
        /// remaining-time value shown.
        /// </summary>
        const int timerLength = 30; // seconds

        private Sellaza.AndroidUI.Activities.AddComponentActivity parentActivity;
        private Sellaza.AndroidUI.Adapters.NewComponentSearchResultListAdapter adapter;
        /// <summary>
        /// Ticks once per second on a thread-pool thread, so timer_Elapsed posts its counter and
        /// view changes to the UI thread.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Seconds counted so far, from 0 up to timerLength; reset by startSearching.
        /// </summary>
        private int timerTimeElapsed = 0;
        /// <summary>
        /// Guards OnBecomingActive and OnBecomingInactive so events are subscribed and unsubscribed
        /// once per activation.
        /// </summary>
        bool m_isActive;

        private Button searchActionBtn;
        private TextView searchingHeaderTxt;
        private ListView list;
        private ProgressBar progressBar;
        private TextView searchingProgressTxt;

        /// <summary>
        /// Decides what the action button does: in Started a press asks the hub to stop, in
        /// Finished a press starts a new search.
        /// </summary>
        private SearchState searchState;

        enum SearchState
        {
            Started,
            Finished
        }


        public AddComponentSearchingForReceiversFragment()
            : base()
        {
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += timer_Elapsed;
        }

        ~AddComponentSearchingForReceiversFragment()
        {
            timer.Elapsed -= timer_Elapsed;
            timer.Dispose();
            timer = null;
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // With timerLength 30, ticks one to thirty each add one to the counter and the bar;
            // the next tick sees 30, stops the timer and finishes the search, so the countdown
            // lasts about 31 seconds.
            if (timerTimeElapsed == timerLength)
            {
                timer.Stop();

                searchFinished();
            }
            else
            {
                // Progress, counter and text change together on the UI thread, so the
                // remaining-time text reads the updated counter.
                Activity.RunOnUiThread(() =>
                {
                    progressBar.Progress++;
                    timerTimeElapsed++;
                    updateProgressText();
                });
            }
        }

        public static AddComponentSearchingForReceiversFragment NewInstance()
        {
            return new AddComponentSearchingForReceiversFragment();
        }

        public override void OnAttach(Android.App.Activity p0)
        {
            base.OnAttach(p0);
            // The host must be AddComponentActivity; its SerialNumbers and DataSetObserver feed
            // the adapter.
            parentActivity = (Sellaza.AndroidUI.Activities.AddComponentActivity)p0;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            parentActivity = null;
        }

        public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
        {
            HasOptionsMenu = true;

            View rootView = p0.Inflate(Resource.Layout.AddComponentSearchingForReceiversFragment, p1, false);

            searchActionBtn = rootView.FindViewById<Button>(Resource.Id.searchActionBtn);
            searchingProgressTxt = rootView.FindViewById<TextView>(Resource.Id.searchProgressText);
            searchingHeaderTxt = rootView.FindViewById<TextView>(Resource.Id.searchHeadLine);
            progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.searchProgressBar);

            searchActionBtn.Click += searchActionBtn_Click;

            list = rootView.FindViewById<ListView>(Resource.Id.unregisteredReceiverList);
            list.EmptyView = rootView.FindViewById<TextView>(Resource.Id.emptyList);

            return Util.ChangeFonts(rootView);
        }

        public override void OnCreateOptionsMenu(IMenu p0, MenuInflater p1)
        {
            p1.Inflate(Resource.Menu.SellazaOptionsMenu, p0);
            ((SellazaBaseFragmentActivity)Activity).FrameworkStateHandler.OnCreateOptionsMenu(p0);
            base.OnCreateOptionsMenu(p0, p1);
        }

        public override bool OnOptionsItemSelected(IMenuItem p0)
        {
            if (p0.ItemId == Resource.Id.help)
            {
                Intent intent = new Intent(Activity, typeof(HelpActivity));
                intent.PutExtra("url", UserGuideUrls.AddUnitAutosearch);
                StartActivity(intent);

                return true;
            }

            return base.OnOptionsItemSelected(p0);
        }

        #region Becoming active or inactive
        public void OnBecomingActive()
        {
            if (m_isActive)
                return;

            m_isActive = true;

            Log.Info(TAG, "Becoming Active");

            // Both handlers are subscribed before startSearching at the end, so results reported
            // once the search starts reach the adapter.
            Globals.CurrentComponentLogic.DiscoveryDataStore.ItemsAdded += DiscoveryDataStore_ItemsAdded;

            Globals.CurrentHubLogic.ComponentSearchCompleted += HubLogic_ComponentSearchCompleted;

            // A new adapter on every activation, built over the parent's SerialNumbers and
            // reporting changes through the parent's DataSetObserver.
            adapter = new Sellaza.AndroidUI.Adapters.NewComponentSearchResultListAdapter(Activity, parentActivity.SerialNumbers);
            adapter.RegisterDataSetObserver(parentActivity.DataSetObserver);

            list.Adapter = adapter;

            startSearching();
        }

        /// <summary>
        /// Undoes OnBecomingActive in reverse: unregisters the observer, unsubscribes both events,
        /// then asks the hub to stop searching and stops the countdown.
        /// </summary>
        public void OnBecomingInactive()
        {
            if (!m_isActive)
                return;

            m_isActive = false;

            Log.Info(TAG, "Becoming Inactive");

            // This try-catch is a bit of a hack.
            try
            {
                // The empty catch lets deactivation go on to unsubscribe and stop searching even
                // if unregistering throws.
                adapter.UnregisterDataSetObserver(parentActivity.DataSetObserver);
            }
            catch
            {
            }

            Globals.CurrentComponentLogic.DiscoveryDataStore.ItemsAdded -= DiscoveryDataStore_ItemsAdded;

            Globals.CurrentHubLogic.ComponentSearchCompleted -= HubLogic_ComponentSearchCompleted;

            // The countdown stops with the search; OnBecomingActive starts both again.
            stopSearching();
            timer.Stop();
        }
        #endregion

        void HubLogic_ComponentSearchCompleted(object sender, EventArgs e)
        {
            // Ends the search state as soon as the hub reports completion, without waiting for the
            // countdown.
            searchFinished();
        }

        private void DiscoveryDataStore_ItemsAdded(object sender, DataStoreEventArgs<Common.IComponent> e)
        {
            // Only serials not already in the parent's SerialNumbers are added; a batch with one
            // known and one new component adds just the new one.
            foreach (var comp in e.Items.Where(c => !parentActivity.SerialNumbers.Contains(c.Snr)))
            {
                adapter.Add(comp.Snr);

                Log.Info(TAG, "Adding snr " + comp.Snr);
            }
        }

        private void searchActionBtn_Click(object sender, EventArgs e)
        {
            // Stop only asks the hub to stop; the state returns to Finished through
            // searchFinished, reached from the hub's completion event or the countdown.
            switch (searchState)
            {
                case SearchState.Started:
                    stopSearching();
                    break;
                case SearchState.Finished:
                    startSearching();
                    break;
            }
        }

        private void startSearching()
        {
            // Resets the view and countdown, starts the one-second timer and only then asks the
            // hub to search; the text first shows 30 seconds remaining.
            searchState = SearchState.Started;

            Activity.RunOnUiThread(() =>
            {
                searchActionBtn.SetText(Resource.String.stop);
                progressBar.Visibility = ViewStates.Visible;
                searchingProgressTxt.Visibility = ViewStates.Visible;
                searchingHeaderTxt.Visibility = ViewStates.Visible;

                progressBar.Max = timerLength;
                progressBar.Progress = 0;
            });

            // The counter is reset before the timer starts, so the first tick counts from zero.
            timerTimeElapsed = 0;
            updateProgressText();

            timer.Start();

            Globals.CurrentHubLogic.SearchForComponents();
        }

        private void stopSearching()
        {
            // Leaves the timer and searchState unchanged.
            Globals.CurrentHubLogic.StopComponentSearch();
        }

        private void searchFinished()
        {
            searchState = SearchState.Finished;

            // searchFinished can run on the timer's thread or from the hub event, so the view
            // changes are posted to the UI thread.
            Activity.RunOnUiThread(() =>
            {
                searchActionBtn.SetText(Resource.String.repeat);
                progressBar.Visibility = ViewStates.Invisible;
                searchingProgressTxt.Visibility = ViewStates.Invisible;
                searchingHeaderTxt.Visibility = ViewStates.Invisible;
            });
        }

        private void updateProgressText()
        {
            Activity.RunOnUiThread(() =>
            {
                // Shows the remaining seconds, e.g. 30 - 12 = 18 after twelve ticks, through the
                // searchProgress format string.
                searchingProgressTxt.Text = string.Format(Resources.GetString(Resource.String.searchProgress), timerLength - timerTimeElapsed);
            });
        }
    }

    // Manual add
    internal class AddComponentManualAddFragment : Android.Support.V4.App.DialogFragment
    {
        private const string TAG = "SellazaEnergy.ManualAddComponent";
        /// <summary>
        /// Request code that OnActivityResult matches to recognise a scanner result.
        /// </summary>
        private const int REQUEST_CODE_QR_SCANNER = 0;

        private Sellaza.AndroidUI.Activities.AddComponentActivity parentActivity;
        private Sellaza.AndroidUI.Adapters.NewComponentSearchResultListAdapter adapter;
        /// <summary>
        /// The four boxes that together hold one serial number, read in order by
        /// tryAddSnrFromInputs.
        /// </summary>
        private EditText[] manualAddInputs;
        private ListView list;
        /// <summary>
        /// Set by a Del key Down with the cursor at the start of a box and consumed by the
        /// following Del Up in manualAddInput_KeyPress.
        /// </summary>
        private bool delPrev = false;
        bool m_isActive;

        public static AddComponentManualAddFragment NewInstance()
        {
            return new AddComponentManualAddFragment();
        }

        public override void OnAttach(Android.App.Activity p0)
        {
            base.OnAttach(p0);

            parentActivity = (Sellaza.AndroidUI.Activities.AddComponentActivity)p0;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            parentActivity = null;
        }

        public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
        {
            HasOptionsMenu = true;

            View rootView = p0.Inflate(Resource.Layout.AddComponentManualAddFragment, p1, false);

            list = rootView.FindViewById<ListView>(Resource.Id.addComponentList);
            list.EmptyView = rootView.FindViewById<TextView>(Resource.Id.emptyList);

            rootView.FindViewById<Button>(Resource.Id.manualAddBtn).Click += manualAddBtn_Click;

            manualAddInputs = new EditText[4];
            manualAddInputs[0] = rootView.FindViewById<EditText>(Resource.Id.TrpSnr1);
            manualAddInputs[1] = rootView.FindViewById<EditText>(Resource.Id.TrpSnr2);
            manualAddInputs[2] = rootView.FindViewById<EditText>(Resource.Id.TrpSnr3);
            manualAddInputs[3] = rootView.FindViewById<EditText>(Resource.Id.TrpSnr4);

            // Every box gets the same key and text handlers, which find the box by comparing the
            // sender with this array.
            for (int i = 0; i < 4; i++)
            {
                manualAddInputs[i].KeyPress += manualAddInput_KeyPress;
                manualAddInputs[i].AfterTextChanged +=
                    new EventHandler<AfterTextChangedEventArgs>(manualAddInput_AfterTextChanged);
            }

            var tabs = rootView.FindViewById<TabHost>(Resource.Id.manualTabHost);
            // Setup must run before tabs are added to a TabHost found by ID.
            tabs.Setup();
            tabs.TabWidget.BringToFront();
            tabs.TabWidget.SetDividerDrawable(null);

            String tabName;
            TabHost.TabSpec spec;
            View tabview;

            // Two tabs, typing by hand and scanning a code, each built from the shared tab layout
            // with its title set and fonts changed.
            tabName = Resources.GetString(Resource.String.byHand);
            spec = tabs.NewTabSpec(tabName);
            tabview = p0.Inflate(Resource.Layout.TabWidgetTabLayout, tabs.TabWidget, false);
            TextView t = tabview.FindViewById<TextView>(Resource.Id.TrpTabText);
            t.Text = tabName;
            Util.ChangeFonts(t);
            spec.SetIndicator(tabview);
            spec.SetContent(Resource.Id.manualTab);
            tabs.AddTab(spec);

            tabName = Resources.GetString(Resource.String.ByQr);
            spec = tabs.NewTabSpec(tabName);
            tabview = p0.Inflate(Resource.Layout.TabWidgetTabLayout, tabs.TabWidget, false);
            t = tabview.FindViewById<TextView>(Resource.Id.TrpTabText);
            t.Text = tabName;
            Util.ChangeFonts(t);
            spec.SetIndicator(tabview);
            spec.SetContent(Resource.Id.byQRTab);
            tabs.AddTab(spec);

            rootView.FindViewById<Button>(Resource.Id.scanBtn).Click += qrBtn_Click;

            return Util.ChangeFonts(rootView);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // A scanner result arrives through an intent: the SCAN_RESULT text goes to
            // CreateFromQrCode, a non-null component's serial is added, and a cancelled or failed
            // scan is only logged.
            if (requestCode == REQUEST_CODE_QR_SCANNER)
            {
                if (resultCode == (int)Android.App.Result.Ok)
                {
                    var content = data.GetStringExtra("SCAN_RESULT");
                    var formatName = data.GetStringExtra("SCAN_RESULT_FORMAT");

                    Log.Info(TAG, $"Got positive QR result: contents={content}, format={formatName}");

                    var comp = CommandFactory.Component.CreateFromQrCode(content);
                    if (comp != null)
                    {
                        addSnr(comp.Snr);
                    }
                }
                else
                {
                    Log.Info(TAG, "Got negative QR result");
                }
            }
        }

        public override void OnCreateOptionsMenu(IMenu p0, MenuInflater p1)
        {
            p1.Inflate(Resource.Menu.SellazaOptionsMenu, p0);
            ((SellazaBaseFragmentActivity)Activity).FrameworkStateHandler.OnCreateOptionsMenu(p0);
            base.OnCreateOptionsMenu(p0, p1);
        }

        public override bool OnOptionsItemSelected(IMenuItem p0)
        {
            if (p0.ItemId == Resource.Id.help)
            {
                Intent intent = new Intent(Activity, typeof(HelpActivity));
                intent.PutExtra("url", UserGuideUrls.AddUnitManualAdd);
                this.StartActivity(intent);

                return true;
            }

            return base.OnOptionsItemSelected(p0);
        }

        #region Becoming active or inactive

        public void OnBecomingActive()
        {
            if (m_isActive)
                return;

            Log.Info(TAG, "Becoming Active");

            // Builds a fresh adapter over the parent's SerialNumbers and registers the parent's
            // DataSetObserver; unlike the search fragment, no events are subscribed here.
            adapter = new Sellaza.AndroidUI.Adapters.NewComponentSearchResultListAdapter(Activity, parentActivity.SerialNumbers);
            adapter.RegisterDataSetObserver(this.parentActivity.DataSetObserver);

            list.Adapter = adapter;
        }

        public void OnBecomingInactive()
        {
            if (!m_isActive)
                return;

            Log.Info(TAG, "Becoming Inactive");

            adapter.UnregisterDataSetObserver(this.parentActivity.DataSetObserver);
        }

        #endregion

        public bool IsDone()
        {
            // With every box empty there is nothing pending and the result is true; otherwise it
            // is the result of adding what was typed, so an invalid or duplicate entry gives
            // false.
            if (manualAddInputs.Any(t => !string.IsNullOrEmpty(t.Text)))
                return tryAddSnrFromInputs();

            return true;
        }

        async void qrBtn_Click(object sender, EventArgs e)
        {
            Log.Info(TAG, "Starting QR scan");

            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
            }

            if (status == PermissionStatus.Granted)
            {
                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                // Accepts QR and Data Matrix codes; TryHarder makes ZXing spend more time per
                // frame to decode.
                MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions
                {
                    PossibleFormats = new List<ZXing.BarcodeFormat>
                    {
                        ZXing.BarcodeFormat.QR_CODE,
                        ZXing.BarcodeFormat.DATA_MATRIX,
                    },
                    TryHarder = true
                };

                // The continuation runs on the UI thread, as addSnr changes the list's adapter.
                await scanner.Scan(options).ContinueWith(t =>
                {
                    Log.Info(TAG, "QR scan done");

                    // A cancelled scan or null result adds nothing, and a text that
                    // CreateFromQrCode cannot turn into a component is ignored too.
                    if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                    {
                        Log.Info(TAG, "Scanned Barcode: " + t.Result.Text);

                        var comp = CommandFactory.Component.CreateFromQrCode(t.Result.Text);
                        if (comp != null)
                        {
                            addSnr(comp.Snr);
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void manualAddInput_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            EditText editText = sender as EditText;

            // Typing a third character in box 1, 2 or 3 moves focus to the next box; the fourth
            // box has no next, and clearing a box never moves focus.
            if (editText.Text.Length == 3)
            {
                if (editText == manualAddInputs[0])
                {
                    manualAddInputs[1].RequestFocus();
                }
                else if (editText == manualAddInputs[1])
                {
                    manualAddInputs[2].RequestFocus();
                }
                else if (editText == manualAddInputs[2])
                {
                    manualAddInputs[3].RequestFocus();
                }
            }
        }

        private void manualAddInput_KeyPress(object sender, View.KeyEventArgs e)
        {
            // Keys other than Del are left unhandled, so the box processes them normally.
            e.Handled = false;
            // Backspace at the start of a box deletes into the previous one: a Del Down with the
            // cursor at position 0 sets delPrev, and the next Del Up removes the last character of
            // the previous box and puts the cursor there.
            if (e.KeyCode == Keycode.Del)
            {
                EditText editText = sender as EditText;

                // Backspace has already been pressed for the second time?
                if (delPrev && e.Event.Action == KeyEventActions.Up)
                {
                    delPrev = false;

                    int inputIndex;

                    if (editText == manualAddInputs[1])
                    {
                        inputIndex = 0;
                    }
                    else if (editText == manualAddInputs[2])
                    {
                        inputIndex = 1;
                    }
                    else if (editText == manualAddInputs[3])
                    {
                        inputIndex = 2;
                    }
                    else
                    {
                        // In the first box there is no previous box, so the key falls through
                        // unhandled with delPrev already reset.
                        return;
                    }

                    // An empty previous box only receives focus.
                    if (manualAddInputs[inputIndex].Text != "")
                    {
                        manualAddInputs[inputIndex].Text = manualAddInputs[inputIndex].Text.Remove(
                        manualAddInputs[inputIndex].Text.Length - 1);
                    }

                    manualAddInputs[inputIndex].RequestFocus();
                    // Puts the cursor after the remaining text, e.g. after "12" once "123" lost
                    // its last character.
                    manualAddInputs[inputIndex].SetSelection(manualAddInputs[inputIndex].Text.Length);

                    // Marks the key as consumed so the current box does not also process this Del.
                    e.Handled = true;
                }
                else if (e.Event.Action == KeyEventActions.Down)
                {
                    if (editText.SelectionStart == 0 && editText.SelectionEnd == 0)
                    {
                        // Backspace has already been pressed once. Record this fact.
                        delPrev = true;
                    }
                }
            }
        }

        private void manualAddBtn_Click(object sender, EventArgs e)
        {
            tryAddSnrFromInputs();
        }

        private bool tryAddSnrFromInputs()
        {
            // Joins the boxes in order, e.g. "123" + "456" + "789" + "012" gives "123456789012",
            // before it is validated.
            string deviceSnr = manualAddInputs[0].Text + manualAddInputs[1].Text + manualAddInputs[2].Text + manualAddInputs[3].Text;

            if (deviceSnr.IsValidSerialNumber() == false)
            {
                // The error and focus always go to the last box, whichever part of the number is
                // wrong.
                manualAddInputs[3].SetError(Resources.GetString(Resource.String.AddUnitShortSnrErrorMsg), null);
                manualAddInputs[3].RequestFocus();

                return false;
            }

            if (!addSnr(deviceSnr))
            {
                return false;
            }

            // Boxes are cleared only after a successful add; the cleared text has length 0, so the
            // auto-advance handler does not move focus.
            manualAddInputs[0].Text = string.Empty;
            manualAddInputs[1].Text = string.Empty;
            manualAddInputs[2].Text = string.Empty;
            manualAddInputs[3].Text = string.Empty;

            manualAddInputs[0].RequestFocus();

            return true;
        }

        /// <summary>
        /// Adds the serial number to the list unless it is already added or belongs to an existing component.
        /// Returns true if serial number is added, else returns false
        /// </summary>
        private bool addSnr(string snr)
        {
            // This is very unlikely - Only on a oneoff basis. Don't overload UI thread with a read
            var existingComponent = Globals.CurrentComponentLogic.ItemStore.GetItems(comp => comp.Snr == snr).FirstOrDefault();

            // A serial already listed by the parent is reported with its formatted number and an
            // empty second argument; one that belongs to a stored component is reported with that
            // component's name and serial.
            if (parentActivity.SerialNumbers.Contains(snr) || existingComponent != null)
            {
                string toastStr;

                if (existingComponent != null)
                {
                    toastStr = string.Format(Resources.GetString(Resource.String.AddUnitToastOtherComponentExists), existingComponent.Name, existingComponent.GetFormattedSerialNumber());
                }
                else
                {
                    toastStr = string.Format(Resources.GetString(Resource.String.AddUnitToastOtherComponentExists), snr.GetFormattedSerialNumber(), string.Empty);
                }
                
                Activity.RunOnUiThread(() =>
                {
                    Toast.MakeText(Activity, toastStr, ToastLength.Short).Show();
                });

                return false;
            }

            // Adds to the adapter created in OnBecomingActive, so this requires the fragment to
            // have been activated first.
            adapter.Add(snr);

            return true;
        }
    }
}
