// Stand-in for the print client Add2Printer.exe, another program whose source is not here.
// It records each call's arguments, a line a call, in Add2Printer.calls in its working
// directory, and exits 0.
using System;
using System.IO;

namespace Add2Printer
{
    class Program
    {
        static int Main(string[] args)
        {
            File.AppendAllText("Add2Printer.calls", ("Add2Printer.exe " + string.Join(" ", args)).TrimEnd() + Environment.NewLine);
            return 0;
        }
    }
}
