using System.Net.Http.Headers;
using Serilog;

namespace BrabeTia.Service.WebSites
{
    /// <summary>
    /// Notices to the shop's LINE group through the LINE Notify API at the OutsideServices address
    /// with the token of Line:NotifyToken. A notice that can't be sent is logged; it does not stop
    /// the work that sent it.
    /// </summary>
    public class LineMessageService(IHttpClientFactory clientFactory, IConfiguration configuration)
    {
        public void SendMessage(string message)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, configuration["OutsideServices"] + "/line/api/notify")
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["message"] = message }),
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", configuration["Line:NotifyToken"]);
                clientFactory.CreateClient().SendAsync(request).GetAwaiter().GetResult().EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "LINE notice not sent: {message}", message);
            }
        }
    }
}
