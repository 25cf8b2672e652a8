/*
 * Starts one of several .cmd scripts in the launcher folder beside the executable, choosing it
 * from command-line flags and forwarding the other arguments. ResolveCommand picks the script, the
 * flags are filtered out, and JoinArguments with QuoteArgument rebuild the argument string. Any
 * failure shows an error dialog and exits with 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal static class Program {
    [STAThread]
    private static int Main(string[] args) {
        try {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var launcherDir = Path.Combine(baseDir, "launcher");
            var command = ResolveCommand(args);
            var scriptPath = Path.Combine(launcherDir, command);

            // Checked up front so the dialog names the missing script path.
            if (!File.Exists(scriptPath)) {
                throw new FileNotFoundException("Launcher script not found.", scriptPath);
            }

            // All three flags are removed even when only one chose the script, so "--stop --env x"
            // runs stop.cmd with just x.
            var passthrough = args
                .Where(arg => !arg.Equals("--onboard", StringComparison.OrdinalIgnoreCase))
                .Where(arg => !arg.Equals("--stop", StringComparison.OrdinalIgnoreCase))
                .Where(arg => !arg.Equals("--env", StringComparison.OrdinalIgnoreCase))
                .ToArray();

            var startInfo = new ProcessStartInfo {
                FileName = scriptPath,
                WorkingDirectory = launcherDir,
                UseShellExecute = true,
                Arguments = JoinArguments(passthrough)
            };

            // The script is not awaited, so exit code 0 only means it was started.
            Process.Start(startInfo);
            return 0;
        } catch (Exception ex) {
            MessageBox.Show(ex.Message, "SelvaVia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    /// <summary>
    /// Earlier checks win: --onboard beats --stop, which beats --env, and with none of them the
    /// default script runs.
    /// </summary>
    private static string ResolveCommand(string[] args) {
        if (args.Any(arg => arg.Equals("--onboard", StringComparison.OrdinalIgnoreCase))) {
            return "onboard.cmd";
        }
        if (args.Any(arg => arg.Equals("--stop", StringComparison.OrdinalIgnoreCase))) {
            return "stop.cmd";
        }
        if (args.Any(arg => arg.Equals("--env", StringComparison.OrdinalIgnoreCase))) {
            return "env.cmd";
        }
        return "SelvaVia.cmd";
    }

    private static string JoinArguments(string[] args) {
        return string.Join(" ", args.Select(QuoteArgument));
    }

    private static string QuoteArgument(string arg) {
        if (string.IsNullOrEmpty(arg)) {
            return "\"\"";
        }
        if (!arg.Any(ch => Char.IsWhiteSpace(ch) || "\"&|<>^()".IndexOf(ch) >= 0)) {
            return arg;
        }
        // Doubles each run of backslashes before a quote and doubles the quote, so a\"b becomes
        // a\\""b, which cmd keeps quoted and the callee's argument parser reads as one backslash and quote.
        var escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1""""");
        // Trailing backslashes are doubled so they don't escape the closing quote, e.g. a b\
        // becomes "a b\\".
        escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
        return "\"" + escaped + "\"";
    }
}
