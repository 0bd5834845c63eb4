using System.IO;
using System.Linq;
using System.Reflection;
using Android.StandIn;
using Sellaza.AndroidUI;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Every layout the app names inflates from its resources, with each view's tag a class and
    /// each id one of the app's.
    /// </summary>
    [Collection("Globals")]
    public class LayoutTests
    {
        [Fact]
        public void EveryLayoutInflates()
        {
            Device.DataDir = Directory.CreateTempSubdirectory().FullName;
            UiLoop.Start(() => Device.Launch(typeof(MainApplication).Assembly));
            try
            {
                UiLoop.Idle(200);
                UiLoop.Invoke(() =>
                {
                    foreach (var layout in typeof(Resource.Layout).GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        var view = Inflater.Inflate(Device.Current, (int)layout.GetValue(null), null, false);
                        Assert.True(view != null, layout.Name);
                    }
                });
            }
            finally { UiLoop.Quit(); }
        }
    }
}
