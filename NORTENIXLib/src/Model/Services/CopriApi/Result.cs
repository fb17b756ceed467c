namespace NORTENIX.Model.Services.CopriApi
{
    /// <summary>
    /// What a query brought, and the exception of a failed call to the backend, in which case the
    /// response comes from the cache.
    /// </summary>
    public class Result<T> where T : class
    {
        public Result(T response, GeneralData generalData = null, System.Exception exception = null)
        {
            Response = response;
            GeneralData = generalData ?? new GeneralData();
            Exception = exception;
        }

        public T Response { get; }
        public GeneralData GeneralData { get; }
        public System.Exception Exception { get; }
    }

    /// <summary>
    /// Data the backend sends beside the stations and bikes.
    /// </summary>
    public class GeneralData
    {
        public GeneralData(IResourceUrls resourceUrls = null) => ResourceUrls = resourceUrls ?? new ResourceUrls();

        public IResourceUrls ResourceUrls { get; }
    }
}
