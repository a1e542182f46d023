/*
 * Names the two HTTP request methods, POST and GET, as enum values.
 */
namespace Tellevex.OptionsCalculator.Services.Models
{
    public enum HTTPRequestMethods
    {
        POST,
        GET,
    }
}
