/*
 * Runs the command-line front end of the remoting adapter generator and defines the result union
 * used when generating types. main hands the argument array to parseArgs, which fills four shared
 * reference cells: output path, thread name, input list and architecture. main then checks those
 * values in order and exits with code 1 on the first missing or conflicting one. If the output
 * exists, isUpToDate accepts it and every input passes the check built from the output file, main
 * returns 0 without doing any work. Otherwise it deletes the old output, registers an assembly
 * resolver and returns 0 or 1 depending on gen. GenTypeResult is a two-case union with structural
 * equality, hashing and ordering, first by case and then by field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Eldelin.Broker.Remoting
{
    public static partial class Codegen
    {
        /// <summary>
        /// Walks the F# argument list one token at a time and writes into the caller's reference
        /// cells instead of returning a value, so main sees every setting once the call ends.
        /// Options that take a value use up two tokens. Any other token is prepended to infiles, so
        /// inputs end up in reverse order: for example, [a; b] gives [b; a]. Repeating -t, -o or
        /// --arch prints an error and exits with code 1.
        /// </summary>
        internal static void parseArgs(
            FSharpRef<FSharpOption<string>> outfile,
            FSharpRef<FSharpOption<string>> threadname,
            FSharpRef<FSharpList<string>> infiles,
            FSharpRef<FSharpOption<string>> arch,
            FSharpList<string> args)
        {
            // TailOrNull is null only for the empty list, so the loop runs until every token has
            // been used.
            while (args.TailOrNull != null) {
                var head = args.HeadOrDefault;
                var rest = args.TailOrNull;
                // Help is checked before any option, so -h stops parsing wherever it appears and
                // later tokens are never read. usage is called and parseArgs returns at once.
                if (string.Equals(head, "--help") || string.Equals(head, "-h")) {
                    usage<Microsoft.FSharp.Core.Unit>();
                    return;
                }
                // True when another token follows head. An option such as -t given as the very
                // last argument fails this test, falls through and is taken as an input file.
                bool hasValue = rest.TailOrNull != null;
                if (hasValue && string.Equals(head, "-t")) {
                    var s = rest.HeadOrDefault;
                    // The cells start as null (None) in main, so a value already present means the
                    // flag was repeated.
                    if (threadname.contents != null)
                    {
                        var errorMessage = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Multiple thread names specified");

                        Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, errorMessage);
                        // Exit ends the process, so args is never advanced on this path.
                        Microsoft.FSharp.Core.Operators.Exit<Microsoft.FSharp.Core.Unit>(1);
                    }
                    else {
                        threadname.contents = FSharpOption<string>.Some(s);
                    }
                    // Moves past both the flag and its value.
                    args = rest.TailOrNull;
                }
                else if (hasValue && string.Equals(head, "-o")) {
                    var s = rest.HeadOrDefault;
                    if (outfile.contents != null)
                    {
                        var errorMessage = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Multiple output files specified");

                        Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, errorMessage);
                        Microsoft.FSharp.Core.Operators.Exit<Microsoft.FSharp.Core.Unit>(1);
                    }
                    else {
                        outfile.contents = FSharpOption<string>.Some(s);
                    }
                    args = rest.TailOrNull;
                }
                else if (hasValue && string.Equals(head, "--dllpath")) {
                    var s = rest.HeadOrDefault;
                    // Unlike the other options, --dllpath may be repeated. Each use adds another
                    // AssemblyResolve handler built from its path, and none of them is removed.
                    AppDomain.CurrentDomain.AssemblyResolve +=
                        new ResolveEventHandler(new AssemblyResolver(s).Invoke);
                    args = rest.TailOrNull;
                }
                else if (hasValue && string.Equals(head, "--arch")) {
                    var s = rest.HeadOrDefault;
                    if (arch.contents != null)
                    {
                        var errorMessage = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Multiple architectures specified");

                        Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, errorMessage);
                        Microsoft.FSharp.Core.Operators.Exit<Microsoft.FSharp.Core.Unit>(1);
                    }
                    else {
                        arch.contents = FSharpOption<string>.Some(s);
                    }
                    args = rest.TailOrNull;
                }
                else {
                    // Any token that is not a recognised option followed by a value is taken as an
                    // input assembly path, unknown flags included.
                    infiles.contents = FSharpList<string>.Cons(head, infiles.contents);
                    // Only the head is used up here, because no value token belongs to it.
                    args = rest;
                }
            }
        }

        /// <summary>
        /// Checks the parsed options in a fixed order: inputs, output, thread name, then overlap
        /// between output and inputs. The first failure prints one line to standard error and exits
        /// with 1. Returns 0 when the up-to-date check passes or gen succeeds, and 1 when gen
        /// reports failure.
        /// </summary>
        [EntryPoint]
        public static int main(string[] args)
        {
            // Every cell starts empty, because null is how F# represents None. infiles starts as
            // the empty list, and parseArgs fills all the cells in place.
            FSharpRef<FSharpOption<string>> outfile = new FSharpRef<FSharpOption<string>>(null);
            FSharpRef<FSharpOption<string>> threadname = new FSharpRef<FSharpOption<string>>(null);
            FSharpRef<FSharpList<string>> infiles = new FSharpRef<FSharpList<string>>(FSharpList<string>.Empty);
            FSharpRef<FSharpOption<string>> arch = new FSharpRef<FSharpOption<string>>(null);
            // ArrayModule.ToList turns the string array into the immutable F# list that parseArgs
            // walks from head to tail.
            parseArgs(outfile, threadname, infiles, arch, ArrayModule.ToList<string>(args));
            // An empty input list is fatal even when every other option is present.
            if (infiles.contents.TailOrNull == null)
            {
                var errorMessage = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("No input assemblies specified");

                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, errorMessage);
                Microsoft.FSharp.Core.Operators.Exit<Microsoft.FSharp.Core.Unit>(1);
            }

            string outFileName;
            if (outfile.contents == null)
            {
                var errorMessage = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Output assembly not specified");

                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, errorMessage);
                // Exit never returns. Its generic string result only lets this branch assign
                // outFileName, so both branches have the same type.
                outFileName = Microsoft.FSharp.Core.Operators.Exit<string>(1);
            }
            else {
                outFileName = outfile.contents.Value;
            }
            string threadName;
            if (threadname.contents == null)
            {
                var errorMessage = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Thread name not specified");

                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, errorMessage);
                // Same pattern as the output check: the Exit call stands in for a value and ends
                // the process.
                threadName = Microsoft.FSharp.Core.Operators.Exit<string>(1);
            }
            else {
                threadName = threadname.contents.Value;
            }
            var infiles_2 = infiles.contents;
            // OutfileMatcher is built from the output name and tried against each input. One match
            // is enough to stop, because the delete step below would otherwise remove that input.
            if (ListModule.Exists<string>(new OutfileMatcher(outFileName), infiles_2))
            {
                var errorMessage = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Output file is also an input file. Nonsense! ");

                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, errorMessage);
                Microsoft.FSharp.Core.Operators.Exit<Microsoft.FSharp.Core.Unit>(1);
            }
            // The environment handed to gen carries the thread name and starts with an empty
            // Type-to-Type dictionary.
            var thism = new Reflection.Env(threadName, new Dictionary<Type, Type>(), 0, 0, 0);
            var outfileinfo = new FileInfo(outFileName);
            // InputFileCheck wraps the output file info and is applied to each input in the
            // up-to-date test below.
            Microsoft.FSharp.Core.FSharpFunc<string, bool> fInfExist = new InputFileCheck(outfileinfo);

            // The running entry assembly's path is given to isUpToDate together with the output
            // file info.
            var codegendllpath = Assembly.GetEntryAssembly().Location;
            // All three conditions must hold to skip: the output exists, isUpToDate accepts it,
            // and ForAll finds that every input passes fInfExist. ForAll on an empty list is true,
            // but main has already ruled that case out.
            if (outfileinfo.Exists && isUpToDate(outfileinfo, codegendllpath) && ListModule.ForAll<string>(fInfExist, infiles_2))
            {
                var errorMessage = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Skipping remoting_codegen because output files are up to date");

                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, errorMessage);
                // Returns 0, the same code as a successful generation, and leaves the existing
                // output untouched.
                return 0;
            }

            // The old output is removed only after all checks and the up-to-date test, so a run
            // that exits early keeps it.
            if (File.Exists(outFileName))
            {
                File.Delete(outFileName);
            }

            Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> message = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Generating remoting adapters");
            // Progress text goes to standard error, like every other message here.
            Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(System.Console.Error, message);
            // The assemblies gen loads by name (Base, Messaging, ...) are all inside the core library here.
            var coreparts = new[] { "Base", "Messaging", "DalriVik", "CalriRio", "Zalsabex.Broker.Concurrency", "Zalsabex.Broker.Remoting" };
            // new AssemblyName parses the full requested display name, so only the simple name is
            // compared and any version or culture parts are ignored. Names in coreparts resolve to
            // the assembly holding Codegen. Any other name gets null, which leaves the request to
            // the --dllpath handlers or to normal failure. The handler is registered just before
            // gen, so it is in place for the whole generation.
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) => Array.IndexOf(coreparts, new AssemblyName(e.Name).Name) >= 0 ? typeof(Codegen).Assembly : null;
            // arch.contents is passed unchanged, so a missing --arch reaches gen as None.
            bool ret = gen(thism, infiles_2, outFileName, arch.contents);
            // gen's boolean result becomes the process exit code: true gives 0 and false gives 1.
            if (ret) {
                return(0);
            } else {
                return(1);
            }
        }

        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        public abstract partial class GenTypeResult : IEquatable<GenTypeResult>, IStructuralEquatable, IComparable<GenTypeResult>, System.IComparable, IStructuralComparable
        {
            /// <summary>
            /// The union has two cases: GenType, tag 0, with three fields, and the failure case,
            /// tag 1, with none. Because the failure case carries no data, this one instance is
            /// what the GenTypeFailure property always returns.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly GenTypeResult _unique_GenTypeFailure = new _GenTypeFailure();

            /// <summary>
            /// The constructor is internal, so only code in this assembly can derive from the union
            /// or create its cases directly.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal GenTypeResult()
            {
            }

            /// <summary>
            /// Builds case 0. item1 and item3 are optional strings, where null means None, and
            /// item2 is a plain string.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            public static GenTypeResult NewGenType(FSharpOption<string> item1, string item2, FSharpOption<string> item3)
            {
                return new GenType(item1, item2, item3);
            }

            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsGenType
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this is GenType;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public static GenTypeResult GenTypeFailure
            {
                [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return _unique_GenTypeFailure;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsGenTypeFailure
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this is _GenTypeFailure;
                }
            }

            /// <summary>
            /// The tag is worked out from the runtime type rather than stored: the failure case
            /// gives 1 and anything else gives 0. The comparison and equality methods below repeat
            /// this test inline.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Tag
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    int tag;
                    if (this is _GenTypeFailure)
                    {
                        tag = 1;
                    }
                    else
                    {
                        tag = 0;
                    }
                    return tag;
                }
            }

            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                // The debugger display formats the value with F# structured %A printing, using its
                // own format flags separate from those of ToString.
                var format = new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<GenTypeResult, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A");
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GenTypeResult, string>>(format).Invoke(this);
            }

            public override string ToString()
            {
                // Uses F# %A structured printing, which shows the case name followed by any field
                // values.
                var format = new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<GenTypeResult, string>, Microsoft.FSharp.Core.Unit, string, string, GenTypeResult>("%+A");
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GenTypeResult, string>>(format).Invoke(this);
            }

            /// <summary>
            /// Orders first by case, then by GenType fields from left to right: item1 with F#
            /// generic comparison, where None sorts before Some, then item2 ordinally, then item3
            /// generically. For example, GenType(None, "a", None) compared with the failure case
            /// gives 0 - 1 = -1.
            /// </summary>
            public int CompareTo(GenTypeResult obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag1;
                        var this_1 = this;
                        if (this_1 is _GenTypeFailure)
                        {
                            tag1 = 1;
                        }
                        else
                        {
                            tag1 = 0;
                        }
                        int tag2;
                        var obj_1 = obj;
                        if (obj_1 is _GenTypeFailure)
                        {
                            tag2 = 1;
                        }
                        else
                        {
                            tag2 = 0;
                        }
                        // Within the same case only GenType has fields to compare, so two failure
                        // values compare as equal.
                        if (tag1 == tag2)
                        {
                            if (this is GenType)
                            {
                                var x = (GenType)this;
                                var y = (GenType)obj;
                                var c1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, x.item1, y.item1);
                                if (c1 < 0)
                                {
                                    return c1;
                                }
                                if (c1 > 0)
                                {
                                    return c1;
                                }
                                // Ordinal comparison uses character codes and ignores culture:
                                // with equal item1, "A" (65) sorts before "a" (97) whatever the
                                // current locale.
                                var c2 = System.String.CompareOrdinal(x.item2, y.item2);
                                if (c2 < 0)
                                {
                                    return c2;
                                }
                                if (c2 > 0)
                                {
                                    return c2;
                                }
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, x.item3, y.item3);
                            }
                            else {
                                return 0;
                            }
                        }
                        else {
                            // Different cases are ordered by tag, so every GenType sorts before
                            // the failure case.
                            return tag1 - tag2;
                        }
                    }
                    else {
                        // A null argument sorts before any instance.
                        return 1;
                    }
                }
                else {
                    if (obj != null)
                    {
                        return -1;
                    }
                    else {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Casts without a type check, so an argument that is not a GenTypeResult throws
            /// InvalidCastException. null passes the cast and compares as smaller.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((GenTypeResult)obj);
            }

            /// <summary>
            /// Gives the same ordering as CompareTo(GenTypeResult), but the option fields use the
            /// supplied comparer instead of the generic default. item2 is still compared ordinally
            /// whatever comp is.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var obj_1 = (GenTypeResult)obj;
                if (this != null)
                {
                    if (obj_1 != null)
                    {
                        int tag1;
                        var this_1 = this;
                        if (this_1 is _GenTypeFailure)
                        {
                            tag1 = 1;
                        }
                        else
                        {
                            tag1 = 0;
                        }
                        int tag2;
                        var obj_2 = obj_1;
                        if (obj_2 is _GenTypeFailure)
                        {
                            tag2 = 1;
                        }
                        else
                        {
                            tag2 = 0;
                        }
                        if (tag1 == tag2)
                        {
                            if (this is GenType)
                            {
                                var x = (GenType)this;
                                var y = (GenType)obj_1;
                                var c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, x.item1, y.item1);
                                if (c < 0)
                                {
                                    return c;
                                }
                                else {
                                    if (c > 0)
                                    {
                                        return c;
                                    }
                                    else {
                                        var c_1 = System.String.CompareOrdinal(x.item2, y.item2);
                                        if (c_1 < 0)
                                        {
                                            return c_1;
                                        }
                                        else {
                                            if (c_1 > 0)
                                            {
                                                return c_1;
                                            }
                                            else {
                                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, x.item3, y.item3);
                                            }
                                        }
                                    }
                                }
                            }
                            else {
                                return 0;
                            }
                        }
                        else {
                            return tag1 - tag2;
                        }
                    }
                    else {
                        return 1;
                    }
                }
                else {
                    if (obj_1 != null)
                    {
                        return -1;
                    }
                    else {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Hashes a GenType by folding item3, item2 and then item1 into an accumulator. Each
            /// step adds the constant, the field hash and a shifted mix of the previous value. The
            /// option fields are hashed through comp, item2 uses string.GetHashCode with 0 for
            /// null, and the failure case hashes to its tag, 1.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int combined = 0;
                    if (this is GenType)
                    {
                        var x = (GenType)this;
                        combined = 0;
                        // Worked mix step: with combined at 8, (8 << 6) + (8 >> 2) is 512 + 2 =
                        // 514, and the field hash and constant are then added to that. Overflow
                        // wraps silently because the code runs unchecked by default.
                        combined = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, x.item3) + ((combined << 6) + (combined >> 2)));
                        combined = -1640531527 + ((x.item2 != null ? x.item2.GetHashCode() : 0) + ((combined << 6) + (combined >> 2)));
                        combined = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, x.item1) + ((combined << 6) + (combined >> 2)));
                        return combined;
                    }
                    else {
                        var obj = this;
                        int tag;
                        if (obj is _GenTypeFailure)
                        {
                            tag = 1;
                        }
                        else
                        {
                            tag = 0;
                        }
                        return tag;
                    }
                }
                else {
                    return 0;
                }
            }

            /// <summary>
            /// Uses the F# generic equality comparer, so the hash follows the same field rules as
            /// the equality methods below.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality with a comparer supplied by the caller. The cases must match,
            /// then item1 and item3 are compared through comp and item2 with ordinal string
            /// equality. An obj that is not a GenTypeResult, null included, gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    var that = obj as GenTypeResult;
                    if (that != null)
                    {
                        int tag1;
                        var this_1 = this;
                        if (this_1 is _GenTypeFailure)
                        {
                            tag1 = 1;
                        }
                        else
                        {
                            tag1 = 0;
                        }
                        int tag2;
                        var obj_1 = that;
                        if (obj_1 is _GenTypeFailure)
                        {
                            tag2 = 1;
                        }
                        else
                        {
                            tag2 = 0;
                        }
                        if (tag1 == tag2)
                        {
                            if (this is GenType)
                            {
                                var x = (GenType)this;
                                var y = (GenType)that;
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, x.item1, y.item1))
                                {
                                    // string.Equals is ordinal and case-sensitive, so "a" and "A"
                                    // count as different.
                                    if (System.String.Equals(x.item2, y.item2))
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, x.item3, y.item3);
                                    }
                                    else {
                                        return false;
                                    }
                                }
                                else {
                                    return false;
                                }
                            }
                            else {
                                // Failure values have no fields, so any two of them are equal.
                                return true;
                            }
                        }
                        else {
                            return false;
                        }
                    }
                    else {
                        return false;
                    }
                }
                else {
                    return obj == null;
                }
            }

            /// <summary>
            /// Typed equality for IEquatable. It follows the same steps as the comparer overload,
            /// but compares the option fields with F# ER equality instead of a supplied comparer.
            /// </summary>
            public bool Equals(GenTypeResult obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int tag1;
                        var this_1 = this;
                        if (this_1 is _GenTypeFailure)
                        {
                            tag1 = 1;
                        }
                        else
                        {
                            tag1 = 0;
                        }
                        int tag2;
                        var obj_1 = obj;
                        if (obj_1 is _GenTypeFailure)
                        {
                            tag2 = 1;
                        }
                        else
                        {
                            tag2 = 0;
                        }
                        if (tag1 == tag2)
                        {
                            if (this is GenType)
                            {
                                var x = (GenType)this;
                                var y = (GenType)obj;
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(x.item1, y.item1))
                                {
                                    if (System.String.Equals(x.item2, y.item2))
                                    {
                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(x.item3, y.item3);
                                    }
                                    else {
                                        return false;
                                    }
                                }
                                else {
                                    return false;
                                }
                            }
                            else {
                                return true;
                            }
                        }
                        else {
                            return false;
                        }
                    }
                    else {
                        return false;
                    }
                }
                else {
                    return obj == null;
                }
            }

            /// <summary>
            /// Forwards to the typed overload after an as-cast, so null or any other type gives
            /// false without throwing.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var that = obj as GenTypeResult;
                if (that != null)
                {
                    return this.Equals(that);
                }
                else {
                    return false;
                }
            }
        }
    }
}
