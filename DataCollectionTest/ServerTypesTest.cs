/*
 * Uploads a fixed zip file under ProgramData through both server types and expects both uploads to
 * succeed, so the file must exist and the servers must be reachable.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using DataCollection.Settings;
using DataCollection.Entities.ServersTypes;
using DataCollection.ServersTypes;

namespace DataCollectionTest
{
    [TestClass]
    public class ServerTypesTest
    {   
        private const string _fileToUpload = @"C:\ProgramData\WeldeVel\Endpoint Security\DataCollection\testFile.zip";

        [TestMethod]
        public void UploadTest() 
        {
            // Loads both policy files first; EvnoNiaServer takes its URL from
            // Policy.Instance.InternalInfo.
            Policy.Instance.Init();

            ServerTypeBase sba = new EvnoNiaServer();
            Assert.IsTrue(sba.WebUploadFile(_fileToUpload));

            ServerTypeBase za = new SBAServer();
            Assert.IsTrue(za.WebUploadFile(_fileToUpload));
        }
    }
}
