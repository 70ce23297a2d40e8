/*
 * Enumerations for default preset origin and the choice of endpoint environment.
 */
namespace ControlCenter.Models
{
    public enum Defaults
    {
        UserCreated,
        Default1,
        Default2,
        Default3
    }

    public enum EndpointEnvironment
    {
        Production,
        Staging
    }
}
