using System;
using System.Runtime.CompilerServices;

namespace Zendazo
{
    /// <summary>
    /// Values are implicit by declaration order, so Default is 0 and equals
    /// default(ScopingBehavior). Inserting a member renumbers every member after it.
    /// </summary>
    public enum ScopingBehavior
    {
        /// <summary>
        /// Default behavior, this is scoped unless overriden by the compiler VerifyScoping.
        /// </summary>
        Default,

        /// <summary>
        /// Force the bootstrap to use necessary scoping for this value.
        /// </summary>
        Scoped,

        /// <summary>
        /// Force the bootstrap to not scope for this value. If so set, the compiler will generate
        /// a compiler error if mutation of this value outside of the current function occurs.
        /// </summary>
        Unscoped,

        /// <summary>
        /// Use the default scoping behavior, and do not allow the compiler to override. Provide
        /// the max performance by default, but never exceed unsafe behavior.
        /// </summary>
        DefaultScoped,

        /// <summary>
        /// Use the default scoping behavior, and do not allow the copmiler to override. Provide
        /// the max performance by default, but never exceed unsafe behavior.
        /// </summary>
        DefaultUnscoped
    }

    /// <summary>
    /// Same numbering rule: Default is 0 and is the value of an unset field.
    /// </summary>
    public enum InstantiationBehavior
    {
        /// <summary>
        /// Default behavior, this value is fault tolerant by default unless overriden
        /// by the compiler VerifyInstantiation.
        /// </summary>
        Default,

        /// <summary>
        /// Force the bootstrap to use lazy instantiation.
        /// </summary>
        Lazy,

        /// <summary>
        /// Force the bootstrap to use strict instatiation, and to not fall back for default values.
        /// </summary>
        Strict,

        /// <summary>
        /// Use the default instantiation behavior, and do not allow the compiler to override. Provide
        /// the max performance by default, but never exceed unsafe behavior.
        /// </summary>
        DefaultLazy,

        /// <summary>
        /// default behavior, but throws a strict directive if no default clause an a required variable fails.
        /// </summary>
        DefaultStrict
    }

    /// <summary>
    /// ZeroOrMore is 0, so an unset ChildCount allows any number of children.
    /// </summary>
    public enum ChildCount
    {
        ZeroOrMore,
        ZeroOrOne,
        One,
        OneOrMore
    }

    public interface IEquation
    {
        /// <summary>
        /// Returns a bool. The handler later receives the equation whose value changed.
        /// </summary>
        bool Connect(ValueChangedDelegate eventhandler);
        void Disconnect(ValueChangedDelegate eventhandler);
        string GetStringValue();
        double GetNumberValue();
        bool GetBooleanValue();
        Object GetObjectValue();
    }

    public delegate void ValueChangedDelegate(IEquation eq);
    
    /// <summary>
    /// One setter per script primitive type. The Func&lt;Object&gt; overload supplies the value
    /// through a callback.
    /// </summary>
    public interface IScope
    {
        void Set(string s, object value);
        void Set(string s, bool value);
        void Set(string s, int value);
        void Set(string s, double value);
        void Set(string s, string value);
        void Set(string s, Func<Object> value);
    }

    // a.k.a. execution scope, and is app defined. This member
    // suppports typed variable/binding overrides in Zendazo logic.
    public interface IRunnableScope : IScope
    {
        void Run();
    }

    public interface IAction
    {
        IRunnableScope CreateScope();
    }

    // Look, we need to port the feral parser and bootstrap to support
    // value types in other languages. This parser -- as an aside --
    // needs to compile value and functions types as well. First off,
    // neat trick, but secondly, we need a way to instantiate and pass
    // around unknown value types when bootstrapping.
    //
    // So we have some rules in place, we handle sbyte, byte, int16, uint16, int32, int64, float, double, c#
    // chars and bytes as primitive. Anything else must be custom. This is the
    // interface to support these types as they do not extend our
    // TypedVariableDeclaration, which is the abstract class used to
    // handle variable declarations in the parser.
    public interface ICustomValue {
        /// <summary>
        /// On success bs holds the encoded value, which Instantiate and PrettyPrint read back.
        /// </summary>
        bool TryParse(string text, out byte[] bs);
        /// <summary>
        /// Reads only the count bytes starting at off in bs.
        /// </summary>
        object Instantiate(byte[] bs, int off, int count);
        string PrettyPrint(byte[] bs, int off, int count);
    }
}
