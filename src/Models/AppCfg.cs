/*
 * Plain settings record with an id, HTTP port, optional license and check values; it holds data
 * only, with no logic.
 */
namespace PriroLio.Models
{
    public class AppCfg
    {
        public int Id { get; set; }
        public int HttpPort { get; set; }
        public string? License { get; set; }
        public int CheckBdPdv { get; set; }
        public string BdPdvInstance { get; set; }
        public int BdPdvInterval { get; set; }
        public int CheckSiePdv { get; set; }
    }
}
