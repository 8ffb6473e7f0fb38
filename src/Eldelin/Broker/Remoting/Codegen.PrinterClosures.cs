/*
 * Wraps curried F# functions that take string arguments one at a time. Each wrapper passes the
 * string it receives straight to the function it holds, then wraps the partial result in the next,
 * smaller wrapper, until a function returning Unit is reached. The chains are kq→kp→ko→kn, ks→kr,
 * kw→kv, ky→kx, lb→la→kz, le→ld→lc, lk→lj→li and lo→ln→lm, and each wrapper holds a single
 * function field. Beside them sit stateless single-instance functions over Reflection values:
 * predicates on IsOneWay and IsResult, and two ways of turning an argument into text.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Eldelin.Broker.Remoting
{
    public static partial class Codegen
    {
        /// <summary>
        /// Two-string stage at the tail of the kq chain, built by kp. It applies one string to clo4
        /// and hands the remaining one-string function to kn, so its type stays string -&gt; string
        /// -&gt; Unit.
        /// </summary>
        [Serializable]
        internal sealed class ko : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            /// <summary>
            /// The function that receives the next string. The constructor stores it without a null
            /// check, so a null value only surfaces as a NullReferenceException on the first
            /// Invoke.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo4;

            [DebuggerNonUserCode]
            internal ko(FSharpFunc<string, FSharpFunc<string, Unit>> clo4)
            {
                this.clo4 = clo4;
            }

            /// <summary>
            /// Applies arg40 right away rather than deferring it. Any work clo4 does for this
            /// argument happens in this call, before the next string is supplied.
            /// </summary>
            public override FSharpFunc<string, Unit> Invoke(string arg40)
            {
                FSharpFunc<string, Unit> res1 = this.clo4.Invoke(arg40);
                return new Codegen.kn(res1);
            }
        }

        /// <summary>
        /// Three-string stage of the kq chain. It consumes one string and returns a ko, which still
        /// expects two more strings.
        /// </summary>
        [Serializable]
        internal sealed class kp : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo3;

            [DebuggerNonUserCode]
            internal kp(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo3)
            {
                this.clo3 = clo3;
            }

            /// <summary>
            /// The order of steps is fixed: clo3 gets arg30 first, and only its result is wrapped,
            /// so the arguments reach the underlying function in the same left-to-right order the
            /// caller supplies them.
            /// </summary>
            public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(string arg30)
            {
                FSharpFunc<string, FSharpFunc<string, Unit>> res1 =
                    this.clo3.Invoke(arg30);
                return new Codegen.ko(res1);
            }
        }

        /// <summary>
        /// Entry point of the longest chain here: four strings applied one by one, ending in Unit.
        /// </summary>
        [Serializable]
        internal sealed class kq : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> clo2;

            [DebuggerNonUserCode]
            internal kq(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>> clo2)
            {
                this.clo2 = clo2;
            }

            /// <summary>
            /// Trace with strings a, b, c: kq.Invoke("a") calls clo2("a") = g and returns kp(g).
            /// Then Invoke("b") calls g("b") = h and returns ko(h). Then Invoke("c") calls h("c") =
            /// k and returns kn(k), which takes the fourth string.
            /// </summary>
            public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> Invoke(string arg20)
            {
                FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> res1 =
                    this.clo2.Invoke(arg20);
                return new Codegen.kp(res1);
            }
        }

        /// <summary>
        /// Last stage of the ks chain; it adds no behaviour of its own to clo3.
        /// </summary>
        [Serializable]
        internal sealed class kr : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo3;

            [DebuggerNonUserCode]
            internal kr(FSharpFunc<string, Unit> clo3)
            {
                this.clo3 = clo3;
            }

            /// <summary>
            /// Returns clo3's Unit unchanged, so whatever clo3 does with the final string happens
            /// during this call and any exception it throws passes straight to the caller.
            /// </summary>
            public override Unit Invoke(string arg30)
            {
                return this.clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// Two-string head of the ks chain, which ends in kr.
        /// </summary>
        [Serializable]
        internal sealed class ks : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;

            [DebuggerNonUserCode]
            internal ks(FSharpFunc<string, FSharpFunc<string, Unit>> clo2)
            {
                this.clo2 = clo2;
            }

            /// <summary>
            /// Applies the first string to clo2 immediately, then wraps the one-string remainder in
            /// kr.
            /// </summary>
            public override FSharpFunc<string, Unit> Invoke(string arg20)
            {
                FSharpFunc<string, Unit> res1 = this.clo2.Invoke(arg20);
                return new Codegen.kr(res1);
            }
        }

        /// <summary>
        /// Stateless predicate that selects the one-way events.
        /// </summary>
        [Serializable]
        internal sealed class kt : FSharpFunc<Reflection.Event, bool>
        {
            [DebuggerNonUserCode]
            internal kt()
            {
            }

            public override bool Invoke(Reflection.Event e)
            {
                // Reads only IsOneWay, so any event for which that property is true passes.
                return e.IsOneWay;
            }

            /// <summary>
            /// Has no fields, so this one shared instance serves every caller and no state is
            /// carried between calls.
            /// </summary>
            internal static readonly kt sc = new kt();
        }

        /// <summary>
        /// Maps an argument to a name formed by prefixing its Name with "arg_".
        /// </summary>
        [Serializable]
        internal sealed class ku : FSharpFunc<Reflection.Argument, string>
        {
            [DebuggerNonUserCode]
            internal ku()
            {
            }

            public override string Invoke(Reflection.Argument a)
            {
                // Builds the text through the F# printf machinery with the format "arg_%s". For an
                // argument whose Name is "count" this returns "arg_count"; no other property of
                // the argument is used.
                return PrintfModule
                       .PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>
                                                ("arg_%s")).Invoke(a.Name);
            }

            /// <summary>
            /// Shared single instance; the class holds no state, so reuse is equivalent to creating
            /// a new one.
            /// </summary>
            internal static readonly ku sd = new ku();
        }

        /// <summary>
        /// Final stage of the kw chain; it forwards the last string to clo3 and returns its Unit.
        /// </summary>
        [Serializable]
        internal sealed class kv : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo3;

            [DebuggerNonUserCode]
            internal kv(FSharpFunc<string, Unit> clo3)
            {
                this.clo3 = clo3;
            }

            public override Unit Invoke(string arg30)
            {
                return this.clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// Two-string head of the kw chain; it applies the first string to clo2 and wraps the rest
        /// in kv.
        /// </summary>
        [Serializable]
        internal sealed class kw : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;

            [DebuggerNonUserCode]
            internal kw(FSharpFunc<string, FSharpFunc<string, Unit>> clo2)
            {
                this.clo2 = clo2;
            }

            public override FSharpFunc<string, Unit> Invoke(string arg20)
            {
                FSharpFunc<string, Unit> res1 =
                    this.clo2.Invoke(arg20);
                return new Codegen.kv(res1);
            }
        }

        /// <summary>
        /// Final stage of the ky chain, with the same pass-through behaviour as kr and kv.
        /// </summary>
        [Serializable]
        internal sealed class kx : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo3;

            [DebuggerNonUserCode]
            internal kx(FSharpFunc<string, Unit> clo3)
            {
                this.clo3 = clo3;
            }

            public override Unit Invoke(string arg30)
            {
                return this.clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// Two-string head of the ky chain; the partial result of clo2 goes into kx.
        /// </summary>
        [Serializable]
        internal sealed class ky : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo2;

            [DebuggerNonUserCode]
            internal ky(FSharpFunc<string, FSharpFunc<string, Unit>> clo2)
            {
                this.clo2 = clo2;
            }

            public override FSharpFunc<string, Unit> Invoke(string arg20)
            {
                FSharpFunc<string, Unit> res1 = this.clo2.Invoke(arg20);
                return new Codegen.kx(res1);
            }
        }

        /// <summary>
        /// Last link of the lb chain: the third string goes straight to clo4, whose Unit is
        /// returned.
        /// </summary>
        [Serializable]
        internal sealed class kz : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo4;

            [DebuggerNonUserCode]
            internal kz(FSharpFunc<string, Unit> clo4)
            {
                this.clo4 = clo4;
            }

            public override Unit Invoke(string arg40)
            {
                return this.clo4.Invoke(arg40);
            }
        }

        /// <summary>
        /// Middle link of the lb chain; it turns a two-string function into a kz after applying one
        /// string.
        /// </summary>
        [Serializable]
        internal sealed class la : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo3;

            [DebuggerNonUserCode]
            internal la(FSharpFunc<string, FSharpFunc<string, Unit>> clo3)
            {
                this.clo3 = clo3;
            }

            public override FSharpFunc<string, Unit> Invoke(string arg30)
            {
                FSharpFunc<string, Unit> res1 = this.clo3.Invoke(arg30);
                return new Codegen.kz(res1);
            }
        }

        /// <summary>
        /// Head of a three-string chain: lb applies the first string to clo2, la applies the
        /// second, and kz applies the third.
        /// </summary>
        [Serializable]
        internal sealed class lb : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo2;

            [DebuggerNonUserCode]
            internal lb(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo2)
            {
                this.clo2 = clo2;
            }

            public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(string arg20)
            {
                FSharpFunc<string, FSharpFunc<string, Unit>> res1 =
                    this.clo2.Invoke(arg20);
                return new Codegen.la(res1);
            }
        }

        /// <summary>
        /// Last link of the le chain; it passes the final string to clo4 unchanged.
        /// </summary>
        [Serializable]
        internal sealed class lc : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo4;

            [DebuggerNonUserCode]
            internal lc(FSharpFunc<string, Unit> clo4)
            {
                this.clo4 = clo4;
            }

            public override Unit Invoke(string arg40)
            {
                return this.clo4.Invoke(arg40);
            }
        }

        /// <summary>
        /// Middle link of the le chain; it consumes one string and returns an lc.
        /// </summary>
        [Serializable]
        internal sealed class ld : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo3;

            [DebuggerNonUserCode]
            internal ld(FSharpFunc<string, FSharpFunc<string, Unit>> clo3)
            {
                this.clo3 = clo3;
            }

            public override FSharpFunc<string, Unit> Invoke(string arg30)
            {
                FSharpFunc<string, Unit> res1 =
                    this.clo3.Invoke(arg30);
                return new Codegen.lc(res1);
            }
        }

        /// <summary>
        /// Head of the three-string chain le→ld→lc. Each step consumes one string, so three Invoke
        /// calls reach Unit.
        /// </summary>
        [Serializable]
        internal sealed class le : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo2;

            [DebuggerNonUserCode]
            internal le(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo2)
            {
                this.clo2 = clo2;
            }

            public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(string arg20)
            {
                FSharpFunc<string, FSharpFunc<string, Unit>> res1 =
                    this.clo2.Invoke(arg20);
                return new Codegen.ld(res1);
            }
        }

        /// <summary>
        /// Converts an argument to text by delegating wholly to Reflection.arg_to_string.
        /// </summary>
        [Serializable]
        internal sealed class lf : FSharpFunc<Reflection.Argument, string>
        {
            [DebuggerNonUserCode]
            internal lf()
            {
            }

            public override string Invoke(Reflection.Argument a)
            {
                // The result is exactly what arg_to_string returns; nothing is added or trimmed
                // here.
                return Reflection.arg_to_string(a);
            }

            /// <summary>
            /// Stateless single instance shared by all callers.
            /// </summary>
            internal static readonly lf se = new lf();
        }


        /// <summary>
        /// Keeps arguments that are not results; it is the exact complement of lh, so for any
        /// argument exactly one of the two returns true.
        /// </summary>
        [Serializable]
        internal sealed class lg : FSharpFunc<Reflection.Argument, bool>
        {
            [DebuggerNonUserCode]
            internal lg()
            {
            }

            public override bool Invoke(Reflection.Argument x)
            {
                // Negates IsResult and looks at nothing else about the argument.
                return !x.IsResult;
            }

            internal static readonly lg sf = new lg();
        }

        /// <summary>
        /// Keeps only result arguments.
        /// </summary>
        [Serializable]
        internal sealed class lh : FSharpFunc<Reflection.Argument, bool>
        {
            [DebuggerNonUserCode]
            internal lh()
            {}

            public override bool Invoke(Reflection.Argument x)
            {
                return x.IsResult;
            }

            /// <summary>
            /// Shared single instance; there is no state to keep apart between calls.
            /// </summary>
            internal static readonly lh sg = new lh();
        }

        /// <summary>
        /// Last link of the lk chain; the third string goes directly to clo4.
        /// </summary>
        [Serializable]
        internal sealed class li : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo4;

            [DebuggerNonUserCode]
            internal li(FSharpFunc<string, Unit> clo4)
            {
                this.clo4 = clo4;
            }

            /// <summary>
            /// Any effect clo4 has on the final string happens here, and its Unit is returned as
            /// is.
            /// </summary>
            public override Unit Invoke(string arg40)
            {
                return this.clo4.Invoke(arg40);
            }
        }

        /// <summary>
        /// Middle link of the lk chain; it applies one string and wraps the remainder in li.
        /// </summary>
        [Serializable]
        internal sealed class lj : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo3;

            [DebuggerNonUserCode]
            internal lj(FSharpFunc<string, FSharpFunc<string, Unit>> clo3)
            {
                this.clo3 = clo3;
            }

            public override FSharpFunc<string, Unit> Invoke(string arg30)
            {
                FSharpFunc<string, Unit> res1 =
                    this.clo3.Invoke(arg30);
                return new Codegen.li(res1);
            }
        }

        /// <summary>
        /// Head of the three-string chain lk→lj→li.
        /// </summary>
        [Serializable]
        internal sealed class lk : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo2;

            [DebuggerNonUserCode]
            internal lk(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo2)
            {
                this.clo2 = clo2;
            }

            /// <summary>
            /// Applies the first string to clo2 before anything else; the two-string remainder is
            /// wrapped in lj.
            /// </summary>
            public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(string arg20)
            {
                FSharpFunc<string, FSharpFunc<string, Unit>> res1 =
                    this.clo2.Invoke(arg20);
                return new Codegen.lj(res1);
            }
        }

        /// <summary>
        /// Same test as lh, returning true for result arguments only; the two give identical
        /// answers for every input.
        /// </summary>
        [Serializable]
        internal sealed class ll : FSharpFunc<Reflection.Argument, bool>
        {
            [DebuggerNonUserCode]
            internal ll()
            {
            }

            public override bool Invoke(Reflection.Argument x)
            {
                // Decides purely on IsResult.
                return x.IsResult;
            }

            /// <summary>
            /// Single shared instance of this stateless predicate.
            /// </summary>
            internal static readonly ll sh = new ll();
        }

        /// <summary>
        /// Last link of the lo chain; it hands the final string to clo4.
        /// </summary>
        [Serializable]
        internal sealed class lm : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo4;

            [DebuggerNonUserCode]
            internal lm(FSharpFunc<string, Unit> clo4)
            {
                this.clo4 = clo4;
            }

            public override Unit Invoke(string arg40)
            {
                return this.clo4.Invoke(arg40);
            }
        }

        /// <summary>
        /// Middle link of the lo chain; it applies one string and returns an lm for the last one.
        /// </summary>
        [Serializable]
        internal sealed class ln : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo3;

            [DebuggerNonUserCode]
            internal ln(FSharpFunc<string, FSharpFunc<string, Unit>> clo3)
            {
                this.clo3 = clo3;
            }

            public override FSharpFunc<string, Unit> Invoke(string arg30)
            {
                FSharpFunc<string, Unit> res1 =
                    this.clo3.Invoke(arg30);
                return new Codegen.lm(res1);
            }
        }

        /// <summary>
        /// Head of the three-string chain lo→ln→lm.
        /// </summary>
        [Serializable]
        internal sealed class lo : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo2;

            [DebuggerNonUserCode]
            internal lo(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>> clo2)
            {
                this.clo2 = clo2;
            }

            /// <summary>
            /// Trace with strings x, y, z: Invoke("x") gives ln(clo2("x")), then Invoke("y") gives
            /// lm of that function applied to "y", and Invoke("z") returns its Unit.
            /// </summary>
            public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(string arg20)
            {
                FSharpFunc<string, FSharpFunc<string, Unit>> res1 =
                    this.clo2.Invoke(arg20);
                return new Codegen.ln(res1);
            }
        }

        /// <summary>
        /// One-string wrapper that passes its argument to clo4 and returns clo4's Unit.
        /// </summary>
        [Serializable]
        internal sealed class lp : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, Unit> clo4;

            [DebuggerNonUserCode]
            internal lp(FSharpFunc<string, Unit> clo4)
            {
                this.clo4 = clo4;
            }

            /// <summary>
            /// Adds nothing to clo4's behaviour; any exception from clo4 reaches the caller
            /// unchanged.
            /// </summary>
            public override Unit Invoke(string arg40)
            {
                return this.clo4.Invoke(arg40);
            }
        }

        [Serializable]
        internal sealed partial class lq : FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            /// <summary>
            /// The two-string function held by lq.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, Unit>> clo3;

            /// <summary>
            /// Stores clo3 exactly as given, with no null check and no copying.
            /// </summary>
            [DebuggerNonUserCode]
            internal lq(FSharpFunc<string, FSharpFunc<string, Unit>> clo3)
            {
                this.clo3 = clo3;
            }
        }
    }
}
