namespace NORTENIX.Model.State
{
    /// <summary>
    /// Whether a bike is free, reserved or booked; free must stay 0.
    /// </summary>
    public enum InUseStateEnum
    {
        Disposable = 0,
        Reserved,
        Booked,
    }
}
