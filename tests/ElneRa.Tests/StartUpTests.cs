using System.IO;
using ElneRa.Core.Services;
using ElneRa.Core.Services.Audit;
using Ionic.Zip;
using Xunit;

namespace ElneRa.Tests
{
    public class StartUpTests
    {
        [Fact]
        public void WrongKeyIsRefusedAndNothingIsStored()
        {
            var startUp = new StartUpService();

            Assert.False(startUp.CheckPassword("not the key"));
            Assert.False(startUp.HasBeenSetAndIsValid);
        }

        [Fact]
        public void TagFileWithWrongKeyIsRefused()
        {
            var tagFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("tags.xlsx", new byte[] { 1, 2, 3 });
                zip.Save(tagFile);
            }

            var startUp = new StartUpService();

            Assert.False(startUp.LoadAndVerifyTagFile(tagFile, "not the key"));
            Assert.False(startUp.HasBeenSetAndIsValid);
            File.Delete(tagFile);
        }

        [Fact]
        public void AuditStringIsReadByPositionAndMissingFieldsStayUnknown()
        {
            var full = new AuditInfo("auth0|42,PC-7,MM,1.50,PC-7,1.2.3.4,Sensor 3");
            var offline = new AuditInfo("inspector (Offline),PC-7,IN");

            Assert.Equal(("auth0|42", "PC-7", "MM", "1.50", "1.2.3.4", "Sensor 3"), (full.UserId, full.DeviceId, full.Unit, full.CalibrationZero, full.Version, full.Sensor));
            Assert.Equal(("inspector (Offline)", "IN", "?", "?"), (offline.UserId, offline.Unit, offline.CalibrationZero, offline.Sensor));
            Assert.Equal("?", new AuditInfo(null).UserId);
        }
    }
}
