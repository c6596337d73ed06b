/*
 * Plain job record: string id, cron text, its translation and a method name.
 */
namespace PriroLio.Models
{
    public class JobInfo
    {
        public string Id { get; set; }
        public string Cron { get; set; }
        public string CronTranslate { get; set; }
        public string MethodName { get; set; }
    }

}
