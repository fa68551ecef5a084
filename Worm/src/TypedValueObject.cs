/*
 * Holds one attribute value as invariant-culture text in ValueText, together with the Type used to
 * convert it. Reading converts the text to Type, and writing turns a value into text. When Type is
 * a DbObject type, only the referenced object's Id is stored, and reading passes that Id with Type
 * to GetOrCreate. Set Type before Value, because both directions check it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

// ReSharper disable StaticMemberInGenericType

namespace Worm
{
    /// <summary>
    ///     Base for the generic property value object (EAV).
    /// </summary>
    public abstract class TypedValueObject<T> : DbObject<T> where T : TypedValueObject<T>, new()
    {
        public abstract string ValueText { get; set; }

        public abstract Type Type { get; set; }

        /// <summary>
        /// Checked again on every access, so changing Type changes how the existing text is
        /// interpreted.
        /// </summary>
        private bool IsDbObject => typeof(DbObject).IsAssignableFrom(Type);

        /// <summary>
        ///     Value casted to the property type
        /// </summary>
        public object Value
        {
            get => GetValue();
            set => SetValue(value);
        }

        /// <summary>
        ///     Change type from ValueText to Type
        /// </summary>
        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public virtual object GetValue()
        {
            if (ValueText == null)
                return null;
            if (IsDbObject)
            {
                // Reference values are stored as the referenced object's Id, so the text is
                // converted to int first.
                var id = TypeHelper.ChangeTypeOrDefault<int>(ValueText);
                return GetOrCreate(Type, id);
            }

            return TypeHelper.ChangeTypeOrDefault(ValueText, Type, CultureInfo.InvariantCulture);
        }

        public TValue GetValue<TValue>()
        {
            var val = Value;
            // Gives default(TValue) both when the value is null and when it has a different type;
            // an enum is read from its number (a feature of type int holding an enum).
            if (val is TValue value)
                return value;
            if (val != null && typeof(TValue).IsEnum && val.GetType() == Enum.GetUnderlyingType(typeof(TValue)))
                return (TValue)Enum.ToObject(typeof(TValue), val);
            return default(TValue);
        }

        /// <summary>
        ///     Set object value
        /// </summary>
        public virtual T SetValue(object value)
        {
            ValueText = GetValueText(value);
            // Returns the derived instance so that calls can be chained.
            return (T) this;
        }

        /// <summary>
        ///     Get value in string format to save to DB.
        /// </summary>
        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        protected virtual string GetValueText(object value)
        {
            if (value == null)
                return null;
            if (IsDbObject)
                return ((DbObject) value).Id.ToString();
            var val = TypeHelper.ChangeTypeOrDefault(value, Type, CultureInfo.InvariantCulture);
            // The invariant culture keeps the text stable across machines, so 1.5 is stored as
            // "1.5" and never as "1,5".
            return val == null ? null : string.Format(CultureInfo.InvariantCulture, "{0}", val);
        }
    }
}
