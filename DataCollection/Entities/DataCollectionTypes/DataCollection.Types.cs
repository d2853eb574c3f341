/*
 * Builds a collection item from a GenericFile description. A directory contributes its top-level
 * files minus the excluded ones, and a single path is passed on as one file. Any exception is
 * logged, so construction still completes.
 */
using System;
using EPNetUtils.Core;
using System.IO;
using DataCollection.Data;
using DataCollection.Parsers;
using System.Runtime.ExceptionServices;
using EPNetUtils.Helper.Log;
using EPNetUtils;
using DataCollection.Const;
using DataCollection.Helper;
using System.Xml.Serialization;
using DataCollection.Settings;

namespace DataCollection.Entities.DataCollectionTypes
{
    public class GenericInfo : DataTypeBase
    {
        public GenericInfo(GenericFile genericFile)
        {
            try
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Set data Type: {0} to collect", this.GetType().Name);

                if (genericFile.IsDirectory)
                {
                    if (Directory.Exists(genericFile.Path))
                    {
                        // Directory.GetFiles lists only the top level, not subdirectories. A
                        // directory that does not exist adds no files and logs nothing.
                        SetFiles(Directory.GetFiles(genericFile.Path), genericFile.ExcludedFile);
                    }
                }
                else
                {
                    SetFile(genericFile.Path);
                }
            }
            catch (Exception eec)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during logs Init, Exeption: {0}", eec.ToString());
            }
        }
    }
}
