/*
 * Defines the two cases of GenTypeResult and a family of numbered string-function adapters.
 * GenType holds an optional prefix, a required name and optional extra text; _GenTypeFailure holds
 * nothing. Each case has a debugger proxy that reads its fields, so the debugger shows values
 * rather than raw members. Each CurriedFuncN takes a first string, asks its clo1 for a
 * one-argument function, and wraps that function in the matching ForwardingFuncN, which passes the
 * second string through. No state is shared between instances, and the closure fields are public
 * and writable, so whatever they hold when Invoke runs is what gets called.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Eldelin.Broker.Remoting
{
    public static partial class Codegen
    {
        public abstract partial class GenTypeResult : IEquatable<GenTypeResult>, System.Collections.IStructuralEquatable, IComparable<GenTypeResult>, IComparable, System.Collections.IStructuralComparable 
        {
            /// <summary>
            /// Non-failure case of GenTypeResult: an optional prefix (Item1), a required name
            /// (Item2) and optional extra text (Item3). The debugger shows it through
            /// GenTypeDebugView and the text from __DebugDisplay() instead of its raw fields.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(GenTypeResult.GenTypeDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class GenType:GenTypeResult
            {
                /// <summary>
                /// These fields are hidden from the debugger because the public Item1 to Item3
                /// properties and the debug view already expose the same values.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpOption<string> item1;
                /// <summary>
                /// Unlike item1 and item3, this is a bare string with no None form, so readers get
                /// the stored reference directly, without first unwrapping an option.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string item2;
                /// <summary>
                /// FSharpOption&lt;string&gt; represents None as null, so both item1 and item3 may
                /// be null; test them with FSharpOption&lt;string&gt;.get_IsNone or get_IsSome
                /// rather than calling instance members on the field.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpOption<string> item3;
                /// <summary>
                /// Internal, so code outside the assembly cannot build a GenType directly. The
                /// arguments are stored as given, and no check is made here that item2 is non-null
                /// or that the options are set.
                /// </summary>
                [DebuggerNonUserCode]
                internal GenType(FSharpOption<string> item1, string item2, FSharpOption<string> item3):base()
                {
                    // These readonly fields are assigned only here, so a GenType never changes
                    // after construction, and two cases built from the same arguments hold the
                    // same references.
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                }
                
                /// <summary>
                /// CompilationMapping index 0 marks this as the first field of the case. Item2 and
                /// Item3 carry indices 1 and 2, and the three must stay in this order to match the
                /// constructor.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public FSharpOption<string> Item1 {
                    // Marking the getter keeps the debugger from stepping into this one-line
                    // accessor when only user code is being debugged.
                    [DebuggerNonUserCode]
                    get {
                        // Returns the stored option itself. When the prefix is absent this is
                        // null, so Item1.Value throws NullReferenceException instead of yielding
                        // an empty string.
                        return this.item1;
                    }
                }
                
                /// <summary>
                /// Index 1 places the name between the prefix and the extra text in the case's
                /// field order.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public string Item2 {
                    [DebuggerNonUserCode]
                    get {
                        // The name is the only bare string of the three, so it is the one value a
                        // consumer can use without first testing for Some.
                        return this.item2;
                    }
                }
                
                /// <summary>
                /// Index 2 makes the extra text the last of the three fields of case 0.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 2)]
                public FSharpOption<string> Item3 {
                    [DebuggerNonUserCode]
                    get {
                        // As with Item1, an absent extra text comes back as null. Check it with
                        // FSharpOption<string>.get_IsSome before reading Value.
                        return this.item3;
                    }
                }
            }
            
            /// <summary>
            /// Failure case of GenTypeResult. It carries no data, so a failed generation holds no
            /// partial prefix, name or extra text to read.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(GenTypeResult.GenTypeFailureDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class _GenTypeFailure:GenTypeResult
            {
                /// <summary>
                /// It takes no arguments and sets no fields, so any two failure instances carry
                /// identical content. Only code inside this assembly can call this constructor.
                /// </summary>
                [DebuggerNonUserCode]
                internal _GenTypeFailure():base()
                {
                }
            }

            /// <summary>
            /// Debugger proxy for GenType. It reads the internal fields directly, so the debugger
            /// view always matches the stored values even if the public getters later change.
            /// </summary>
            [SpecialName]
            internal class GenTypeDebugView
            {
                /// <summary>
                /// Holds the case being inspected. It is hidden so the debugger lists Item1 to
                /// Item3 below instead of a nested object.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Codegen.GenTypeResult.GenType _obj;
                
                /// <summary>
                /// The debugger builds this proxy and passes it the GenType being displayed, as the
                /// DebuggerTypeProxy attribute on GenType directs.
                /// </summary>
                [DebuggerNonUserCode]
                public GenTypeDebugView(Codegen.GenTypeResult.GenType obj)
                {
                    // Keeps the reference without copying, so the proxy always reflects the live
                    // instance.
                    this._obj = obj;
                }
                
                /// <summary>
                /// Uses the same field indices as GenType's own properties, so the proxy lists
                /// prefix, name and extra text in the same order.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public FSharpOption<string> Item1 {
                    [DebuggerNonUserCode]
                    get {
                        // An absent prefix shows here as null, because the option field is read as
                        // stored.
                        return this._obj.item1;
                    }
                }
                
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                public string Item2 {
                    [DebuggerNonUserCode]
                    get {
                        // The name is shown exactly as stored, including null if the constructor
                        // was given null.
                        return this._obj.item2;
                    }
                }
                
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 2)]
                public FSharpOption<string> Item3 {
                    [DebuggerNonUserCode]
                    get {
                        // An absent extra text appears as null, just as for Item1.
                        return this._obj.item3;
                    }
                }
            }
            
            /// <summary>
            /// Debugger proxy for the failure case. It shows no members because _GenTypeFailure has
            /// no fields.
            /// </summary>
            [SpecialName]
            internal class GenTypeFailureDebugView
            {
                /// <summary>
                /// Hidden like GenTypeDebugView._obj, so a failure value shows no expandable
                /// children.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Codegen.GenTypeResult._GenTypeFailure _obj;
                
                /// <summary>
                /// The constructor takes the exact failure type so the debugger can pass in the
                /// instance it is showing.
                /// </summary>
                [DebuggerNonUserCode]
                public GenTypeFailureDebugView(Codegen.GenTypeResult._GenTypeFailure obj)
                {
                    this._obj = obj;
                }
            }
        }
        /// <summary>
        /// Adapter that passes its string argument straight to the wrapped function and returns
        /// that function's result unchanged. It adds no behaviour of its own, and a null clo2
        /// surfaces as a NullReferenceException only when Invoke runs, not at construction.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc1:FSharpFunc<string, string>
        {
            /// <summary>
            /// Public and not readonly, so any code in the assembly may replace the target after
            /// construction. Invoke always calls whatever is stored at that moment.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            /// <summary>
            /// Stores the reference as given, without copying or checking it.
            /// </summary>
            [DebuggerNonUserCode]
            internal ForwardingFunc1(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            /// <summary>
            /// Example: if clo2 maps s to "Int" + s, Invoke("32") returns "Int32". The wrapper
            /// neither trims nor checks the argument, and a null arg is passed on as null.
            /// </summary>
            public override string Invoke(string arg)
            {
                // Any exception from clo2 passes straight out, because nothing here catches or
                // converts it.
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Two-argument curried text function. Applying the first string delegates to clo1, and the
        /// partial result it returns is wrapped in ForwardingFunc1. The second string therefore
        /// reaches the same inner function, and the final text is whatever clo1 yields for both
        /// arguments.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc1:FSharpFunc<string, FSharpFunc<string, string>>
        {
            /// <summary>
            /// A function of the first string that returns a function of the second. It decides all
            /// of the text; this class only re-wraps the middle step.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            /// <summary>
            /// clo1 is not called here, so building a CurriedFunc1 does no work until the first
            /// argument is applied.
            /// </summary>
            [DebuggerNonUserCode]
            internal CurriedFunc1(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            /// <summary>
            /// A new ForwardingFunc1 is built on every call, so partial applications are never
            /// shared or cached between calls, even for equal arguments.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                // If clo1 returns null for arg, the null is wrapped without complaint, and the
                // failure appears only when the returned function is invoked.
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                // Worked case: with a clo1 that joins its two strings with a dot, Invoke("a")
                // gives a wrapper w, and w.Invoke("b") returns "a.b". Calling Invoke("a") again
                // yields a different w with the same result.
                return new Codegen.ForwardingFunc1(inner);
            }
        }
        /// <summary>
        /// Forwarder paired with CurriedFunc2. Its Invoke does exactly what ForwardingFunc1 does.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc2:FSharpFunc<string, string>
        {
            /// <summary>
            /// The forwarding target. Like ForwardingFunc1.clo2, it is public and writable.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc2(FSharpFunc<string, string> clo2)
            {
                // Stored unchecked, so a null here is only noticed on the first Invoke.
                this.clo2 = clo2;
            }
            
            /// <summary>
            /// Exceptions from clo2 pass straight through; nothing is caught or converted.
            /// </summary>
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Same shape as CurriedFunc1, but its partial result is wrapped in ForwardingFunc2. The
        /// numbered pairs differ only in which forwarding type wraps the inner function, so
        /// swapping one pair's wrapper for another's does not change the text produced.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc2:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc2(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            /// <summary>
            /// This type derives from plain FSharpFunc rather than the optimised two-argument
            /// closure class. FSharpFunc.InvokeFast on it therefore performs two Invoke calls and
            /// this allocation every time.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc2(inner);
            }
        }
        /// <summary>
        /// Serializing an instance also serializes the function in clo2, so that function's runtime
        /// type must itself be serializable for the attempt to succeed.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc3:FSharpFunc<string, string>
        {
            /// <summary>
            /// This is the only state. Each instance wraps exactly one function and keeps nothing
            /// between calls, so concurrent Invoke calls share no data here beyond what clo2 itself
            /// holds.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc3(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            /// <summary>
            /// The result is clo2's result as is, including null.
            /// </summary>
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Third curried pair. It behaves exactly like CurriedFunc1 apart from the wrapper type it
        /// returns.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc3:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            /// <summary>
            /// Keeps the reference only. clo1 is first called when Invoke receives the first
            /// string.
            /// </summary>
            [DebuggerNonUserCode]
            internal CurriedFunc3(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            /// <summary>
            /// Returns a fresh ForwardingFunc3 over the function clo1 produced for arg. An
            /// exception thrown by clo1 propagates unchanged, and no wrapper is created in that
            /// case.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc3(inner);
            }
        }
        /// <summary>
        /// Fourth forwarder, following the same pass-through rule as ForwardingFunc1.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc4:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc4(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Fourth curried pair. Its Invoke returns a ForwardingFunc4, so a type test on the result
        /// shows which pair produced it.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc4:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc4(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                // clo1 runs once per call to Invoke and nothing is memoised, so applying the same
                // first string twice runs clo1 twice.
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc4(inner);
            }
        }
        /// <summary>
        /// Fifth forwarder. Its output is always clo2's output for the same argument.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc5:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc5(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Fifth curried pair, with the same two-step application as the others.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc5:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc5(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                // The wrapper keeps no copy of inner; it refers to the same function object clo1
                // returned.
                return new Codegen.ForwardingFunc5(inner);
            }
        }
        /// <summary>
        /// Sixth forwarder. It holds a reference to inner, so inner stays reachable as long as the
        /// wrapper is.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc6:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc6(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Sixth curried pair. The first string is consumed by clo1 before any wrapper exists.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc6:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc6(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc6(inner);
            }
        }
        /// <summary>
        /// Seventh forwarder, a pure pass-through to clo2.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc7:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc7(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Seventh curried pair. Both strings reach the function chain clo1 starts, in application
        /// order.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc7:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc7(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc7(inner);
            }
        }
        /// <summary>
        /// Eighth forwarder. Invoke adds one extra call layer in front of clo2 and nothing else.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc8:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc8(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Eighth curried pair, whose Invoke wraps clo1's result in ForwardingFunc8.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc8:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc8(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc8(inner);
            }
        }
        /// <summary>
        /// Ninth forwarder, with the same public, writable clo2 as the rest.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc9:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc9(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Ninth curried pair. A null clo1 throws NullReferenceException on the first Invoke, not
        /// at construction.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc9:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc9(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc9(inner);
            }
        }
        /// <summary>
        /// Tenth forwarder. Replacing clo2 on a live instance changes what every later Invoke
        /// returns.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc10:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc10(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Tenth curried pair, with the same eager first step and deferred second step as the
        /// others.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc10:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc10(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc10(inner);
            }
        }
        /// <summary>
        /// Eleventh forwarder, delegating each call to clo2.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc11:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc11(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Eleventh curried pair. Each Invoke allocates exactly one ForwardingFunc11.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc11:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc11(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc11(inner);
            }
        }
        /// <summary>
        /// Twelfth forwarder, paired with CurriedFunc12.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc12:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc12(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Twelfth curried pair. Its Invoke is shaped exactly like the other pairs'.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc12:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc12(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            /// <summary>
            /// The first argument is evaluated eagerly here, while the second is deferred until the
            /// returned function is invoked. Any side effects of clo1 for the first argument
            /// therefore happen at partial application, not when the final string is produced.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc12(inner);
            }
        }
        /// <summary>
        /// Thirteenth forwarder, returning clo2's result unchanged.
        /// </summary>
        [Serializable]
        internal sealed class ForwardingFunc13:FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;
            
            [DebuggerNonUserCode]
            internal ForwardingFunc13(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }
            
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
        /// <summary>
        /// Thirteenth curried pair. Its result function always routes the second string to the
        /// function clo1 produced for the first.
        /// </summary>
        [Serializable]
        internal sealed class CurriedFunc13:FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;
            [DebuggerNonUserCode]
            internal CurriedFunc13(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }
            
            public override FSharpFunc<string, string> Invoke(string arg)
            {
                FSharpFunc<string, string> inner = this.clo1.Invoke(arg);
                return new Codegen.ForwardingFunc13(inner);
            }
        }
        [Serializable]
        internal sealed partial class ForwardingFunc14:FSharpFunc<string, string>
        {
            /// <summary>
            /// Hidden from the debugger like the other forwarders' targets. Invoke below reads it
            /// afresh on every call.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;

            /// <summary>
            /// Same pass-through as ForwardingFunc1: the result is clo2's output for arg,
            /// unchanged, and a null clo2 throws NullReferenceException here.
            /// </summary>
            public override string Invoke(string arg)
            {
                return this.clo2.Invoke(arg);
            }
        }
    }
}
