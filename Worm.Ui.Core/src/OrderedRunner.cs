/*
 * Runs numbered upgrade steps in ascending order and records the last one that succeeded. Run
 * finds public instance methods whose names end in "_" plus digits and that take exactly one
 * Result. It invokes each step numbered above lastNumber, and stops at the first failure.
 * FixerHelper.ChangeView rewrites view containers and saves only the views that a callback reports
 * as changed.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Uruchamia po kolei publiczne metody instancji o nazwie Nazwa_NNNN(Result), rosnąco według numeru NNNN
    /// </summary>
    public abstract class OrderedRunner
    {
        /// <summary>
        /// Captures only the trailing digits, so "Fix_0012" gives 12 and "Fix_12a" does not match.
        /// </summary>
        private static readonly Regex NumberRegex = new Regex(@"_(?<number>\d+)$", RegexOptions.Compiled);

        /// <summary>
        /// Uruchamia metody o numerach większych od lastNumber; w Data zwraca numer ostatniej wykonanej
        /// </summary>
        public Result Run(int lastNumber = 0)
        {
            var result = new Result {Data = lastNumber};
            // Example: with Fix_1, Fix_2 and Fix_10 and lastNumber 1, steps 2 and 10 run in that
            // order. Order is numeric, not textual.
            var steps = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Select(m => new {Method = m, Match = NumberRegex.Match(m.Name)})
                .Where(s => s.Match.Success && s.Method.GetParameters().Length == 1 &&
                            s.Method.GetParameters()[0].ParameterType == typeof(Result))
                .Select(s => new {s.Method, Number = int.Parse(s.Match.Groups["number"].Value)})
                .Where(s => s.Number > lastNumber)
                .OrderBy(s => s.Number);
            foreach (var step in steps)
            {
                var stepResult = new Result();
                try
                {
                    step.Method.Invoke(this, new object[] {stepResult});
                }
                catch (TargetInvocationException e)
                {
                    // Invoke wraps exceptions thrown by the step. The method name and the inner
                    // exception are both recorded as errors. Other exceptions from Invoke
                    // propagate to the caller.
                    stepResult.AddError(step.Method.Name).AddError(e.InnerException ?? e);
                }
                result.Append(stepResult);
                if (stepResult.Fail)
                    break;
                // Data advances only after a step succeeds. If step 10 fails after step 2 passed,
                // Data stays 2, so a later Run(2) retries step 10.
                result.Data = step.Number;
            }
            return result;
        }
    }

    public static class FixerHelper
    {
        /// <summary>
        /// Zmienia kontenery widoków; zapisuje widoki, których kontener został zmieniony
        /// </summary>
        public static Result ChangeView(System.Collections.Generic.IEnumerable<UserView> views, Func<UiContainer, bool> change)
        {
            var result = new Result();
            // ToArray takes a snapshot, so saving views inside the loop does not disturb the
            // enumeration.
            foreach (var view in views.Where(v => v.Container != null).ToArray())
            {
                var container = view.Container;
                // The callback edits the container in place and returns true only when it changed
                // something. Unchanged views are neither reserialized nor saved.
                if (!change(container))
                    continue;
                view.Content = TemplateProvider.SerializeContainer(container);
                result.Append(view.Save());
            }
            return result;
        }
    }
}
