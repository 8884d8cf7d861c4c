/*
 * Declares an empty NotifyBase view model with no state or members of its own.
 */
using Renranex.Lib;

namespace Renranex.Downloads
{
    internal class CompletedViewModel : NotifyBase
    {
        public CompletedViewModel()
        {
        }
    }
}
