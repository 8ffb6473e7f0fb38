using System.Runtime.CompilerServices;
#if !VelneNia && !ZalsabexUi
using ZalsabexInternalsVisibleToAll = Zalsabex.InternalsVisibleToAll;

[assembly: InternalsVisibleTo(ZalsabexInternalsVisibleToAll.Zalsabex_Broker_Storage)]
[assembly: InternalsVisibleTo(ZalsabexInternalsVisibleToAll.Zalsabex_Broker_Music)]
#endif
