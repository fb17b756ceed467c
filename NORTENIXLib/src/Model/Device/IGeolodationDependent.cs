namespace NORTENIX.Model.Device
{
    /// <summary>
    /// Tells whether the phone's location service is switched on.
    /// </summary>
    public interface IGeolodationDependent
    {
        bool IsGeolcationEnabled { get; }
    }
}
