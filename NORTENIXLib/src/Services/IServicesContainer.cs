namespace NORTENIX.Services
{
    /// <summary>
    /// Holds services of one kind, one of which is active.
    /// </summary>
    public interface IServicesContainer<T>
    {
        T Active { get; }

        /// <summary>
        /// Makes the service of the given type active.
        /// </summary>
        void SetActive(string typeFullName);
    }
}
