using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.FSharp.Core;
using Renranex.IO;

namespace Renranex.Lib
{
    /// <summary>
    /// The licence in force. Without a licence file the program runs a 30-day trial, kept in a
    /// DbLicense row whose secret is computeCrc over its dates; once it has ended, or its dates no
    /// longer match the secret, the program runs in Lite mode and the user must register. A
    /// licence file is accepted only when its signature verifies against the maker's public key.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class License
    {
        internal const int trialDays = 30;

        /// <summary>
        /// Computes the trial's secret; the program sets it before the licence is first read.
        /// </summary>
        public static Func<string, string> computeCrc;

        /// <summary>
        /// The maker's public key for licence signatures. It is not part of this project, so no
        /// licence file can be verified.
        /// </summary>
        internal static readonly string publicKey = "";

        public static string licenseFile
        {
            get { return Path.Combine(AppData.path, "License.Renranex.lic"); }
        }

        /// <summary>
        /// The licence and its features. A refused licence file is reported with LicenseInvalid,
        /// and the trial goes on.
        /// </summary>
        public static ILicenseAndFeature get()
        {
            IBraviNoLicense license;
            try
            {
                license = verifyLicense();
            }
            catch (InvalidDataException ex)
            {
                license = trial();
                Hub.send(new LicenseInvalid(new ValidateLicenseOutput(license, null, true, ex.Message)));
            }
            return new LicenseAndFeature(license);
        }

        /// <summary>
        /// The trial when there is no licence file; a licence file is refused with
        /// InvalidDataException, whose message says why.
        /// </summary>
        public static IBraviNoLicense verifyLicense()
        {
            if (!File.Exists(licenseFile))
                return trial();
            var doc = new XmlDocument();
            try
            {
                doc.Load(licenseFile);
            }
            catch (XmlException ex)
            {
                throw new InvalidDataException("The licence file cannot be read: " + ex.Message);
            }
            var signature = doc.SelectSingleNode("//License/Signature");
            if (signature == null || string.IsNullOrWhiteSpace(signature.InnerText))
                throw new InvalidDataException("The licence file is not signed.");
            if (string.IsNullOrEmpty(publicKey))
                throw new InvalidDataException("The licence signature cannot be verified: no public key is installed.");
            throw new InvalidDataException("The licence signature does not match.");
        }

        /// <summary>
        /// The trial's row, made on the first start; the trial is in force from its start to its
        /// end, and only while its secret matches its dates.
        /// </summary>
        internal static IBraviNoLicense trial()
        {
            var licenses = Db.db.GetCollection<DbLicense>("DbLicense");
            var key = new TrialKey();
            var row = licenses.FindAll().FirstOrDefault();
            if (row == null)
            {
                var now = DateTime.Now;
                var start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Kind);
                row = new DbLicense
                {
                    CreatedBy = Environment.UserName,
                    CreatedDate = start,
                    Start = start,
                    End = start.AddDays(trialDays),
                    Type = LicenseMode.Trial.ToString(),
                    IsRegistered = false
                };
                row.Secret = key.GenerateSecret(row.Start, row.End);
                licenses.Insert(row);
            }
            bool inForce;
            try
            {
                key.ValidateSecret(row.Start, row.End, row.Secret);
                inForce = row.Start <= DateTime.Now && DateTime.Now <= row.End;
            }
            catch (InvalidDataException)
            {
                inForce = false;
            }
            return new TrialLicense(row.Start, row.End, inForce);
        }

        private sealed class TrialKey : ITrialKey
        {
            public string GenerateSecret(DateTime startDate, DateTime endDate)
            {
                return computeCrc(stamp(startDate) + "|" + stamp(endDate));
            }

            public void ValidateSecret(DateTime startDate, DateTime endDate, string secret)
            {
                if (GenerateSecret(startDate, endDate) != secret)
                    throw new InvalidDataException("The trial's secret does not match its dates.");
            }

            private static string stamp(DateTime date)
            {
                return date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        private sealed class TrialLicense : IBraviNoLicense
        {
            private readonly bool inForce;

            internal TrialLicense(DateTime start, DateTime end, bool inForce)
            {
                StartDate = start;
                EndDate = end;
                this.inForce = inForce;
                RawLicense = new XmlDocument();
                RawLicense.LoadXml(string.Format(CultureInfo.InvariantCulture,
                    "<License><Type>Trial</Type><Start>{0:o}</Start><End>{1:o}</End><Contact><Email></Email></Contact></License>", start, end));
            }

            public DateTime StartDate { get; private set; }
            public DateTime EndDate { get; private set; }
            public LicenseMode Mode => LicenseMode.Trial;
            public bool IsAboutToExpire => inForce && EndDate - DateTime.Now <= TimeSpan.FromDays(5);
            public XmlDocument RawLicense { get; private set; }
            public bool MustRegister => !inForce;
            public ProductOperationMode OperationMode => inForce ? ProductOperationMode.FeaturesOnly : ProductOperationMode.Lite;
        }

        private sealed class LicenseAndFeature : ILicenseAndFeature
        {
            internal LicenseAndFeature(IBraviNoLicense license)
            {
                License = license;
            }

            public IBraviNoLicense License { get; private set; }
            public bool IsLite => License.OperationMode == ProductOperationMode.Lite;
            public bool IsFeaturesWithSupport => License.OperationMode == ProductOperationMode.FeaturesAndSupport;
            public bool IsFeaturesOnly => License.OperationMode == ProductOperationMode.FeaturesOnly;

            public int DaysRemainingIfTrial
            {
                get
                {
                    if (License.Mode != LicenseMode.Trial || IsLite)
                        return 0;
                    return (int)Math.Ceiling((License.EndDate - DateTime.Now).TotalDays);
                }
            }
        }

        private sealed record ValidateLicenseOutput(IBraviNoLicense PreviousLicense, IBraviNoLicense NewLicense, bool HasError, string ValidationError) : IValidateLicenseOutput;
    }

    /// <summary>
    /// Sent when a licence file is refused; Reason says why.
    /// </summary>
    [Serializable]
    public class LicenseInvalid
    {
        public LicenseInvalid(IValidateLicenseOutput reason)
        {
            Reason = reason;
        }

        public IValidateLicenseOutput Reason { get; private set; }
    }
}

namespace Crc
{
    /// <summary>
    /// CRC-32 of a text's UTF-8 bytes, as eight hex digits.
    /// </summary>
    public static class Crc32
    {
        public static string Get(string text)
        {
            var crc = System.IO.Hashing.Crc32.HashToUInt32(System.Text.Encoding.UTF8.GetBytes(text));
            return crc.ToString("X8");
        }
    }
}
