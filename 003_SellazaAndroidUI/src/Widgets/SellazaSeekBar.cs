/*
 * Shows a SeekBar in a FrameLayout together with a small label that displays the current progress
 * and is moved sideways to sit over the thumb. Value reads and writes the SeekBar's progress
 * directly. Each progress change rewrites the label text and its left margin.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.OS;

namespace Sellaza.AndroidUI.Widgets
{
    public class SellazaSeekBar:FrameLayout
    {
        // Tag for debug printouts
        private const string TAG = "SellazaEnergy.SellazaSeekBar";

        private TextView textView;
        private SeekBar seekBar;

        /// <summary>
        /// Min is used only for the label's initial text.
        /// </summary>
        public int Min;
        private int padding;
        public int Value
        {
            get { return seekBar.Progress; }
            set { seekBar.Progress = value; }
        }

        #region Constructors

        public SellazaSeekBar(Context context):base(context)
        {
            Initialize();
        }

        public SellazaSeekBar(Context context, IAttributeSet attrs):base(context,attrs)
        {
            Initialize();
        }

        public SellazaSeekBar(Context context, IAttributeSet attrs, int defStyle):base(context,attrs,defStyle)
        {
            Initialize(defStyle);
        }
        #endregion

        private void Initialize()
        {
            Initialize(2131296652);
        }

        private void Initialize(int defStyle)
        {
            Min = 0; // we can't have minus values in our temp :D
            // Converted from density-independent pixels so the offsets scale with screen density.
            padding = dpToPx(20);

            #region custom TextView, the one that pops up on the thumb in the SeekBar.
            int boxPadding = dpToPx(5);
            textView = new TextView(base.Context);
            textView.Gravity = GravityFlags.Center;
            textView.SetPadding(boxPadding, boxPadding, boxPadding, boxPadding);
            textView.SetBackgroundResource(Resource.Drawable.s_btn_auto_normal);
            // GetDimension returns pixels, so the size is set in pixels (the TextSize setter takes sp).
            textView.SetTextSize(ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.smallest_text));
            textView.Text = Min.ToString() + " C";

            // The label is 40 dp wide, wraps its height, and sits at the top, indented by padding.
            var textViewLP = new FrameLayout.LayoutParams(dpToPx(40), LayoutParams.WrapContent); // wraps content
            textViewLP.LeftMargin = padding - textView.Width / 2;
            textViewLP.TopMargin = padding;
            #endregion

            #region setting the seekBar
            seekBar = new SeekBar(base.Context);
            seekBar.ProgressDrawable = this.Resources.GetDrawable(Resource.Drawable.seekbar_bg);
            seekBar.SetThumb(this.Resources.GetDrawable(Resource.Drawable.seekbar_thumb));

            // Seekbar is the child, parent is frame layout so stretch it over whole width of the layout
            var seekBarLP = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            seekBarLP.LeftMargin = 0;
            seekBarLP.RightMargin = 0;
            // The top margin uses the label's measured height so the bar is placed below the
            // label.
            seekBarLP.TopMargin = textView.MeasuredHeight;
            #endregion

            seekBar.ProgressChanged += seekBar_ProgressChanged;

            // Add children to the layout.
            this.AddView(textView, textViewLP);
            this.AddView(seekBar, seekBarLP);
       }

        private void seekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            textView.Text = e.Progress.ToString();

            // Bar width per progress step times progress, plus the bar's left edge, minus half the
            // label width; e.g. width 400, Max 100, progress 25, left 0 and a 40 px label give 80.
            double x = (((double)seekBar.Width / seekBar.Max) * seekBar.Progress) + seekBar.Left - (textView.Width / 2);
            // Copies the current margins so the top margin survives; assigning the new layout
            // params triggers a relayout.
            var lp = new FrameLayout.LayoutParams((ViewGroup.MarginLayoutParams)textView.LayoutParameters);
            lp.LeftMargin = (int)x;
            textView.LayoutParameters = lp;
        }

        private int dpToPx(int dp)
        {
            float scale = Resources.DisplayMetrics.Density;
            // Adds 0.5 before truncating to round to the nearest pixel, e.g. 5 dp at density 1.5
            // is 7.5, giving 8.
            return (int)((dp * scale) + 0.5f);
        }


    }

}
