/*
 * Tests License.get's trial bookkeeping and the licence-file check. The trial lives in the
 * DbLicense collection, and the licence file in License.licenseFile. Each test first calls
 * FreshStore to clear both, so get starts a new trial row. The theory then edits that row's dates
 * and Secret to trials that have ended or been altered. Secrets are computed with
 * License.computeCrc, the hook TestEnv sets before the database opens.
 */
using System;
using System.IO;
using System.Linq;
using Renranex.IO;
using Renranex.Lib;
using Xunit;

namespace Renranex.Tests
{
    public class LicenseTests
    {
        private static LiteDB.ILiteCollection<DbLicense> Rows()
        {
            return Db.db.GetCollection<DbLicense>("DbLicense");
        }

        private static void FreshStore()
        {
            Rows().DeleteAll();
            File.Delete(License.licenseFile);
        }

        [Fact]
        public void FreshStoreStartsA30DayTrialWithEveryFeature()
        {
            FreshStore();

            // The first get on an empty store writes one trial row whose End is 30 days after its
            // Start.
            var license = License.get();

            Assert.Equal(LicenseMode.Trial, license.License.Mode);
            Assert.False(license.IsLite);
            Assert.False(license.License.MustRegister);
            Assert.Equal(ProductOperationMode.FeaturesOnly, license.License.OperationMode);
            Assert.Equal(30, license.DaysRemainingIfTrial);
            Assert.Equal("", license.License.RawLicense.SelectSingleNode("//License/Contact/Email").InnerText);
            var row = Rows().FindAll().Single();
            Assert.Equal(row.Start.AddDays(30), row.End);
            // A second call reports the same 30 days, so it does not start the trial again.
            Assert.Equal(30, License.get().DaysRemainingIfTrial);
        }

        /// <summary>
        /// The trials shown are one that ended yesterday, one that spans 45 days, and one that
        /// starts two days from now.
        /// </summary>
        [Theory]
        [InlineData(-31, -1, false)]
        [InlineData(-40, 5, false)]
        [InlineData(2, 32, true)]
        public void EndedOrAlteredTrialIsLiteAndMustRegister(int startDays, int endDays, bool keepSecret)
        {
            FreshStore();
            License.get();
            var row = Rows().FindAll().Single();
            var now = DateTime.Now;
            row.Start = now.AddDays(startDays);
            row.End = now.AddDays(endDays);
            if (keepSecret)
                row.Secret = License.computeCrc(row.Start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss") + "|" + row.End.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"));
            Rows().Update(row);

            var license = License.get();

            Assert.True(license.IsLite);
            Assert.True(license.License.MustRegister);
            Assert.Equal(ProductOperationMode.Lite, license.License.OperationMode);
            Assert.Equal(0, license.DaysRemainingIfTrial);
        }

        [Fact]
        public void LicenceFileIsRefusedAndLicenseInvalidSaysWhy()
        {
            FreshStore();
            // A licence file whose signature cannot be verified.
            File.WriteAllText(License.licenseFile, "<License><Type>Professional</Type><Contact><Email>a@b.c</Email></Contact><Signature>c2lnbmVk</Signature></License>");
            LicenseInvalid sent = null;
            using var listener = HubF.cache.Invoke(typeof(LicenseInvalid)).Subscribe(m => sent = (LicenseInvalid)m);

            // verifyLicense throws with the reason. get then falls back to the trial and publishes
            // LicenseInvalid with that same message.
            var refused = Assert.Throws<InvalidDataException>(() => License.verifyLicense());
            var license = License.get();
            // The file is removed at once so that later tests start without it.
            File.Delete(License.licenseFile);

            Assert.Contains("cannot be verified", refused.Message);
            Assert.True(sent.Reason.HasError);
            Assert.Equal(refused.Message, sent.Reason.ValidationError);
            Assert.Equal(LicenseMode.Trial, license.License.Mode);
            Assert.False(license.IsLite);
        }
    }
}
