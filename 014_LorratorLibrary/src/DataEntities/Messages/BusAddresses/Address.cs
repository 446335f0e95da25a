namespace Lorrator.Library.DataEntities.Messages.BusAddresses
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    [Serializable]
    public abstract class Address
    {
        /// <summary>
        /// Filled once on first call to Derived and then reused for the life of the process.
        /// </summary>
        private static List<Type> derived;

        /// <summary>
        /// Gets the system wide unique id for this address.
        /// </summary>
        public Guid AddressID { get; set; }

        /// <summary>
        /// Each subclass passes its own fixed Guid here, giving all its instances the same
        /// AddressID.
        /// </summary>
        public Address(Guid addressID)
        {
            AddressID = addressID;
        }

        /// <summary>
        /// Helper function returns a list of all known Type derived from the Address class
        /// </summary>
        /// <returns>List of Type</returns>
        public static List<Type> Derived()
        {
            // The lazy fill is not locked, so two threads calling at once may each build the list;
            // it is shared only once filled.
            if (derived == null)
            {
                List<Type> found = new List<Type>();
                // Only types in this assembly are scanned; subclasses defined elsewhere are not
                // found.
                foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
                {
                    if (type.IsSubclassOf(typeof(Address)))
                    {
                        found.Add(type);
                    }
                }
                derived = found;
            }

            return derived;
        }
    }
}
