/*
 * Extension helpers for Android UI code. They show or hide the soft keyboard through a posted
 * Handler callback, and they map a component's product name to drawable resource ids for detail
 * images and thumbnails. They also store a Guid in a Bundle or Intent as a byte array. The Guid
 * putters write the 16 bytes from ToByteArray under a key. The getters rebuild the Guid from the
 * same key and fall back to Guid.Empty when the key is missing or the bytes are not a valid
 * 16-byte value.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using Android.Views;
using Android.Widget;
using Common;
using System;
using Android.Util;

namespace Sellaza.AndroidUI
{
    public static class Extensions
    {
        private const string TAG = "SellazaEnergy.Extensions";

        public static void HideSoftKeyboard(this Activity activity)
        {
            // Posting defers the focus lookup until the handler's looper runs the callback. A
            // Handler created with no arguments binds to the calling thread's looper, so this must
            // be called from a thread that has one, such as the UI thread.
            new Handler().Post(() =>
            {
                View view = activity.CurrentFocus;
                if (view != null)
                {
                    var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                    // NotAlways hides the keyboard unless it was originally shown with a forced
                    // request.
                    imm.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.NotAlways);
                }
            });
        }

        public static void ShowSoftKeyboard(this Activity activity, View view = null, int delay = 200)
        {
            // The callback runs after delay milliseconds, 200 by default. A null view falls back
            // to the focused view at that moment, and nothing happens if neither exists.
            new Handler().PostDelayed(() =>
			{
				view = view ?? activity.CurrentFocus;
                if (view != null)
                {
                    // Clearing focus first makes RequestFocus a fresh focus change even when the
                    // view was already focused, before ShowSoftInput is asked to attach the
                    // keyboard to it.
                    if (view.HasFocus)
                    {
                        view.ClearFocus();
                    }

                    view.RequestFocus();
                    var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                    imm.ShowSoftInput(view, 0);
                }
            }, delay);
        }

        /// <summary>
        /// Maps the component's ComponentProductName to its image drawable
        /// </summary>
		public static int GetImage(this IComponent component)
		{
			// Several product names share one drawable; for example, all four wall-lamp variants
			// return tiledetail_walllamp. Unknown, None and any value not listed fall through to
			// tiledetail_unknown.
			switch (component.ProductName)
			{
				case ComponentProductName.Beanbag:
					return Resource.Drawable.tiledetail_beanbag;

				case ComponentProductName.Bookshelf:
					return Resource.Drawable.tiledetail_bookshelf;

				case ComponentProductName.Chair:
					return Resource.Drawable.tiledetail_chairs;

				case ComponentProductName.HangingLamp:
				case ComponentProductName.Saga:
					return Resource.Drawable.tiledetail_hanginglamp;

				case ComponentProductName.Bed:
					return Resource.Drawable.tiledetail_generic_addgroup;

				case ComponentProductName.SofaArmLeft:
					return Resource.Drawable.tiledetail_sofaarmleft;

				case ComponentProductName.SofaArmRight:
					return Resource.Drawable.tiledetail_sofaarmright;

				case ComponentProductName.Table:
					return Resource.Drawable.tiledetail_table;

				case ComponentProductName.MotherWallLampRight:
					return Resource.Drawable.tiledetail_motherwalllamp;

				case ComponentProductName.MotherWallLampLeft:
					return Resource.Drawable.tiledetail_sofatable;

				case ComponentProductName.WallLampLeftVariant:
				case ComponentProductName.WallLampRightVariant:
				case ComponentProductName.WallLampLeftFixed:
				case ComponentProductName.WallLampRightFixed:
					return Resource.Drawable.tiledetail_walllamp;

                case ComponentProductName.Lustra:
                    return Resource.Drawable.tiledetail_sofatable;

				case ComponentProductName.FlowerTable:
					return Resource.Drawable.tiledetail_halogen;

				case ComponentProductName.FloorLamp:
					return Resource.Drawable.tiledetail_floorlamp;

				case ComponentProductName.ShelfMiddle:
					return Resource.Drawable.tiledetail_shelfmiddle;

				case ComponentProductName.ShelfLeft:
					return Resource.Drawable.tiledetail_shelfleft;

				case ComponentProductName.ShelfRight:
					return Resource.Drawable.tiledetail_shelfright;

				case ComponentProductName.CabinetMiddle:
					return Resource.Drawable.tiledetail_cabinetmiddle;

				case ComponentProductName.CabinetLeft:
					return Resource.Drawable.tiledetail_cabinetleft;

				case ComponentProductName.CabinetRight:
					return Resource.Drawable.tiledetail_cabinetright;

				case ComponentProductName.Carpet:
					return Resource.Drawable.tiledetail_carpet;

				case ComponentProductName.Mirror:
					return Resource.Drawable.tiledetail_mirror;

				case ComponentProductName.Unknown:
				case ComponentProductName.None:
				default:
					return Resource.Drawable.tiledetail_unknown;
			}
		}

		/// <summary>
		/// Maps the component's ComponentProductName to its thumbnail drawable
		/// </summary>
        public static int GetThumbnail(this IComponent component)
        {
			// Same structure as GetImage but returns the itemimage_ set. Carpet and the
			// Unknown/None/default fallback return tiledetail_ drawables instead.
			switch (component.ProductName)
			{
				case ComponentProductName.Beanbag:
					return Resource.Drawable.itemimage_beanbag;

				case ComponentProductName.Bookshelf:
					return Resource.Drawable.itemimage_bookshelf;

				case ComponentProductName.Chair:
					return Resource.Drawable.itemimage_chair;

				case ComponentProductName.HangingLamp:
                case ComponentProductName.Saga:
					return Resource.Drawable.itemimage_hanginglamp;

				case ComponentProductName.Bed:
					return Resource.Drawable.itemimage_generic_addgroup;

				case ComponentProductName.SofaArmLeft:
					return Resource.Drawable.itemimage_sofaarmleft;

				case ComponentProductName.SofaArmRight:
					return Resource.Drawable.itemimage_sofaarmright;

				case ComponentProductName.Table:
					return Resource.Drawable.itemimage_table;

				case ComponentProductName.MotherWallLampRight:
					return Resource.Drawable.itemimage_motherwallandscakeright;

                case ComponentProductName.MotherWallLampLeft:
					return Resource.Drawable.itemimage_sofatable;

				case ComponentProductName.WallLampLeftVariant:
				case ComponentProductName.WallLampRightVariant:
				case ComponentProductName.WallLampLeftFixed:
				case ComponentProductName.WallLampRightFixed:
					return Resource.Drawable.itemimage_walllamp;

                case ComponentProductName.Lustra:
                    return Resource.Drawable.itemimage_sofatable;

				case ComponentProductName.FlowerTable:
					return Resource.Drawable.itemimage_halogen;

				case ComponentProductName.FloorLamp:
					return Resource.Drawable.itemimage_floorlamp;

				case ComponentProductName.ShelfMiddle:
					return Resource.Drawable.itemimage_shelfmiddle;

				case ComponentProductName.ShelfLeft:
					return Resource.Drawable.itemimage_shelfleft;

				case ComponentProductName.ShelfRight:
					return Resource.Drawable.itemimage_shelfright;

				case ComponentProductName.CabinetMiddle:
					return Resource.Drawable.itemimage_cabinetmiddle;

				case ComponentProductName.CabinetLeft:
					return Resource.Drawable.itemimage_cabinetleft;

				case ComponentProductName.CabinetRight:
					return Resource.Drawable.itemimage_cabinetright;

				case ComponentProductName.Carpet:
					return Resource.Drawable.tiledetail_carpet;

				case ComponentProductName.Mirror:
					return Resource.Drawable.itemimage_mirror;

                case ComponentProductName.Unknown:
                case ComponentProductName.None:
				default:
					return Resource.Drawable.tiledetail_unknown;
            }
        }

        public static string GetStringSafe(this Bundle bundle, string key, string defaultValue)
        {
            // The two-argument Bundle.GetString overload only exists from API 12 (HoneycombMr1).
            // Older versions read with the one-argument overload and substitute the default when
            // the result is null.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.HoneycombMr1)
                return bundle.GetString(key, defaultValue);

            return bundle.GetString(key) ?? defaultValue;
        }

        public static System.Guid GetGuid(this Bundle bundle, string key)
        {
            try
            {
                // A missing key gives a null array, so the constructor throws
                // ArgumentNullException. An array whose length is not 16 throws ArgumentException.
                // Both cases return Guid.Empty, so a stored empty Guid and a missing key look the
                // same to callers. The ArgumentNullException catch must stay before its base type
                // ArgumentException, or C# rejects the unreachable clause.
                return new System.Guid(bundle.GetByteArray(key));
            }
            catch (ArgumentNullException)
            {
                return System.Guid.Empty;
            }
            catch (ArgumentException)
            {
                return System.Guid.Empty;
            }
        }

        public static System.Guid GetGuidExtra(this Intent intent, string key)
        {
            try
            {
                // Intent counterpart of GetGuid, with the same null and wrong-length fallbacks to
                // Guid.Empty.
                return new System.Guid(intent.GetByteArrayExtra(key));
            }
            catch (ArgumentNullException)
            {
                return System.Guid.Empty;
            }
            catch (ArgumentException)
            {
                return System.Guid.Empty;
            }
        }

        public static void PutGuid(this Bundle bundle, string key, System.Guid value)
        {
            // Writes the 16 bytes that GetGuid's Guid(byte[]) constructor reads back under the
            // same key.
            bundle.PutByteArray(key, value.ToByteArray());
        }

        public static void PutExtra(this Intent intent, string key, System.Guid value)
        {
            // This resolves to the instance PutExtra(string, byte[]) overload, not back to this
            // extension, because instance methods win over extension methods. The result is read
            // back by GetGuidExtra.
            intent.PutExtra(key, value.ToByteArray());
        }
    }
}
