/*
 * Plain data types for a device: its capacities and current counts, user records, and an
 * access-time schedule built from fixed-size slot containers. There are eight weeks or eight days,
 * each week holds seven days, each day five sections, and each section a start and end time,
 * alongside eight access groups. Every container reaches its slots both through a zero-based
 * indexer and through named properties that read and write the same fields. Putting a week or day
 * into one of the eight slots stamps it with the one-based number of that slot, so the object
 * carries its slot with it.
 */
using System;
namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// Device figures as a set of independent settable properties, with no checks or relations
    /// enforced between them.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Leaves the strings and Mac unset; the integers start at zero and Time at DateTime's
        /// default.
        /// </summary>
        public DeviceInfo() 
        {

        }
        /// <summary>
        /// Copies every property of the given instance one by one; passing null throws
        /// NullReferenceException on the first read.
        /// </summary>
        public DeviceInfo(DeviceInfo deviceInfo)
        {
            ModelName = deviceInfo.ModelName;
            MaxUserStorage = deviceInfo.MaxUserStorage;
            MaxFaceStorage = deviceInfo.MaxFaceStorage;
            MaxFingerStorage = deviceInfo.MaxFingerStorage;
            MaxCardStorage = deviceInfo.MaxCardStorage;
            MaxPasswordStorage = deviceInfo.MaxPasswordStorage;
            MaxTrafficStorage = deviceInfo.MaxTrafficStorage;
            UserCount = deviceInfo.UserCount;
            FaceCount = deviceInfo.FaceCount;
            FingerCount = deviceInfo.FingerCount;
            CardCount = deviceInfo.CardCount;
            PasswordCount = deviceInfo.PasswordCount;
            TrafficCount = deviceInfo.TrafficCount;
            NewTrafficCount = deviceInfo.NewTrafficCount;
            NetInUse = deviceInfo.NetInUse;
            FpALgo = deviceInfo.FpALgo;
            Firmware = deviceInfo.Firmware;
            Time = deviceInfo.Time;
            Mac = deviceInfo.Mac;
        }
        public string ModelName { get; set; }
        public int MaxUserStorage { get; set; }
        public int MaxFaceStorage { get; set; }
        public int MaxFingerStorage { get; set; }
        public int MaxCardStorage { get; set; }
        public int MaxPasswordStorage { get; set; }
        public int MaxTrafficStorage { get; set; }
        public int UserCount { get; set; }
        public int FaceCount { get; set; }
        public int FingerCount { get; set; }
        public int CardCount { get; set; }
        public int PasswordCount { get; set; }
        public int TrafficCount { get; set; }
        public int NewTrafficCount { get; set; }
        public int NetInUse { get; set; }
        public string FpALgo { get; set; }
        public string Firmware { get; set; }
        public DateTime Time { get; set; }
        public MAC Mac { get; set; }
    }
    /// <summary>
    /// Identity fields that User builds on; name and alias may be null.
    /// </summary>
    public class UserBase
    {
        public UserBase(long userID, string? name, string? aliasID, bool admin, IdentificationType identificationType)
        {
            this.UserID = userID;
            this.AliasID = aliasID;
            this.Admin = admin;
            this.IdentificationType = identificationType;
            this.Name = name;
        }
        public string? Name { get; set; }
        public long UserID { get; set; }
        public string? AliasID { get; set; }
        public bool Admin { get; set; }
        public IdentificationType IdentificationType { get; set; }
    }
    public class User : UserBase
    {
        /// <summary>
        /// Sets only ID and type: name and alias are null, Admin and Enable false, VerifyMode at
        /// its default, and every credential null.
        /// </summary>
        public User(long userID, IdentificationType identificationType) : base(userID, null, null, false, identificationType)
        {
        }
        /// <summary>
        /// Each credential is null when the user has none of that kind; the face and finger arrays
        /// are stored as the same references, not copied.
        /// </summary>
        public User(byte[]? face, byte[]? finger, int? password, long? card, long userID, string? name, string? aliasID, bool admin, bool enable, VerifyMode verifyMode, IdentificationType identificationType) : base(userID, name, aliasID, admin, identificationType)
        {
            Enable = enable;
            VerifyMode = verifyMode;
            Face = face;
            Finger = finger;
            Password = password;
            Card = card;
        }
        public bool Enable { get; set; }
        public VerifyMode VerifyMode { get; set; }
        public byte[]? Face { get; set; }
        public byte[]? Finger { get; set; }
        public int? Password { get; set; }
        public long? Card { get; set; }
    }

    /// <summary>
    /// Eight week slots: index 0..7 maps to One..Eight, and each stored week gets UID 1..8 to
    /// match.
    /// </summary>
    public class AccessWeeks
    {
        private AccessWeek? prvOne;
        private AccessWeek? prvTwo;
        private AccessWeek? prvThree;
        private AccessWeek? prvFour;
        private AccessWeek? prvFive;
        private AccessWeek? prvSix;
        private AccessWeek? prvSeven;
        private AccessWeek? prvEight;
        /// <summary>
        /// Indexes outside 0..7 read as null and writes to them are ignored. Storing a week sets
        /// its UID to index plus one, e.g. this[2] = week gives week.UID 3. Storing null empties
        /// the slot and leaves the old week's UID unchanged.
        /// </summary>
        public AccessWeek? this[int parameter]
        {
            get
            {
                switch (parameter)
                {
                    case 0: return this.prvOne;
                    case 1: return this.prvTwo;
                    case 2: return this.prvThree;
                    case 3: return this.prvFour;
                    case 4: return this.prvFive;
                    case 5: return this.prvSix;
                    case 6: return this.prvSeven;
                    case 7: return this.prvEight;
                    default: return null;
                }
            }
            set
            {
                switch (parameter)
                {
                    case 0: this.prvOne = value; if (value != null) value.UID = 1; break;
                    case 1: this.prvTwo = value; if (value != null) value.UID = 2; break;
                    case 2: this.prvThree = value; if (value != null) value.UID = 3; break;
                    case 3: this.prvFour = value; if (value != null) value.UID = 4; break;
                    case 4: this.prvFive = value; if (value != null) value.UID = 5; break;
                    case 5: this.prvSix = value; if (value != null) value.UID = 6; break;
                    case 6: this.prvSeven = value; if (value != null) value.UID = 7; break;
                    case 7: this.prvEight = value; if (value != null) value.UID = 8; break;
                }
            }
        }
        /// <summary>
        /// The named properties share fields and UID stamping with the indexer, so One and this[0]
        /// are the same slot.
        /// </summary>
        public AccessWeek? One
        {
            get { return prvOne; }
            set { prvOne = value; if (value != null) value.UID = 1; }
        }
        public AccessWeek? Two
        {
            get { return prvTwo; }
            set { prvTwo = value; if (value != null) value.UID = 2; }
        }
        public AccessWeek? Three
        {
            get { return prvThree; }
            set { prvThree = value; if (value != null) value.UID = 3; }
        }
        public AccessWeek? Four
        {
            get { return prvFour; }
            set { prvFour = value; if (value != null) value.UID = 4; }
        }
        public AccessWeek? Five
        {
            get { return prvFive; }
            set { prvFive = value; if (value != null) value.UID = 5; }
        }
        public AccessWeek? Six
        {
            get { return prvSix; }
            set { prvSix = value; if (value != null) value.UID = 6; }
        }
        public AccessWeek? Seven
        {
            get { return prvSeven; }
            set { prvSeven = value; if (value != null) value.UID = 7; }
        }
        public AccessWeek? Eight
        {
            get { return prvEight; }
            set { prvEight = value; if (value != null) value.UID = 8; }
        }
    }
    public class AccessWeek
    {
        /// <summary>
        /// One-based slot number written by AccessWeeks, 0 until the week is placed there; a week
        /// stored in two slots keeps the UID of the last assignment.
        /// </summary>
        internal byte UID;
        /// <summary>
        /// Index 0 is Monday through 6 for Sunday; other indexes read null and writes to them are
        /// ignored. Unlike AccessWeeks, nothing is stamped on the stored day.
        /// </summary>
        public AccessDay? this[int parameter]
        {
            get
            {
                switch (parameter)
                {
                    case 0: return Monday;
                    case 1: return this.Tuesday;
                    case 2: return this.Wednesday;
                    case 3: return this.Thursday;
                    case 4: return this.Friday;
                    case 5: return this.Saturday;
                    case 6: return this.Sunday;
                    default: return null;
                }
            }
            set
            {
                switch (parameter)
                {
                    case 0: this.Monday = value; break;
                    case 1: this.Tuesday = value; break;
                    case 2: this.Wednesday = value; break;
                    case 3: this.Thursday = value; break;
                    case 4: this.Friday = value; break;
                    case 5: this.Saturday = value; break;
                    case 6: this.Sunday = value; break;
                }
            }
        }
        public AccessDay? Monday { get; set; }
        public AccessDay? Tuesday { get; set; }
        public AccessDay? Wednesday { get; set; }
        public AccessDay? Thursday { get; set; }
        public AccessDay? Friday { get; set; }
        public AccessDay? Saturday { get; set; }
        public AccessDay? Sunday { get; set; }

        /// <summary>
        /// Two weeks are equal when each day slot holds the same AccessDay object or both are null.
        /// Because AccessDay defines no == or != operator, != compares references here, so
        /// AccessDay.Equals takes no part.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (!(obj is AccessWeek access)) return false;
            if (access.Monday != Monday) return false;
            if (access.Tuesday != Tuesday) return false;
            if (access.Wednesday != Wednesday) return false;
            if (access.Thursday != Thursday) return false;
            if (access.Friday != Friday) return false;
            if (access.Saturday != Saturday) return false;
            if (access.Sunday != Sunday) return false;
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Eight day slots laid out like AccessWeeks: index 0..7 maps to One..Eight, and each stored
    /// day gets UID 1..8.
    /// </summary>
    public class AccessDays
    {
        private AccessDay? prvOne;
        private AccessDay? prvTwo;
        private AccessDay? prvThree;
        private AccessDay? prvFour;
        private AccessDay? prvFive;
        private AccessDay? prvSix;
        private AccessDay? prvSeven;
        private AccessDay? prvEight;
        /// <summary>
        /// Out-of-range indexes read as null and writes to them are ignored; e.g. this[7] = day
        /// sets day.UID to 8, while this[8] = day changes nothing.
        /// </summary>
        public AccessDay? this[int parameter]
        {
            get
            {
                switch (parameter)
                {
                    case 0: return this.prvOne;
                    case 1: return this.prvTwo;
                    case 2: return this.prvThree;
                    case 3: return this.prvFour;
                    case 4: return this.prvFive;
                    case 5: return this.prvSix;
                    case 6: return this.prvSeven;
                    case 7: return this.prvEight;
                    default: return null;
                }
            }
            set
            {
                switch (parameter)
                {
                    case 0: this.prvOne = value; if (value != null) value.UID = 1; break;
                    case 1: this.prvTwo = value; if (value != null) value.UID = 2; break;
                    case 2: this.prvThree = value; if (value != null) value.UID = 3; break;
                    case 3: this.prvFour = value; if (value != null) value.UID = 4; break;
                    case 4: this.prvFive = value; if (value != null) value.UID = 5; break;
                    case 5: this.prvSix = value; if (value != null) value.UID = 6; break;
                    case 6: this.prvSeven = value; if (value != null) value.UID = 7; break;
                    case 7: this.prvEight = value; if (value != null) value.UID = 8; break;
                }
            }
        }
        /// <summary>
        /// Named access to the same eight fields as the indexer, stamping the same UIDs.
        /// </summary>
        public AccessDay? One
        {
            get { return prvOne; }
            set { prvOne = value; if (value != null) value.UID = 1; }
        }
        public AccessDay? Two
        {
            get { return prvTwo; }
            set { prvTwo = value; if (value != null) value.UID = 2; }
        }
        public AccessDay? Three
        {
            get { return prvThree; }
            set { prvThree = value; if (value != null) value.UID = 3; }
        }
        public AccessDay? Four
        {
            get { return prvFour; }
            set { prvFour = value; if (value != null) value.UID = 4; }
        }
        public AccessDay? Five
        {
            get { return prvFive; }
            set { prvFive = value; if (value != null) value.UID = 5; }
        }
        public AccessDay? Six
        {
            get { return prvSix; }
            set { prvSix = value; if (value != null) value.UID = 6; }
        }
        public AccessDay? Seven
        {
            get { return prvSeven; }
            set { prvSeven = value; if (value != null) value.UID = 7; }
        }
        public AccessDay? Eight
        {
            get { return prvEight; }
            set { prvEight = value; if (value != null) value.UID = 8; }
        }
    }
    public class AccessDay
    {
        /// <summary>
        /// One-based slot number written by AccessDays, 0 until the day is placed there.
        /// </summary>
        internal byte UID;
        /// <summary>
        /// Index 0..4 maps to SectionOne..SectionFive; any other index reads null and is ignored on
        /// write.
        /// </summary>
        public AccessSection? this[int parameter]
        {
            get
            {
                switch (parameter)
                {
                    case 0: return this.SectionOne;
                    case 1: return this.SectionTwo;
                    case 2: return this.SectionThree;
                    case 3: return this.SectionFour;
                    case 4: return this.SectionFive;
                    default: return null;
                }
            }
            set
            {
                switch (parameter)
                {
                    case 0: this.SectionOne = value; break;
                    case 1: this.SectionTwo = value; break;
                    case 2: this.SectionThree = value; break;
                    case 3: this.SectionFour = value; break;
                    case 4: this.SectionFive = value; break;
                }
            }
        }
        public AccessSection? SectionOne { get; set; }
        public AccessSection? SectionTwo { get; set; }
        public AccessSection? SectionThree { get; set; }
        public AccessSection? SectionFour { get; set; }
        public AccessSection? SectionFive { get; set; }

        /// <summary>
        /// Equal when each of the five section slots holds the same AccessSection object or both
        /// are null; != compares references, so the section time tolerance plays no part here.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (!(obj is AccessDay access)) return false;
            if (access.SectionOne != SectionOne) return false;
            if (access.SectionTwo != SectionTwo) return false;
            if (access.SectionThree != SectionThree) return false;
            if (access.SectionFour != SectionFour) return false;
            if (access.SectionFive != SectionFive) return false;
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    public class AccessSection
    {
        /// <summary>
        /// Index 0 is Start; any other index, negative ones included, is End.
        /// </summary>
        public TimeSpan this[int parameter]
        {
            get
            {
                if (parameter == 0) return Start;
                else return End;
            }
            set
            {
                if (parameter == 0) Start = value; else End = value;
            }
        }
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
        /// <summary>
        /// Sections match when both Start and End differ by strictly less than five minutes in
        /// either direction. Example: 08:00–17:00 against 08:04–16:56 is equal, while 08:05 against
        /// 08:00 is not, because both bounds are exclusive. With this tolerance, A equal to B and B
        /// equal to C need not make A equal to C.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (!(obj is AccessSection section)) return false;
            TimeSpan start = section.Start - Start;
            TimeSpan end = section.End - End;
            TimeSpan max = TimeSpan.FromMinutes(5);
            TimeSpan min = TimeSpan.FromMinutes(-5);
            if (min < start && start < max && min < end && end < max) return true;
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Eight access group slots, reached through an indexer and named properties over the same
    /// fields; unlike weeks and days, nothing is stamped on the stored group.
    /// </summary>
    public class AccessGroups
    {
        private AccessGroup prvOne;
        private AccessGroup prvTwo;
        private AccessGroup prvThree;
        private AccessGroup prvFour;
        private AccessGroup prvFive;
        private AccessGroup prvSix;
        private AccessGroup prvSeven;
        private AccessGroup prvEight;
        /// <summary>
        /// Indexes outside 0..7 read as null and writes to them are ignored.
        /// </summary>
        public AccessGroup this[int parameter]
        {
            get
            {
                switch (parameter)
                {
                    case 0: return this.prvOne;
                    case 1: return this.prvTwo;
                    case 2: return this.prvThree;
                    case 3: return this.prvFour;
                    case 4: return this.prvFive;
                    case 5: return this.prvSix;
                    case 6: return this.prvSeven;
                    case 7: return this.prvEight;
                    default: return null;
                }
            }
            set
            {
                switch (parameter)
                {
                    case 0: this.prvOne = value; break;
                    case 1: this.prvTwo = value; break;
                    case 2: this.prvThree = value; break;
                    case 3: this.prvFour = value; break;
                    case 4: this.prvFive = value; break;
                    case 5: this.prvSix = value; break;
                    case 6: this.prvSeven = value; break;
                    case 7: this.prvEight = value; break;
                }
            }
        }
        public AccessGroup One
        {
            get { return prvOne; }
            set { prvOne = value; }
        }
        public AccessGroup Two
        {
            get { return prvTwo; }
            set { prvTwo = value; }
        }
        public AccessGroup Three
        {
            get { return prvThree; }
            set { prvThree = value; }
        }
        public AccessGroup Four
        {
            get { return prvFour; }
            set { prvFour = value; }
        }
        public AccessGroup Five
        {
            get { return prvFive; }
            set { prvFive = value; }
        }
        public AccessGroup Six
        {
            get { return prvSix; }
            set { prvSix = value; }
        }
        public AccessGroup Seven
        {
            get { return prvSeven; }
            set { prvSeven = value; }
        }
        public AccessGroup Eight
        {
            get { return prvEight; }
            set { prvEight = value; }
        }
    }
}
