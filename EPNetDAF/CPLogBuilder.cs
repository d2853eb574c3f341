/*
 * StringBuilder extensions that lay out one log record as a series of fields, each followed by a
 * separator string made from a single UTF-8 byte. AddHeader writes a fixed sequence of 21 fields,
 * most of them a substitution placeholder. AddBody then appends the caller's data joined by the
 * same separator. AddHeader must be called before AddBody, or the field positions will not line
 * up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EPNetUtils.Helper;




namespace EPNetDAF
{
    public static class CPLogBuilder
    {
        /// <summary>
        /// Both bytes are below 0x80, so each one decodes in UTF-8 to exactly one character.
        /// </summary>
        static readonly Byte LogSeparatorChar = 0x1E;
        static readonly Byte LogsubstitutionChar = 0x1A;
        
        static readonly String LogSeparator = Encoding.UTF8.GetString(new [] { LogSeparatorChar});//0x1E
        static readonly String Logsubstitution = Encoding.UTF8.GetString(new[] { LogsubstitutionChar });

        /// <summary>
        /// When separator is false, str is appended with nothing after it. A null str appends
        /// nothing, but the separator still follows.
        /// </summary>
        public static void AddString(this StringBuilder sb, String str, Boolean separator = true)
        {
            sb.Append(str);
            if (separator)
            {
                sb.Append(LogSeparator);
            }
        }
      
        public static void AddHeader(this StringBuilder sb, String eventId, String eventTypeString, LogConvertorSeverity severity, String productName, String productDescription)
        {
            // Field order is fixed at 21 entries, and each ends with a separator. Inserting or
            // removing a call shifts every later field for the reader of the record.
            AddString(sb,eventId);                          //EventID
            AddSubstitution(sb);//MessageIdentifier
            AddSubstitution(sb);//documentationLink
            AddSubstitution(sb);//specificProductCode
            AddSubstitution(sb);//destinationMachine
            AddSubstitution(sb);//traceNumber
            AddSubstitution(sb);//customerGuid
            AddSubstitution(sb);//eventOccurranceFrequency
            AddString(sb, eventTypeString);
            AddSubstitution(sb);//operationTemplate
            AddSubstitution(sb);//userFriendlyeventTypeString
            // The severity is written as the string that GetEnumStringAttribute returns for it,
            // not as the member name.
            AddString(sb, severity.GetEnumStringAttribute());                 //Severity
            AddString(sb, productName);//productName
            AddString(sb, productDescription);
            AddSubstitution(sb);//customerProductName
            AddSubstitution(sb);//subsystem
            AddSubstitution(sb);//errorNumber
            AddSubstitution(sb);//ErrorDescription
            AddSubstitution(sb);//remedyActionGuide
            AddSubstitution(sb);//securityFeatures
            AddSubstitution(sb);//analyzerName
        }
      
        /// <summary>
        /// No separator follows the last item. An empty sequence adds nothing, so the header's last
        /// separator ends the record. A null sequence makes String.Join throw.
        /// </summary>
        public static void AddBody(this StringBuilder sb, IEnumerable<String> userSpecificData)
        {
            sb.Append(String.Join(LogSeparator, userSpecificData));
        }

        /// <summary>
        /// A placeholder field: the substitution character followed by the separator.
        /// </summary>
        static void AddSubstitution(this StringBuilder sb)
        {
            sb.Append(Logsubstitution);
            sb.Append(LogSeparator);
        }
    }
}
