/*
 * Tests start the built executable under mono and check which script in launcher/ it runs and with
 * what arguments. Start copies the exe and the launcher scripts into a new temp folder, optionally
 * leaving one out. Run waits for the process, asserts success and returns the script's printed
 * lines with the folder path replaced by DIR.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Runs the built SelvaVia.exe under mono from a fresh folder whose launcher/ holds the stand-in scripts.
public class LauncherTests {
    /// <summary>
    /// Walks four directories up from the test binaries' folder; the src and stubs paths below
    /// resolve against it.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    static (Process, string) Start(string missing, params string[] args) {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var exe = Path.Combine(dir, "SelvaVia.exe");
        File.Copy(Path.Combine(Root, "src/bin/Debug/net48/SelvaVia.exe"), exe);
        Directory.CreateDirectory(Path.Combine(dir, "launcher"));
        foreach (var script in Directory.GetFiles(Path.Combine(Root, "stubs/launcher"))) {
            // A null name copies every script; naming one leaves it out, so the missing-script
            // path can be tested.
            if (Path.GetFileName(script) != missing) {
                File.Copy(script, Path.Combine(dir, "launcher", Path.GetFileName(script)));
            }
        }
        var info = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
        // ArgumentList passes each argument unsplit, so spaces, empty strings and trailing
        // backslashes reach mono as given.
        info.ArgumentList.Add(exe);
        foreach (var arg in args) {
            info.ArgumentList.Add(arg);
        }
        return (Process.Start(info), dir);
    }

    // Ends a process that hangs, so that a broken job fails the run instead of stalling it.
    static bool Exits(Process process) {
        var exited = process.WaitForExit(30000);
        if (!exited) {
            process.Kill(true);
        }
        return exited;
    }

    // What the script printed, one line each: its name, its working directory, then its arguments.
    static string[] Run(params string[] args) {
        var (process, dir) = Start(null, args);
        Assert.True(Exits(process));
        var output = process.StandardOutput.ReadToEnd();
        Assert.Equal(0, process.ExitCode);
        // Splitting "a\nb\n" gives ["a", "b", ""]; the range drops that trailing empty entry.
        return output.Replace(dir, "DIR").Split('\n')[..^1];
    }

    [Theory]
    [InlineData("SelvaVia.cmd")]
    [InlineData("onboard.cmd", "--onboard")]
    [InlineData("stop.cmd", "--stop")]
    [InlineData("env.cmd", "--env")]
    public void EachJobStartsItsScriptInLauncherWithTheArguments(string script, params string[] switches) {
        // The switch sits between the other arguments, so the test shows it is removed wherever it
        // appears.
        Assert.Equal([script, "DIR/launcher", "first", "second arg"], Run(["first", .. switches, "second arg"]));
    }

    [Theory]
    [InlineData(new[] { "--env", "--stop", "--ONBOARD", "--onboard" }, new[] { "onboard.cmd" })]
    [InlineData(new[] { "--Env", "a", "--STOP", "--stop", "b", "--env" }, new[] { "stop.cmd", "a", "b" })]
    [InlineData(new[] { "a b", "c d\\", "", "a&b" }, new[] { "SelvaVia.cmd", "a b", "c d\\", "", "a&b" })]
    public void SwitchesAreResolvedAndDroppedAndArgumentsReachTheScriptUnchanged(string[] args, string[] expected) {
        var lines = Run(args);
        // Skips the working-directory line. The data expects switches to match in any case, with
        // onboard chosen over stop and stop over env, and every copy removed.
        Assert.Equal(expected, new[] { lines[0] }.Concat(lines[2..]));
    }

    [Fact]
    public void MissingScriptShowsErrorBoxAndReturnsOne() {
        var (process, _) = Start("env.cmd", "--env");
        // Waits for a window named SelvaVia and presses Return on it. If no box appears, the
        // search hangs until Exits kills it, and shown stays false.
        var ok = Process.Start("xdotool", "search --sync --name SelvaVia key --window %1 Return");
        var shown = Exits(ok) && ok.ExitCode == 0;
        Assert.True(Exits(process));
        Assert.True(shown);
        Assert.Equal(1, process.ExitCode);
    }
}
