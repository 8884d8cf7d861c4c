using System;
using System.Linq;

namespace Renranex.Lib
{
    /// <summary>
    /// Kept in the program: inside the library a type named Exception would hide System.Exception.
    /// </summary>
    public static class Exception
    {
        /// <summary>
        /// Every inner exception of the flattened aggregate, one after another.
        /// </summary>
        public static string printAggregateException(AggregateException ex)
        {
            return string.Join(Environment.NewLine, ex.Flatten().InnerExceptions.Select(e => e.ToString()));
        }
    }
}
