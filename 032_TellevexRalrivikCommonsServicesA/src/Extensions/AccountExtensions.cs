/*
 * Declares an empty static class in the account extensions namespace.
 */
namespace Tellevex.Ralrivik.Commons.Services.Account.Extensions
{
    public static class AccountExtensions
    {
    }
}
