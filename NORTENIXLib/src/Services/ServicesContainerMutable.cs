using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace NORTENIX.Services
{
    /// <summary>
    /// Holds services of one kind; the active one is chosen by its type's full name.
    /// </summary>
    public class ServicesContainerMutable<T> : IServicesContainer<T>
    {
        private readonly List<T> services;

        /// <param name="activeTypeFullName">An unknown or null name makes the first service active.</param>
        public ServicesContainerMutable(IEnumerable<T> services, string activeTypeFullName)
        {
            this.services = services.ToList();
            SetActive(activeTypeFullName);
        }

        public T Active { get; private set; }

        /// <summary>
        /// An unknown or null name makes the first service active.
        /// </summary>
        public void SetActive(string typeFullName)
        {
            var active = services.FirstOrDefault(x => x.GetType().FullName == typeFullName);
            if (active == null)
            {
                Log.ForContext<ServicesContainerMutable<T>>().Debug("No service {TypeName} found, first one is activated.", typeFullName);
                active = services.First();
            }

            Active = active;
        }
    }
}
