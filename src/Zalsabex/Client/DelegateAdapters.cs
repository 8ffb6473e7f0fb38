/*
 * Turns native calls into calls on script functions. Each adapter reads the Binding from the
 * target Function's context and wraps every argument with MakeDynamic. It collects the wrapped
 * values in a new ArgList sized to the argument count, then calls the function. Most adapters are
 * void and drop the script's result. Five of them pass the returned runtime value back through the
 * same binding's CoerceValue and cast it to bool, int or Value. The class keeps no state between
 * calls, and no adapter catches exceptions, so failures in wrapping, calling or coercing reach the
 * native caller.
 */
namespace Zalsabex.Client
{
    using System.Collections.Generic;
    using QuameRio;
    using Zendazo.Runtime;
    using Zalsabex.BitsManagement;
    using Zalsabex.Broker.Api;
    using Zalsabex.Client;
    using Zalsabex.Client.Models;
    using Zalsabex.Client.Models.FileBrowser;
    using Base;

    /// <summary>
    /// Each adapter takes a waiting script callback and the typed result for it. It wraps every
    /// argument into a runtime dynamic value through the callback's own context binding, then
    /// invokes the callback. The order of the Push calls fixes the positional order in which the
    /// script receives the parameters. Reordering the pushes changes what the script sees even
    /// though the C# signature stays the same.
    /// </summary>
    public static class DelegateAdapters
    {
        /// <summary>
        /// Calls the script callback with one string argument.
        /// </summary>
        public static void Handle0(in Function func, in string @arg1)
        {
            // Each call creates its own local ArgList, so two calls to the same adapter, nested or
            // on different threads, never push into a shared list.
            ArgList args;
            // The binding comes from the callback's own context, so values are wrapped for the
            // runtime that owns the function rather than some other context.
            Binding b = func._cx.Binding;
            // The capacity given to ArgList matches the number of Push calls below. Adding or
            // removing an argument means changing both together.
            args = new ArgList(1);
            // The string is forwarded without a null check. What the script receives for a null
            // string depends on how MakeDynamic wraps it.
            args.Push(b.MakeDynamic(@arg1));
            // The callback's return value is ignored here, so any result the script produces is
            // dropped.
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes the settings object as the script's only argument. The method returns void, so
        /// the script has no way to report anything back through this path.
        /// </summary>
        public static void Handle1(in Function func, in BrooZalsabexApiSettings @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            // No try block surrounds the call. An exception raised while the script runs
            // propagates straight to whoever invoked the adapter.
            func.Call(args);
            return;
        }

        /// <summary>
        /// This adapter has no arguments. The binding is fetched but never used, and the empty
        /// ArgList still has to be passed to Call.
        /// </summary>
        public static void Handle2(in Function func)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            // Zero capacity matches the fact that nothing is pushed.
            args = new ArgList(0);
            // Call still runs with the empty list. The script starts with no parameters, and
            // whatever it returns is dropped.
            func.Call(args);
            return;
        }

        /// <summary>
        /// The string comes first and the details second. Scripts that take this callback read
        /// their parameters in that order.
        /// </summary>
        public static void Handle3(in Function func, in string @arg1, in ProfileListeningDetails @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            // The details are pushed after the string. That push order is what makes them the
            // script's second parameter.
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Wraps one DspConfigItem and hands it over as the sole argument. Nothing about the item
        /// is checked or changed before wrapping.
        /// </summary>
        public static void Handle4(in Function func, in DspConfigItem @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            // The call follows the single push, so the script receives exactly one argument.
            func.Call(args);
            return;
        }

        /// <summary>
        /// The parameter type is written with the global qualifier so it resolves to Base.Result
        /// and not to another Result type that the imported namespaces could bring into scope.
        /// </summary>
        public static void Handle5(in Function func, in global::Base.Result @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            // The Result is wrapped like any other argument. The adapter does not look at it, so
            // success and failure outcomes take the same path to the script.
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes a ConvolutionFilterParseResult as the only argument and leaves every reading of
        /// the parse outcome to the script.
        /// </summary>
        public static void Handle6(in Function func, in ConvolutionFilterParseResult @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one PEQFilter to the script as its first and only parameter.
        /// </summary>
        public static void Handle7(in Function func, in PEQFilter @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The string goes first and the Zone second. The capacity of two matches those two pushes.
        /// </summary>
        public static void Handle8(in Function func, in string @arg1, in Zone @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// A string followed by a bool. The flag reaches the script only after MakeDynamic wraps
        /// it, so its form on the script side is whatever the binding makes of a CLR bool.
        /// </summary>
        public static void Handle9(in Function func, in string @arg1, in bool @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The string is pushed first and the RaatServerAudioDeviceConfigInfo second. Adding a
        /// parameter means raising the capacity and adding a push in the matching position.
        /// </summary>
        public static void Handle10(in Function func, in string @arg1, in RaatServerAudioDeviceConfigInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Both arguments are strings, so only push order tells them apart for the script. Swapping
        /// the two pushes would compile and run, but the script would get the values reversed.
        /// </summary>
        public static void Handle11(in Function func, in string @arg1, in string @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Wraps a whole DspConfig and passes it alone. Compare the DspConfigItem adapter, which
        /// passes a single item.
        /// </summary>
        public static void Handle12(in Function func, in DspConfig @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The fully qualified name picks the Models type explicitly, in case another namespace in
        /// the using list also offers a type with this name.
        /// </summary>
        public static void Handle13(in Function func, in global::Zalsabex.Client.Models.AudioDeviceCommonConfigEdit @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            // The edit object is passed as is. The explicit type in the signature affects only
            // which CLR type the caller must supply, not how the binding wraps it.
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The type is reached through MarkdownConverter, and the document object is passed as the
        /// single argument.
        /// </summary>
        public static void Handle14(in Function func, in MarkdownConverter.BrooDocument @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes a single Bit. Like every single-argument adapter here, it pairs a capacity of one
        /// with one push.
        /// </summary>
        public static void Handle15(in Function func, in Bit @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Has the same parameter list as the first adapter, one string. The two are separate entry
        /// points with identical bodies.
        /// </summary>
        public static void Handle16(in Function func, in string @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Unlike the void adapters, this one keeps what the script returns and converts it to bool
        /// for the native caller.
        /// </summary>
        public static bool Handle17(in Function func, in KeyEvent @arg1)
        {
            ArgList args;
            global::Zendazo.Runtime.Value cv;
            Binding b = func._cx.Binding;
            // The default is false, but it is always overwritten by the coercion below. It never
            // reaches the caller on its own.
            bool retval = default;
            args = new ArgList(1);
            // The key event is the script's only argument, and it is pushed before Call, so the
            // coerced result below is the script's answer to this event.
            args.Push(b.MakeDynamic(@arg1));
            // The script's result is captured as a raw runtime value before it is converted.
            cv = func.Call(args);
            // CoerceValue returns an object that is unboxed to bool. If the binding produces
            // something other than a boxed bool, the cast throws InvalidCastException instead of
            // returning false.
            retval = (bool)b.CoerceValue(cv, typeof(bool));
            // The caller gets the coerced script result. If Call or the cast throws, this line is
            // never reached.
            return retval;
        }

        /// <summary>
        /// This has the same shape as the other no-argument adapter. It is kept as a separate entry
        /// point, so both exist side by side.
        /// </summary>
        public static void Handle18(in Function func)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(0);
            // As in every void adapter, the script's return value is discarded.
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one HitList. The void return means any result of the script is lost.
        /// </summary>
        public static void Handle19(in Function func, in HitList @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes a single WindowWidget to the script.
        /// </summary>
        public static void Handle20(in Function func, in WindowWidget @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The string is first and the AlbumLite second. A null in either position is forwarded to
        /// MakeDynamic unchecked.
        /// </summary>
        public static void Handle21(in Function func, in string @arg1, in AlbumLite @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The four arguments reach the script in the order string, track list, browser, string.
        /// The two strings are told apart only by their position.
        /// </summary>
        public static void Handle22(in Function func, in string @arg1, in IList<TrackLite> @arg2, in ClumpingBrowser @arg3, in string @arg4)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(4);
            args.Push(b.MakeDynamic(@arg1));
            // The IList is wrapped as a whole. The adapter does not enumerate it, so an empty or
            // null list reaches MakeDynamic exactly as given.
            args.Push(b.MakeDynamic(@arg2));
            args.Push(b.MakeDynamic(@arg3));
            // The trailing string is pushed last, so the script receives it as its fourth
            // parameter and not mixed up with the first string.
            args.Push(b.MakeDynamic(@arg4));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, ConfirmationAlbum second. The capacity of two matches the pushes.
        /// </summary>
        public static void Handle23(in Function func, in string @arg1, in ConfirmationAlbum @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, AlternativeAlbums second. The three-argument variant further down inserts
        /// an Album between them.
        /// </summary>
        public static void Handle24(in Function func, in string @arg1, in AlternativeAlbums @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The arguments are passed in the order string, album, alternatives. Swapping the last two
        /// pushes would hand the script the wrong objects without any error.
        /// </summary>
        public static void Handle25(in Function func, in string @arg1, in Album @arg2, in AlternativeAlbums @arg3)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(3);
            args.Push(b.MakeDynamic(@arg1));
            // The Album is pushed second, which places it between the leading string and the
            // alternatives.
            args.Push(b.MakeDynamic(@arg2));
            args.Push(b.MakeDynamic(@arg3));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes a string and then a ListDataSource of FileSearchResult. The data source is
        /// wrapped as one object and not expanded into separate script values.
        /// </summary>
        public static void Handle26(in Function func, in string @arg1, in ListDataSource<FileSearchResult> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, AlbumBase second. The single-argument AlbumBase adapter further down
        /// passes the album without a string.
        /// </summary>
        public static void Handle27(in Function func, in string @arg1, in AlbumBase @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The Alert type is written with its namespace, so the signature names the Models type
        /// directly. The single alert is the only argument.
        /// </summary>
        public static void Handle28(in Function func, in Zalsabex.Client.Models.Alert @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one ZendazoMap to the script.
        /// </summary>
        public static void Handle29(in Function func, in ZendazoMap @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The in modifier on an interface-typed parameter only stops this method from reassigning
        /// it. The list itself stays changeable by whoever else holds a reference.
        /// </summary>
        public static void Handle30(in Function func, in IList<TagItem> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of AlbumLiteVersions as the only argument, wrapped as one value.
        /// </summary>
        public static void Handle31(in Function func, in IList<AlbumLiteVersions> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of WorkLite as the only argument. Compare the DataList of WorkLite
        /// adapter, which also takes a leading string.
        /// </summary>
        public static void Handle32(in Function func, in IList<WorkLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The argument is typed as object, so its wrapping depends entirely on the runtime type
        /// the binding sees at call time.
        /// </summary>
        public static void Handle33(in Function func, in object @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            // A null object is forwarded to MakeDynamic unchanged. No type check or conversion
            // runs before wrapping.
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Playlist second. The three-argument playlist adapter adds a nullable int
        /// after these two.
        /// </summary>
        public static void Handle34(in Function func, in string @arg1, in Playlist @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one PlayFeedback object. The script's return value is dropped.
        /// </summary>
        public static void Handle35(in Function func, in PlayFeedback @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of MixItem wrapped as a single value.
        /// </summary>
        public static void Handle36(in Function func, in string @arg1, in DataList<MixItem> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, SwimItemBrowser second. The browser object itself is handed over, not a
        /// snapshot of its items.
        /// </summary>
        public static void Handle37(in Function func, in string @arg1, in SwimItemBrowser @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, QueueItemBrowser second, following the same two-push shape as the other
        /// browser adapter.
        /// </summary>
        public static void Handle38(in Function func, in string @arg1, in QueueItemBrowser @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of TransportItem as the sole argument.
        /// </summary>
        public static void Handle39(in Function func, in IList<TransportItem> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, ZalsabexApiSettingsButtonPressResult second. Only the script sees the
        /// result object, since this adapter returns nothing.
        /// </summary>
        public static void Handle40(in Function func, in string @arg1, in ZalsabexApiSettingsButtonPressResult @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, ZalsabexApiSettingsSaveResult second. This mirrors the button-press
        /// adapter above with a different result type.
        /// </summary>
        public static void Handle41(in Function func, in string @arg1, in ZalsabexApiSettingsSaveResult @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The two script values are passed in order and the script's result is converted to int.
        /// The native caller sees only that int, so whatever the script returns has to be coercible
        /// to int.
        /// </summary>
        public static int Handle42(in Function func, in Value @arg1, in Value @arg2)
        {
            ArgList args;
            global::Zendazo.Runtime.Value cv;
            Binding b = func._cx.Binding;
            // This is overwritten by the coercion. It is not a fallback result.
            int retval = default;
            args = new ArgList(2);
            // The inputs are already runtime values, but they still go through MakeDynamic like
            // every other argument.
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            // The raw result is kept in cv so that it can be coerced. An exception from the script
            // leaves the method here, before any int is produced.
            cv = func.Call(args);
            // The boxed int is unboxed directly. A result the binding cannot turn into an int
            // fails here.
            retval = (int)b.CoerceValue(cv, typeof(int));
            return retval;
        }

        /// <summary>
        /// Passes an IList of ImportFile as the only argument.
        /// </summary>
        public static void Handle43(in Function func, in IList<ImportFile> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The list comes first and the int second. The next adapter has the same shape but takes
        /// List instead of IList, so the two are separate entry points.
        /// </summary>
        public static void Handle44(in Function func, in IList<string> @arg1, in int @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            // The int is wrapped after the list, which makes it the script's second parameter.
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// This differs from the adapter above only in the concrete List type of the first
        /// argument.
        /// </summary>
        public static void Handle45(in Function func, in List<string> @arg1, in int @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            // A List is wrapped here, and the IList adapter above wraps an interface-typed value.
            // The object reaching MakeDynamic may be the same, but the caller must match the
            // declared parameter type.
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The Image comes first and the string second. This is the reverse of the later adapter
        /// that takes a string and then an Image.
        /// </summary>
        public static void Handle46(in Function func, in Image @arg1, in string @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one ImageSpec to the script.
        /// </summary>
        public static void Handle47(in Function func, in ImageSpec @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// ImageSpec first, int second. The int is wrapped separately and arrives as the second
        /// parameter.
        /// </summary>
        public static void Handle48(in Function func, in ImageSpec @arg1, in int @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// ImageSpec first, DynamicImage second. Both are wrapped through the same binding before
        /// the call.
        /// </summary>
        public static void Handle49(in Function func, in ImageSpec @arg1, in DynamicImage @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, DiscoverResult second.
        /// </summary>
        public static void Handle50(in Function func, in string @arg1, in DiscoverResult @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Work second. The WorkBase adapter further down passes a work without a
        /// string.
        /// </summary>
        public static void Handle51(in Function func, in string @arg1, in Work @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, TrackLite second. The string and track adapters that take lists use the
        /// same order.
        /// </summary>
        public static void Handle52(in Function func, in string @arg1, in TrackLite @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes the AlbumLite alone, unlike the adapter that puts a string before it.
        /// </summary>
        public static void Handle53(in Function func, in AlbumLite @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of AlbumLite. The list is wrapped as one value, not spread
        /// into several arguments.
        /// </summary>
        public static void Handle54(in Function func, in string @arg1, in IList<AlbumLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, PerformerLite second.
        /// </summary>
        public static void Handle55(in Function func, in string @arg1, in PerformerLite @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of PerformerLite. The one-argument PerformerLite list
        /// adapter further down drops the string.
        /// </summary>
        public static void Handle56(in Function func, in string @arg1, in IList<PerformerLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Tag second. The IList of Tag adapter further down takes no string.
        /// </summary>
        public static void Handle57(in Function func, in string @arg1, in Tag @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes a List of TagRet as the only argument. The parameter's concrete List type fixes
        /// what callers must supply.
        /// </summary>
        public static void Handle58(in Function func, in List<TagRet> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of TagLite.
        /// </summary>
        public static void Handle59(in Function func, in string @arg1, in DataList<TagLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, CreateTagResult second. The script gets the result object as its second
        /// parameter.
        /// </summary>
        public static void Handle60(in Function func, in string @arg1, in CreateTagResult @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of GenreLite alone. A later adapter passes the same list type after a
        /// string.
        /// </summary>
        public static void Handle61(in Function func, in IList<GenreLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one bool. Its form in the script depends on how the binding wraps a CLR bool.
        /// </summary>
        public static void Handle62(in Function func, in bool @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one AlbumBase with no leading string.
        /// </summary>
        public static void Handle63(in Function func, in AlbumBase @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of ExtendedTrackInfo.
        /// </summary>
        public static void Handle64(in Function func, in string @arg1, in IList<ExtendedTrackInfo> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The type is nested inside RootBase. The single discovered-box value is passed as the
        /// only argument.
        /// </summary>
        public static void Handle65(in Function func, in RootBase.DiscoveredZalsabexBox @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The two doubles share a type, so the script tells them apart only by position. The first
        /// double pushed becomes the second parameter, and the other becomes the third.
        /// </summary>
        public static void Handle66(in Function func, in string @arg1, in double @arg2, in double @arg3)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(3);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            args.Push(b.MakeDynamic(@arg3));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Both inputs are already runtime values but still go through MakeDynamic. The script's
        /// result comes back as a Value after coercion, so the native caller gets a runtime value
        /// rather than a CLR type.
        /// </summary>
        public static Value Handle67(in Function func, in Value @arg1, in Value @arg2)
        {
            ArgList args;
            global::Zendazo.Runtime.Value cv;
            Binding b = func._cx.Binding;
            Value retval = default;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            cv = func.Call(args);
            // The coercion target is Value itself, so this cast only unboxes whatever the binding
            // produces for that type.
            retval = (Value)b.CoerceValue(cv, typeof(Value));
            return retval;
        }

        /// <summary>
        /// One script value goes in and a bool comes out. The cast throws if the coerced result is
        /// not a bool.
        /// </summary>
        public static bool Handle68(in Function func, in Value @arg1)
        {
            ArgList args;
            global::Zendazo.Runtime.Value cv;
            Binding b = func._cx.Binding;
            bool retval = default;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            // If the script throws, the exception leaves the method here, before retval is read,
            // so the caller never sees the false default.
            cv = func.Call(args);
            retval = (bool)b.CoerceValue(cv, typeof(bool));
            return retval;
        }

        /// <summary>
        /// A runtime value goes in and a runtime value comes out after coercion through the
        /// binding.
        /// </summary>
        public static Value Handle69(in Function func, in Value @arg1)
        {
            ArgList args;
            global::Zendazo.Runtime.Value cv;
            Binding b = func._cx.Binding;
            Value retval = default;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            cv = func.Call(args);
            // Coercion goes through the same binding that wrapped the argument, so wrapping and
            // unwrapping use one context.
            retval = (Value)b.CoerceValue(cv, typeof(Value));
            return retval;
        }

        /// <summary>
        /// Passes an IList of TrackBase as the only argument.
        /// </summary>
        public static void Handle70(in Function func, in IList<TrackBase> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one VirtualBrowserBase. The browser object is handed over directly, not a copy of
        /// its contents taken by this adapter.
        /// </summary>
        public static void Handle71(in Function func, in VirtualBrowserBase @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of FolderItem.
        /// </summary>
        public static void Handle72(in Function func, in IList<FolderItem> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of HistoryPlayBase. The adapter that passes IList of HistoryPlay further
        /// down is separate because the parameter type differs.
        /// </summary>
        public static void Handle73(in Function func, in IList<HistoryPlayBase> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of PerformerBase.
        /// </summary>
        public static void Handle74(in Function func, in IList<PerformerBase> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of AlbumBase.
        /// </summary>
        public static void Handle75(in Function func, in IList<AlbumBase> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of WorkBase.
        /// </summary>
        public static void Handle76(in Function func, in IList<WorkBase> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of CreditRoleLite.
        /// </summary>
        public static void Handle77(in Function func, in IList<CreditRoleLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of LabelLite.
        /// </summary>
        public static void Handle78(in Function func, in IList<LabelLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of PlaceLite.
        /// </summary>
        public static void Handle79(in Function func, in IList<PlaceLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of CountryLite.
        /// </summary>
        public static void Handle80(in Function func, in IList<CountryLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of Channel. Other adapters pass a single Channel or a DataList of
        /// Channel after a string.
        /// </summary>
        public static void Handle81(in Function func, in IList<Channel> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of Tag as the sole argument.
        /// </summary>
        public static void Handle82(in Function func, in IList<Tag> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of HistoryPlay.
        /// </summary>
        public static void Handle83(in Function func, in IList<HistoryPlay> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of HistogramItem of TagLite. The nested generic is wrapped
        /// as one value.
        /// </summary>
        public static void Handle84(in Function func, in string @arg1, in IList<HistogramItem<TagLite>> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of HistogramItem of PerformerLite, in the same shape as the
        /// TagLite histogram adapter.
        /// </summary>
        public static void Handle85(in Function func, in string @arg1, in IList<HistogramItem<PerformerLite>> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of HistogramItem of string. The histogram's element type is
        /// the only difference from the two adapters above.
        /// </summary>
        public static void Handle86(in Function func, in string @arg1, in IList<HistogramItem<string>> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of TrackLite without the leading string used by other TrackLite list
        /// adapters.
        /// </summary>
        public static void Handle87(in Function func, in IList<TrackLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of AlbumLite on its own.
        /// </summary>
        public static void Handle88(in Function func, in IList<AlbumLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of PerformerLite on its own.
        /// </summary>
        public static void Handle89(in Function func, in IList<PerformerLite> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one ImproverRefreshStatus to the script.
        /// </summary>
        public static void Handle90(in Function func, in ImproverRefreshStatus @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, PlaylistFolder second.
        /// </summary>
        public static void Handle91(in Function func, in string @arg1, in PlaylistFolder @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The third argument is a nullable int. A null is passed to MakeDynamic as is, so how the
        /// script receives it depends on how the binding wraps a null int.
        /// </summary>
        public static void Handle92(in Function func, in string @arg1, in Playlist @arg2, in int? @arg3)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(3);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            // Push runs for the nullable whether or not it has a value. No branch skips it.
            args.Push(b.MakeDynamic(@arg3));
            func.Call(args);
            return;
        }

        /// <summary>
        /// The type is fully qualified to select the FileBrowser Drive explicitly.
        /// </summary>
        public static void Handle93(in Function func, in string @arg1, in Zalsabex.Client.Models.FileBrowser.Drive @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, FileSystemEntry second. This matches the Drive adapter above with a
        /// different entry type.
        /// </summary>
        public static void Handle94(in Function func, in string @arg1, in FileSystemEntry @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one WorkBase.
        /// </summary>
        public static void Handle95(in Function func, in WorkBase @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one LocalizedDescriptionContainer.
        /// </summary>
        public static void Handle96(in Function func, in LocalizedDescriptionContainer @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one PerformerBase.
        /// </summary>
        public static void Handle97(in Function func, in PerformerBase @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of Product.
        /// </summary>
        public static void Handle98(in Function func, in string @arg1, in DataList<Product> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of Vendor, in the same shape as the Product adapter.
        /// </summary>
        public static void Handle99(in Function func, in string @arg1, in DataList<Vendor> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, AudioDeviceSetup second.
        /// </summary>
        public static void Handle100(in Function func, in string @arg1, in AudioDeviceSetup @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a PartialList of TrackLite. The partial list is wrapped as one object
        /// and not expanded by this adapter.
        /// </summary>
        public static void Handle101(in Function func, in string @arg1, in PartialList<TrackLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a PartialList of AlbumLite.
        /// </summary>
        public static void Handle102(in Function func, in string @arg1, in PartialList<AlbumLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a PartialList of Playlist.
        /// </summary>
        public static void Handle103(in Function func, in string @arg1, in PartialList<Playlist> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a ListDataSource of the genre type named in the signature.
        /// </summary>
        public static void Handle104(in Function func, in string @arg1, in ListDataSource<TidalGenre> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a ListDataSource of the mood type named in the signature. Its shape
        /// matches the genre adapter above.
        /// </summary>
        public static void Handle105(in Function func, in string @arg1, in ListDataSource<TidalMood> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a PartialList of PerformerLite.
        /// </summary>
        public static void Handle106(in Function func, in string @arg1, in PartialList<PerformerLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Both arguments have the same type, so the script can tell them apart only by their
        /// order. Swapping the pushes would silently exchange them.
        /// </summary>
        public static void Handle107(in Function func, in ListDataSource<SongkickEvent> @arg1, in ListDataSource<SongkickEvent> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, ImageShare second.
        /// </summary>
        public static void Handle108(in Function func, in string @arg1, in ImageShare @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of RadioCategory. The single RadioCategory adapter further
        /// down uses the same order.
        /// </summary>
        public static void Handle109(in Function func, in string @arg1, in DataList<RadioCategory> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of string. The list's strings stay inside one wrapped
        /// value, so they cannot be confused with the leading string.
        /// </summary>
        public static void Handle110(in Function func, in string @arg1, in DataList<string> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of Channel.
        /// </summary>
        public static void Handle111(in Function func, in string @arg1, in DataList<Channel> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a single Channel.
        /// </summary>
        public static void Handle112(in Function func, in string @arg1, in Channel @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a single RadioCategory.
        /// </summary>
        public static void Handle113(in Function func, in string @arg1, in RadioCategory @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, ChannelData second.
        /// </summary>
        public static void Handle114(in Function func, in string @arg1, in ChannelData @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of the genre type named in the signature.
        /// </summary>
        public static void Handle115(in Function func, in string @arg1, in IList<QobuzGenre> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a PartialList of ZenvenexArtist.
        /// </summary>
        public static void Handle116(in Function func, in string @arg1, in PartialList<ZenvenexArtist> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of ZenvenexDecade.
        /// </summary>
        public static void Handle117(in Function func, in string @arg1, in IList<ZenvenexDecade> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Here the string comes first and the IList of string second. In the adapter that pairs an
        /// IList of string with an int, the list leads.
        /// </summary>
        public static void Handle118(in Function func, in string @arg1, in IList<string> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Location second.
        /// </summary>
        public static void Handle119(in Function func, in string @arg1, in Location @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one int, which becomes the script's only parameter.
        /// </summary>
        public static void Handle120(in Function func, in int @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes a DataList of DailyPicksBox as the sole argument, with no leading string.
        /// </summary>
        public static void Handle121(in Function func, in DataList<DailyPicksBox> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Mix second. The MixItem DataList adapter above carries the list form.
        /// </summary>
        public static void Handle122(in Function func, in string @arg1, in Mix @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// There are four arguments of mixed types, including an untyped object and a trailing
        /// flag. Their positions must stay in step with what the script expects.
        /// </summary>
        public static void Handle123(in Function func, in ListDataSource<DropEssential> @arg1, in DropsForYou @arg2, in object @arg3, in bool @arg4)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(4);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            // The object is wrapped according to its runtime type, in the same way as in the
            // single-object adapter.
            args.Push(b.MakeDynamic(@arg3));
            // The bool is pushed last, which makes it the fourth parameter after the object.
            args.Push(b.MakeDynamic(@arg4));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of PerformerLite.
        /// </summary>
        public static void Handle124(in Function func, in string @arg1, in DataList<PerformerLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of OneBox_WorksByForm.
        /// </summary>
        public static void Handle125(in Function func, in string @arg1, in DataList<OneBox_WorksByForm> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of PerformerWithExtras.
        /// </summary>
        public static void Handle126(in Function func, in string @arg1, in DataList<PerformerWithExtras> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of AlbumWithExtras.
        /// </summary>
        public static void Handle127(in Function func, in string @arg1, in DataList<AlbumWithExtras> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of WorkLite.
        /// </summary>
        public static void Handle128(in Function func, in string @arg1, in DataList<WorkLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of TrackLite.
        /// </summary>
        public static void Handle129(in Function func, in string @arg1, in DataList<TrackLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a DataList of AlbumLite.
        /// </summary>
        public static void Handle130(in Function func, in string @arg1, in DataList<AlbumLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, OneBox_MoreFromDateRange second.
        /// </summary>
        public static void Handle131(in Function func, in string @arg1, in OneBox_MoreFromDateRange @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, UnifiedSearchResults second.
        /// </summary>
        public static void Handle132(in Function func, in string @arg1, in UnifiedSearchResults @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, UnifiedAutocompleteSearchResults second. Only the result type differs from
        /// the search adapter above.
        /// </summary>
        public static void Handle133(in Function func, in string @arg1, in UnifiedAutocompleteSearchResults @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// A single double goes in. Its conversion to a runtime number is left to the binding.
        /// </summary>
        public static void Handle134(in Function func, in double @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, SkippedFiles second.
        /// </summary>
        public static void Handle135(in Function func, in string @arg1, in SkippedFiles @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, LibraryMaintenanceInfo second.
        /// </summary>
        public static void Handle136(in Function func, in string @arg1, in LibraryMaintenanceInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of TrackLite. These match the first two parameters of the
        /// four-argument adapter, without the browser and trailing string.
        /// </summary>
        public static void Handle137(in Function func, in string @arg1, in IList<TrackLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of GenreLite.
        /// </summary>
        public static void Handle138(in Function func, in string @arg1, in IList<GenreLite> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Genre second.
        /// </summary>
        public static void Handle139(in Function func, in string @arg1, in Genre @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, ToplevelGenres second.
        /// </summary>
        public static void Handle140(in Function func, in string @arg1, in ToplevelGenres @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of DeleteResult as the only argument.
        /// </summary>
        public static void Handle141(in Function func, in IList<DeleteResult> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of DeletePreview. Its shape matches the DeleteResult adapter above.
        /// </summary>
        public static void Handle142(in Function func, in IList<DeletePreview> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, LibrarySettingsInfo second.
        /// </summary>
        public static void Handle143(in Function func, in string @arg1, in LibrarySettingsInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, WorkMappingEditInfo second.
        /// </summary>
        public static void Handle144(in Function func, in string @arg1, in WorkMappingEditInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, PerformerMappingEditInfo second, in the same shape as the work mapping
        /// adapter.
        /// </summary>
        public static void Handle145(in Function func, in string @arg1, in PerformerMappingEditInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, GenreMappingEditInfo second.
        /// </summary>
        public static void Handle146(in Function func, in string @arg1, in GenreMappingEditInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Folder second.
        /// </summary>
        public static void Handle147(in Function func, in string @arg1, in Folder @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, FolderBrowserToplevel second.
        /// </summary>
        public static void Handle148(in Function func, in string @arg1, in FolderBrowserToplevel @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of PlaylistItemBase.
        /// </summary>
        public static void Handle149(in Function func, in IList<PlaylistItemBase> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one AlphaNavResponse.
        /// </summary>
        public static void Handle150(in Function func, in AlphaNavResponse @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes an IList of PlaylistItem. The element type is what separates it from the
        /// PlaylistItemBase adapter above.
        /// </summary>
        public static void Handle151(in Function func, in IList<PlaylistItem> @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// Passes one BackupStatus.
        /// </summary>
        public static void Handle152(in Function func, in BackupStatus @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then an IList of RestoreItem.
        /// </summary>
        public static void Handle153(in Function func, in string @arg1, in IList<RestoreItem> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, BackupDestination second.
        /// </summary>
        public static void Handle154(in Function func, in string @arg1, in BackupDestination @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Account second.
        /// </summary>
        public static void Handle155(in Function func, in string @arg1, in Account @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Profile second.
        /// </summary>
        public static void Handle156(in Function func, in string @arg1, in Profile @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, FacebookInfo second.
        /// </summary>
        public static void Handle157(in Function func, in string @arg1, in FacebookInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, ListenBrainzInfo second.
        /// </summary>
        public static void Handle158(in Function func, in string @arg1, in ListenBrainzInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, ScrobblerInfo second.
        /// </summary>
        public static void Handle159(in Function func, in string @arg1, in ScrobblerInfo @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, Image second. This reverses the order of the earlier adapter that takes an
        /// Image and then a string.
        /// </summary>
        public static void Handle160(in Function func, in string @arg1, in Image @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// String first, then a List of Image, wrapped as one value.
        /// </summary>
        public static void Handle161(in Function func, in string @arg1, in List<Image> @arg2)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(2);
            args.Push(b.MakeDynamic(@arg1));
            args.Push(b.MakeDynamic(@arg2));
            func.Call(args);
            return;
        }

        /// <summary>
        /// This is the last adapter and follows the same single-argument shape as the rest.
        /// </summary>
        public static void Handle162(in Function func, in Lyrics @arg1)
        {
            ArgList args;
            Binding b = func._cx.Binding;
            args = new ArgList(1);
            // The Lyrics object is wrapped and pushed as the single argument. As in every void
            // adapter, the script's result is dropped after the call.
            args.Push(b.MakeDynamic(@arg1));
            func.Call(args);
            return;
        }
    }
}
