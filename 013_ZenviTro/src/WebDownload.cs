namespace ZenviTro
{
    using System;
    using System.Net;

    /// <summary>
    /// Timeout and HeadOnly are applied to each request; the parameterless constructor leaves
    /// Timeout at 0, which keeps the request's own timeout.
    /// </summary>
    public class WebDownload : WebClient
    {
        public int Timeout { get; set; }

        public bool HeadOnly { get; set; }

        public WebDownload() { }

        public WebDownload(int timeout)
        {
            this.Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
            {
                if (this.Timeout > 0) request.Timeout = this.Timeout;
                if (this.HeadOnly) request.Method = "HEAD";
            }
            return request;
        }
    }
}
