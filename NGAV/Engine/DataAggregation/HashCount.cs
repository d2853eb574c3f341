/*
 * Tracks one hash seen in the data: its MD5, path and signer, with Count starting at 1 for the
 * first sighting.
 */
namespace NGAV.Engine.DataAggregation {
    public class HashCount {
        public int Count { get; set; }
        public string  Path { get; set; }
        public string MD5 { get; set; }
        public string Signer { get; set; }

        public HashCount(string md5, string path, string signer) {
            Count = 1;
            MD5 = md5;
            Path = path;
            Signer = signer;
        }
    }
}
