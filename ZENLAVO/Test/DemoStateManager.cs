namespace ZENLAVO.Test
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using ZACSCommon;

    /// <summary>
    /// Do not edit. This is generated from a template.
    /// </summary>
    public class DemoStateManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor for properties class.
        /// </summary>
        /// <returns></returns>
        public DemoStateManager()
        {
            LicenseUserId = "demo.user@mail.example";
            LicenseDevice = "Neptune 5";
            LicenseKey = System.Guid.NewGuid().ToString();
            AffectedFileCount = 1;
            RepairedFileCount = 1;
            QuarantinedFileCount = 1;
            RestoredFileCount = 1;
            IsClientActivated = false;
            IsClientActivatedString = "false";
            EngineVersion = "8.60.1.2027";
        }

        int StateAsInt = 1;

        /// <summary>
        /// Increment the state as if the scanning went through all of the states
        /// </summary>
        public void IncrementAppState()
        {
            StateAsInt = (StateAsInt + 1);
            StateAsInt = StateAsInt % 20;
            this.ApplicationState = (smApplicationState)StateAsInt;
        }

        public void DecrementAppState()
        {
            StateAsInt = (StateAsInt - 1);
            if (StateAsInt < 0)
            {
                StateAsInt = 19;
            }
            this.ApplicationState = (smApplicationState)StateAsInt;
        }

        public smApplicationState ApplicationState
        {
            get
            {
                return this._state;
            }

            set
            {
                {
                    this._state = value;
                    this.RaisePropertyChanged("ApplicationState");
                    this.RaisePropertyChanged("State");
                    this.RaisePropertyChanged("AffectedFiles");
                    this.RaisePropertyChanged("AffectedFileCount");
                    this.RaisePropertyChanged("QuarantinedFileCount");
                    this.RaisePropertyChanged("QuarantinedFiles");
                    this.RaisePropertyChanged("RestoredFileCount");
                    this.RaisePropertyChanged("RepairedFileCount");
                    this.RaisePropertyChanged("RepairedFiles");
                    this.RaisePropertyChanged("TrialDaysLeft");
                    this.RaisePropertyChanged("IsClientActivated");
                    this.RaisePropertyChanged("IsClientActivatedString");
                    this.RaisePropertyChanged("");
                    this.RaisePropertyChanged("DataContext");
                }
            }
        }

        public string ActivationKey
        {
            get;
            set;
        }

        public string ActivationUserEmail
        {
            get;
            set;
        }

        public string LicenseKey
        {
            get;
            set;
        }

        public string LicenseUserId
        {
            get;
            set;
        }

        public string LicenseDevice
        {
            get;
            set;
        }

        public string EngineVersion
        {
            get;
            set;
        }

        public bool IsClientActivated
        {
            get;
            set;
        }

        public Version CurrentVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }

            set
            {
            }
        }

        int repairedFileCount = 1;

        int affectedFileCount = 1;

        int quarantinedFileCount = 1;

        int restoredFileCount = 1;

        public int RepairedFileCount
        {
            get
            {
                return this.repairedFileCount;
            }

            set
            {
                this.repairedFileCount = value;
                this.RaisePropertyChanged("RepairedFileCount");
            }
        }

        public int AffectedFileCount
        {
            get
            {
                return this.affectedFileCount;
            }

            set
            {
                this.affectedFileCount = value;
                this.RaisePropertyChanged("AffectedFileCount");
            }
        }

        public int QuarantinedFileCount
        {
            get
            {
                return this.quarantinedFileCount;
            }

            set
            {
                this.quarantinedFileCount = value;
                this.RaisePropertyChanged("QuarantinedFileCount");
            }
        }

        public int RestoredFileCount
        {
            get
            {
                return this.restoredFileCount;
            }

            set
            {
                this.restoredFileCount = value;
                this.RaisePropertyChanged("RestoredFileCount");
            }
        }

        private int _TrialDaysLeft = 30;
        public int TrialDaysLeft
        {
            get
            {
                return this._TrialDaysLeft;
            }

            set
            {
                this._TrialDaysLeft = value;
                this.RaisePropertyChanged("TrialDaysLeft");
            }
        }

        private string _isClientActivatedString = "True";
        public string IsClientActivatedString
        {
            get { return this._isClientActivatedString; }
            set
            {
                this._isClientActivatedString = value;
                this.IsClientActivated = "true".Equals(this._isClientActivatedString.ToLower());
                this.RaisePropertyChanged("IsClientActivatedString");
                this.RaisePropertyChanged("IsClientActivated");
            }
        }

        // The backing.
        smApplicationState _state = smApplicationState.eAS_On;

        #region Bindings
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Use this from the UI or we will lose our backing storage
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
