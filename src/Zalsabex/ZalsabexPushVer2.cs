// Stand-in for the push-service client. The push service is a remote service of the program's
// maker: it is not rebuilt here, and the first commit holds neither its address nor its wire
// protocol. This client keeps the device's key and info, and when started logs that no push
// service is reachable, so nothing is ever pushed (Pushed never fires).
using Base;

namespace Zalsabex
{
    public class ZalsabexPushVer2 : ZalsabexPush
    {
        public ZalsabexPushVer2(string device_id, string info)
        {
            _device_id = device_id;
            _cache_myinfo = info;
        }

        public override void Start(int delay_in_ms = 0)
        {
            lock (_lock)
            {
                if (_inprogress)
                    return;
                _inprogress = true;
                _nopush = true;
            }
            Log.WriteInfo("[push] no push service is reachable; {0} receives no pushes", _device_id);
        }
    }
}
