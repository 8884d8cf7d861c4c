/*
 * Models an outcome that is either Success carrying a value of type T or Fail carrying a message
 * string. The base constructor is internal, so the two nested cases are the only subclasses
 * declared here, and callers build them through NewSuccess and NewFail and test them with
 * IsSuccess, IsFail or Tag. Equality, hashing and ordering first compare the case through Tag and
 * then the carried item, using F# generic comparison for T and ordinal string rules for messages.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    /// <summary>Signifies a success or failure</summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class Pass<T> : IEquatable<Pass<T>>, IStructuralEquatable, IComparable<Pass<T>>, IComparable, IStructuralComparable
    {
        [DebuggerNonUserCode]
        internal Pass()
        {
        }

        /// <summary>Creates a new instance of the Success case.</summary>
        public static Pass<T> NewSuccess(T item)
        {
            return new Success(item);
        }

        /// <summary>Tests if this is an instance of the Success case.</summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSuccess
        {
            [DebuggerNonUserCode]
            get { return this is Success; }
        }

        /// <summary>Creates a new instance of the Fail case.</summary>
        public static Pass<T> NewFail(string item)
        {
            return new Fail(item);
        }

        /// <summary>Tests if this is an instance of the Fail case.</summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsFail
        {
            [DebuggerNonUserCode]
            get { return this is Fail; }
        }

        /// <summary>
        /// Success is 0 and Fail is 1; comparison relies on these numbers, so successes sort before
        /// failures.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get { return this is Fail ? 1 : 0; }
        }

        /// <summary>
        /// Renders the whole value with F# structured formatting for the debugger display
        /// attributes.
        /// </summary>
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<Pass<T>, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public int CompareTo(Pass<T> obj)
        {
            return CompareTo(obj, LanguagePrimitives.GenericComparer);
        }

        /// <summary>
        /// Casts directly, so an argument of another type throws InvalidCastException; a null
        /// argument reaches the null check below and yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((Pass<T>)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            Pass<T> that = (Pass<T>)obj;
            // Any instance sorts after null.
            if (that == null)
                return 1;

            int thisTag = Tag;
            int thatTag = that.Tag;
            // Example: Success against Fail gives 0 - 1 = -1, so successes sort first.
            if (thisTag != thatTag)
                return thisTag - thatTag;

            Success thisSuccess = this as Success;
            if (thisSuccess != null)
            {
                Success thatSuccess = (Success)that;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<T>(comp, thisSuccess.item, thatSuccess.item);
            }

            Fail thisFail = (Fail)this;
            Fail thatFail = (Fail)that;
            // Ordinal comparison ignores culture, and string.CompareOrdinal treats a null message
            // as smaller than any non-null one.
            return string.CompareOrdinal(thisFail.item, thatFail.item);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            Success success = this as Success;
            if (success != null)
            {
                // Hashes the item through comp, so the hash follows the same comparer as the
                // structural Equals overload.
                return -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<T>(comp, success.item);
            }

            Fail fail = (Fail)this;
            // A null message hashes as 0.
            int itemHash = fail.item != null ? fail.item.GetHashCode() : 0;
            // The added term is (1 << 6) + (1 >> 2) = 64 + 0 = 64, so a Fail hash is the constant
            // plus the message hash plus 64.
            return -1640531527 + (itemHash + ((1 << 6) + (1 >> 2)));
        }

        public sealed override int GetHashCode()
        {
            // Sealed so every subclass hashes through the F# generic equality comparer.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            Pass<T> that = obj as Pass<T>;
            if (that == null)
                return false;
            if (Tag != that.Tag)
                return false;

            Success thisSuccess = this as Success;
            if (thisSuccess != null)
            {
                Success thatSuccess = (Success)that;
                // Equality delegates to comp for the item, so its meaning depends on the comparer
                // passed.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<T>(comp, thisSuccess.item, thatSuccess.item);
            }

            Fail thisFail = (Fail)this;
            Fail thatFail = (Fail)that;
            // string.Equals is ordinal and treats two null messages as equal.
            return string.Equals(thisFail.item, thatFail.item);
        }

        public bool Equals(Pass<T> obj)
        {
            if (obj == null)
                return false;
            if (Tag != obj.Tag)
                return false;

            Success thisSuccess = this as Success;
            if (thisSuccess != null)
            {
                Success thatSuccess = (Success)obj;
                // ER equality treats a floating-point NaN item as equal to itself, in contrast
                // with the comparer-based overload above, whose result depends on comp.
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<T>(thisSuccess.item, thatSuccess.item);
            }

            Fail thisFail = (Fail)this;
            Fail thatFail = (Fail)obj;
            return string.Equals(thisFail.item, thatFail.item);
        }

        public sealed override bool Equals(object obj)
        {
            // Sealed: any object that is not a Pass<T>, null included, is unequal, and others go
            // through the typed Equals.
            Pass<T> that = obj as Pass<T>;
            if (that != null)
                return Equals(that);
            return false;
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(Pass<>.SuccessDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Success : Pass<T>
        {
            /// <summary>
            /// readonly: a case's payload is fixed at construction, which keeps its hash stable.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly T item;

            [DebuggerNonUserCode]
            internal Success(T item)
            {
                this.item = item;
            }

            /// <summary>Gets the data contained in an instance of the Success case.</summary>
            [DebuggerNonUserCode]
            public T Item
            {
                [DebuggerNonUserCode]
                get { return item; }
            }
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(Pass<>.FailDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Fail : Pass<T>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item;

            [DebuggerNonUserCode]
            internal Fail(string item)
            {
                this.item = item;
            }

            /// <summary>Gets the data contained in an instance of the Fail case.</summary>
            [DebuggerNonUserCode]
            public string Item
            {
                [DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// Shows only the item to the debugger in place of the raw Success fields.
        /// </summary>
        internal class SuccessDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Success _obj;

            [DebuggerNonUserCode]
            public SuccessDebugView(Success obj)
            {
                _obj = obj;
            }

            [DebuggerNonUserCode]
            public T Item
            {
                [DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }

        /// <summary>
        /// Same for Fail, exposing the message.
        /// </summary>
        internal class FailDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Fail _obj;

            [DebuggerNonUserCode]
            public FailDebugView(Fail obj)
            {
                _obj = obj;
            }

            [DebuggerNonUserCode]
            public string Item
            {
                [DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }
    }
}
