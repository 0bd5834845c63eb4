namespace Common
{
    /// <summary>
    /// Override that takes effect at once and carries no times.
    /// </summary>
    public interface INowOverride : IOverride
    {
    }
}
