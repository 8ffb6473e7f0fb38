/*
 * Wraps curried F# functions over strings so they can be applied one string at a time, with each
 * step returning a wrapper object rather than a bare partial application. Every wrapper derives
 * from FSharpFunc and keeps the curried function it was built from in one field. Each Invoke shown
 * passes the next string to that function and hands the partly applied result to the wrapper one
 * level shorter; the shortest wrapper returns the final value unchanged. The wrappers form fixed
 * chains: fm to fl to fk takes three strings and gives a string, gc to gb to ga to fz takes four
 * strings and gives a string, and gi to gh to gg to gf takes four strings and gives Unit.
 * Arguments must be supplied outermost first, and no Invoke writes to its field, so one partly
 * applied wrapper can be invoked again with other strings.
 */
namespace Eldelin.Broker.Remoting
{
    public static partial class Codegen
    {
        internal sealed partial class fj : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>
        {
            /// <summary>
            /// Under DebuggerNonUserCode, a debugger using Just My Code steps over this
            /// constructor. It stores the three-string curried function and checks nothing, so a
            /// null argument only surfaces as a NullReferenceException on the first Invoke.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal fj(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1)
            {
                {
                    this.clo1 = clo1;
                }
            }

            /// <summary>
            /// Accepts the first of three strings and returns a function that still needs two more.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> Invoke(string arg10)
            {
                // The wrapped function is applied to arg10 on this call, not when the last string
                // arrives, so any work or exception from that first application happens here. The
                // partly applied result is then handed to fi.
                return new fi(clo1.Invoke(arg10));
            }
        }

        /// <summary>
        /// This is the last step of the fm, fl, fk chain. It holds a function that has already
        /// received two strings and needs only the third.
        /// </summary>
        [System.Serializable]
        internal sealed class fk : Microsoft.FSharp.Core.FSharpFunc<string, string>
        {
            /// <summary>
            /// DebuggerBrowsableState.Never hides this field from debugger variable views. Because
            /// the class is Serializable, the field is part of its serialized state, so binary
            /// serialization of the wrapper also has to serialize the function it holds.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, string> clo3;

            /// <summary>
            /// Only stores the function it is given. Building an fk applies nothing.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal fk(Microsoft.FSharp.Core.FSharpFunc<string, string> clo3)
            {
                {
                    this.clo3 = clo3;
                }
            }

            /// <summary>
            /// Receives the final string of the three.
            /// </summary>
            public override string Invoke(string arg30)
            {
                // Returns the wrapped function's result unchanged, and nothing is cached, so each
                // call runs clo3 again. For example, suppose fm was built over a function that
                // joins its inputs with dots. Applying "a", then "b", then "c" reaches this line
                // as clo3.Invoke("c") and returns "a.b.c".
                return clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// This is the middle step of the fm chain. It holds a function that has already received
        /// its first string.
        /// </summary>
        [System.Serializable]
        internal sealed class fl : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fl(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2)
            {
                {
                    this.clo2 = clo2;
                }
            }

            /// <summary>
            /// Accepts the second string and returns a one-string function.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpFunc<string, string> Invoke(string arg20)
            {
                // Applies clo2 to the second string and wraps the one-string result in a new fk,
                // whose clo3 is that result. A failure inside clo2 surfaces here, before any fk
                // exists.
                return new fk(clo2.Invoke(arg20));
            }
        }

        /// <summary>
        /// This is the head of a three-string-to-string chain. Invoke never changes clo1, so a
        /// single fm can start any number of separate applications.
        /// </summary>
        [System.Serializable]
        internal sealed class fm : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fm(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1)
            {
                {
                    this.clo1 = clo1;
                }
            }

            /// <summary>
            /// Accepts the first string of three.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> Invoke(string arg10)
            {
                // Each call builds a new fl around clo1 applied to arg10. Calling with "x" and
                // then "y" gives two fl objects, and each holds its own partial application.
                return new fl(clo1.Invoke(arg10));
            }
        }

        /// <summary>
        /// This is the last step of the fp, fo, fn chain, with the same shape as fk: the third
        /// string goes straight to clo3.
        /// </summary>
        [System.Serializable]
        internal sealed class fn : Microsoft.FSharp.Core.FSharpFunc<string, string>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, string> clo3;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fn(Microsoft.FSharp.Core.FSharpFunc<string, string> clo3)
            {
                {
                    this.clo3 = clo3;
                }
            }

            public override string Invoke(string arg30)
            {
                // Returns clo3's string result unchanged.
                return clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// This is the middle step of the fp chain. It holds a function that already has its first
        /// string.
        /// </summary>
        [System.Serializable]
        internal sealed class fo : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fo(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2)
            {
                {
                    this.clo2 = clo2;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, string> Invoke(string arg20)
            {
                // Wraps the remainder in fn rather than fk, so a type test can tell this chain's
                // objects from the fm chain's even though their signatures are the same.
                return new fn(clo2.Invoke(arg20));
            }
        }

        /// <summary>
        /// This is the head of the fp, fo, fn chain, which takes three strings and returns a
        /// string.
        /// </summary>
        [System.Serializable]
        internal sealed class fp : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fp(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1)
            {
                {
                    this.clo1 = clo1;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> Invoke(string arg10)
            {
                // Applies the first string at once and passes the two-string remainder to a new
                // fo.
                return new fo(clo1.Invoke(arg10));
            }
        }

        /// <summary>
        /// This is the final step of the fs, fr, fq chain. Only the third string is still missing.
        /// </summary>
        [System.Serializable]
        internal sealed class fq : Microsoft.FSharp.Core.FSharpFunc<string, string>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, string> clo3;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fq(Microsoft.FSharp.Core.FSharpFunc<string, string> clo3)
            {
                {
                    this.clo3 = clo3;
                }
            }

            public override string Invoke(string arg30)
            {
                // The third string goes directly to clo3, and its result is returned unchanged.
                return clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// This is the middle step of the fs chain, holding a function with one string applied.
        /// </summary>
        [System.Serializable]
        internal sealed class fr : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fr(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2)
            {
                {
                    this.clo2 = clo2;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, string> Invoke(string arg20)
            {
                // Applies the second string and wraps the one-string remainder in fq.
                return new fq(clo2.Invoke(arg20));
            }
        }

        /// <summary>
        /// This is the head of the fs, fr, fq chain. It accepts the first of three strings.
        /// </summary>
        [System.Serializable]
        internal sealed class fs : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fs(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1)
            {
                {
                    this.clo1 = clo1;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> Invoke(string arg10)
            {
                // The first application happens here, and the result becomes the clo2 of a new fr.
                return new fr(clo1.Invoke(arg10));
            }
        }

        /// <summary>
        /// This is the final step of the fv, fu, ft chain.
        /// </summary>
        [System.Serializable]
        internal sealed class ft : Microsoft.FSharp.Core.FSharpFunc<string, string>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, string> clo3;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ft(Microsoft.FSharp.Core.FSharpFunc<string, string> clo3)
            {
                {
                    this.clo3 = clo3;
                }
            }

            public override string Invoke(string arg30)
            {
                // Returns the wrapped function's result for the last string without changing it.
                return clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// This is the middle step of the fv chain.
        /// </summary>
        [System.Serializable]
        internal sealed class fu : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fu(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2)
            {
                {
                    this.clo2 = clo2;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, string> Invoke(string arg20)
            {
                // Applies the second string, then wraps the remainder in ft for the third.
                return new ft(clo2.Invoke(arg20));
            }
        }

        /// <summary>
        /// This is the head of the fv, fu, ft chain of three strings to a string.
        /// </summary>
        [System.Serializable]
        internal sealed class fv : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fv(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1)
            {
                {
                    this.clo1 = clo1;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> Invoke(string arg10)
            {
                // Applies the first string and wraps the result in fu. Each call returns a new fu.
                return new fu(clo1.Invoke(arg10));
            }
        }

        /// <summary>
        /// This is the final step of the fy, fx, fw chain.
        /// </summary>
        [System.Serializable]
        internal sealed class fw : Microsoft.FSharp.Core.FSharpFunc<string, string>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, string> clo3;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fw(Microsoft.FSharp.Core.FSharpFunc<string, string> clo3)
            {
                {
                    this.clo3 = clo3;
                }
            }

            public override string Invoke(string arg30)
            {
                // Passes the third string to clo3 and returns its result.
                return clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// This is the middle step of the fy chain.
        /// </summary>
        [System.Serializable]
        internal sealed class fx : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fx(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo2)
            {
                {
                    this.clo2 = clo2;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, string> Invoke(string arg20)
            {
                // Applies the second string and wraps the remainder in fw.
                return new fw(clo2.Invoke(arg20));
            }
        }

        /// <summary>
        /// This is the head of the fy, fx, fw chain, taking three strings and giving a string.
        /// </summary>
        [System.Serializable]
        internal sealed class fy : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fy(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo1)
            {
                {
                    this.clo1 = clo1;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> Invoke(string arg10)
            {
                // Applies the first string now and wraps the two-string remainder in fx.
                return new fx(clo1.Invoke(arg10));
            }
        }

        /// <summary>
        /// This is the final step of the four-string chain gc, gb, ga, fz. By this point three
        /// strings have already been applied.
        /// </summary>
        [System.Serializable]
        internal sealed class fz : Microsoft.FSharp.Core.FSharpFunc<string, string>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, string> clo4;

            [System.Diagnostics.DebuggerNonUserCode]
            internal fz(Microsoft.FSharp.Core.FSharpFunc<string, string> clo4)
            {
                {
                    this.clo4 = clo4;
                }
            }

            /// <summary>
            /// Receives the fourth and last string.
            /// </summary>
            public override string Invoke(string arg40)
            {
                // Returns clo4's result unchanged. For example, with gc built over a function that
                // concatenates its four inputs, passing "w", "x", "y", "z" in turn ends here with
                // clo4.Invoke("z") and returns "wxyz".
                return clo4.Invoke(arg40);
            }
        }

        /// <summary>
        /// This is the third step of the gc chain. It holds a function with two strings applied.
        /// </summary>
        [System.Serializable]
        internal sealed class ga : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo3;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ga(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> clo3)
            {
                {
                    this.clo3 = clo3;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, string> Invoke(string arg30)
            {
                // Applies the third string and wraps the one-string remainder in fz.
                return new fz(clo3.Invoke(arg30));
            }
        }

        /// <summary>
        /// This is the second step of the gc chain. It holds a function with one string applied and
        /// still needs three.
        /// </summary>
        [System.Serializable]
        internal sealed class gb : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal gb(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> clo2)
            {
                {
                    this.clo2 = clo2;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>> Invoke(string arg20)
            {
                // Applies the second string and wraps the two-string remainder in ga.
                return new ga(clo2.Invoke(arg20));
            }
        }

        /// <summary>
        /// This is the head of the gc chain. It is one level deeper than fm, so four Invoke calls
        /// are needed before a string comes back.
        /// </summary>
        [System.Serializable]
        internal sealed class gc : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>> clo1;

            [System.Diagnostics.DebuggerNonUserCode]
            internal gc(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>>> clo1)
            {
                {
                    this.clo1 = clo1;
                }
            }

            /// <summary>
            /// Accepts the first of four strings and returns a function that needs three more.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>> Invoke(string arg10)
            {
                // Applies the first string immediately and wraps the remainder in a new gb. clo1
                // is left untouched, so gc can be reused.
                return new gb(clo1.Invoke(arg10));
            }
        }

        /// <summary>
        /// This is the last step of the two-step ge, gd chain. The wrapped function returns Unit
        /// instead of a string.
        /// </summary>
        [System.Serializable]
        internal sealed class gd : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> clo3;

            [System.Diagnostics.DebuggerNonUserCode]
            internal gd(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> clo3)
            {
                {
                    this.clo3 = clo3;
                }
            }

            public override Microsoft.FSharp.Core.Unit Invoke(string arg30)
            {
                // Returns whatever Unit value clo3 produces. It adds no effect of its own.
                return clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// This is the head of the ge, gd chain, which takes two strings and returns Unit.
        /// </summary>
        [System.Serializable]
        internal sealed class ge : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> clo2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ge(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> clo2)
            {
                {
                    this.clo2 = clo2;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> Invoke(string arg20)
            {
                // Applies the first string and wraps the one-string remainder in gd. Work done by
                // clo2 when it receives that first string happens here, before the second string
                // is known.
                return new gd(clo2.Invoke(arg20));
            }
        }

        /// <summary>
        /// This is the last step of the gi, gh, gg, gf chain, which ends in Unit.
        /// </summary>
        [System.Serializable]
        internal sealed class gf : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> clo6;

            [System.Diagnostics.DebuggerNonUserCode]
            internal gf(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> clo6)
            {
                {
                    this.clo6 = clo6;
                }
            }

            public override Microsoft.FSharp.Core.Unit Invoke(string arg60)
            {
                // Passes the final string to clo6 and returns its Unit result unchanged.
                return clo6.Invoke(arg60);
            }
        }

        /// <summary>
        /// This is the third step of the gi chain. Two strings are still missing.
        /// </summary>
        [System.Serializable]
        internal sealed class gg : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> clo5;

            [System.Diagnostics.DebuggerNonUserCode]
            internal gg(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> clo5)
            {
                {
                    this.clo5 = clo5;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit> Invoke(string arg50)
            {
                // Applies one more string and wraps the one-string remainder in gf.
                return new gf(clo5.Invoke(arg50));
            }
        }

        /// <summary>
        /// This is the second step of the gi chain. Three strings are still missing.
        /// </summary>
        [System.Serializable]
        internal sealed class gh : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>> clo4;

            [System.Diagnostics.DebuggerNonUserCode]
            internal gh(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>> clo4)
            {
                {
                    this.clo4 = clo4;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>> Invoke(string arg40)
            {
                // Applies one more string and wraps the remainder in gg.
                return new gg(clo4.Invoke(arg40));
            }
        }

        /// <summary>
        /// This is the head of the gi chain. It takes four strings and ends in Unit, so Unit is
        /// returned only after the fourth string reaches gf.
        /// </summary>
        [System.Serializable]
        internal sealed class gi : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>> clo3;

            [System.Diagnostics.DebuggerNonUserCode]
            internal gi(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>> clo3)
            {
                {
                    this.clo3 = clo3;
                }
            }

            public override Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>> Invoke(string arg30)
            {
                // Applies the first string and wraps the three-string remainder in a new gh. Each
                // call yields an independent gh.
                return new gh(clo3.Invoke(arg30));
            }
        }

        [System.Serializable]
        internal sealed partial class gj : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>>>
        {
            /// <summary>
            /// Holds a curried function that takes five strings and returns Unit, one string more
            /// than gi accepts.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>>> clo2;

            /// <summary>
            /// Only stores clo2, and nothing is applied when a gj is constructed.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal gj(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>>>> clo2)
            {
                {
                    this.clo2 = clo2;
                }
            }
        }
    }
}
