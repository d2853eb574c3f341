using System;
using System.Collections;
using System.Collections.Generic;

namespace EPNetUtils.Helper
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The exception's Data entries as "key=value".
        /// </summary>
        public static IEnumerable<string> GetData(Exception exception)
        {
            foreach (DictionaryEntry entry in exception.Data)
                yield return entry.Key + "=" + entry.Value;
        }
    }
}
