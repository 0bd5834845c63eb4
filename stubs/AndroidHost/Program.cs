// The host's part of the Android stand-in: loads the app assembly, starts its [Application] and
// main activity on the stand-in's UI thread, and plays typed commands (from a file or the
// keyboard) as a finger would: show the screen, tap, drag, type, pick, open a menu item, press a
// dialog button, back, wait, quit; and what the phone's NFC meets (another phone's message, a share).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

public static class Program
{
    const string Usage = @"usage: AndroidHost <app.dll> [command file]
Commands (one a line; # starts a comment):
  show                      the screen: views with [n], ids, texts and states (WxH: the size of a view
                            that takes touches at a point); dialog; menu; toasts
  tap <view> [x y]          tap a view (a list row taps its item); x y in px from its top left
  longtap <view> [x y]      long-tap a view
  drag <view> x1 y1 x2 y2   put a finger down at x1 y1 of the view, move it to x2 y2 and lift it
  type <view> <text>        put text into a field (empty text clears it)
  key <name> [view]         a key (del, enter, menu, back) to a view or the activity
  pick <view> <n>           choose item n of a list, spinner, pager, tab host or seek bar
  nav <n>                   choose item n of the action bar's list navigation
  menu <item>               open a menu item (id name or title; 'home' is the up button)
  button <which>            press the dialog's positive, negative or neutral button
  scan [text]               the camera reads text (no text: the scan is cancelled)
  nfc <payload>             another phone's NFC message reaches this one (a record of the app's MIME type)
  beam                      this phone shares by NFC: prints the message the app gives
  back                      the back key
  wait [ms]                 let time pass (default 1000 ms)
  quit
<view> is [n] or n from the last show, an id name, or a view's exact text.
Environment: ANDROID_RESOURCES (resources folder, default Resources/ beside the app),
ANDROID_DATA (the app's data folder, default ./data), ANDROID_NFC=1 (the device has NFC).";

    static readonly List<View> shown = new List<View>();
    static int toastsSeen;

    static int Main(string[] args)
    {
        if (args.Length < 1 || args[0] == "-h" || args[0] == "--help") { Console.WriteLine(Usage); return args.Length < 1 ? 2 : 0; }
        var appPath = Path.GetFullPath(args[0]);
        var appDir = Path.GetDirectoryName(appPath);
        AssemblyLoadContext.Default.Resolving += (ctx, name) =>
        {
            var p = Path.Combine(appDir, name.Name + ".dll");
            return File.Exists(p) ? ctx.LoadFromAssemblyPath(p) : null;
        };
        var app = Assembly.LoadFrom(appPath);
        UiLoop.Start(() => Device.Launch(app));
        UiLoop.Idle(200);

        var input = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (input != Console.In) Console.WriteLine("> " + line);
            if (line == "quit") break;
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("error: " + (e is AggregateException a ? a.InnerException : e).Message); }
            UiLoop.Idle();
        }
        UiLoop.Quit();
        return 0;
    }

    /// <summary>Plays one command, as a line of the commands file.</summary>
    public static void Run(string line)
    {
        var parts = line.Split(' ', 2);
        var cmd = parts[0];
        var rest = parts.Length > 1 ? parts[1].Trim() : "";
        switch (cmd)
        {
            case "show": UiLoop.Invoke(Show); break;
            case "wait":
                Thread.Sleep(rest.Length > 0 ? int.Parse(rest) : 1000);
                break;
            case "back": UiLoop.Invoke(Device.Back); break;
            case "scan": ZXing.Mobile.MobileBarcodeScanner.Deliver(rest.Length > 0 ? rest : null); break;
            case "nfc": UiLoop.Invoke(() => Device.NfcDiscovered(rest)); break;
            case "beam":
            {
                var message = Device.Beam();
                if (message == null) { Console.WriteLine("(nothing to share)"); break; }
                foreach (var r in message.GetRecords())
                    Console.WriteLine($"record tnf {r.Tnf} type \"{Encoding.ASCII.GetString(r.Type)}\" payload \"{Encoding.UTF8.GetString(r.Payload)}\"");
                break;
            }
            case "drag":
            {
                var (target, xy) = SplitTarget(rest);
                View v = null;
                UiLoop.Invoke(() => v = Find(target));
                var p = xy.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                if (p.Length != 4) throw new InvalidOperationException("drag takes x1 y1 x2 y2");
                if (!Device.Drag(v, p[0], p[1], p[2], p[3])) Console.WriteLine("(nothing takes a touch there)");
                break;
            }
            case "tap":
            case "longtap":
            {
                var (target, extra) = SplitTarget(rest);
                UiLoop.Invoke(() => Tap(Find(target), cmd == "longtap", extra));
                break;
            }
            case "type":
            {
                var (target, text) = SplitTarget(rest);
                UiLoop.Invoke(() =>
                {
                    var v = Find(target) as TextView ?? throw new InvalidOperationException(target + " takes no text");
                    v.RequestFocus();
                    v.Text = text;
                    v.SetSelection(v.Text.Length);
                });
                break;
            }
            case "key":
            {
                var (name, target) = SplitTarget(rest);
                UiLoop.Invoke(() => Key(name, target));
                break;
            }
            case "pick":
            {
                var (target, n) = SplitTarget(rest);
                UiLoop.Invoke(() => Pick(Find(target), int.Parse(n)));
                break;
            }
            case "nav":
                UiLoop.Invoke(() => ((Device.Current as AppCompatActivity)?.SupportActionBar ?? throw new InvalidOperationException("no action bar")).SetSelectedNavigationItem(int.Parse(rest)));
                break;
            case "menu": UiLoop.Invoke(() => Menu(rest.Trim('"'))); break;
            case "button": UiLoop.Invoke(() => Button(rest)); break;
            default: Console.WriteLine(Usage); break;
        }
    }

    static (string, string) SplitTarget(string s)
    {
        s = s.Trim();
        if (s.StartsWith("\""))
        {
            int end = s.IndexOf('"', 1);
            if (end > 0) return (s.Substring(1, end - 1), s.Substring(end + 1).Trim());
        }
        var p = s.Split(' ', 2);
        return (p[0], p.Length > 1 ? p[1] : "");
    }

    // The screen -------------------------------------------------------------------------------

    static View Content(Activity a) => a.FindViewById(Android.Resource.Id.Content);
    static View Frame(Dialog d) => d.FindViewById(Android.Resource.Id.Content);

    static void Show()
    {
        shown.Clear();
        var sb = new StringBuilder();
        var a = Device.Current;
        if (a == null) { Console.WriteLine("(no activity)"); return; }
        var bar = (a as AppCompatActivity)?.SupportActionBar;
        var title = bar?.ShowsCustomView == true && bar.CustomView != null ? Texts(bar.CustomView) : bar?.Title;
        sb.AppendLine($"== {a.GetType().Name}" + (string.IsNullOrEmpty(title) ? "" : $"  \"{title}\""));
        if (bar?.NavigationAdapter != null)
            sb.AppendLine($"   nav: {bar.SelectedNavigationIndex} of {bar.NavigationAdapter.Count}: \"{ItemText(bar.NavigationAdapter, bar.SelectedNavigationIndex)}\"");
        Tree(Content(a), 1, sb);
        foreach (var p in Device.Popups.Where(p => p.ContentView != null)) { sb.AppendLine("-- popup"); Tree(p.ContentView, 1, sb); }
        foreach (var d in Device.ShownDialogs)
        {
            sb.AppendLine("-- dialog" + (d.TitleText != null ? $" \"{d.TitleText}\"" : ""));
            Tree(Frame(d), 1, sb);
            if (d is AlertDialog ad)
                foreach (var (which, text) in Device.Buttons(ad)) sb.AppendLine($"   button {which.ToString().ToLowerInvariant()}: \"{text}\"");
        }
        var mode = (a as AppCompatActivity)?.CurrentActionMode;
        var menu = Device.Menu(a);
        if (menu != null && menu.Size() > 0)
            sb.AppendLine((mode != null ? "-- action mode menu: " : "-- menu: ") + string.Join(", ", Enumerable.Range(0, menu.Size()).Select(menu.GetItem).Where(i => i.IsVisible).Select(i => $"{ResourceStore.NameOf(i.ItemId) ?? i.ItemId.ToString()} \"{i.TitleFormatted}\"" + (i.IsEnabled ? "" : " (disabled)"))));
        List<string> toasts;
        lock (Device.Toasts) { toasts = Device.Toasts.Skip(toastsSeen).ToList(); toastsSeen = Device.Toasts.Count; }
        foreach (var t in toasts) sb.AppendLine($"-- toast \"{t}\"");
        Console.Write(sb.ToString());
    }

    static string Texts(View v) => v is TextView t ? t.Text : v is ViewGroup g ? string.Join(" ", Enumerable.Range(0, g.ChildCount).Select(i => Texts(g.GetChildAt(i))).Where(s => s.Length > 0)) : "";

    static string ItemText(IAdapter adapter, int position)
    {
        if (position < 0 || position >= adapter.Count) return "";
        var v = adapter is ISpinnerAdapter s ? s.GetView(position, null, null) : adapter.GetView(position, null, null);
        return Texts(v);
    }


    static void Tree(View v, int depth, StringBuilder sb)
    {
        if (v == null || v.Visibility != ViewStates.Visible) return;
        var name = v.Id > 0 ? ResourceStore.NameOf(v.Id) : null;
        var line = Describe(v, name);
        if (line != null)
        {
            shown.Add(v);
            sb.Append(new string(' ', depth * 2)).Append($"[{shown.Count}] ").AppendLine(line);
            depth++;
        }
        if (v is Spinner) return;
        foreach (var c in Device.ShownChildren(v)) Tree(c, depth, sb);
    }

    /// <summary>One line for a view worth showing: widgets, and containers with an id; null for plain containers.</summary>
    static string Describe(View v, string name)
    {
        var parts = new List<string> { v.GetType().Name };
        if (name != null) parts.Add(name.StartsWith("android:") ? name : "#" + name);
        switch (v)
        {
            case EditText e:
                parts.Add($"\"{Esc(e.Text)}\"");
                if (e.Text.Length == 0 && e.Hint != null) parts.Add($"hint \"{Esc(e.Hint)}\"");
                if (!string.IsNullOrEmpty(e.Error)) parts.Add($"error \"{Esc(e.Error)}\"");
                if (e.HasFocus) parts.Add("focused");
                break;
            case CompoundButton c:
                parts.Add(c.Checked ? "[x]" : "[ ]");
                if (c.Text.Length > 0) parts.Add($"\"{Esc(c.Text)}\"");
                break;
            case CheckedTextView ct:
                parts.Add((ct.Checked ? "[x] " : "") + $"\"{Esc(ct.Text)}\"");
                break;
            case TextView t:
                if (t.Text.Length > 0 || name != null) parts.Add($"\"{Esc(t.Text)}\"");
                break;
            case ImageView i:
                if (i.ImageResource != 0) parts.Add("@" + ResourceStore.TypeOf(i.ImageResource) + "/" + ResourceStore.NameOf(i.ImageResource));
                break;
            case SeekBar sb:
                parts.Add($"{sb.Progress}/{sb.Max}");
                break;
            case ProgressBar p:
                parts.Add(p.Indeterminate ? "(busy)" : $"{p.Progress}/{p.Max}");
                break;
            case Spinner s:
                parts.Add($"{s.SelectedItemPosition} of {s.Count}: \"{(s.SelectedItemPosition >= 0 ? ItemText(s.Adapter, s.SelectedItemPosition) : "")}\"");
                break;
            case ViewPager vp:
                parts.Add($"page {vp.CurrentItem} of {vp.Adapter?.Count ?? 0}");
                break;
            case AdapterView av:
                parts.Add($"{av.Count} items");
                break;
            case TabHost th:
                parts.Add($"tab {th.CurrentTab}");
                break;
            case Android.Webkit.WebView w:
                parts.Add($"url \"{w.Url}\"");
                if (w.Url?.StartsWith(Android.Webkit.WebView.AssetPrefix) == true) parts.Add(w.Page != null ? $"(asset found, {w.Page.Length} chars)" : "(no such asset)");
                break;
            case DrawerLayout dl:
                parts.Add(dl.IsOpen ? "(drawer open)" : "(drawer closed)");
                break;
            default:
                if (name == null && v is ViewGroup && !v.HasClickHandler && !v.HasTouchHandler) return null;
                break;
        }
        if (v.HasTouchHandler || v.GetType().Assembly != typeof(View).Assembly) parts.Add($"{v.Width}x{v.Height}");
        foreach (var state in v.DrawableState.Where(s => s != 0)) parts.Add("state " + ResourceStore.NameOf(state));
        if (!v.Enabled) parts.Add("(disabled)");
        if (v.Selected) parts.Add("(selected)");
        return string.Join(" ", parts);
    }

    static string Esc(string s) => (s ?? "").Replace("\n", "\\n");

    // Finding and touching views -----------------------------------------------------------------

    public static View Find(string target)
    {
        var t = target.Trim('[', ']');
        if (int.TryParse(t, out var n))
        {
            if (n < 1 || n > shown.Count) throw new InvalidOperationException($"no view [{n}] in the last show");
            return shown[n - 1];
        }
        var all = Device.Shown().ToList();
        var id = ResourceStore.IdOf("id", t);
        return all.FirstOrDefault(v => id != 0 && v.Id == id)
            ?? all.FirstOrDefault(v => v is TextView tv && tv.Text == target)
            ?? throw new InvalidOperationException("no view " + target + " on the screen");
    }

    static void Tap(View v, bool longTap, string at)
    {
        if (!v.IsShown) throw new InvalidOperationException("the view is not shown");
        // A tap on a row of a list goes to the list, unless a view on the way handles it; a view
        // that takes no taps or touches passes it to the first parent that does.
        var taker = v;
        for (var cur = v; cur != null; cur = cur.Parent as View)
        {
            if (cur.Parent is AdapterView list && !(list is Spinner))
            {
                int pos = list.IndexOfChild(cur);
                if (longTap) list.PerformItemLongClick(cur, pos, list.GetItemIdAtPosition(pos));
                else list.PerformItemClick(cur, pos, list.GetItemIdAtPosition(pos));
                return;
            }
            if (cur.HasClickHandler || cur.HasTouchHandler || cur is CompoundButton || (longTap && cur.HasLongClickHandler) || cur.GetType().Assembly != typeof(View).Assembly) { taker = cur; break; }
        }
        var xy = at.Length > 0 ? at.Split(' ').Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray() : null;
        if (xy != null && taker != v)
        {
            int[] from = new int[2], to = new int[2];
            v.GetLocationOnScreen(from);
            taker.GetLocationOnScreen(to);
            xy[0] += from[0] - to[0];
            xy[1] += from[1] - to[1];
        }
        if (longTap)
        {
            if (xy != null) taker.DispatchTouch(new MotionEvent(MotionEventActions.Down, xy[0], xy[1]));
            if (!taker.PerformLongClick()) Console.WriteLine("(nothing handles a long tap there)");
        }
        else if (xy != null) Device.Tap(taker, xy[0], xy[1]);
        else taker.PerformClick();
    }

    static void Key(string name, string target)
    {
        var code = name.ToLowerInvariant() switch
        {
            "del" => Keycode.Del, "enter" => Keycode.Enter, "menu" => Keycode.Menu, "back" => Keycode.Back,
            _ => throw new InvalidOperationException("unknown key " + name)
        };
        if (target.Length > 0)
        {
            var v = Find(target);
            if (v.DispatchKey(new KeyEvent(KeyEventActions.Down, code)) | v.DispatchKey(new KeyEvent(KeyEventActions.Up, code))) return;
            // When nothing takes the key, Del cuts the last character of any TextView, even one
            // that takes no input and wherever its cursor is; on Android, Del goes through an
            // editable field's key listener, which removes the character before the cursor.
            if (code == Keycode.Del && v is TextView t && t.Text.Length > 0) t.Text = t.Text.Substring(0, t.Text.Length - 1);
            return;
        }
        if (code == Keycode.Back) { Device.Back(); return; }
        Device.Current?.OnKeyUp(code, new KeyEvent(KeyEventActions.Up, code));
    }

    static void Pick(View v, int n)
    {
        switch (v)
        {
            case Spinner s:
                if (n < 0 || n >= s.Count) throw new InvalidOperationException($"the spinner has {s.Count} items");
                s.SetSelection(n);
                break;
            case ExpandableListView e:
                e.PerformItemClick(e.GetChildAt(n), n, n);
                break;
            case AdapterView list:
                if (n < 0 || n >= list.ChildCount) throw new InvalidOperationException($"the list has {list.ChildCount} items");
                list.PerformItemClick(list.GetChildAt(n), n, list.GetItemIdAtPosition(n));
                break;
            case ViewPager pager: pager.SetCurrentItem(n, true); break;
            case TabHost tabs: tabs.CurrentTab = n; break;
            case SeekBar bar: bar.Slide(n); break;
            default: throw new InvalidOperationException(v.GetType().Name + " has no items to pick");
        }
    }

    static void Menu(string which)
    {
        var a = Device.Current ?? throw new InvalidOperationException("no activity");
        if (which == "home")
        {
            Device.ChooseMenuItem(a, new Android.Views.MenuItem(a, Android.Resource.Id.Home, "home"));
            return;
        }
        var menu = Device.Menu(a) ?? throw new InvalidOperationException("the screen has no menu");
        var id = ResourceStore.IdOf("id", which);
        var item = Enumerable.Range(0, menu.Size()).Select(menu.GetItem)
            .FirstOrDefault(i => i.IsVisible && (id != 0 && i.ItemId == id || i.TitleFormatted == which))
            ?? throw new InvalidOperationException("no menu item " + which);
        if (!item.IsEnabled) throw new InvalidOperationException("the item is disabled");
        Device.ChooseMenuItem(a, item);
    }

    static void Button(string which)
    {
        var d = Device.ShownDialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
        if (!(d is AlertDialog ad)) throw new InvalidOperationException("the dialog has its own buttons: tap them");
        ad.Press(Enum.Parse<DialogButtonType>(which, true));
    }
}
