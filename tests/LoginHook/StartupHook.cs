using System;
using System.Linq;
using System.Reflection;
using System.Threading;

/// <summary>
/// The tests' own startup hook, loaded into the built server by DOTNET_STARTUP_HOOKS. The
/// account's sign-in and licence are the maker's services and stay in force; the tests begin
/// behind them, at the call the server makes once a login has passed (Accounts._DataUpdated):
/// State.NotifyIsLoggedIn(user id), posted to the broker's misc thread. It is made once the
/// broker's modules are initialised (State._did_init_transport), for the user id in
/// ZALSABEX_TEST_USERID. Everything that follows is the program's own code.
/// </summary>
internal class StartupHook
{
    public static void Initialize()
    {
        string userid = Environment.GetEnvironmentVariable("ZALSABEX_TEST_USERID");
        if (string.IsNullOrEmpty(userid))
            return;
        new Thread(() => Login(userid)) { IsBackground = true, Name = "tests' login hook" }.Start();
    }

    static void Login(string userid)
    {
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        object state = null;
        while (true)
        {
            Thread.Sleep(200);
            // The core library is not loaded here before the program loads it.
            var core = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Zalsabex.Core");
            state ??= core?.GetType("Zalsabex.Broker.Modules.Core").GetProperty("State", all).GetValue(null);
            if (state != null && (bool)state.GetType().GetField("_did_init_transport", all).GetValue(state))
                break;
        }
        var misc = state.GetType().GetProperty("MiscThread", all).GetValue(state);
        var context = (SynchronizationContext)misc.GetType().GetProperty("SynchronizationContext").GetValue(misc);
        var notify = state.GetType().GetMethod("NotifyIsLoggedIn", all);
        context.Post(_ => notify.Invoke(state, new object[] { userid }), null);
    }
}
