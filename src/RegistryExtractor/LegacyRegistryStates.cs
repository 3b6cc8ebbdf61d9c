/*
 * Results of SetupRegistryKeys: root key found, root key absent, or opening failed.
 */
namespace RegistryExtractor
{
    public enum LegacyRegistryStates : int
    {
        EXISTS = 0,
        NOT_EXISTS = 1,
        READ_ERROR = 2,
    }
}
