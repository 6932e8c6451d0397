/*
 * Command-line tool with two commands. "build" reads setupsrv.ini from a directory, validates it,
 * matches each file the ini lists to a top-level .sql file or to the client/data subdirectory,
 * then uploads the ini followed by those files to each comma-separated service address through
 * UpdateServiceProvider. "lastver" asks one service for the latest version of a complex id, prints
 * the answer and writes it to last_version.txt. Both commands first need compressor.path in the
 * working directory naming an existing compressor executable, which is stored in Compressor.exe
 * before any upload compresses files. Exit codes are 0 on success, 1 for usage errors, 2 for
 * missing or invalid input and 4 when sending files fails.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace updmanager_cli_net
{
	class Program
	{
		static int Main(string[] args)
		{
            Logger.Start();

            string buildHelp = "Сборка пакета:\r\n" +
                          "    updmanager_cli.exe build -d <путь к каталогу с инишкой и скриптами> [-r] [-p <имя файла>] [-utf8] [-s <адрес сервиса>]\r\n" +
                          "    (ключ -r необязательный, означает удаление имеющихся на сервисе пакетов с совпадающим набором <тип базы, версия, билд>)\r\n" +
                          "    (ключ -p необязательный, задает проверочный тип указанного файла)\r\n" +
                          ")    (ключ -utf8 необязательный, указывает, что все файлы скриптов в кодировке UTF8)\r\n" +
                          ")    (ключ -s необязательный, задает адрес сервиса)\r\n" +
                          ")\r\n";
            string help = buildHelp +
                          "Получение последней версии обновления комплекса:\r\n" +
                          "    updmanager_cli.exe lastver -c <id комплекса> -s <адрес сервиса> [-v <major-версия>]\r\n" +
                          "    (ключ -v необязательный)\r\n" +
                          "    (ключ -s обязательный, задает адрес сервиса)\r\n" +
                          ")";

            // Help requests are answered before the compressor check, so help works without
            // compressor.path, and they exit with 1, the same code as a usage error.
            if (args.Length == 0 || args[0] == "/?" || args[0] == "help" || args[0] == "--help" || args[0] == "-h")
            {
                Console.WriteLine(help);
                return 1;
            }
            
            // On .NET Core, code page 1251 is only available after this provider is registered;
            // without it GetEncoding(1251) throws. The resulting encoding is handed to every
            // UpdateServiceProvider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding enc1251 = Encoding.GetEncoding(1251);

            // проверить наличие файла компрессора
            if (!File.Exists("./compressor.path"))
            {
                string msg = "Не найден файл конфигурирования компрессора : compressor.path";
                Console.Error.WriteLine(msg);
                Logger.Write(msg);
                return 2;
            }
            // The whole file content is the compressor path; Trim removes a trailing newline that
            // would otherwise make File.Exists fail.
            using (StreamReader sr = new StreamReader("./compressor.path"))
            {
                string exeFile = sr.ReadToEnd().Trim();
                if (string.IsNullOrEmpty(exeFile))
                {
                    string msg = "Файл compressor.path не содержит пути к компрессору";
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }
                if (!File.Exists(exeFile))
                {
                    string msg = "Не найден файл компрессора: " + exeFile;
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }
                // Set globally before any command runs, because UploadFile_New compresses .sql
                // files and the client/data directories through Compressor.
                Compressor.exe = exeFile;
            }
            
            bool forceUtf8 = false;
            string command = args[0];
            if (command == "build")
            {
                string address = "";

                Logger.Write(". Создание пакета.");

                // The first three arguments are fixed as "build -d <dir>"; options from index 3 on
                // may come in any order.
                if (args.Length < 3)
                {
                    Console.WriteLine(buildHelp);
                    return 1;
                }
                if (args[1] != "-d")
                {
                    Console.WriteLine(buildHelp);
                    return 1;
                }
                string directoryName = args[2];
                bool removeOldPackages = false;
                List<string> packageTags = new List<string>();

                for (int i = 3; i < args.Length; i++)
                {
                    if (args[i] == "-r")
                    {
                        removeOldPackages = true;
                    }
                    else
                    {
                        if (args[i] == "-p" && i + 1 < args.Length)
                        {
                            packageTags.Add(args[i + 1]);
                            i++;
                        }
                        // Only -utf8 is compared case-insensitively; -r, -p and -s must match
                        // exactly.
                        if (args[i].Equals("-utf8", StringComparison.InvariantCultureIgnoreCase))
                        {
                            forceUtf8 = true;
                        } else if (args[i] == "-s" && i + 1 < args.Length)
                        {
                            address = args[i + 1];
                            i++;
                        }
                    }
                }

                if (!Directory.Exists(directoryName))
                {
                    string msg = "Не найден указанный каталог: " + directoryName;
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }
                string iniFileName = Path.Combine(directoryName, "setupsrv.ini");
                if (!File.Exists(iniFileName))
                {
                    string msg = "Не найден файл инициализации: " + iniFileName;
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }

                Ini ini = null;
                // Only the underlying stream is passed to Ini, and it is closed when this block
                // ends, so the ini content is available to Ini only while its constructor runs.
                using (StreamReader sr = new StreamReader(iniFileName, Encoding.Default))
                {
                    ini = new Ini(sr.BaseStream, "setupsrv.ini");
                }

                // An address given with -s takes precedence over the one in the ini.
                if (String.IsNullOrEmpty(address)) {
                    address = ini.ServiceAddress;
                }

                // An address made only of whitespace is rejected here as well as an empty one.
                if (address.Trim().Length == 0)
                {
                    string msg = "Не указан адрес сервиса обновлений";
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }
                // -1 means the DBMS type was not set; values outside 0 to 2 are rejected later,
                // inside the per-address loop.
                if (ini.DBMSType == -1)
                {
                    string msg = "Не указан тип СУБД";
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }
                if (ini.PackageType == "")
                {
                    string msg = "Не указан тип пакета";
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }
                if (ini.Build == "")
                {
                    string msg = "Не указан билд пакета";
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }
                if (ini.GetDBTypeVersionList().Count == 0)
                {
                    string msg = "Не указаны тип комплекса и версия";
                    Console.Error.WriteLine(msg);
                    Logger.Write(msg);
                    return 2;
                }

                // перечень файлов для отправки
                var files = Directory.GetFiles(directoryName, "*.sql", SearchOption.TopDirectoryOnly)
                    .OrderBy(x => x).ToList();
                // The client and data subdirectories are added as whole directory paths; they
                // match ini entries such as "client" or "client.fc" because matching ignores
                // extensions.
                string clientPath = Path.Combine(directoryName, "client");
                if (Directory.Exists(clientPath))
                {
                    files.Add(clientPath);
                }
                string dataPath = Path.Combine(directoryName, "data");
                if (Directory.Exists(dataPath))
                {
                    files.Add(dataPath);
                }

                List<string> packageFiles = new List<string>();
                foreach (var f in ini.InnerFiles())
                {
                    // Matching compares names without extension, case-sensitively, and takes the
                    // first hit in sorted order; for example an ini entry "01_tables.fc" matches
                    // "<dir>\01_tables.sql". Any entry without a match aborts with 2 before
                    // anything has been uploaded.
                    string filePath = files.FirstOrDefault(file => Path.GetFileNameWithoutExtension(file)
                        .Equals(Path.GetFileNameWithoutExtension(f.Name)));
                    if (filePath == null)
                    {
                        string msg = "Не найден файл из пакета " + f.Name + ".";
                        Console.Error.WriteLine(msg);
                        Logger.Write(msg);
                        return 2;
                    }
                    packageFiles.Add(filePath);

                    // The flag is set on every inner file entry before the ini is turned into a
                    // stream for upload below.
                    if (forceUtf8)
                    {
                        f.Utf8 = forceUtf8;
                    }
                }
                


                // Empty entries from doubled or trailing commas are dropped. Each address receives
                // the full upload in turn; a failure on one returns 4 at once, so later addresses
                // are skipped while earlier ones keep their uploaded files.
                string[] serviceAddresses = address.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
                foreach (string svcAddr in serviceAddresses)
                {
                    UpdateServiceProvider prov 
                        = new UpdateServiceProvider(UpdateServiceProvider.NormalizeAddress(svcAddr), enc1251);
                    // The ini numbers 0, 1 and 2 map to the enum members with the same numeric
                    // values.
                    switch (ini.DBMSType)
                    {
                        case 0: prov.dbms = UpdateServiceProvider.DBMS_TYPE.MSSQL; break;
                        case 1: prov.dbms = UpdateServiceProvider.DBMS_TYPE.Oracle; break;
                        case 2: prov.dbms = UpdateServiceProvider.DBMS_TYPE.Postgres; break;
                        default:
                            string msg2 = "Некорректный тип СУБД";
                            Console.Error.WriteLine(msg2);
                            Logger.Write(msg2);
                            return 2;
                    }

                    // The first pair where both complex and version are not "*" wins. Otherwise
                    // type is the last complex that is not "*" and version stays "*". For
                    // [(5,*),(7,3.1)] the result is type 7, version 3.1; for [(5,*),(6,*)] it is
                    // type 6, version *; a pair like (*,3.1) is never used.
                    var type = "*";
                    var version = "*";
                    foreach (var dbTypeVersion in ini.GetDBTypeVersionList())
                    {
                        if (dbTypeVersion.complex != "*")
                        {
                            if (dbTypeVersion.version != "*")
                            {
                                version = dbTypeVersion.version;
                                type = dbTypeVersion.complex;
                                break;
                            }
                            type = dbTypeVersion.complex;
                        }
                    }

                    try
                    {
                        // With -r, packages on the service with the same type, version and build
                        // are deleted before uploading; the result of the delete is not checked.
                        if (removeOldPackages)
                        {
                            prov.DeleteForVerBuild_New(type, version, ini.Build);
                        }
                        // The ini itself is sent first, serialized in code page 1251, then the
                        // matched files in the order the ini lists them. A false result does not
                        // stop the sequence; only an exception leads to exit code 4.
                        prov.UploadFile_New(ini.Name, ini.ConvertToStream(enc1251), ini.Id, type, version, ini.Build,
                            ini.PackageType);
                        Logger.Write(". Скопирован файл \"" + ini.Name + "\"");

                        foreach (var fullFilePath in packageFiles)
                        {
                            // Splitting into name and directory lets the provider decide by name
                            // whether to compress; for "<dir>\client" this gives name "client" and
                            // path "<dir>".
                            var file = Path.GetFileName(fullFilePath);
                            var path = Path.GetDirectoryName(fullFilePath);
                            prov.UploadFile_New(file, path, ini.Id, type, version, ini.Build, ini.PackageType);
                            Logger.Write(". Скопирован файл \"" + file + "\"");
                        }

                        Logger.Write(". Создание пакета успешно завершено.");
                        Logger.Write("---------------------------------------------------");
                    }
                    catch (Exception ex)
                    {
                        string msg = "При отправке файлов на сервис обновления произошла ошибка:\r\n"
                                     + ex.Message + (ex.InnerException != null ? "\r\n" + ex.InnerException.Message : "");
                        Console.Error.WriteLine(msg);
                        Logger.Write(msg);
                        return 4;
                    }
                }
            }
            else if (command == "lastver")
            {
                // Argument positions are fixed: "lastver -c <id> -s <address>" needs at least five
                // arguments.
                if (args.Length < 5)
                {
                    Console.WriteLine(
                        "Получение последней версии обновления комплекса:\r\n" +
                        "    updmanager_cli.exe lastver -c <id комплекса> -s <адрес сервиса> [-v <major-версия>]\r\n" +
                        "    (ключ -v необязательный)\r\n" +
                        "    (ключ -s обязательный, задает адрес сервиса)\r\n" +
                        ")");
                    return 1;
                }
                // If the second argument is not -c, the id is never parsed and the address stays
                // empty, so the empty-address check below rejects the call.
                int type = -2;
                string address = "";
                if(args[1] == "-c")
                {
                    if (!Int32.TryParse(args[2], out type))
                    {
                        Console.WriteLine("Id комплекса некорректный.\n" +
                                          "Получение последней версии обновления комплекса:\r\n" +
                                          "    updmanager_cli.exe lastver -c <id комплекса> -s <адрес сервиса> [-v <major-версия>]\r\n" +
                                          "    (ключ -v необязательный)\r\n" +
                                          "    (ключ -s обязательный, задает адрес сервиса)\r\n" +
                                          ")");
                        return 1;
                    }

                    // Negative ids are rejected; zero is accepted.
                    if (type < 0)
                    {
                        Console.WriteLine("Id комплекса некорректный.\n" +
                                          "Получение последней версии обновления комплекса:\r\n" +
                                          "    updmanager_cli.exe lastver -c <id комплекса> -s <адрес сервиса> [-v <major-версия>]\r\n" +
                                          "    (ключ -v необязательный)\r\n" +
                                          "    (ключ -s обязательный, задает адрес сервиса)\r\n" +
                                          ")");
                        return 1;
                    }

                    if (args[3] == "-s")
                        address = args[4];
                }

                if(address == "")
                {
                    Console.WriteLine("Адрес сервиса обновлений некорректный.\n" +
                                      "Получение последней версии обновления комплекса:\r\n" +
                                      "    updmanager_cli.exe lastver -c <id комплекса> -s <адрес сервиса> [-v <major-версия>]\r\n" +
                                      "    (ключ -v необязательный)\r\n" +
                                      "    (ключ -s обязательный, задает адрес сервиса)\r\n" +
                                      ")");
                    return 1;
                }

                string version_info = null;

                // -v is only recognized when there are exactly seven arguments with -v at position
                // 5; other extra arguments are ignored. The value must be digits only, so "3"
                // passes and "3.1" exits with 2.
                if(args.Length == 7)
                {
                    if (args[5] == "-v")
                    {
                        version_info = args[6];
                        
                        var version_reg = new Regex(@"^\d+$");
                        if (!version_reg.IsMatch(version_info))
                        {
                            Console.WriteLine("Получение последней версии обновления комплекса:\r\n" +
                                              "    updmanager_cli.exe lastver -c <id комплекса> -s <адрес сервиса> [-v <major-версия>]\r\n" +
                                              "    (ключ -v необязательный)\r\n" +
                                              "    (ключ -s обязательный, задает адрес сервиса)\r\n" +
                                              ")");
                            return 2;
                        }
                    }
                }

                address = UpdateServiceProvider.NormalizeAddress(address);
                    UpdateServiceProvider prov2 = new UpdateServiceProvider(address, enc1251);
                    // MSSQL is fixed here, so no db parameter is added to the request.
                    prov2.dbms = UpdateServiceProvider.DBMS_TYPE.MSSQL;

                    // GetLastVersion returns null when the request fails; the console line is then
                    // empty and last_version.txt is written empty.
                    string response = prov2.GetLastVersion(type, version_info);

                    Console.WriteLine(response);
                    // The file is created in the working directory and overwritten on each run.
                    using (StreamWriter sw = new StreamWriter("last_version.txt", false))
                    {
                        sw.Write(response);
                    }
            }
            else
            {
                Console.WriteLine(help);
                return 1;
            }

			return 0;
		}
	}
}
