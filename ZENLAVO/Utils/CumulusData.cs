/*
 * Stores licensing state for the Cumulus license manager as named values in the inherited settings
 * table. Each property reads through the base Get and writes through Set under its own constant
 * key. Reads fall back to a default when nothing is stored: 0 for the numeric values, SUCCESS for
 * the error code and null for the credential and license objects.
 */
using License;

namespace ZENLAVO.Utils
{
  public class CumulusData : Datastore, ICumulusData
  {
    //  Settings
    private const string SQL_LIC_CHECK_SETTING = "lic_LastChecked";
    private const string SQL_NO_USR_ERR_COUNT = "lic_NoUserErrCount";


    //  License
    private const string ActivationDBSetting = "ActivationAttempts";
    private const string ActGreenSinceDBSetting = "ActivationGreenSince";
    private const string CumulusActivatingEmail = "CumulusActivatingEmail";
    private const string CumulusCredentials = "CumulusCredentials";
    private const string CumulusCheckErrorCode = "CumulusCheckErrorCode";
    private const string CumulusLicense = "CumulusLicense";
    /// <summary>
    /// A reference-type constant can only be null. These typed null constants give the Get calls a
    /// default whose static type fixes the type read back.
    /// </summary>
    private const License.CumulusAPI.UserCredentials NullCredentials = null;
    private const License.CumulusAPI.License NullLicense = null;
    /// <summary>
    /// Getters that take a numeric default read .Value from Get's result, so a missing row yields 0
    /// rather than a null.
    /// </summary>
    public double LastSuccessfulCheck {
      get { return Get(SETTINGS_TABLE, SQL_LIC_CHECK_SETTING, (double)0).Value; }
      set { Set(SETTINGS_TABLE, SQL_LIC_CHECK_SETTING, value);}
    }

    public int ActivationAttempts {
      get { return Get(SETTINGS_TABLE, ActivationDBSetting, (int)0).Value; }
      set { Set(SETTINGS_TABLE, ActivationDBSetting, value); }
    }

    public double GracePeriodStarted {
      get { return Get(SETTINGS_TABLE, ActGreenSinceDBSetting, (double)0).Value; }
      set { Set(SETTINGS_TABLE, ActGreenSinceDBSetting, value);  }
    }
    /// <summary>
    /// Unlike the other getters, this one calls the two-argument Get with no default.
    /// </summary>
    public string LicenseEmail
    {
      get { return Get(SETTINGS_TABLE, CumulusActivatingEmail); }
      set { Set(SETTINGS_TABLE, CumulusActivatingEmail, value);  }
    }
    public License.CUMULUS_RETURN_CODE LastCheckErrorCode {
      get { return Get(SETTINGS_TABLE, CumulusCheckErrorCode , License.CUMULUS_RETURN_CODE.SUCCESS); }
      set { Set(SETTINGS_TABLE, CumulusCheckErrorCode, value);  }
    }
    public License.CumulusAPI.UserCredentials CredentialData {
      get { return Get(SETTINGS_TABLE, CumulusCredentials, NullCredentials);  }
      set { Set(SETTINGS_TABLE, CumulusCredentials, value);  }
    }
    public License.CumulusAPI.License LicenseData {
      get { return Get(SETTINGS_TABLE, CumulusLicense, NullLicense); }
      set { Set(SETTINGS_TABLE, CumulusLicense, value);  }
    }
  }
}
