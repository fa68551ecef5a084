/*
 * Finds the production employee by the code read from his card.
 */
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    public static class EmployeeUserExtension
    {
        /// <summary>
        /// The active employee whose first or second card (or, failing those, shortcut) holds the
        /// code; null with an error in the result when none or more than one does.
        /// </summary>
        public static Employee GetEmployee(this string code, Result result)
        {
            var card = code?.Trim();
            if (string.IsNullOrEmpty(card))
            {
                result.AddError("Nie odczytano karty pracownika.");
                return null;
            }
            var employees = DbObject<Employee>.Where(e => e.Keycard1 == card || e.Keycard2 == card).Load().ToList();
            if (!employees.Any())
                employees = DbObject<Employee>.Where(e => e.Shortcut == card).Load().ToList();
            employees = employees.Where(e => e.State == EmployeeState.Active).ToList();
            if (!employees.Any())
            {
                result.AddError($"Nie znaleziono aktywnego pracownika o karcie '{card}'.");
                return null;
            }
            if (employees.Count > 1)
            {
                result.AddError($"Karta '{card}' jest przypisana do wielu pracowników: {string.Join(", ", employees.Select(e => e.EmployeeName))}.");
                return null;
            }
            return employees[0];
        }
    }
}
