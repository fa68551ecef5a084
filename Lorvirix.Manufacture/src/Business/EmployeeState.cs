namespace Lorvirix.Manufacture.Business
{
    /// <summary>
    /// Employee states; GetEmployee matches a card only to employees in Active.
    /// </summary>
    public enum EmployeeState
    {
        Active = 0,
        Inactive = 1
    }
}
