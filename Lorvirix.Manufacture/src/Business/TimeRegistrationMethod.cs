namespace Lorvirix.Manufacture.Business
{
    public enum TimeRegistrationMethod
    {
        None = 0,
        NotWritten = 1,
        Auto = 2,
        StartStop = 3,
        StartFinish = 4,
        /// <summary>Per-employee start and finish (form, allocator and crew times read the same method).</summary>
        StartAndFinish = StartFinish,
        OnlyStart = 6,
        OnlyStop = 7,
        /// <summary>Only the labour time in minutes, ending now (form, allocator and crew times read the same method).</summary>
        LaborTimeOnly = StartStop,
        Slots = StartFinish,
        Continuous = 10,
        Balanced = 11,
        FFT = StartStop
    }
}
