/*
 * Enum of the two HTTP request verbs used here: GET and POST.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public enum HttpMethod {
        GET,POST
    }
}
