/*
 * Holds program limit settings in a lazily created shared instance: a version string, a count, a
 * day limit, a media track limit and an update status. All are plain read-write properties with no
 * validation.
 */
using AndroidTransfer.ViewModel.AndroidViewModel;

namespace AndroidTransfer.Utilities.Android
{
    public class ProgramLimitHelper
    {
        private static ProgramLimitHelper _instence;
        public static ProgramLimitHelper getInstence()
        {
            if (_instence == null)
            {
                _instence = new ProgramLimitHelper();
            }
            return _instence;
        }

        private string _limitVersion;

        public string LimitVersion
        {
            get { return _limitVersion; }
            set { _limitVersion = value; }
        }

        private int _limitCount = 0;

        public int LimitCount
        {
            get { return _limitCount; }
            set { _limitCount = value; }
        }

        private int _limitDays = 0;//Limited days

        public int LimitDays
        {
            get { return _limitDays; }
            set { _limitDays = value; }
        }

        private int _limitMediaCount = 0;//Limited media track number

        public int LimitMediaCount
        {
            get { return _limitMediaCount; }
            set { _limitMediaCount = value; }
        }


        /// <summary>
        /// Starts as Failed until something sets it, while the numeric limits start at zero.
        /// </summary>
        private UpdateStatueEnum _limitUpdateStatus = UpdateStatueEnum.Failed;

        public UpdateStatueEnum LimitUpdateStatus
        {
            get { return _limitUpdateStatus; }
            set { _limitUpdateStatus = value; }
        }

        /// <summary>
        /// The public constructor means instances other than the shared one from getInstence can
        /// also be created.
        /// </summary>
        public ProgramLimitHelper()
        {

        }
    }
}
