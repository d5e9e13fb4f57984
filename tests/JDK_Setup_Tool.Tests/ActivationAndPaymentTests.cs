using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace JDK_Setup_Tool.Tests
{
    /// <summary>
    /// Joining this collection gives the class the single server process that StandInServerFixture
    /// starts.
    /// </summary>
    [Collection("Stand-in server")]
    public sealed class ActivationAndPaymentTests
    {
        private const string PhoneNumber = "13800138000";

        [Fact]
        public async Task CheckActivationAnswersNotActivatedForThePostedPhone()
        {
            ActivationCheckResponse response = await new ActivationService().CheckActivationAsync(PhoneNumber);

            Assert.True(response.Success);
            Assert.False(response.Activated);
            Assert.Equal(PhoneNumber, response.Phone);
        }

        [Fact]
        public async Task AlipayOrderIsUnpaidAndItsImageIsAPng()
        {
            PaymentCreateResponse response = await new PaymentService().CreateAlipayOrderAsync(PhoneNumber);

            Assert.True(response.Success);
            Assert.False(response.Activated);
            Assert.False(string.IsNullOrEmpty(response.OutTradeNo));
            using (WebClient client = new WebClient())
            {
                byte[] image = await client.DownloadDataTaskAsync(response.ImageUrl);
                // Compares the first four bytes with the start of the PNG file signature.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { image[0], image[1], image[2], image[3] });
            }
        }
    }
}
