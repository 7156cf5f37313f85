/*
 * Contract for a generator that is configured through Settings, checked with AreSettingsValid,
 * executed, and then reports its errors.
 */
namespace Essential.Core
{
    public interface IGenerator
    {
        GenerationSettings Settings { get; set; }

        bool AreSettingsValid { get; }

        void Execute();

        void ReportErrors();
    }
}
