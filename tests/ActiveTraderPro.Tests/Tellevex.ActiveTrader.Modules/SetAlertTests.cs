/*
 * Sends a price alert through AlertService to a local server that answers with a SOAP
 * confirmation, then checks the SOAP parameters that were sent and the confirmation that was read.
 * The request runs asynchronously, and the test waits on a ManualResetEvent set in its callback.
 */
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Alerts
{
    public class SetAlertTests
    {
        /// <summary>
        /// The parameters of the reply echo the alert, so the symbol and type read back below come
        /// from this envelope and not from the request.
        /// </summary>
        private const string Confirmation =
            "<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/'><soapenv:Body>" +
            "<CreateCustomerSubscriptionResponse xmlns='http://xmlns.tellevex.com/brokerage/fens/service/FASUB/2006-06'>" +
            "<ResultCode>0</ResultCode><Subscriptions><Subscription><Code>ATBTALERTS</Code><Parameters>" +
            "<Parameter name='id'>77</Parameter><Parameter name='symbol'>IBM</Parameter><Parameter name='type'>gt</Parameter>" +
            "<Parameter name='value'>150.00</Parameter><Parameter name='createdAt'>2026-12-14</Parameter>" +
            "<Parameter name='updatedAt'>2026-12-14</Parameter></Parameters></Subscription></Subscriptions>" +
            "</CreateCustomerSubscriptionResponse></soapenv:Body></soapenv:Envelope>";

        [Fact]
        public void RisesAboveAlertIsSentAsSoapAndConfirmed()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = Confirmation }))
            {
                var setup = new CoreServiceSetup();
                // The template is only the placeholder, so the whole request body is the SOAP text
                // the service builds.
                setup.Set("SetAlertEndpoint", "url", server.BaseUrl + "setalert", "method", "POST",
                    "template", "@AlertSOAPBody@", "responseFilters", "CoreXmlBinding");
                setup.Set("AlertService", "endpoints", "SetAlertEndpoint");
                var service = new AlertService(setup.Configuration, setup.Log);

                // The view model's "rises above" choice, as SetAlertViewModel sends it.
                var parameters = new SetAlertRequest { Symbol = "ibm", AlertType = SetAlertHelper.PriceAlertTypes.RISES_ABOVE, AlertValue = "150.00" };
                ResponseWrapper<AlertSubscriptionConfirmation> result = null;
                var done = new ManualResetEvent(false);
                // The callback stores the result before it signals, so it can be read once WaitOne
                // returns true.
                new Request<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
                Assert.True(done.WaitOne(20000), "the set-alert request never completed");

                var body = Assert.Single(server.Calls).Body;
                // The symbol was given in lower case as "ibm" and goes out as "IBM". The
                // rises-above choice goes out as type "gt".
                Assert.Contains("<Parameter name=\"symbol\">IBM</Parameter>", body);
                Assert.Contains("<Parameter name=\"type\">gt</Parameter>", body);
                Assert.Contains("<Parameter name=\"value\">150.00</Parameter>", body);
                // SuccessDataReady is the status for a reply with a ResultCode of 0 and one
                // subscription.
                Assert.Equal(ResponseStatusCode.SuccessDataReady, result.Status);
                Assert.Equal("IBM", result.Response.Symbol);
                Assert.Equal("gt", result.Response.Type);
            }
        }
    }
}
