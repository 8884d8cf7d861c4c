/*
 * Holds one license record as a mutable, serializable set of values: creation and update audit
 * fields, a validity window from Start to End, a type string, a secret and a registration flag.
 * Each public property reads and writes its backing field directly, with no checks and no change
 * notices, so Start may be set after End or a string left null.
 */
using System;

namespace Renranex.IO
{
    [Serializable]
    public class DbLicense
    {
        internal int licenseId;
        internal string createdBy;
        internal DateTime createdDate;
        internal string updatedBy;
        internal DateTime updatedDate;
        /// <summary>
        /// legacyId has no public property, so only code inside this assembly can read or set it.
        /// </summary>
        internal int legacyId;
        internal DateTime startDt;
        internal DateTime endDt;
        internal bool isRegistered;
        internal string licType;
        internal string key;

        public int Id
        {
            get { return licenseId; }
            set { licenseId = value; }
        }

        public string CreatedBy
        {
            get { return createdBy; }
            set { createdBy = value; }
        }

        public DateTime CreatedDate
        {
            get { return createdDate; }
            set { createdDate = value; }
        }

        public string UpdatedBy
        {
            get { return updatedBy; }
            set { updatedBy = value; }
        }

        public DateTime UpdatedDate
        {
            get { return updatedDate; }
            set { updatedDate = value; }
        }

        public DateTime Start
        {
            get { return startDt; }
            set { startDt = value; }
        }

        public DateTime End
        {
            get { return endDt; }
            set { endDt = value; }
        }

        public string Type
        {
            get { return licType; }
            set { licType = value; }
        }

        public string Secret
        {
            get { return key; }
            set { key = value; }
        }

        public bool IsRegistered
        {
            get { return isRegistered; }
            set { isRegistered = value; }
        }
    }
}
