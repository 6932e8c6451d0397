/*
 * Wraps an external command-line program at the path in exe, run with " -c " to compress and " -d
 * " to decompress, and passes data to it through files in the system temp directory. Compress runs
 * the program on a file or folder under a given path, then opens the output it expects in temp and
 * records that path so DeleteTempFiles can remove it later. Both decompress methods copy the input
 * stream to a randomly named temp file and recreate a fixed "destinationFolder" under temp. They
 * run the program into that folder and accept the result only if exactly one file appears there.
 * DecompressDirectlyToFile copies that file to a target directory, and Decompress loads it into
 * memory. exe must be set before any call, otherwise each method logs and returns without doing
 * work.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace updmanager_cli_net
{
    public static class Compressor
    {
        /// <summary>
        /// Path to the external program. If it is null, empty or not an existing file, every method
        /// logs a message and returns null or nothing.
        /// </summary>
        public static string exe = null;

        private static string compressArgument = " -c ";

        private static string decompressArgument = " -d ";

        public const string DATA_STRING = "data";
        public const string DATA_FILENAME = "data.fc";
        public const string CLIENT_STRING = "client";
        public const string CLIENT_FILENAME = "client.fc";

        /// <summary>
        /// Shared by all callers; only Compress adds to it, and nothing removes entries, so paths
        /// stay listed after their files are deleted.
        /// </summary>
        private static List<string> tempFiles = new List<string>();

        /// <summary>
        /// The File.Exists check lets repeated calls skip files already removed. Streams returned
        /// by Compress hold these files open, so dispose them before calling.
        /// </summary>
        public static void DeleteTempFiles()
        {
            foreach (var item in tempFiles)
            {
                if (File.Exists(item))
                    File.Delete(item);
            }
        }

        public static FileStream Compress(string path, string filename)
        {
            if(String.IsNullOrEmpty(exe))
            {
                Logger.Write($"{DateTime.Now}. Компрессор не найден");
                return null;
            }
            if (!File.Exists(exe))
            {
                Logger.Write($"{DateTime.Now}. Исполняемый файл компрессора не найден по пути: {exe}");
                return null;
            }
            string tempPath = Path.GetTempPath();
            using var p = new System.Diagnostics.Process();
            var psi = new System.Diagnostics.ProcessStartInfo();
            psi.CreateNoWindow = true;
            psi.Arguments = compressArgument + "\"" + Path.Combine(path, filename) +
                (filename == DATA_STRING || filename == CLIENT_STRING ? $"{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}" : "") +
                $"\" \"{tempPath}{Path.DirectorySeparatorChar}\"";
            Logger.Write($"{DateTime.Now}. psi.Arguments={psi.Arguments}");
            psi.FileName = exe;
            psi.UseShellExecute = false;
            p.StartInfo = psi;
            p.Start();
            // Blocks until the program exits. The exit code is not read, and success is judged
            // only by whether the expected output file exists.
            p.WaitForExit();

            // Derives the output name by replacing the last extension with .fc: "config.xml"
            // becomes "config.fc", "a.b.c" becomes "a.b.fc", and "data" becomes "data.fc", which
            // matches DATA_FILENAME.
            int findex = filename.LastIndexOf('.');
            if (findex != -1)
                filename = filename.Substring(0, findex);
            filename += ".fc";
            string filepath = Path.Combine(tempPath, filename);

            if (!File.Exists(filepath))
            {
                Logger.Write($"{DateTime.Now}. Сжатый файл не создался: {filepath}");
                return null;
            }

            // The caller owns this read-only stream and must dispose it.
            FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);

            tempFiles.Add(filepath);

            return fs;
        }

        public static void DecompressDirectlyToFile(Stream input, string filepath)
        {
            if (String.IsNullOrEmpty(exe))
            {
                Logger.Write($"{DateTime.Now}. Компрессор не найден");
                return;
            }
            if (!File.Exists(exe))
            {
                Logger.Write($"{DateTime.Now}. Исполняемый файл компрессора не найден по пути: {exe}");
                return;
            }
            string tempPath = Path.GetTempPath();
            string newPath = Path.GetRandomFileName();
            // Plain concatenation relies on the temp path already ending in a separator. Because
            // the stream below uses CreateNew, it throws if the name already exists.
            string newFilePath = tempPath + newPath;


            using FileStream fss = new FileStream(newFilePath, FileMode.CreateNew, FileAccess.Write);
            byte[] buffer = new byte[4096];
            int bytes = 0;
            // Copies until Read returns 0. The input is then closed, so the caller's stream is
            // consumed and unusable afterwards.
            while ((bytes = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                fss.Write(buffer, 0, bytes);
            }
            input.Close();
            fss.Close();

            // All calls share this fixed folder, so each run deletes whatever a previous run left
            // in it.
            if (Directory.Exists(tempPath + "destinationFolder"))
                Directory.Delete(tempPath + "destinationFolder", true);
            Directory.CreateDirectory(tempPath + "destinationFolder");
            using var p = new System.Diagnostics.Process();
            var psi = new System.Diagnostics.ProcessStartInfo();
            psi.CreateNoWindow = true;
            psi.Arguments = decompressArgument + "\"" + newFilePath + "\"" + " \"" + tempPath + "destinationFolder\\\\\"";
            psi.FileName = exe;
            psi.UseShellExecute = false;
            p.StartInfo = psi;
            p.Start();
            p.WaitForExit();

            var files = Directory.GetFiles(tempPath + "destinationFolder");
            // Only top-level files are counted. Zero or several outputs make the method delete its
            // temp data and return silently, without writing to the target.
            if (files.Length != 1)
            {
                File.Delete(newFilePath);
                Directory.Delete(tempPath + "destinationFolder", true);

                return;
            }
            string file = files[0];

            // Treats filepath as a directory, keeps the output's own file name and overwrites any
            // existing file there.
            File.Copy(file, filepath + "\\" + Path.GetFileName(file), true);
            File.Delete(newFilePath);
            File.Delete(file);
            Directory.Delete(tempPath + "destinationFolder", true);
        }

        /// <summary>
        /// Same flow as DecompressDirectlyToFile, but it returns the single output file's bytes in
        /// memory. It returns null if exe is unusable or the output is not exactly one file.
        /// </summary>
        public static MemoryStream Decompress(Stream input)
        {
            if (String.IsNullOrEmpty(exe))
            {
                Logger.Write($"{DateTime.Now}. Компрессор не найден");
                return null;
            }
            if (!File.Exists(exe))
            {
                Logger.Write($"{DateTime.Now}. Исполняемый файл компрессора не найден по пути: {exe}");
                return null;
            }
            string tempPath = Path.GetTempPath();
            string newPath = Path.GetRandomFileName();
            string newFilePath = tempPath + newPath;


            using FileStream fss = new FileStream(newFilePath, FileMode.CreateNew, FileAccess.Write);
            byte[] buffer = new byte[4096];
            int bytes = 0;
            while ((bytes = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                fss.Write(buffer, 0, bytes);
            }
            input.Close();
            fss.Close();
            if (Directory.Exists(tempPath + "destinationFolder"))
                Directory.Delete(tempPath + "destinationFolder", true);
            Directory.CreateDirectory(tempPath + "destinationFolder");
            using var p = new System.Diagnostics.Process();
            var psi = new System.Diagnostics.ProcessStartInfo();
            psi.CreateNoWindow = true;
            psi.Arguments = decompressArgument + "\"" + newFilePath + "\"" + " \"" + tempPath + "destinationFolder\\\\\"";
            psi.FileName = exe;
            psi.UseShellExecute = false;
            p.StartInfo = psi;
            p.Start();
            p.WaitForExit();
            MemoryStream ms = new MemoryStream();
            var files = Directory.GetFiles(tempPath + "destinationFolder");
            if (files.Length != 1)
            {
                File.Delete(newFilePath);
                Directory.Delete(tempPath + "destinationFolder", true);
                return null;
            }
            string file = files[0];
            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            while ((bytes = fs.Read(buffer, 0, buffer.Length)) != 0)
            {
                ms.Write(buffer, 0, bytes);
            }
            fs.Close();
            File.Delete(newFilePath);
            File.Delete(file);
            Directory.Delete(tempPath + "destinationFolder", true);

            // Rewinds so the caller reads from the first byte.
            ms.Position = 0;
            return ms;
        }
    }
}
