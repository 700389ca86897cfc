using System;
using System.Collections.Generic;

namespace Bounce
{
    /// <summary>
    /// Basic implementation of the IServiceProvider interface.
    /// </summary>
    public class AppServiceProvider : IServiceProvider
    {
        /// <summary>
        /// Holds one instance per service type; Dictionary.Add throws on a duplicate type.
        /// </summary>
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// Adds a new service.
        /// </summary>
        /// <param name="serviceType">The Type of service.</param>
        /// <param name="service">A reference to an object that implements the service.</param>
        public void AddService(Type serviceType, object service)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");
            if (service == null)
                throw new ArgumentNullException("service");

            // Checks the instance really implements the given type, so GetService callers can cast
            // without failing.
            if (!serviceType.IsAssignableFrom(service.GetType()))
                throw new ArgumentException("service does not match the specified serviceType");

            services.Add(serviceType, service);
        }

        /// <summary>
        /// Gets an instance of a service.
        /// </summary>
        /// <param name="serviceType">The Type of service.</param>
        /// <returns>An object that implements the requested service.</returns>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            // The indexer throws KeyNotFoundException for an unregistered type instead of
            // returning null.
            return services[serviceType];
        }

        /// <summary>
        /// Removes a service.
        /// </summary>
        /// <param name="serviceType">The Type of service.</param>
        public void RemoveService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            // Removing an unregistered type does nothing.
            services.Remove(serviceType);
        }
    }
}
