/*
 * Holds public, mutable values for one file entry, plus two properties that just pass through to
 * private backing fields without any checks.
 */
using System;

namespace Teldetia.Client.Managers
{
    public class RequiredFile
    {
        public string FileType;
        public int ContentID;
        public DateTime LastChecked;
        public DateTime StartTime;
        public string MD5;
        public string Name;
        public string SavedAs;
        public string location;
        public bool Downloading;
        public bool Complete;
        public int Size;
        public int LayoutId;
        public string RegionId;
        public string MediaId;

        /// <summary>
        /// The getter and setter add no logic, so assigning IsActive behaves exactly like writing a
        /// public field.
        /// </summary>
        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }


        /// <summary>
        /// Type has no default set here, so it starts as the enum's zero value until assigned.
        /// </summary>
        private PlaylistContentType _type;
        public PlaylistContentType Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
