namespace NORTENIX.View
{
    /// <summary>
    /// What the rider said about the ride.
    /// </summary>
    public interface IUserFeedback
    {
        bool IsBikeBroken { get; }
        string Message { get; }
    }
}
