namespace ElneRa.Settings
{
    public class MaxIISettingOption
    {
        #region Fields

        private string _id;
        private string _name;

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
        /// Name is backed by _name. Neither property validates, so null or empty strings are
        /// stored as given.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        #endregion Properties

        public MaxIISettingOption()
        {
        }
    }
}
