/*
 * Adapts .NET delegates into F# function objects, so C# code can supply execute and can-execute
 * functions where FSharpFunc values are expected. Two predicates ignore their argument and return
 * true. The adapters call a stored delegate, passing the argument on or dropping it.
 */
using Microsoft.FSharp.Core;
using System;

namespace Renranex.Startup
{
  internal static class CommandHelpers
  {
    internal class DefaultTruePredicate : FSharpFunc<object, bool>
    {
      public override bool Invoke(object arg)
      {
        return true;
      }
    }

    internal class ActionAdapter : FSharpFunc<object, Unit>
    {
      private readonly Action action;

      internal ActionAdapter(Action action)
      {
        this.action = action;
      }

      public override Unit Invoke(object arg)
      {
        // The object argument is dropped, because the wrapped Action takes none.
        this.action();
        // Returning null stands for F#'s unit value, which is how compiled F# represents unit.
        return null;
      }
    }

    internal class CanExecuteAlwaysPredicate : FSharpFunc<object, bool>
    {
      public override bool Invoke(object arg)
      {
        return true;
      }
    }

    internal class GenericActionAdapter : FSharpFunc<object, Unit>
    {
      private readonly Action<object> action;

      internal GenericActionAdapter(Action<object> action)
      {
        this.action = action;
      }

      public override Unit Invoke(object arg)
      {
        this.action(arg);
        return null;
      }
    }

    internal class CanExecuteAdapter : FSharpFunc<object, bool>
    {
      private readonly Func<object, bool> canExecute;

      internal CanExecuteAdapter(Func<object, bool> canExecute)
      {
        this.canExecute = canExecute;
      }

      public override bool Invoke(object arg)
      {
        // The delegate's answer is returned as it is, and any exception it throws reaches the
        // caller.
        return this.canExecute(arg);
      }
    }

    internal class ObjectActionAdapter : FSharpFunc<object, Unit>
    {
      private readonly Action<object> action;

      internal ObjectActionAdapter(Action<object> action)
      {
        this.action = action;
      }

      public override Unit Invoke(object arg)
      {
        this.action(arg);
        return null;
      }
    }
  }
}
