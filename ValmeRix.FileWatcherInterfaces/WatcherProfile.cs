/*
 * Holds the settings for one watch: a display name, the folder to watch, a file name mask and
 * whether subfolders are included. The Serializable attribute lets runtime serializers persist a
 * profile as a whole.
 */
using System;

namespace ValmeRix.FileWatcherInterfaces
{
    [Serializable()]
    public class WatcherProfile
    {
        private string _FriendlyName;
        private string _PathToWatch;
        private string _FileNameMask;
        private bool _IncludeSubfolders;

        /// <summary>
        /// The strings start empty rather than null, so a fresh profile returns "" from each, and
        /// IncludeSubfolders defaults to false.
        /// </summary>
        public WatcherProfile()
        {
            this._FriendlyName = "";
            this._PathToWatch = "";
            this._FileNameMask = "";
        }

        public string FriendlyName
        {
            get { return _FriendlyName; }
            set { _FriendlyName = value; }
        }
        public string PathToWatch
        {
            get { return _PathToWatch; }
            set { _PathToWatch = value; }
        }
        public string FileNameMask
        {
            get { return _FileNameMask; }
            set { _FileNameMask = value; }
        }
        public bool IncludeSubfolders
        {
            get { return _IncludeSubfolders; }
            set { _IncludeSubfolders = value; }
        }
    }
}
