/*
 * A span of Int64 positions, from From to To.
 */
using System;

namespace Renranex.Lib;
public interface IRange
{
    Int64 From { get; }
    Int64 To { get;}
}
