/*
 * Stops the shared Server, checks that each listed NetCommunication request reports failure as its
 * caller expects, and restarts the Server so other tests can still reach it.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using pelneza.Communication;
using Xunit;

namespace Tests
{
    public class NetCommunicationTests
    {
        /// <summary>
        /// With the server gone, each request the program makes gives what its caller checks for:
        /// null, and redeeming a code throws the HTTP layer's reason (its caller takes empty text as success).
        /// </summary>
        [AvaloniaFact]
        public async Task UnreachableServerGivesEachCallerItsFailureValue()
        {
            var net = NetCommunication.GetNetCommunication();
            // The Server is stopped before any request, so every call below fails at the HTTP
            // layer instead of getting a reply.
            await Server.StopAsync();
            try
            {
                Assert.Null(await net.GetLogInQR());
                Assert.Null(await net.GETLogInCheck("t"));
                Assert.Null(await net.GETUserInfo());
                Assert.Null(await net.GetPayComboInfo());
                Assert.Null(await net.PostCreatOrder("p"));
                Assert.Null(await net.GetWebAliPayInfoFunc("o", 0));
                Assert.Null(await net.GetWebWechatPayInfoFunc("o", 0));
                Assert.Null(await net.GetPayReultFunc("o"));
                Assert.Null(await net.CheckRedemptionCode("c"));
                // This request throws HttpRequestException where the others return null, so the
                // test checks that the exception's message is non-empty.
                Assert.NotEmpty((await Assert.ThrowsAsync<HttpRequestException>(() => net.ReceiveRedemptionCode("c"))).Message);
                Assert.Null(await net.GetOrderList());
                Assert.Null(await net.TGetEditParams());
                Assert.Null(await net.TGetSmartParams());
                Assert.Null(await net.GetTokenFunc());
                Assert.Null(await net.TPostImageUpLoad(0));
                Assert.Null(await net.TPostRatermarkRemove("s", "", null));
                Assert.Null(await net.TGetSmartMarkResInfo("k"));
            }
            finally
            {
                // Restarting in finally brings the Server back even when an assertion above
                // throws, so later tests are not left without it.
                Server.Start();
            }
        }
    }
}
