/*
 * Tests the account service against a local HTTP listener that serves a brokerage summary. It
 * checks the accounts and entitlements parsed into the user info, and the request path, product
 * query and session cookie that are sent. It also checks the error callbacks for a reply without
 * accounts and for a logged-out user. Results come back through callbacks, so each test turns them
 * into a value with LocalHttpServer.Await. A last test checks that a blank endpoint or product
 * throws before anything is sent.
 */
using System;
using System.Linq;
using Tellevex.Ralrivik.Commons.Services.Account;
using Xunit;

namespace ActiveTraderPro.Tests.Ralrivik
{
    public class AccountServiceTests
    {
        /// <summary>
        /// Two accounts in a default XML namespace; only the first has indicators. The entitlements
        /// carry ATP, a tier and DT.
        /// </summary>
        private const string Summary =
            "<?xml version='1.0'?>\n<summary xmlns='urn:brokerage:summary'>" +
            "<assets><account id='1'><number>X11111111</number><accountName>Joint</accountName><tradable>true</tradable>" +
            "<accountIndicators><isRetirementAccount>true</isRetirementAccount></accountIndicators></account>" +
            "<account id='2'><number>Z22222222</number><accountName>IRA</accountName><tradable>false</tradable></account></assets>" +
            "<entitlementInfo><ATP>true</ATP><atpTier>2</atpTier><DT>true</DT></entitlementInfo></summary>";

        [Fact]
        public void UserInfoHoldsTheAccountsAndEntitlementsOfTheSummary()
        {
            using (var server = new LocalHttpServer(request => Summary))
            {
                // The fake cookie service supplies the session cookie that is checked on the sent
                // request.
                var service = new AccountService { CookieService = new FakeCookieService() };
                // Success completes the wait with the info; an error completes it with an
                // exception carrying the service's message.
                var info = LocalHttpServer.Await<IUserInfo>(done =>
                    service.GetUserInfo(new AccountRequest { EndPoint = server.BaseUrl, ProductId = "ATP" }, done.SetResult, error => done.SetException(new Exception(error.Message))));

                Assert.Equal(new[] { "X11111111", "Z22222222" }, info.Accounts.Select(account => account.Number).ToArray());
                // Description is the account name followed by the number in parentheses.
                Assert.Equal("Joint (X11111111)", info.Accounts[0].Description);
                Assert.True(info.Accounts[0].AccountIndicators.IsRetirementAccount);
                Assert.False(info.Accounts[1].Tradable);
                Assert.True(info.EntitlementInfo.ATP);
                // The summary's DT element maps to DirectedTrading.
                Assert.True(info.EntitlementInfo.DirectedTrading);
                Assert.Equal(2, info.EntitlementInfo.ATPTier);

                var sent = server.Requests.Single();
                // ProductId is sent as the PRODUCT query parameter.
                Assert.Equal("/ftgw/fbc/ofsummary/rest/summary?PRODUCT=ATP", sent.PathAndQuery);
                Assert.Equal("SESSION=abc123", sent.Cookie);
            }
        }

        [Fact]
        public void AReplyWithoutAccountsIsAnError()
        {
            // This reply has entitlements but no assets element and no namespace.
            using (var server = new LocalHttpServer(request => "<summary><entitlementInfo><ATP>true</ATP></entitlementInfo></summary>"))
            {
                // Both callbacks complete the wait with a string, so an unexpected success shows
                // up as "completed" in the failure message.
                var message = LocalHttpServer.Await<string>(done =>
                    new AccountService().GetAccountList(new AccountRequest { EndPoint = server.BaseUrl, ProductId = "ATP" },
                        accounts => done.SetResult("completed"), error => done.SetResult(error.Message)));

                // The missing accounts are reported through the error callback with this message.
                Assert.Equal("Invalid xml format, account information is not included.", message);
            }
        }

        [Fact]
        public void NothingIsAskedWhileTheUserIsLoggedOut()
        {
            using (var server = new LocalHttpServer(request => Summary))
            {
                // With LoggedIn false, the service must give up before making any request.
                var service = new AccountService { CookieService = new FakeCookieService { LoggedIn = false } };
                var message = LocalHttpServer.Await<string>(done =>
                    service.GetEntitlementInfo(new AccountRequest { EndPoint = server.BaseUrl, ProductId = "ATP" },
                        entitlements => done.SetResult("completed"), error => done.SetResult(error.Message)));

                Assert.Equal("User not logged in.", message);
                // The listener received nothing, so the login check happens before any HTTP call.
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public void ABlankEndPointOrProductIsRejected()
        {
            var service = new AccountService();
            // Arguments are checked synchronously: the call throws ArgumentException instead of
            // reporting through the error callback.
            Assert.Throws<ArgumentException>(() => service.GetUserInfo(new AccountRequest { EndPoint = "", ProductId = "ATP" }, info => { }, error => { }));
            // A product made only of whitespace counts as blank too.
            Assert.Throws<ArgumentException>(() => service.GetUserInfo(new AccountRequest { EndPoint = "http://127.0.0.1:9", ProductId = " " }, info => { }, error => { }));
        }
    }
}
