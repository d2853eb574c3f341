using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using EPNetUtils.Core;
using EPNetUtils.Helper.Log;
using FR.Entities.DTOs;
using FR.Entities.Enum;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.Core.Enum;

namespace Security.Tests
{
    [TestClass]
    public class EntitiesTests
    {
        static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [TestMethod]
        public void CertificateResultTravelsAsFlagNamesAndKeepsTheTrustRule()
        {
            var result = new CertificateResultDTO("file.exe")
            {
                Category = CertificateCategory.Good,
                ProcessFlags = CertificateProcessFlags.Verified | CertificateProcessFlags.ThumbprintFoundLocalDB,
                ChainStatusFlags = X509ChainStatusFlags.UntrustedRoot
            };
            var xml = result.ToString(false);
            StringAssert.Contains(xml, "ThumbprintFoundLocalDB");
            StringAssert.Contains(RoundTrip(result).ToString(false), "ThumbprintFoundLocalDB", "a received result writes its flags back");

            var copy = RoundTrip(result);
            Assert.AreEqual(CertificateProcessFlags.Verified | CertificateProcessFlags.ThumbprintFoundLocalDB, copy.ProcessFlags);
            Assert.AreEqual(X509ChainStatusFlags.UntrustedRoot, copy.ChainStatusFlags);
            Assert.IsTrue(copy.IsTrusted);

            result.ProcessFlags = CertificateProcessFlags.Verified;
            Assert.IsFalse(result.IsTrusted);
        }

        [TestMethod]
        public void ResponseCodeFollowsStatusPrecedence()
        {
            var dto = new FileReputationInfoDTO();
            Assert.AreEqual(ResponseCode.Being_Analyzed, dto.GetResponseCode(new[] { HttpStatusCode.NotFound, HttpStatusCode.NoContent }));
            Assert.AreEqual(ResponseCode.OK, dto.GetResponseCode(new[] { HttpStatusCode.InternalServerError, HttpStatusCode.OK }));
            Assert.AreEqual(ResponseCode.Unknown, dto.GetResponseCode(new[] { HttpStatusCode.NotFound }));
            Assert.AreEqual(ResponseCode.ServiceFailure, dto.GetResponseCode(new HttpStatusCode[0]));
        }

        [TestMethod]
        public void RepObjectWritesTypedValuesOverRawContent()
        {
            var raw = Newtonsoft.Json.Linq.JObject.Parse("{\"statusText\":\"raw\",\"hash\":\"abc\"}");
            var obj = new JRepObject(raw, ReputationProviderType.TreatCloud, HttpStatusCode.NotFound, "typed", false);
            var json = Newtonsoft.Json.Linq.JObject.Parse(obj.ToString());
            Assert.AreEqual("typed", (string)json["statusText"]);
            Assert.AreEqual("NotFound", (string)json["statusCode"]);
            Assert.AreEqual("abc", (string)json["hash"]);
        }

        class RecordingSink : LoggerBase
        {
            public string Last;
            public override void WriteLog(System.Type source, LogLevel level, string message, System.Exception exception)
            {
                Last = level + " " + source.Name + " " + message;
            }
        }

        [TestMethod]
        public void CallbackLogManagerFansOutToAddedSinks()
        {
            var sink = new RecordingSink();
            var manager = CallbackLogManager.Instance;
            manager += sink;
            CallbackLogManager.Instance.ErrorFormat(typeof(EntitiesTests), "failed {0} of {1}", 2, 3);
            Assert.AreEqual("Error EntitiesTests failed 2 of 3", sink.Last);
        }
    }
}
