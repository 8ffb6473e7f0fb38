/*
 * Builds one command-line string from a process id, an executable path and extra arguments, with a
 * single space after each value, so the result ends in a space. The Windows form can lead with a
 * kill-after-timeout flag and applies Windows argument quoting. The Linux form wraps each value in
 * double quotes as given.
 */
using System;
using System.Text;

namespace Zalsabex {
    public static class RelaunchArgs {
        public static string BuildWindows(bool forceKillOnTimeout, int pid, string exePath, params string[] args) {
            var args_string = new StringBuilder();

            if (forceKillOnTimeout)
                args_string.Append("--kill-after-timeout ");

            args_string.AppendFormat("{0} ", pid);
            args_string.AppendFormat("{0} ", QuoteArgWindows(exePath));

            foreach (var arg in args)
                args_string.AppendFormat("{0} ", QuoteArgWindows(arg));

            return args_string.ToString();
        }

        public static string BuildLinux(int pid, string exePath, params string[] args) {
            var args_string = new StringBuilder();

            args_string.AppendFormat("{0} ", pid);
            var path_string = exePath;
            // The Linux path loses a trailing ".exe", matched by ordinal comparison, so
            // /opt/app/Foo.exe becomes /opt/app/Foo.
            if (path_string.EndsWith(".exe", StringComparison.Ordinal)) path_string = path_string.Substring(0,path_string.Length-4);
            args_string.AppendFormat("\"{0}\" ", path_string);

            foreach (var arg in args)
                args_string.AppendFormat("\"{0}\" ", arg);

            return args_string.ToString();
        }

        // quoting of args for windows

        private static readonly char[] NeedsQuotingChars = new[] { ' ', '\t', '\n', '\v', '"' };
        /// <summary>
        /// Follows the usual Windows argv parsing rules: backslashes are doubled only when they
        /// come before a quote or before the closing quote. For example, a b\ becomes "a b\\", say
        /// "hi" becomes "say \"hi\"", and C:\dir is returned unchanged.
        /// </summary>
        static string QuoteArgWindows(string arg)
        {
            // An empty string still gets quoted, because otherwise the argument would disappear
            // from the command line.
            if (arg.Length > 0 && arg.IndexOfAny(NeedsQuotingChars) < 0) return arg;
            var QuotedArg = new StringBuilder();
            QuotedArg.Append('"');
            int i = 0;
            while (true)
            {
                int numberBackslashes = 0;
                while (i != arg.Length && arg[i] == '\\')
                {
                    i++;
                    numberBackslashes++;
                }

                if (i == arg.Length)
                {
                    //'2n' backslashes at end of arg 
                    QuotedArg.Append('\\', numberBackslashes * 2);
                    break;
                }
                else if (arg[i] == '"')
                {
                    //'2n + 1' backslashes followed by '"' 
                    QuotedArg.Append('\\', numberBackslashes * 2 + 1);
                    QuotedArg.Append('"');
                    i++;
                }
                else
                {
                    //'n' backslashes followed by any char other than '"' 
                    QuotedArg.Append('\\', numberBackslashes);
                    QuotedArg.Append(arg[i]);
                    i++;
                }
            }
            QuotedArg.Append('"');
            return QuotedArg.ToString();
        }
    }
}
