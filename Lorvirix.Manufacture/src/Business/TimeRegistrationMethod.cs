namespace Lorvirix.Manufacture.Business
{
    public enum TimeRegistrationMethod
    {
        None = 0,
        NotWritten = 1,
        Auto = 2,
        StartStop = 3,
        StartFinish = 4,
        StartAndFinish = 5,
        OnlyStart = 6,
        OnlyStop = 7,
        LaborTimeOnly = 8,
        Slots = 9,
        Continuous = 10,
        Balanced = 11,
        FFT = 12
    }
}
