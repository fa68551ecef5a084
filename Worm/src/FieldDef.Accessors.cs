/*
 * Reads and writes the mapped member on an object, with or without the db type's converter. The
 * IDbObject overloads use plain reflection, while the generic ones use a MemberAccessor cached on
 * first use. A member that is not readable reads as null, and writes to one that is not writable
 * are ignored. The generic setter replaces null with a default when the member is not nullable.
 */
using System;
using System.Reflection;
using System.Data;

namespace Worm
{
    public sealed partial class FieldDef
    {
        /// <summary>
        /// Gets value of field of DbObject
        /// </summary>
        /// <param name="dbObject">DbObject</param>
        /// <returns>Value of field</returns>
        public object GetValue(IDbObject dbObject)
        {
            if (!IsGetable)
                return null;
            return GetPropertyIOrFieldValue(dbObject);
        }

        /// <summary>
        /// Chosen for arguments typed as a concrete class; an argument typed as IDbObject resolves
        /// to the reflection overload above.
        /// </summary>
        public object GetValue<T>(T dbObject)
        {
            if (!IsGetable)
                return null;
            return GetPropertyIOrFieldValue(dbObject);
        }

        public object GetConvertValue<T>(T dbObject)
        {
            if (!IsGetable)
                return null;
            var val = GetPropertyIOrFieldValue(dbObject);
            if (Converter == null)
                return val;
            // Reading goes through ConvertFrom, while writing goes through ConvertTo in
            // GetConvertedValue.
            return Converter.ConvertFrom(val);
        }

        public void SetValue(IDbObject dbObject, object value)
        {
            if (!IsSetable)
                return;
            SetPropertyOrFieldValue(dbObject, value);
        }

        public void SetValue<T>(T dbObject, object value)
        {
            if (!IsSetable)
                return;
            SetPropertyOrFieldValue(dbObject, value);
        }

        private object GetConvertedValue(object value)
        {
            if (Converter == null)
                return value;
            return Converter.ConvertTo(value);
        }

        public void SetConvertValue<T>(T dbObject, object value)
        {
            if (!IsSetable)
                return;
            value = GetConvertedValue(value);
            SetPropertyOrFieldValue(dbObject, value);
        }

        private object GetPropertyIOrFieldValue(IDbObject dbObject)
        {
            return IsProperty ?
                ((PropertyInfo)MemberInfo).GetValue(dbObject, null) :
                ((FieldInfo)MemberInfo).GetValue(dbObject);
        }

        private object GetPropertyIOrFieldValue<TObj>(TObj dbObject)
        {
            return MemberAccessor<TObj>().GetValue(dbObject);
        }

        private void SetPropertyOrFieldValue(IDbObject dbObject, object value)
        {
            if (IsProperty)
                ((PropertyInfo)MemberInfo).SetValue(dbObject, value, null);
            else
                ((FieldInfo)MemberInfo).SetValue(dbObject, value);
        }

        private void SetPropertyOrFieldValue<TObj>(TObj dbObject, object value)
        {
            // For example, writing null into a non-nullable int member writes DefaultValue, or 0
            // when DefaultValue is null; the IDbObject path writes null as given.
            if (value == null && !IsNullable)
            {
                value = DefaultValue ?? 
                    (Type.IsValueType ? Activator.CreateInstance(Type) : null);
            }
            MemberAccessor<TObj>().SetValue(dbObject, value);
        }

        private MemberAccessor<TObj> MemberAccessor<TObj>()
        {
            // Built once from MemberInfo on the first generic access and reused afterwards; the
            // cast requires every call to use the same TObj.
            return (MemberAccessor<TObj>)(
                properyExpression ?? 
                (properyExpression = new MemberAccessor<TObj>(MemberInfo)));
        }

        /// <summary>
        /// Clears value of field
        /// </summary>
        public void ClearValue<T>(T dbObject)
        {
            // Goes through SetValue, so a member that is not writable stays unchanged.
            SetValue(dbObject, DefaultValue);
        }

        public void Truncate<T>(T dbObject) where T : IDbObject
        {
            object val = GetValue(dbObject);
            // Only string members are shortened: a value longer than Size goes through
            // Truncate(Size), while a null value or one within Size is left alone.
            if(Type == typeof(string))
                if(((string)val)?.Length > Size)
                    SetValue(dbObject, ((string) val).Truncate(Size));
        }
    }
}
