/*
 * Holds a serializable driver configuration that consists only of a port number.
 */
using System;

namespace BaseSocketController
{
    [Serializable]
    public class BaseDriverConfiguration
    {
        public int Port { get; set; }

        public BaseDriverConfiguration() { }
    }
}
