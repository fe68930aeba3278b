// Stand-in for Windows' "sc create <name> binPath= <path> start= auto|demand|disabled", which
// installs a service: it writes ImagePath and Start (2, 3, 4) to the registry key
// HKLM\SYSTEM\CurrentControlSet\Services\<name>, where the settings dialog and the
// ServiceController stand-in read them. Nothing else of sc.
using System;
using System.Collections.Generic;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        Dictionary<string, int> startModes = new Dictionary<string, int>();
        startModes.Add("auto", 2);
        startModes.Add("demand", 3);
        startModes.Add("disabled", 4);
        string binPath = null;
        int start = 3;
        for (int i = 2; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "binPath=")
            {
                binPath = args[i + 1];
            }
            else if (args[i] == "start=" && startModes.ContainsKey(args[i + 1]))
            {
                start = startModes[args[i + 1]];
            }
            else
            {
                binPath = null;
                break;
            }
        }
        if (args.Length < 2 || args[0] != "create" || binPath == null)
        {
            Console.Error.WriteLine("usage: sc create <name> binPath= <path> [start= auto|demand|disabled]");
            return 1;
        }
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\" + args[1]))
        {
            key.SetValue("ImagePath", binPath);
            key.SetValue("Start", start, RegistryValueKind.DWord);
        }
        Console.WriteLine("[SC] CreateService SUCCESS");
        return 0;
    }
}
