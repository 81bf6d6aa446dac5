/*
 * An immutable caret made of a selection range plus a position, compared by value on both fields.
 */
using System;
using FrozenLib;

namespace O2Lib
{
    public struct Caret : IEquatable<Caret>
    {
        public readonly IntRange Selection;
        public readonly int Position;

        public static Caret Create(IntRange selection, int position)
        {
            // Create clamps the position into the selection. For example, with Index 3 and End 7,
            // a position of 10 becomes 7 and 1 becomes 3. The constructors store the position
            // unchecked.
            position = Math.Max(selection.Index, position);
            position = Math.Min(selection.End, position);
            return new Caret(selection, position);
        }

        public Caret(IntRange selection, int position)
        {
            this.Selection = selection;
            this.Position = position;
        }

        public Caret(IntRange selection, bool positionIsEnd)
        {
            this.Selection = selection;
            if (positionIsEnd)
            {
                this.Position = selection.End;
            }
            else
            {
                this.Position = selection.Index;
            }
        }

        /// <summary>
        /// A collapsed caret: the selection is built from position with a second argument of 0, and
        /// the caret sits on position.
        /// </summary>
        public Caret(int position)
            : this(new IntRange(position, 0), position)
        {
        }

        public static bool operator ==(Caret l, Caret r)
        {
            return l.Equals(r);
        }

        public static bool operator !=(Caret l, Caret r)
        {
            return !(l == r);
        }

        public bool Equals(Caret value)
        {
            return
                this.Selection == value.Selection &&
                this.Position == value.Position;
        }

        public override bool Equals(object obj)
        {
            return obj is Caret && this.Equals((Caret)obj);
        }

        public override int GetHashCode()
        {
            // Equal carets have equal fields, so XOR of the two hashes keeps GetHashCode
            // consistent with Equals.
            return this.Selection.GetHashCode() ^ this.Position.GetHashCode();
        }

        public override string ToString()
        {
            return ValueExt.MemberToString(this);
        }
    }
}
