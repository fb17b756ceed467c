namespace NORTENIX.ViewModel.Bikes
{
    /// <summary>
    /// A bike list as the request handlers see it: busy or idle, and what it is doing.
    /// </summary>
    public interface IBikesViewModel
    {
        bool IsIdle { get; set; }
        string ActionText { get; set; }
    }
}
