using System;
using System.IO;
using System.ServiceModel;
using FR.DAL.DTOs;
using FR.Entities.Enum;
using FRService.Library;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ReputationCloud;
using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.TC.Enum;

namespace Security.Tests
{
    [TestClass]
    public class FileReputationTests
    {
        const string Clean = "d41d8cd98f00b204e9800998ecf8427e";
        const string CleanLowConfidence = "3b5d5c3712955042212316173ccf37be";
        const string Malware = "44d88612fea8a8f36de82e1278abb02f";
        const string Unknown = "00000000000000000000000000000000";

        static ServiceHost _host;
        static ChannelFactory<IFRService> _factory;
        static Cloud _cloud;

        // The cloud's address is the one in ReputationProviderCommonHelper.dll.config.
        static Cloud StartCloud()
        {
            var cloud = new Cloud(8082, "local-client-key");
            cloud.Start();
            return cloud;
        }

        [ClassInitialize]
        public static void Start(TestContext context)
        {
            _cloud = StartCloud();
            var address = new Uri("net.tcp://127.0.0.1:" + TestPorts.Free() + "/FRService");
            _host = new ServiceHost(typeof(FRService.Library.FRService));
            _host.AddServiceEndpoint(typeof(IFRService), new NetTcpBinding(SecurityMode.None), address);
            _host.Open();
            _factory = new ChannelFactory<IFRService>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            Client = _factory.CreateChannel();
        }

        [ClassCleanup]
        public static void Stop()
        {
            _factory.Abort();
            _host.Abort();
            _cloud.Dispose();
        }

        static IFRService Client;

        [TestMethod]
        public void GetFileReputationAnswersFromTheCloud()
        {
            var malware = Client.GetFileReputation(Malware);
            Assert.AreEqual(ResponseCode.SUCCESS, malware.ResponseCode);
            Assert.AreEqual(FileClassification.Malware, malware.Classification);
            Assert.AreEqual(Severity.Critical, malware.Severity);
            Assert.AreEqual(100.0, malware.Risk);
            Assert.AreEqual("eicar.com", malware.OriginalFileName);

            Assert.AreEqual(ResponseCode.NOT_FOUND, Client.GetFileReputation(Unknown).ResponseCode);
            Assert.AreEqual(ResponseCode.FAIL, Client.GetFileReputation("").ResponseCode);
        }

        [TestMethod]
        public void AnAnswerWhoseOwnStatusFailedIsAFailure()
        {
            var answer = new JRepObject(Newtonsoft.Json.Linq.JObject.Parse("{\"response\":[{\"status\":{\"code\":2003,\"label\":\"FAILED\"},\"resource\":\"" + Malware + "\"}]}"),
                ReputationProvider.Entities.Core.Enum.ReputationProviderType.TotalCloud, System.Net.HttpStatusCode.OK, "OK", false);
            var result = FR.WAL.Calculator.CalculateReputation(Malware, new[] { new ReputationProvider.TC.HashInfoParser().Parse(answer) }, false);
            Assert.AreEqual(ResponseCode.FAIL, result.ResponseCode);
        }

        [TestMethod]
        public void IsWhiteOnlyForCleanWithHighOrMediumConfidence()
        {
            Assert.IsTrue(Client.IsWhite(Clean));
            Assert.IsFalse(Client.IsWhite(CleanLowConfidence));
            Assert.IsFalse(Client.IsWhite(Malware));
            Assert.IsFalse(Client.IsWhite(Unknown));
        }

        [TestMethod]
        public void RawAnswerHoldsTheProvidersJson()
        {
            var raw = Newtonsoft.Json.Linq.JObject.Parse(Client.GetFileReputationRaw(Malware));
            Assert.AreEqual("Malware", (string)raw.SelectToken("response[0].reputation.classification"));
        }

        [TestMethod]
        public void RefusedTokenIsRenewedAndTheLookupRetried()
        {
            Client.GetFileReputation(Clean);
            _cloud.Dispose();
            _cloud = StartCloud();

            var result = Client.GetFileReputation(Malware);
            Assert.AreEqual(ResponseCode.SUCCESS, result.ResponseCode);
            Assert.AreEqual(1, _cloud.Refused);
            Assert.AreEqual(1, _cloud.Lookups);
        }

        [TestMethod]
        public void CertificateInfoForMissingUnsignedAndSignedFiles()
        {
            var missing = Client.GetCerticateInfo(Path.Combine(TestEnvironment.Root, "missing.exe"));
            Assert.AreEqual(CertificateProcessFlags.FileNotFoundOnDisk, missing.ProcessFlags);

            var unsigned = Path.Combine(TestEnvironment.Root, "unsigned.exe");
            File.WriteAllText(unsigned, "not signed");
            Assert.AreEqual(CertificateProcessFlags.FileNotCertified, Client.GetCerticateInfo(unsigned).ProcessFlags);
            Assert.IsFalse(Client.HasTrustedCertificate(unsigned));

            var signed = Client.GetCerticateInfo(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location);
            Assert.AreEqual("Json.NET (.NET Foundation)", signed.SubjectCommonName);
            Assert.IsNotNull(signed.ChainStatusFlags);
        }

        [TestMethod]
        public void CertificateCategoryComesFromTheLocalDb()
        {
            CollectionAssert.AreEqual(new[] { CertificateCategory.Good },
                System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(CertificateDTORepository.GetByName("Microsoft Corporation"), c => c.fld_CertificateCategoryId)));
            Assert.IsFalse(System.Linq.Enumerable.Any(CertificateDTORepository.GetByName("Nobody Ltd")));
        }
    }
}
