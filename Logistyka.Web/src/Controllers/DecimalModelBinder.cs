namespace Logistyka.Web.Controllers
{
    using System;
    using System.Globalization;
    using System.Web.Mvc;

    /// <summary>
    /// Binds decimals typed with either "," or "." no matter which the current culture uses.
    /// </summary>
    public sealed class DecimalModelBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var valueResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);

            ModelState modelState;
            bool addedSeparatelly = !bindingContext.ModelState.TryGetValue(bindingContext.ModelName, out modelState);

            if (addedSeparatelly)
            {
                modelState = new ModelState { Value = valueResult };
            }

            object actualValue;
            var value = valueResult.AttemptedValue;
            try
            {
                // If the value is empty or missing, this still throws before the fallback is
                // reached.
                actualValue = Convert.ToDecimal(value, CultureInfo.CurrentCulture);
            }
            catch (FormatException e)
            {
                // The wrong separator is swapped for the culture's one and parsing is tried again.
                // For example, "2.5" under a "," culture becomes "2,5", which is 2.5. A second
                // failure is recorded in ModelState.
                switch (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                {
                    case ",":
                        value = value.Replace(".", ",");
                        break;

                    case ".":
                        value = value.Replace(",", ".");
                        break;
                }

                try
                {
                    actualValue = Convert.ToDecimal(value, CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                    actualValue = null;

                    // The first FormatException is recorded in ModelState only when the retry
                    // fails too.
                    modelState.Errors.Add(e);
                }
            }

            if (addedSeparatelly)
            {
                // The state is added only when it was created here. Adding a key that already
                // exists would throw.
                bindingContext.ModelState.Add(bindingContext.ModelName, modelState);
            }

            return actualValue;
        }
    }
}
