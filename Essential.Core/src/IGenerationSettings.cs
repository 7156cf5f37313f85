namespace Essential.Core
{
    /// <summary>
    /// Marks the options of a generation.
    /// </summary>
    public interface IGenerationSettings
    {
    }
}
