namespace NORTENIX.Model
{
    /// <summary>
    /// Whether the bikes and stations of a group are shown.
    /// </summary>
    public enum FilterState
    {
        On,
        Off
    }
}
