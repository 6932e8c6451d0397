/*
 * Appends timestamped lines to a log file at a relative path, opening and closing it on every call
 * so each entry is written out at once.
 */
using System;
using System.IO;

namespace updmanager_cli_net;

public static class Logger
{
    private static string logFileName = "updateManagerResult.log";

    public static void Start() {
        // Append mode keeps earlier runs, and the dashed line marks where each start begins.
        using (StreamWriter writer = new StreamWriter(logFileName, true)) {
            writer.WriteLine("---------------------------------------------------");
            writer.WriteLine($"{DateTime.Now}. Старт");
        }
    }

    public static void Write(string msg) {
        using (StreamWriter writer = new StreamWriter(logFileName, true)) {
            writer.WriteLine($"{DateTime.Now}. {msg}");
        }
    }

}
