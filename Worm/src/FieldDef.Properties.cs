/*
 * Builds a FieldDef from a member and its DbFieldAttribute and exposes column metadata derived
 * from them. Most properties read through to the attribute on every call, so names, sizes and
 * texts follow the attribute's current values. Size and scale fall back to DbTypeProp defaults
 * when the attribute holds a negative value. Setting one of the three SQL texts writes it into the
 * attribute and clears the matching cached query on the adapter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Worm.Provider;

namespace Worm
{
    public sealed partial class FieldDef
    {
        internal FieldDef(
            TableAdapter adapter,
            DbFieldAttribute fieldAttr,
            System.Reflection.MemberInfo memberInfo)
        {
            Adapter = adapter;
            DbFieldAttribute = fieldAttr;
            MemberInfo = memberInfo;

            // Type is set first because IsEnum and the default-value logic depend on it.
            Type = TypeHelper.GetMemberType(memberInfo);
            IsEnum = Type.IsEnum;
            IsProperty = MemberInfo.MemberType == MemberTypes.Property;
            // A field is always readable; a property counts as readable when it has any getter,
            // since GetGetMethod(true) also returns non-public accessors.
            IsGetable = !IsProperty || ((PropertyInfo)MemberInfo).GetGetMethod(true) != null;
            // A field is writable unless it is readonly; a property is writable when it has any
            // setter, public or not.
            IsSetable =  IsProperty ? ((PropertyInfo)MemberInfo).GetSetMethod(true) != null : !((FieldInfo)MemberInfo).IsInitOnly;

            // Flags reads DbFieldAttribute, so these lines must come after it is assigned.
            IsIdentity = (Flags & FieldFlags.Identity) == FieldFlags.Identity;
            IsUnique = (Flags & FieldFlags.Unique) == FieldFlags.Unique;
            IsIndexed = (Flags & FieldFlags.Indexed) == FieldFlags.Indexed;
            IsNullable = (Flags & FieldFlags.Nullable) == FieldFlags.Nullable;
            // Inverted test: the member is clearable unless DontClean is set, so None gives true.
            IsClearable = (Flags & FieldFlags.DontClean) != FieldFlags.DontClean;
            IsRequired = (Flags & FieldFlags.Required) == FieldFlags.Required;
        }

        public ValueConverter Converter
        {
            get { return DbTypeProp.Converter; }
        }

        public object DefaultValue { get; private set; }

        /// <summary>
        /// Default value of field passed through the field's converter
        /// </summary>
        public object ConvertedDefaultValue
        {
            // Uses ConvertFrom, the same direction GetConvertValue applies to values read from an
            // object.
            get { return Converter == null ? DefaultValue : Converter.ConvertFrom(DefaultValue); }
        }

        public string FullDbName
        {
            // Table-qualified; for example, table Users and column Name give Users.Name.
            get { return Adapter.TableName + "." + DbName; }
        }

        public string DbName
        {
            get { return DbFieldAttribute.Name; }
        }

        public string ClrName
        {
            get { return MemberInfo.Name; }
        }

        public string Description
        {
            get
            {
                // Looked up on every read; nothing is cached.
                var attr =
                    Attribute.GetCustomAttribute(
                        MemberInfo, typeof(DescriptionAttribute))
                    as DescriptionAttribute;
                if (attr != null)
                    return attr.Description;
                return ClrName;
            }
        }

        public string DisplayName
        {
            get
            {
                var attr =
                    Attribute.GetCustomAttribute(
                        MemberInfo, typeof(DisplayAttribute))
                    as DisplayAttribute;
                // Returns GetName's result even when it is null, for example for a Display
                // attribute that sets only Description.
                if (attr != null)
                    return attr.GetName();
                return ClrName;
            }
        }

        /// <summary>
        /// Gets the size of the field value.
        /// </summary>
        public int Size
        {
            get
            {
                // For example, attribute size -1 with a DefaultSize of 50 gives 50; while
                // DbTypeProp is still null it returns -1.
                if (DbFieldAttribute.Size < 0 && DbTypeProp != null)
                    return DbTypeProp.DefaultSize;
                return DbFieldAttribute.Size;
            }
        }

        /// <summary>
        /// Gets the number of digits to the right of the decimal
        /// point in a number field.
        /// </summary>
        public int Scale
        {
            get
            {
                if (DbFieldAttribute.Scale < 0 && DbTypeProp != null)
                    return DbTypeProp.DefaultScale;
                return DbFieldAttribute.Scale;
            }
        }

        /// <summary>
        /// Gets field flags
        /// </summary>
        public FieldFlags Flags
        {
            get { return DbFieldAttribute.Flags; }
        }

        public bool IsCreatable
        {
            // True only while SelectText is null or empty.
            get { return String.IsNullOrEmpty(SelectText); }
        }

        public bool IsInsertable
        {
            get { return String.IsNullOrEmpty(InsertText); }
        }

        public bool IsUpdatable
        {
            get { return String.IsNullOrEmpty(UpdateText); }
        }

        

        public string InsertText
        {
            get { return DbFieldAttribute.InsertText; }
            set
            {
                DbFieldAttribute.InsertText = value;
                // Clearing InsertQuery drops the query the adapter built from the old text.
                Adapter.InsertQuery = null;
            }
        }

        public string UpdateText
        {
            get { return DbFieldAttribute.UpdateText; }
            set
            {
                DbFieldAttribute.UpdateText = value;
                Adapter.UpdateQuery = null;
            }
        }

        public string SelectText
        {
            get { return DbFieldAttribute.SelectText; }
            set
            {
                DbFieldAttribute.SelectText = value;
                Adapter.SelectQuery = null;
            }
        }
    }
}
