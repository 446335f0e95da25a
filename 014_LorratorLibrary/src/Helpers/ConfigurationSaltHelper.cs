namespace Lorrator.Library.Helpers
{
    /// <summary>
    /// The salt that ConfigurationSafeHelper and ConfigurationUnsafeHelper derive their key from.
    /// </summary>
    public static class ConfigurationSaltHelper
    {
        public static readonly byte[] Salt = { 0x4C, 0x6F, 0x72, 0x72, 0x61, 0x74, 0x6F, 0x72, 0x20, 0x4C, 0x50, 0x41, 0x20, 0x73, 0x61, 0x6C };
    }
}
