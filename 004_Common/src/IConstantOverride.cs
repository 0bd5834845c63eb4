namespace Common
{
    /// <summary>
    /// Override that stays in effect until another replaces it; it carries no times.
    /// </summary>
    public interface IConstantOverride : IOverride
    {
    }
}
