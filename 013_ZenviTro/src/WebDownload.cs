namespace ZenviTro
{
    using System.Net;

    /// <summary>
    /// Timeout and HeadOnly are only stored here; the parameterless constructor leaves Timeout at
    /// 0.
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
    }
}
