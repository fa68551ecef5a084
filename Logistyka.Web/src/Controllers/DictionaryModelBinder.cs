/*
 * Fills dictionary-typed properties during MVC model binding, and leaves every other property to
 * the normal binder. When a property's type can be assigned to IDictionary, GetPropertyValue calls
 * ResolveKeyValuePairs. That method copies each value found under the property's name prefix into
 * the dictionary the model already holds. For any other property type, or when the value provider
 * is not a ValueProviderCollection, the property binder's result is used. An empty string is
 * turned into null when the metadata asks for it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;
using Type = System.Type;


namespace Logistyka.Web.Controllers
{
    public sealed class DictionaryModelBinder : DefaultModelBinder
    {
        /// <summary>
        /// Picks the dictionary path by property type. The empty-string check runs after both
        /// paths, so it also covers the dictionary case.
        /// </summary>
        protected override object GetPropertyValue(ControllerContext controllerContext,
            ModelBindingContext bindingContext,
            PropertyDescriptor propertyDescriptor,
            IModelBinder propertyBinder)
        {
            var value = typeof (System.Collections.IDictionary).IsAssignableFrom(propertyDescriptor.PropertyType) ?
                ResolveKeyValuePairs(bindingContext) :
                propertyBinder.BindModel(controllerContext, bindingContext);

            if (bindingContext.ModelMetadata.ConvertEmptyStringToNull && Equals(value, string.Empty))
                return null;

            return value;
        }

        /// <summary>
        /// Returns the existing dictionary with values merged in. When the model holds no
        /// dictionary yet, nothing is added and null is returned.
        /// </summary>
        private object ResolveKeyValuePairs(ModelBindingContext bindingContext)
        {
            Type dictType = bindingContext.ModelType;
            var dictionary = bindingContext.Model as System.Collections.IDictionary;

            // Get values from ValueProvider
            if (dictType.IsGenericType && dictType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.Dictionary<,>))
            {
                // Only a ValueProviderCollection offers GetKeysFromPrefix; any other provider
                // skips the merge.
                var valueProvider = bindingContext.ValueProvider as ValueProviderCollection;
                if (valueProvider != null)
                {
                    // Each entry pairs a child name under the prefix (Key) with its full field
                    // name (Value), which is what GetValue needs.
                    foreach (var key in valueProvider.GetKeysFromPrefix(bindingContext.ModelName))
                    {
                        var vr = valueProvider.GetValue(key.Value);
                        // Converts the child name to the dictionary's key type, for example "5"
                        // into int 5 for Dictionary<int, …>; Convert.ChangeType throws when the
                        // text cannot be converted.
                        var name = Convert.ChangeType(key.Key, dictType.GetGenericArguments()[0]); // Name of the attribute

                        if (vr != null && dictionary != null && name != null)
                        { 
                            // A key that is already present is overwritten rather than added
                            // again, because IDictionary.Add throws on duplicates.
                            if (dictionary.Contains(name))
                            {
                                dictionary[name] = vr.AttemptedValue;
                            }
                            else
                            {
                                dictionary.Add(name, vr.AttemptedValue);
                            }
                        }
                    }

                    return dictionary;
                }
            }

            return dictionary;
        }
    }
}
