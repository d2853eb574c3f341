/*
 * Upload settings for the ZA destination. The constructor fixes the user name, password, user
 * agent, a timeout of 1800000 ms (30 minutes) and form-encoded content. DynamicComfiguration reads
 * the URL from the internal policy. The credentials come from an embedded string that
 * GetCredentials transforms.
 */
using DataCollection.Const;
using DataCollection.Entities.ServersTypes;
using System;

namespace DataCollection.ServersTypes
{
    public class EvnoNiaServer : ServerTypeBase
    {
        #region constructor
        public EvnoNiaServer()
        {
            string credentials = GetCredentials();
            // Splits at the first colon: the text before it is the user name and the rest is the
            // password, so "a:b:c" gives "a" and "b:c". With no colon the index is -1 and
            // Substring(0, -1) throws.
            int index = credentials.IndexOf(':');

            UserName = credentials.Substring(0, index);
            Password = credentials.Substring(index + 1, credentials.Length - index - 1);
            
            UserAgent = "INSTALL_UPLOAD_TEST";
            Timeout = 1800000;
            ContentType = CONTENT_TYPE.eCT_WWW_FORM;
            
        }

        #endregion

        #region override public method
        public override void DynamicComfiguration()
        {
            // Policy.Instance.InternalInfo must already be loaded, through Policy.Init or
            // ReloadInternalDCpolicy, or this line throws on null.
            URL = Settings.Policy.Instance.InternalInfo.ZAURI;
        }

        #endregion

        #region private method

        private string GetCredentials()
        {
            // Starts as null; appending a char to null yields a one-character string, so only an
            // empty input would return null.
            string endpoint = null;
            string Cs = "<ENCODED_USER>@<ENCODED_PASSWORD>";
            // Shifts each ASCII letter 13 places within its case, wrapping around the alphabet,
            // and turns '@' into ':'. It leaves every other character as it is.
            for (int i = 0; i < Cs.Length; i++)
            {
                char c = Cs[i];
                if (c >= 'a' && c <= 'z')
                {
                    c = (char)(c + ((c < 'n') ? 13 : -13));
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    c = (char)(c + ((c < 'N') ? 13 : -13));
                }
                else if (c == '@')
                {
                    c = ':';
                }
                endpoint += c;
            }
            return endpoint;
        }

        #endregion

    }
}
