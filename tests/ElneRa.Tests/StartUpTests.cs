/*
 * Checks that StartUpService rejects a wrong key, both directly and when opening a tag archive,
 * and leaves HasBeenSetAndIsValid false. Also checks how audit strings are read. AuditInfo splits
 * a comma-separated string by position. The AuditInfoService test wires real ApiService,
 * AuthService and ActiveSensorService instances over TestSettings to round-trip an offline user's
 * name through AuditString.
 */
using System.IO;
using System.Threading.Tasks;
using ElneRa.Core.Services;
using ElneRa.Core.Services.Audit;
using Ionic.Zip;
using Prism.Events;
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
            // A readable zip with one three-byte tags.xlsx entry; only the key given below is
            // wrong.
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
            // Seven fields: positions 0, 1, 2, 3, 5 and 6 map to UserId, DeviceId, Unit,
            // CalibrationZero, Version and Sensor. Position 4 is not checked.
            var full = new AuditInfo("auth0|42,PC-7,MM,1.50,PC-7,1.2.3.4,Sensor 3");
            var offline = new AuditInfo("inspector (Offline),PC-7,IN");

            Assert.Equal(("auth0|42", "PC-7", "MM", "1.50", "1.2.3.4", "Sensor 3"), (full.UserId, full.DeviceId, full.Unit, full.CalibrationZero, full.Version, full.Sensor));
            // The three-field string leaves the later properties as "?", and a null string gives
            // "?" even for UserId.
            Assert.Equal(("inspector (Offline)", "IN", "?", "?"), (offline.UserId, offline.Unit, offline.CalibrationZero, offline.Sensor));
            Assert.Equal("?", new AuditInfo(null).UserId);
        }

        [Fact]
        public async Task OfflineNameWithACommaIsReadBackWhole()
        {
            var settings = new TestSettings { DeviceId = "PC-7" };
            var events = new EventAggregator();
            var api = new ApiService(settings, events);
            var audit = new AuditInfoService(api, new AuthService(api, settings, events),
                new ActiveSensorService(null, events, settings, null, null), settings, null);
            // The comma inside this name would split it into two fields if the string were read
            // purely by position, as in the previous test.
            audit.SetOfflineName("Smith, J (Offline)");

            var info = await audit.GetAuditInfoFromString(audit.AuditString);

            // The whole name comes back as User, the device id from the settings comes back as
            // Equipment, and Sensor stays "?".
            Assert.Equal(("Smith, J (Offline)", "PC-7", "?"), (info.User, info.Equipment, info.Sensor));
        }
    }
}
