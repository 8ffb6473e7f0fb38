/*
 * Holds one subscriber's drive list. AddDrive and RemoveDrive queue their change with Post on the
 * object's MiscThread, and DriveList exposes the list. Copy is a shallow clone that shares the
 * same list.
 */
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Base;

namespace Zalsabex.Broker.FileBrowser
{
    public class Drives : SharedObject<Drives, MiscThread>, Api.Drives
    {
        readonly private SharedList<Api.Drive, MiscThread> _drivelist = new SharedList<Api.Drive, MiscThread>();

        public DataList<Api.Drive> DriveList { get { return _drivelist; } }

        public void AddDrive(Api.Drive d)
        {
            Post(() => _drivelist.Add(d));
        }

        public void RemoveDrive(Api.Drive d)
        {
            Post(() => _drivelist.Remove(d));
        }

        protected override Drives Copy()
        {
            return (Drives)MemberwiseClone();
        }
    }
}
