// Stand-in for the MarcEdit desktop program: it answers only `MarcEdit.exe /task <task> <source> <dest> <resultfile> <silent>`,
// as cmarcedit's -task starts it, by running the task with cmarcedit's own TaskClass.RunTask, and writes what that
// prints into the result file.
using System;
using System.IO;
using System.Reflection;

class MarcEdit
{
    static void Main(string[] args)
    {
        if (args.Length < 6 || args[0] != "/task") return;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cmarcedit.exe")).GetType("cmarcedit.TaskClass")
            .GetMethod("RunTask", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args[2], args[3], args[1], args[5] == "1" });
        File.WriteAllText(args[4], w.ToString());
    }
}
