namespace SharedUtils
{
    /// <summary>
    /// Imported with "using static" by the app's screens; they call nothing on it by name.
    /// </summary>
    public static class Shared
    {
    }
}

// The app's adapters import the namespace as "sharedUtils".
namespace sharedUtils
{
}
