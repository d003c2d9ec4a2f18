namespace ElneRa.Settings
{
    public class MaxIISettingOption
    {
        #region Fields

        private string _id;
        private string _pulseName;

        #endregion Fields

        #region Properties

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Name is backed by _pulseName. Neither property validates, so null or empty strings are
        /// stored as given.
        /// </summary>
        public string Name
        {
            get
            {
                return _pulseName;
            }

            set
            {
                _pulseName = value;
            }
        }

        #endregion Properties

        public MaxIISettingOption()
        {
        }
    }
}
