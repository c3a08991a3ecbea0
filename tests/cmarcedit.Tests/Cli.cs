/*
 * Base class for the CLI tests. Each test instance gets a new temporary folder, which is the
 * working directory and also HOME and XDG_CONFIG_HOME for cmarcedit. cmarcedit runs as a separate
 * mono process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace cmarcedit.Tests
{
    // Runs cmarcedit.exe under mono, as a user does, in a folder of the test's own that is also its user folder.
    public abstract class Cli
    {
        protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cme" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Two mnemonic records, with backslashes as blanks. {acute}, {dollar}, {lcub} and {rcub}
        /// are character mnemonics that the tests expect to be undone in binary.
        /// </summary>
        protected const string Mrk = "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  ocm1\n=008  990802s1999\\\\\\\\ilu\n" +
            "=100  1\\$aSm{acute}ith, Jo{dollar}hn{lcub}x{rcub}\n=245  10$aTitle /$cBy me.\n\n" +
            "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  ocm2\n=245  00$aSecond.\n\n";

        protected string Run(params string[] args) { return RunIn("", args); }

        protected string RunIn(string input, params string[] args)
        {
            // Each argument is wrapped in quotes so that a path with spaces stays one argument.
            var psi = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cmarcedit.exe") + " " +
                string.Join(" ", args.Select(a => "\"" + a + "\""))) { WorkingDirectory = Dir, UseShellExecute = false,
                RedirectStandardOutput = true, RedirectStandardInput = true, StandardOutputEncoding = Encoding.UTF8 };
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = psi.EnvironmentVariables["HOME"] = Dir;
            using (var p = Process.Start(psi))
            {
                // Closing stdin after the input gives any further prompt end of file instead of a
                // wait.
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                // Output is read before WaitForExit so that a full pipe cannot block the child.
                string s = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return s;
            }
        }

        // Writes the task file into the user's tasks folder, runs it in-process on the .mrk text and returns the result.
        protected string Task(string task, string mrk, string input = "")
        {
            // With XDG_CONFIG_HOME set to Dir, marcedit/tasks here is the user's tasks folder.
            Directory.CreateDirectory(P("marcedit/tasks"));
            Write("marcedit/tasks/t.txt", task);
            Write("in.mrk", mrk);
            Output = RunIn(input, "-s", "in.mrk", "-d", "out.mrk", "-task", "t.txt", "-experimental");
            return Read("out.mrk");
        }
        protected string Output;

        protected string P(string name) { return Path.Combine(Dir, name); }
        protected string Write(string name, string text) { File.WriteAllText(P(name), text); return P(name); }
        protected string Read(string name) { return File.ReadAllText(P(name), Encoding.UTF8); }

        protected string MakeMrc(string name = "a.mrc", string mrk = Mrk)
        {
            // Writes the mnemonic text as src.mrk and compiles it with -make.
            Write("src.mrk", mrk);
            Run("-s", "src.mrk", "-d", name, "-make");
            return P(name);
        }
    }
}
