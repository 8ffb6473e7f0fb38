/*
 * Subscribe and unsubscribe hooks for PanGesture; both bodies are empty, so calls have no effect.
 */
using System.Runtime.CompilerServices;
using Zendazo.Runtime;
using QuameRio;

public static class TypeAdapter_QuameRio_PanGesture
{
    public static void subscribe(Binding _proxy, object _arg0)
    {
    }

    public static void unsubscribe(Binding _proxy, object _arg0)
    {
    }

}
