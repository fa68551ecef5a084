/*
 * Shared groundwork for importers: table adapter lookup, equality predicates and fetching the
 * first matching object, with Save as the abstract entry point of an import. BindingProperty ties
 * an import column header to a plain property or to a feature of the object. It converts and sets
 * values and reports failures as Result errors instead of throwing.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Worm.Features;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Wspólna podstawa importu obiektów (XML, schowek): typ obiektu, wyszukiwanie istniejących obiektów i zapis
    /// </summary>
    public abstract class DbXmlSerializer
    {
        /// <summary>
        /// Type of the object being read; derived readers set it for each element before looking up
        /// or creating objects.
        /// </summary>
        protected Type _objectType;

        protected static TableAdapter GetTableAdapter(Type objectType)
        {
            return Factory.GetTableAdapter(objectType);
        }

        /// <summary>
        /// Predykat o => o.property == value dla typu obiektu
        /// </summary>
        protected static LambdaExpression CreateLambdaExpression(Type objectType, string propertyName, object value)
        {
            // Builds o => o.Prop == value, with value converted and the constant typed as the
            // member. For example, "5" for an int Id gives o => o.Id == 5, so Expression.Equal
            // sees matching operand types.
            var parameter = Expression.Parameter(objectType, "o");
            var member = Expression.PropertyOrField(parameter, propertyName);
            var constant = Expression.Constant(TypeHelper.ChangeTypeOrDefault(value, member.Type), member.Type);
            return Expression.Lambda(Expression.Equal(member, constant), parameter);
        }

        /// <summary>
        /// Pierwszy obiekt spełniający predykat albo null
        /// </summary>
        protected static IDbObject GetObject(Type objectType, Expression predicate)
        {
            // Returns the first object the predicate selects, or null when none matches.
            var selector = ((ISelectorFactory) Factory.GetTableAdapter(objectType)).CreateSelector();
            selector.Where(predicate);
            return selector.Get();
        }

        public abstract Result Save();
    }

    /// <summary>
    /// Kolumna importu powiązana z właściwością albo cechą (Features[skrót]) obiektu
    /// </summary>
    public class BindingProperty
    {
        private readonly PropertyInfo _propertyInfo;
        private readonly string _featureShortcut;

        public BindingProperty(string header, PropertyInfo propertyInfo)
        {
            Header = header;
            _propertyInfo = propertyInfo;
            // Only the text before the first colon decides the binding, so "A:B" binds on "A". A
            // feature binding stores its shortcut; any other header sets the property directly.
            var binding = header.Contains(":") ? header.Split(':').First() : header;
            if (UiHelper.IsFeatureBinding(binding))
                _featureShortcut = UiHelper.GetFeatureBindingIndex(binding);
        }

        public string Header { get; }

        public string Name => _propertyInfo?.Name;

        public Type ParentType => _propertyInfo?.ReflectedType;

        public Type Type
        {
            get
            {
                // With no property info and no feature definition, the column is treated as a
                // string.
                if (_featureShortcut == null)
                    return _propertyInfo?.PropertyType ?? typeof(string);
                return FeatureDef.Get(ParentType, _featureShortcut)?.ValueType ?? typeof(string);
            }
        }

        /// <summary>
        /// A missing property is an error even for feature columns. Feature values go to the
        /// feature defined on ParentType, and property values are first converted to the property
        /// type. Any exception becomes an error keyed by the header, and its message keeps a {0}
        /// placeholder.
        /// </summary>
        public Result SetValue(object obj, object value)
        {
            var result = new Result();
            try
            {
                if (_propertyInfo == null)
                    return result.AddError("Obiekt nie zawiera pola " + Header);
                if (_featureShortcut != null)
                {
                    var featurable = (IFeaturable) obj;
                    featurable.Features[FeatureDef.Get(ParentType, _featureShortcut)].SetValue(value);
                }
                else
                    _propertyInfo.SetValue(obj, TypeHelper.ChangeTypeOrDefault(value, _propertyInfo.PropertyType));
            }
            catch (Exception e)
            {
                result.AddError(Header, "Błędna wartość pola '" + Header + "' = '" + value + "' w linii {0}: " + e.Message);
            }
            return result;
        }
    }
}
