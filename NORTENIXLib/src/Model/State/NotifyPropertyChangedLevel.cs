namespace NORTENIX.Model.State
{
    /// <summary>
    /// Whether loading a state raises PropertyChanged.
    /// </summary>
    public enum NotifyPropertyChangedLevel
    {
        None,
        All,
    }
}
