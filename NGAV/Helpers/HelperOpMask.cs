/*
 * Translates driver operation bit masks for files and registry into '|'-joined operation names,
 * validates name lists written in rules, and tests whether a record's names overlap a rule's
 * names. MatchFileMask and MatchedRegMask produce the record side; IsMatched compares it with a
 * rule mask, which the IsValid methods can check beforehand.
 */
using NGAV.Const;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NGAV.Helpers
{
    /// <summary>
    /// class for file opermask management
    /// </summary>
    public class HelperOpMask
    {
        /// <summary>
        /// check if received OpMask matches rile Operation Mask
        /// </summary>
        /// <param name="opMask">rule operation mask</param>
        /// <param name="recOpMask">event operation mask</param>
        /// <returns></returns>
        public static bool IsMatched(string opMask, string recOpMask)
        {
            // Example: rule "write|delete" against record "read|write" returns true at the "write"
            // token.
            string[] opMaskSpited = opMask.Split('|');
            foreach (string mask in opMaskSpited)
            {
                // Substring test, not token equality; an empty token, such as one from a trailing
                // '|', matches any record mask.
                if (recOpMask.Contains(mask))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// match intenral mask to rules mask
        /// </summary>
        /// <param name="recOpMask"></param>
        /// <returns></returns>
        public static string MatchFileMask(long recOpMask)
        {
            // Success and failure bits map to the same name, each name is added at most once, and
            // the order is fixed: create, write, read, rename, delete.
            List<string> opMask = new List<string>();
            if ((recOpMask & FileOpMask.Create) != 0 || (recOpMask & FileOpMask.CreateFail) != 0)
                opMask.Add(FileOpMaskName.create);
            if ((recOpMask & FileOpMask.Write) != 0 ||
                (recOpMask & FileOpMask.WriteFail) != 0 ||
                (recOpMask & FileOpMask.MapWrite) != 0 ||
                (recOpMask & FileOpMask.Overwritten) != 0)
                opMask.Add(FileOpMaskName.write);
            if ((recOpMask & FileOpMask.MapReadSpecial) != 0 ||
                (recOpMask & FileOpMask.Read) != 0 ||
                (recOpMask & FileOpMask.ReadFail) != 0 ||
                (recOpMask & FileOpMask.Readspecial) != 0 ||
                (recOpMask & FileOpMask.MapRead) != 0 ||
                (recOpMask & FileOpMask.Queryinfo) != 0 ||
                (recOpMask & FileOpMask.QueryinfoFailed) != 0)
                opMask.Add(FileOpMaskName.read);
            if ((recOpMask & FileOpMask.Rename) != 0 || (recOpMask & FileOpMask.RenameFail) != 0)
                opMask.Add(FileOpMaskName.rename);
            if ((recOpMask & FileOpMask.Delete) != 0 || (recOpMask & FileOpMask.DeleteFail) != 0)
                opMask.Add(FileOpMaskName.delete);
            // Example: Create plus Read bits give "create|read"; a mask with none of the listed
            // bits gives an empty string.
            return String.Join("|", opMask);
        }

        /// <summary>
        /// Registry counterpart with fixed order create, modify, delete, read; rename, replace,
        /// restore and flush count as modify.
        /// </summary>
        public static string MatchedRegMask(long recOpMask)
        {
            List<string> opMask = new List<string>();
            if ((recOpMask & RegistryOpMask.CreateKey) != 0 ||
               (recOpMask & RegistryOpMask.LoadKey) != 0)
                opMask.Add(RegistryOpMaskName.create);
            if ((recOpMask & RegistryOpMask.SetInformationKey) != 0 ||
                (recOpMask & RegistryOpMask.SetKeySecurity) != 0 ||
                (recOpMask & RegistryOpMask.SetValueKey) != 0 ||
                (recOpMask & RegistryOpMask.RenameKey) != 0 ||
                (recOpMask & RegistryOpMask.ReplaceKey) != 0 ||
                (recOpMask & RegistryOpMask.RestoreKey) != 0 ||
                (recOpMask & RegistryOpMask.FlushKey) != 0)
                opMask.Add(RegistryOpMaskName.modify);
            if ((recOpMask & RegistryOpMask.DeleteKey) != 0 ||
                (recOpMask & RegistryOpMask.DeleteValueKey) != 0 ||
                (recOpMask & RegistryOpMask.UnloadKey) != 0)
                opMask.Add(RegistryOpMaskName.delete);
            if ((recOpMask & RegistryOpMask.EnumerateKey) != 0 ||
                (recOpMask & RegistryOpMask.EnumerateValueKey) != 0 ||
                (recOpMask & RegistryOpMask.QueryKey) != 0 ||
                (recOpMask & RegistryOpMask.QueryKeyName) != 0 ||
                (recOpMask & RegistryOpMask.QueryMultipleValueKey) != 0 ||
                (recOpMask & RegistryOpMask.QueryValueKey) != 0)
                opMask.Add(RegistryOpMaskName.read);
            return String.Join("|", opMask);
        }

        /// <summary>
        /// Every token must exactly equal one file operation name; matching is case-sensitive,
        /// duplicates pass, and an empty string fails because Split returns one empty token.
        /// </summary>
        public static bool IsValidFileOpMask(string opMask)
        {
            string[] opMaskSpited = opMask.Split('|');
            foreach (string optype in opMaskSpited)
            {
                if (optype != FileOpMaskName.create && optype != FileOpMaskName.write && optype != FileOpMaskName.read && optype != FileOpMaskName.rename && optype != FileOpMaskName.delete)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule for the four registry operation names.
        /// </summary>
        public static bool IsValidRegOpMask(string opMask)
        {
            string[] opMaskSpited = opMask.Split('|');
            foreach (string optype in opMaskSpited)
            {
                if (optype != RegistryOpMaskName.create && optype != RegistryOpMaskName.modify && optype != RegistryOpMaskName.delete && optype != RegistryOpMaskName.read)
                {
                    return false;
                }
            }
            return true;
        }
    }


}
