using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EPNetUtils.Helper;
using FR.Entities.Enum;
using System.Security.Cryptography.X509Certificates;

namespace FR.Entities.DTOs
{
    /// <summary>
    /// Both flag sets travel as lists of names, not as numeric enum values, so a reader sees
    /// "Verified" rather than 4. The nullable fields below keep "never set" apart from "set to zero
    /// flags".
    /// </summary>
    [DataContract(Name = "CertificateResultDTO", Namespace = "")]
    public class CertificateResultDTO
    {
        /// <summary>
        /// The _flags
        /// </summary>
        private CertificateProcessFlags? _ProcessFlags = null;
        /// <summary>
        /// The _flags
        /// </summary>
        private X509ChainStatusFlags? _ChainStatusFlags = null;

        /// <summary>
        /// The _flags coll
        /// </summary>
        private ProcessFlagCollection _ProcessFlagsColl = null;
        /// <summary>
        /// The _flags coll
        /// </summary>
        private ChainStatusFlagCollection _ChainStatusFlagsColl = null;

        /// <summary>
        /// FilePath has a private setter; DataContractSerializer still fills it on deserialization,
        /// and outside code can set it only through the constructor.
        /// </summary>
        [DataMember]
        public string FilePath { get; private set; }

        [DataMember]
        public CertificateCategory? Category { get; set; }

        [DataMember]
        public string SubjectCommonName { get; set; }

        /// <summary>
        /// Gets or sets the process flags serialized.
        /// </summary>
        /// <value>The process flags serialized.</value>
        [DataMember(Name = "ProcessFlags")]
        public ProcessFlagCollection ProcessFlagsSerialized 
        {
            // Serialization reads the enum value through the ProcessFlags getter, so a received
            // list is converted first and a round trip writes back the flags as currently combined.
            get { return new ProcessFlagCollection(ProcessFlags.ToIEnumerableString()); }
            // Only stores the received names; they become enum values lazily, on the first
            // ProcessFlags read while _ProcessFlags is still null.
            set { _ProcessFlagsColl = value; }
        }
        /// <summary>
        /// Gets or sets the chain status flags serialized.
        /// </summary>
        /// <value>The chain status flags serialized.</value>
        [DataMember(Name = "ChainStatusFlags")]
        public ChainStatusFlagCollection ChainStatusFlagsSerialized
        {
            // Same as ProcessFlagsSerialized: the outgoing list always comes from the current
            // ChainStatusFlags value.
            get { return new ChainStatusFlagCollection(ChainStatusFlags.ToIEnumerableString()); }
            set { _ChainStatusFlagsColl = value; }
        }

        /// <summary>
        /// Trusted only when all hold: the category is Good or GoodRoot, Verified is set, and the
        /// subject name or the thumbprint was found in the local DB. For example, Good with
        /// Verified|ThumbprintFoundLocalDB (4|256 = 260) is trusted, but Good with Verified alone
        /// is not. A null category or null flags give false.
        /// </summary>
        public bool IsTrusted
        {
            get
            {
                // ProcessFlags is read through the getter here, so a deserialized list of names
                // gets converted before the checks run.
                return (Category != null
                    && ProcessFlags != null
                    && (Category == CertificateCategory.Good || Category == CertificateCategory.GoodRoot)
                    && ((CertificateProcessFlags)ProcessFlags).HasFlag(CertificateProcessFlags.Verified)
                    && (((CertificateProcessFlags)ProcessFlags).HasFlag(CertificateProcessFlags.SubjectNameFoundLocalDB)
                        || ((CertificateProcessFlags)ProcessFlags).HasFlag(CertificateProcessFlags.ThumbprintFoundLocalDB)));
            }
        }

        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        /// <value>The flags.</value>
        public CertificateProcessFlags? ProcessFlags
        {
            get
            {
                // Conversion runs only once. After a value is set, or once the list has been
                // turned into flags, a later change to _ProcessFlagsColl is ignored. An empty list
                // leaves the value null.
                if (_ProcessFlagsColl != null && _ProcessFlagsColl.Count > 0 && _ProcessFlags == null)
                {
                    var flags = EnumHelper.GetEnumFromKey<CertificateProcessFlags>(_ProcessFlagsColl);
                    // Starting from the first element and then OR-ing every element, the first one
                    // included, gives the same result as a plain fold, because OR with itself
                    // changes nothing. For example, ["Verified","Trusted"] gives 4|8 = 12.
                    _ProcessFlags = flags.FirstOrDefault();
                    flags.ToList().ForEach(i => { _ProcessFlags = (_ProcessFlags | i); });
                }
                return _ProcessFlags;
            }
            // A direct set takes precedence; the lazy conversion above then never overwrites it.
            set { _ProcessFlags = value; }
        }
        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        /// <value>The flags.</value>
        public X509ChainStatusFlags? ChainStatusFlags
        {
            get
            {
                // Same one-time lazy conversion as ProcessFlags. An empty or absent list leaves
                // ChainStatusFlags null.
                if (_ChainStatusFlagsColl != null && _ChainStatusFlagsColl.Count > 0 && _ChainStatusFlags == null)
                {
                    var flags = EnumHelper.GetEnumFromKey<X509ChainStatusFlags>(_ChainStatusFlagsColl);
                    _ChainStatusFlags = flags.FirstOrDefault();
                    // ORs every parsed X509ChainStatusFlags name into one value; repeated names
                    // have no further effect.
                    flags.ToList().ForEach(i => { _ChainStatusFlags = (_ChainStatusFlags | i); });
                }
                return _ChainStatusFlags;
            }
            set { _ChainStatusFlags = value; }
        }


        /// <summary>
        /// Handles the <see cref="E:Deserializing" /> event.
        /// </summary>
        /// <param name="context">The context.</param>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // DataContractSerializer runs no constructor, so the collections are created here. If
            // the payload has no flag lists they stay empty, and the lazy getters then return
            // null.
            Initialize();
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            _ProcessFlagsColl = new ProcessFlagCollection();
            _ChainStatusFlagsColl = new ChainStatusFlagCollection();
        }
        /// <summary>
        /// Convert the DTO to a string
        /// </summary>
        /// <param name="Indent">Should we beautify the string?</param>
        /// <returns>The converted string</returns>
        public string ToString(bool Indent)
        {
            // Serializes through the DataMember properties, so the flag sets come out as name
            // lists from the getters above.
            return XMLHelper.DataContractSerialize<CertificateResultDTO>(this, Indent);
        }
        /// <summary>
        /// Convert the DTO to a string
        /// </summary>
        /// <returns>The converted string</returns>
        public override string ToString()
        {
            return ToString(false);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateResultDTO"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        public CertificateResultDTO(string path)
        {
            FilePath = path;
            // Gives empty, non-null collections so the lazy getters find nothing to convert until
            // a payload or setter supplies values.
            Initialize();
        }
        /// <summary>
        /// Adds the flag.
        /// </summary>
        /// <param name="flag">The flag.</param>
        public void AddProcessFlag(CertificateProcessFlags flag)
        {
            // A null value is replaced by the flag itself rather than OR-ed, because OR with a
            // null nullable yields null and would drop the flag.
            if (ProcessFlags != null)
            {
                ProcessFlags = (ProcessFlags | flag);
            }
            else
            {
                ProcessFlags = flag;
            }
        }
        #region Sub Collection
        /// <summary>
        /// Class ProcessFlagCollection.
        /// Implements the <see cref="System.Collections.Generic.List{System.String}" />
        /// </summary>
        /// <seealso cref="System.Collections.Generic.List{System.String}" />
        [CollectionDataContract(ItemName = "ProcessFlag", Namespace = "")]
        public class ProcessFlagCollection : List<string>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ProcessFlagCollection"/> class.
            /// </summary>
            /// <param name="flags">The flags.</param>
            public ProcessFlagCollection(IEnumerable<string> flags) : base(flags) { }
            /// <summary>
            /// Initializes a new instance of the <see cref="ProcessFlagCollection"/> class.
            /// </summary>
            public ProcessFlagCollection() : base() { }
        }
        /// <summary>
        /// Class ChainStatusFlagCollection.
        /// Implements the <see cref="System.Collections.Generic.List{System.String}" />
        /// </summary>
        /// <seealso cref="System.Collections.Generic.List{System.String}" />
        [CollectionDataContract(ItemName = "ChainStatusFlag", Namespace = "")]
        public class ChainStatusFlagCollection : List<string>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ChainStatusFlagCollection"/> class.
            /// </summary>
            /// <param name="flags">The flags.</param>
            public ChainStatusFlagCollection(IEnumerable<string> flags) : base(flags) { }
            /// <summary>
            /// Initializes a new instance of the <see cref="ChainStatusFlagCollection"/> class.
            /// </summary>
            public ChainStatusFlagCollection() : base() { }
        }
        #endregion
    }
}
