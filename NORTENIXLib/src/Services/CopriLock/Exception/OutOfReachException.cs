namespace NORTENIX.Services.CopriLock.Exception
{
    /// <summary>
    /// The backend can not reach the lock.
    /// </summary>
    public class OutOfReachException : System.Exception
    {
        public OutOfReachException(string message) : base(message) { }
    }
}
