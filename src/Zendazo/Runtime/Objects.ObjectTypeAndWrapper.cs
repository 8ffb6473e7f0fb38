using Zendazo;
using System;
using System.Runtime;

namespace Zendazo.Runtime
{
    /// <summary>
    /// Numbered from 1, so the default value 0 is not a named member.
    /// </summary>
    public enum BrooxObjectType
    {
        String = 1,
        Scope = 2,
        Code = 3,
        ModuleRef = 4,
        MethodRef = 5,
        TypeRef = 6,
        Function = 7
    }

    public interface IObjectWrapper
    {
        object WrappedObject { get; }
    }

}
