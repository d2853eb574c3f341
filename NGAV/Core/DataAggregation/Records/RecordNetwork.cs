/*
 * Network or HTTP record whose string fields are stored lower-cased. Ports and the status code are
 * turned into decimal text, and the integer action is mapped to HttpAction.
 */
namespace NGAV.Core.DataAggregation.Records
{
    using System;
    using NGAV.Const;
    using NGAV.Engine.DataAggregation.Records;
    using NGAV.Helpers;

    public class RecordNetwork : RecordBase
    {
        private static Type _source = typeof(RecordNetwork);
        public string Url { get; set; }
        public string Referer { get; set; }
        public string SrcIP { get; set; }
        public string DestIP { get; set; }
        public string SrcPort;
        public string DestPort;
        public string ResponseStatusCode { get; set; }
        public HttpAction Action { get; set; }

        /// <summary>
        /// Every string argument is lower-cased and so must be non-null. The uint ports and status
        /// code become decimal strings (port 443 becomes "443"), on which ToLower has no effect.
        /// </summary>
        public RecordNetwork(int pid, long creationTime, long opTime, int action, string url, uint responseStatusCode, string referer, string srcIP,
            uint srcPort, string destIP, uint destPort)
            : base(pid, creationTime, opTime)
        {
            Url = url.ToLower();
            Referer = referer.ToLower(); ;
            SrcIP = srcIP.ToLower(); ;
            SrcPort = srcPort.ToString().ToLower(); ;
            DestIP = destIP.ToLower(); ;
            DestPort = destPort.ToString().ToLower(); ;
            ResponseStatusCode = responseStatusCode.ToString().ToLower(); 
            Action = HelperEnum.FromHttpActionToEnum(action);
            RecordType = DataType.Network;
        }

        public override string ToString()
        {
            return
                $@"
                Record Type: {RecordType}
                PidCreationTime: {PidCreationTime}
                Url: {Url}
                Referer: {Referer}
                SrcIP: {SrcIP}
                DestIP: {DestIP}
                SrcPort: {SrcPort}
                DestPort: {DestPort}
                ResponseStatusCode: {ResponseStatusCode}
                Action: {Action}";
        }

        protected override bool FurtherValidate()
        {
            if (!string.IsNullOrEmpty(Url))
            {
                return true;
            }

            if (string.IsNullOrEmpty(SrcIP) || string.IsNullOrEmpty(DestIP))
            {
                return false;
            }
            if (CreationTime == 0 && OpTime == 0)
            {
                return false;
            }
            return true;
        }
    }
}
