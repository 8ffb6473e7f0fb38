/*
 * Lists the kinds of dependency the runtime tells apart.
 */
using Zendazo;
using System;

namespace Zendazo.Runtime
{   
    public enum DependencyType
    {
        Empty,
        Variable,
        NoDepsVariable,
        DynamicVariable,
        Object, 
        Equation
    }
}
