/*
 * Holds status URL, cookie, content and method strings plus an InfoCommited flag.
 */
namespace ElneTor.Entities
{
    public class TaskStatusInfo
    {
        public string StatusUrl { get; set; }
        public string CookieInfo { get; set; }
        public string Content { get; set; }
        public string Method { get; set; }
        public bool InfoCommited { get; set; }
    }
}
