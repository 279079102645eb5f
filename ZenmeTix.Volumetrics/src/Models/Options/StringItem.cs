/*
 * A mutable string wrapper that notifies on change and compares by its Value, so two items with
 * equal text are equal under both Equals and ==.
 */
using System;
using System.ComponentModel;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Models.Options
{
    public class StringItem : INotifyPropertyChanged
    {
        private string _Value;

        public StringItem(string value)
        {
            Value = value;
        }

        public string Value
        {
            get { return _Value; }
            set { this.MutateAndNotify(ref _Value, value, RaisePropertyChanged, nameof(Value)); }
        }

        public override string ToString()
        {
            return Value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged
        {
            get
            {
                // A fresh delegate is built on each get, and it reads PropertyChanged only when
                // invoked, so handlers added later are still called.
                return args => PropertyChanged?.Invoke(this, args);
            }
        }

        public bool Equals(StringItem other)
        {
            if ((object)other == null)
            {
                return false;
            }
            // String == is ordinal and case-sensitive, and two null Values compare equal.
            return other.Value == Value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StringItem);
        }

        public static bool operator ==(StringItem lhs, StringItem rhs)
        {
            // The casts to object avoid recursing into this operator; when either side is null,
            // static object.Equals returns true only if both sides are null.
            if ((object)lhs == null || (object)rhs == null)
            {
                return Equals(lhs, rhs);
            }
            return lhs.Equals(rhs);
        }

        public static bool operator !=(StringItem lhs, StringItem rhs)
        {
            return !(lhs == rhs);
        }
    }
}
