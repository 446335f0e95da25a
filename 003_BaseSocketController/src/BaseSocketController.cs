/*
 * Declares a controller class with only an empty parameterless constructor and no state.
 */
using System.Security.Cryptography;

namespace BaseSocketController
{
    public class BaseSocketController
    {
        public BaseSocketController()
        {
        }
    }
}
