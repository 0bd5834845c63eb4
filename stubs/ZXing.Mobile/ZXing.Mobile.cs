// Stand-in for ZXing.Mobile, the camera barcode scanner: Scan waits for the code text the host
// runner is given (its "scan" command), or for the scan to be cancelled.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZXing
{
    public enum BarcodeFormat { AZTEC = 1, CODE_128 = 16, DATA_MATRIX = 32, EAN_13 = 128, QR_CODE = 2048 }

    public class Result
    {
        public Result(string text, BarcodeFormat format) { Text = text; BarcodeFormat = format; }
        public string Text { get; }
        public BarcodeFormat BarcodeFormat { get; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? TryHarder { get; set; }
    }

    public class MobileBarcodeScanner
    {
        static readonly object gate = new object();
        static TaskCompletionSource<Result> waiting;
        static string given;
        static bool hasGiven;

        /// <summary>Whether a scan is waiting for a code.</summary>

        /// <summary>The host hands the camera a code (null cancels the scan); it waits for the next Scan if none is open.</summary>
        public static void Deliver(string text)
        {
            TaskCompletionSource<Result> t;
            lock (gate)
            {
                t = waiting;
                waiting = null;
                if (t == null) { given = text; hasGiven = true; return; }
            }
            t.SetResult(text == null ? null : new Result(text, BarcodeFormat.QR_CODE));
        }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            lock (gate)
            {
                if (hasGiven)
                {
                    hasGiven = false;
                    return Task.FromResult(given == null ? null : new Result(given, BarcodeFormat.QR_CODE));
                }
                waiting = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
                return waiting.Task;
            }
        }

        public Task<Result> Scan() => Scan(new MobileBarcodeScanningOptions());
    }
}
