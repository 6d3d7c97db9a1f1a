using System;

namespace VELNENEX.Core
{
    /// <summary>
    /// Option value that separates "assigned" from "defaulted". Value returns the default until
    /// assigned, even when the assigned value equals it.
    /// </summary>
    public class OptionsItem<T>
    {
        private T _value;
        private readonly Func<T> _getDefaultValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsItem{T}"/> class preset with a default value.
        /// </summary>
        /// <param name="defaultValue">The default value.</param>
        public OptionsItem(T defaultValue = default(T))
        {
            // The default is captured once here; the Func overload lets it be computed on each
            // read.
            _getDefaultValue = () => defaultValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsItem{T}"/> class preset with a default value.
        /// </summary>
        /// <param name="getDefaultValue">The default value getter delegate.</param>
        public OptionsItem(Func<T> getDefaultValue)
        {
            if (getDefaultValue == null)
            {
                throw new ArgumentNullException(nameof(getDefaultValue));
            }
            _getDefaultValue = getDefaultValue;
        }

        public bool IsSet { get; private set; }

        public T Value
        {
            get
            {
                return IsSet ? _value : DefaultValue;
            }
            set
            {
                _value = value;
                IsSet = true;
            }
        }

        /// <summary>
        /// A getter delegate is called on each read, so the default can change between reads.
        /// </summary>
        public T DefaultValue => _getDefaultValue();

        /// <summary>
        /// Returns to the unassigned state, so Value falls back to the default again.
        /// </summary>
        public void Reset()
        {
            IsSet = false;
            _value = default(T);
        }

        /// <summary>
        /// Assigns a new value, if it is (wasn't) set before or if <paramref name="overwrite"/> is scpecified.
        /// </summary>
        public void Set(T newValue, bool overwrite = true)
        {
            if (!IsSet || overwrite)
            {
                Value = newValue;
            }
        }

        /// <summary>
        /// Assigns a new value, if it is (wasn't) set before or if <paramref name="overwrite"/> is scpecified.
        /// </summary>
        /// <param name="source">The new value.</param>
        /// <param name="overwrite">If set to <c>true</c> overwrite current value, if ist has already been set.</param>
        /// <remarks>Only if the given new value has been assigned an actual vale, will it be used.</remarks>
        public void Set(OptionsItem<T> source, bool overwrite = true)
        {
            // An unassigned source never overwrites, even when overwrite is true.
            if (source.IsSet)
            {
                Set(source.Value, overwrite);
            }
        }

        public override string ToString()
        {
            var set = IsSet ? "[Assigned:] " : "[Default:] ";
            return set + Value;
        }
    }
}
