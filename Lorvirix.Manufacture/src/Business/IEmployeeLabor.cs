using System;

namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// Work of an employee from its start to its finish (none while it lasts).
    /// </summary>
    public interface IEmployeeLabor
    {
        DateTime StartDate { get; set; }

        DateTime? FinishDate { get; set; }
    }
}
