/*
 * STAND-IN for the programs that the launcher starts from a drive: the app in the drive root
 * (USB-to-Cloud.exe) and Drive Security in its BIN folder. It appends its own path, its working
 * folder and its arguments as one line to a .log file named after itself, beside itself, and ends.
 * With -update_only it first waits a few seconds, as a Drive Security update takes time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        if (args.Contains("-update_only"))
            Thread.Sleep(5000);
        string path = Assembly.GetExecutingAssembly().Location;
        File.AppendAllText(Path.ChangeExtension(path, ".log"),
            path + "|" + Environment.CurrentDirectory + "|" + string.Join(" ", args) + Environment.NewLine);
    }
}
