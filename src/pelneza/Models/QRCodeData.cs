/*
 * Carries a QR code response: ticket, error code, URL and expiry in seconds, each as a plain
 * get/set value without checks.
 */
namespace pelneza.Models
{
    public class QRCodeData
    {
        private string ticket;
        private int errcode;
        private string url;
        private double expireseconds;
        public string Ticket { get => ticket; set => ticket = value; }
        public int ErrCode { get => errcode; set => errcode = value; }
        public string URL { get => url; set => url = value; }
        public double ExpireSeconds { get => expireseconds; set => expireseconds = value; }
    }
}
