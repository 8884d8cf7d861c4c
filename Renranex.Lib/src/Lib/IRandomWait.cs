/*
 * Minimum and maximum milliseconds bounding a random wait.
 */
namespace Renranex.Lib;

public interface IRandomWait
{
    int MinMsec { get; }
    int MaxMsec { get; }
}
