/*
 * Builds the engine, window, load context and script context for a broox script, then wires them
 * together. The bindings assembly and the broox file are each found by trying every resource
 * search path in order. The script context is built on a thread-pool worker while this thread
 * creates the engine and starts the atlas load. A ManualResetEvent makes this thread wait for the
 * worker before it uses or rethrows the worker's result. The method returns false with err set
 * when a file is missing. Otherwise it returns true and the atlas task, which is not awaited.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zendazo;
using Zendazo.Api;
using QuameRio;
using Zendazo.Runtime;
using Meltelio;
using Zalsabex;

namespace Zendazo
{
    public class BrooLoader
    {
        /// <summary>
        /// The assembly path list passed to the BrooContext constructor.
        /// </summary>
        private static readonly string[] _quamerioasmpaths = {"QuameRio"};

        public static (bool, Task) Load(
            bool rendertrace,
            string brooxfile,
            string bindingsdllfile,
            string atlasname,
            out QuameRio.Engine engine,
            out Window window,
            out LoadContext loadcontext,
            out string err)
        {
            // The out values are cleared first so every early return leaves them defined. Callers
            // must check the returned bool before using them.
            engine = null;
            window = null;
            loadcontext = null;
            err = null;

            PT.Start("BrooLoader.Load");
            Log.WriteDebug("BrooLoader.Load");

            PT.Start("Creating OpenGL Device Target");
            Log.WriteDebug("Creating OpenGL Device Target");
            // The device target also produces the window that the engine is later built with.
            var dt = new DeviceTarget(out window);
            PT.End();

            PT.Start("Loading Binding Assembly");
            Log.WriteDebug("Loading Binding Assembly");
            string bindingsdllpath = null;
            // The first search path that contains the file wins, so earlier paths take priority.
            foreach (var searchpath in AppEnvironment.ResourceSearchPaths)
            {
                if (File.Exists(Path.Combine(searchpath, bindingsdllfile)))
                {
                    bindingsdllpath = Path.Combine(searchpath, bindingsdllfile);
                    break;
                }
            }

            if (bindingsdllpath == null)
            {
                err =
                    $"File not found: {bindingsdllfile} -- we searched: {string.Join(";", AppEnvironment.ResourceSearchPaths)}";
                return (false, null);
            }

            // Loaded before the worker starts, because the worker passes it to the BrooContext
            // constructor.
            var bindingsasm = Assembly.LoadFrom(bindingsdllpath);
            PT.End();

            PT.Start("Resolving broox path");
            Log.WriteDebug("Loading Binding Assembly");
            string brooxpath = null;
            foreach (var searchpath in AppEnvironment.ResourceSearchPaths)
            {
                if (File.Exists(Path.Combine(searchpath, brooxfile)))
                {
                    brooxpath = Path.Combine(searchpath, brooxfile);
                    break;
                }
            }

            if (brooxpath == null)
            {
                err =
                    $"File not found: {brooxfile} -- we searched: {string.Join(";", AppEnvironment.ResourceSearchPaths)}";
                Log.WriteDebug("broox error: {0}", err);
                return (false, null);
            }
            PT.End();

            BrooContext cx = null;
            Exception bce = null;
            Task lawt = null;

            // The event is disposed when this block ends, so every way out of the block waits on
            // it first.
            using (var mre = new ManualResetEvent(false))
            {
                // initialize script context on a background thread
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        PT.Start("Constructing Script Context");
                        Log.WriteDebug("Constructing Script Context");
                        byte[] brooxbytes;
                        using (var fs = File.Open(brooxpath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // A name ending in "gz" (ordinal, case-sensitive) is decompressed
                            // through GZip into memory. Any other file is read as stored.
                            if (brooxpath.EndsWith("gz", StringComparison.Ordinal))
                            {
                                using var gz = new GZipStream(fs, CompressionMode.Decompress);
                                using var ms = new MemoryStream();
                                gz.CopyTo(ms);
                                brooxbytes = ms.ToArray();
                            }
                            else
                            {
                                brooxbytes = fs.ReadToEnd();
                            }
                        }
                        cx = new BrooContext(brooxbytes, _quamerioasmpaths, bindingsasm);
                        PT.End();
                    }
                    catch (Exception e)
                    {
                        // The exception is stored rather than left to escape the thread-pool
                        // thread, where an unhandled exception ends the process. The loading
                        // thread wraps and rethrows it below.
                        bce = e;
                    }
                    finally
                    {
                        // Setting the event in finally wakes the waiting thread on success and
                        // failure alike.
                        mre.Set();
                    }
                });

                try
                {
                    PT.Start("creating Engine");
                    Log.WriteDebug("creating Engine");
                    engine = new QuameRio.Engine(dt, window);
                    engine.RenderTrace = rendertrace;
                    PT.End();

                    PT.Start("creating LoadContext");
                    Log.WriteDebug("creating LoadContext");
                    loadcontext = new LoadContext(engine, null, null);
                    // The atlas load is started here and its task is handed to the caller, not
                    // awaited.
                    lawt = loadcontext.LoadAtlasByName(atlasname);
                    PT.End();
                }
                catch
                {
                    // A failure here leaves the using block too, so the worker's Set is waited for
                    // first.
                    mre.WaitOne();
                    throw;
                }

                // wait for script context exception
                PT.Start("waiting for script context");
                Log.WriteDebug("waiting for script context");
                // After this wait the worker has finished, so the context and exception locals it
                // wrote are safe to read.
                mre.WaitOne();

                if (bce != null)
                    throw new Exception("failed to create script context", bce);

                // Covers the case where the worker recorded neither a context nor an exception.
                // The exception thrown carries no message.
                if (cx == null)
                    throw new InvalidOperationException();

                // The same context is attached to both the load context and the engine.
                loadcontext.BrooContext = cx;
                engine.ScriptContext = cx;
                PT.End();
            }

            PT.Start("setting up script context");
            Log.WriteDebug("setting up script context");
            // These run only once the context, engine and load context all exist. Scripts then see
            // the engine services and the globals ui, os, droo, broo (the context itself) and
            // webviewhost.
            cx.InjectDependency("engine", engine);
            cx.InjectDependency("loadcontext", loadcontext);
            cx.GlobalScope.Set("ui", new UiScriptObject(loadcontext));
            cx.GlobalScope.Set("os", new OsScriptObject(engine));
            cx.GlobalScope.Set("droo", new Droo(loadcontext));
            cx.GlobalScope.Set("broo", cx);
            cx.GlobalScope.Set("webviewhost", engine.WebViewHost);
            PT.End();
            PT.End();

            // The atlas task may still be running; the caller decides when to await it.
            return (true, lawt);
        }
    }
}
