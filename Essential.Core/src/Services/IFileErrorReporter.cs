/*
 * Holds a read-write current file name string for use in error reporting.
 */
namespace Essential.Core.Services
{
    public interface IFileErrorReporter
    {
        string CurrentFileName { get; set; }
    }
}
