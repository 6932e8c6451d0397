/*
 * Tests the updmanager_cli build and lastver commands, and its Ini, IniInnerScript, Compressor and
 * UpdateServiceProvider classes. The command tests run the built CLI as a separate process, using
 * the temporary folder as its working directory and a stub update service that writes uploads to a
 * store folder. xUnit makes a new instance for each test, so each test gets its own folder. That
 * folder holds a compressor.path file pointing to a stub compressor, and it is deleted in Dispose.
 * Package() writes a package folder from IniText.
 */
using System.Text;
using updmanager_cli_net;
using Xunit;

namespace Allabex.Tests;

public class UpdManagerCliTests : IDisposable
{
    static readonly string Cli = Programs.Dll("004_updmanagerclinet/src", "updmanager_cli");

    /// <summary>
    /// typeversion holds two complex;version;build entries separated by '|'. build=5 is read as
    /// "0005", which the store paths and lastver output below expect.
    /// </summary>
    const string IniText =
        "guid=6f1c2d3e-0000-4000-8000-000000000001\r\n" +
        "title=Тестовый пакет\r\n" +
        "dbmstype=2\r\n" +
        "packagetype=SCRIPT\r\n" +
        "typeversion=*;*|5;2.1;0003\r\n" +
        "build=5\r\n" +
        "FILE=1;001_create.sql;Создание таблиц\r\n" +
        "FILE=4;client;Клиент\r\n" +
        "DESC=readme.txt;Описание\r\n" +
        "service=127.0.0.1:1\r\n" +
        "reboot=1\r\n";

    readonly string _dir = Directory.CreateTempSubdirectory("updmanager").FullName;

    public UpdManagerCliTests()
    {
        // The CLI looks for compressor.path in its working directory, and this test class uses
        // _dir as that directory.
        File.WriteAllText(Path.Combine(_dir, "compressor.path"), Path.Combine(Programs.Root, "stubs", "compressor"));
    }

    public void Dispose() => Directory.Delete(_dir, true);

    string Package()
    {
        var pkg = Directory.CreateDirectory(Path.Combine(_dir, "pkg")).FullName;
        File.WriteAllText(Path.Combine(pkg, "setupsrv.ini"), IniText);
        File.WriteAllText(Path.Combine(pkg, "001_create.sql"), "create table t (id int);");
        Directory.CreateDirectory(Path.Combine(pkg, "client"));
        File.WriteAllText(Path.Combine(pkg, "client", "app.cfg"), "x=1");
        return pkg;
    }

    [Fact]
    public void Build_then_lastver_through_the_update_service()
    {
        var store = Path.Combine(_dir, "store");
        // The service is started once its output shows "Now listening on", and is disposed when
        // the test ends.
        using var service = new Programs.Service(Programs.Dll("stubs/UpdateService", "UpdateService"),
            "Now listening on", "--store", store);
        // an older build of the same version, which -r removes
        var old = Directory.CreateDirectory(Path.Combine(store, "2", "5", "2.1", "0005", "SCRIPT", "old")).FullName;

        // The store path segments are DBMS type 2, complex 5, version 2.1, build 0005, package
        // type, and then the guid. The .sql file and the client folder are each uploaded as a .fc
        // file.
        var build = Programs.Run(Cli, _dir, "build", "-d", Package(), "-r", "-s", service.Url);
        Assert.True(build.Exit == 0, build.Err);
        Assert.False(Directory.Exists(old));
        var uploaded = Path.Combine(store, "2", "5", "2.1", "0005", "SCRIPT", "6f1c2d3e-0000-4000-8000-000000000001");
        Assert.Equal(["001_create.fc", "client.fc", "setupsrv.ini"],
            Directory.GetFiles(uploaded).Select(Path.GetFileName).Order());
        // The uploaded setupsrv.ini is read as code page 1251. The assertion checks that the
        // Cyrillic label still reads back correctly in that encoding.
        Assert.Contains("FILE=4;client;Клиент", File.ReadAllText(Path.Combine(uploaded, "setupsrv.ini"),
            CodePagesEncodingProvider.Instance.GetEncoding(1251)!));

        var lastver = Programs.Run(Cli, _dir, "lastver", "-c", "5", "-s", service.Url.Replace("http://", ""), "-v", "2");
        Assert.Equal(0, lastver.Exit);
        Assert.Equal("2.1.0005", lastver.Out.Trim());
        Assert.Equal("2.1.0005", File.ReadAllText(Path.Combine(_dir, "last_version.txt")));

        // a stream of unknown or zero length is sent in chunks
        Assert.True(new UpdateServiceProvider(service.Url, Encoding.UTF8)
            .UploadFile_New("empty.txt", new MemoryStream(), "e", "5", "2.1", "0006", "SCRIPT"));
        // With no DBMS type passed, the first store segment is 0.
        Assert.Equal(0, new FileInfo(Path.Combine(store, "0", "5", "2.1", "0006", "SCRIPT", "e", "empty.txt")).Length);
    }

    [Fact]
    public void No_arguments_print_the_usage()
    {
        var run = Programs.Run(Cli, _dir);
        Assert.Equal(1, run.Exit);
        Assert.Contains("updmanager_cli.exe build -d", run.Out);
        Assert.Contains("updmanager_cli.exe lastver -c", run.Out);
    }

    [Fact]
    public void Build_ends_with_exit_2_on_a_missing_compressor_path_folder_or_ini()
    {
        var pkg = Package();
        File.Delete(Path.Combine(pkg, "setupsrv.ini"));
        var noIni = Programs.Run(Cli, _dir, "build", "-d", pkg);
        Assert.Equal(2, noIni.Exit);
        Assert.Contains("setupsrv.ini", noIni.Err);

        var noFolder = Programs.Run(Cli, _dir, "build", "-d", Path.Combine(_dir, "none"));
        Assert.Equal(2, noFolder.Exit);
        Assert.Contains("Не найден указанный каталог", noFolder.Err);

        // compressor.path is deleted last, so the two runs above fail because of the missing ini
        // or folder rather than the missing compressor.
        File.Delete(Path.Combine(_dir, "compressor.path"));
        var noCompressor = Programs.Run(Cli, _dir, "build", "-d", pkg);
        Assert.Equal(2, noCompressor.Exit);
        Assert.Contains("compressor.path", noCompressor.Err);
    }

    /// <summary>
    /// Takes the text as UTF-8 bytes, whatever encoding the CLI itself uses for real files.
    /// </summary>
    static Ini Read(string text) => new(new MemoryStream(Encoding.UTF8.GetBytes(text)), "setupsrv.ini");

    [Fact]
    public void Ini_reads_setupsrv_lines()
    {
        var ini = Read(IniText);
        Assert.Equal("6f1c2d3e-0000-4000-8000-000000000001", ini.Id);
        Assert.Equal("Тестовый пакет", ini.Title);
        Assert.Equal(2, ini.DBMSType);
        Assert.Equal("SCRIPT", ini.PackageType);
        Assert.Equal("0005", ini.Build);
        Assert.Equal("127.0.0.1:1", ini.ServiceAddress);
        // Lines with no known key end up in AdditionalParams, each still ending in CRLF.
        Assert.Equal("reboot=1\r\n", ini.AdditionalParams);
        var tv = ini.GetDBTypeVersionList();
        // "*;*" has no third field, so its build is empty.
        Assert.Equal(["*;*;", "5;2.1;0003"], tv.Select(x => $"{x.complex};{x.version};{x.build}"));
        Assert.Equal(["001_create.sql", "client"], ini.InnerFiles().Select(f => f.Name));
        Assert.Equal("Клиент", ini.InnerFiles()[1].Label);
        Assert.Equal(("readme.txt", "Описание"), (ini.InnerDescs()[0].Name, ini.InnerDescs()[0].Label));
        // With no build line, the build defaults to "0000".
        Assert.Equal("0000", Read("guid=1\n").Build);
    }

    [Fact]
    public void Ini_refuses_a_long_or_non_digit_build()
    {
        // A build of up to seven digits is accepted. Eight digits, or any non-digit, throws.
        Assert.Throws<ArgumentException>(() => Read("build=12345678\n"));
        Assert.Throws<ArgumentException>(() => Read("build=12a\n"));
        Assert.Equal("1234567", Read("build=1234567\n").Build);
    }

    [Fact]
    public void IniInnerScript_reads_each_FILE_form()
    {
        var plain = new IniInnerScript("FILE=1;a.sql;A");
        Assert.Equal((1, "a.sql", "A", false, null), (plain.Type, plain.Name, plain.Label, plain.SkipErrors, plain.Condition));
        // A fourth field equal to SkipErrors, in any letter case, sets the flag. Any other fourth
        // field becomes the Condition.
        Assert.True(new IniInnerScript("FILE=1;a.sql;A;SkipErrors").SkipErrors);
        Assert.Equal("cond", new IniInnerScript("FILE=1;a.sql;A;cond").Condition);
        var five = new IniInnerScript("FILE=1;a.sql;A;cond;skiperrors");
        Assert.Equal((true, "cond"), (five.SkipErrors, five.Condition));
        var seven = new IniInnerScript("FILE=2;data;D;SkipErrors;FullExec;;UTF8");
        // In the seven-field form an empty condition field gives null, not "".
        Assert.Equal((true, true, null, true), (seven.SkipErrors, seven.FullExec, seven.Condition, seven.Utf8));
        // With fewer than three fields, even Name stays null.
        Assert.Null(new IniInnerScript("FILE=1;a.sql").Name);
    }

    [Fact]
    public void ConvertToStream_is_read_back_the_same()
    {
        var ini = Read(IniText);
        // The flag is changed before writing, so the check on the reread copy shows the written
        // file reflects the object and not just the input text.
        ini.InnerFiles()[0].SkipErrors = true;
        var back = new Ini(ini.ConvertToStream(Encoding.UTF8), "setupsrv.ini");
        Assert.Equal((ini.Id, ini.Title, ini.DBMSType, ini.PackageType, ini.Build),
            (back.Id, back.Title, back.DBMSType, back.PackageType, back.Build));
        Assert.Equal(ini.GetDBTypeVersionList().Select(x => x.complex + x.version + x.build),
            back.GetDBTypeVersionList().Select(x => x.complex + x.version + x.build));
        Assert.True(back.InnerFiles()[0].SkipErrors);
        Assert.Equal("Описание", back.InnerDescs()[0].Label);
        Assert.Contains("reboot=1", back.AdditionalParams);
        Assert.Equal("127.0.0.1:1", back.ServiceAddress);
        // a new object, with no database type yet, keeps its defaults
        Assert.True(new Ini(new Ini().ConvertToStream(Encoding.UTF8), "setupsrv.ini").WaitUser);
    }

    [Fact]
    public void Decompress_clears_what_an_earlier_run_left()
    {
        // the compressor's -d, copying the input into the folder it is given
        Compressor.exe = Path.Combine(_dir, "copy");
        // The script copies its second argument to "out" in the third argument with its last
        // character removed.
        File.WriteAllText(Compressor.exe, "#!/bin/sh\ncp \"$2\" \"${3%?}/out\"\n");
        File.SetUnixFileMode(Compressor.exe, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        // A folder named destinationFolder in the temp path, holding a stale file, stands in for
        // what an earlier run left behind. The result must still equal the input bytes.
        var left = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "destinationFolder")).FullName;
        File.WriteAllText(Path.Combine(left, "stale"), "");
        Assert.Equal("abc"u8.ToArray(), Compressor.Decompress(new MemoryStream("abc"u8.ToArray()))!.ToArray());
    }

    [Fact]
    public void NormalizeAddress_adds_http_and_turns_backslashes()
    {
        Assert.Equal("http://host:81/", UpdateServiceProvider.NormalizeAddress("host:81/"));
        Assert.Equal("http://server/updates", UpdateServiceProvider.NormalizeAddress(@"\\server\updates"));
        // An existing scheme is left as it is, including its letter case.
        Assert.Equal("HTTPS://host", UpdateServiceProvider.NormalizeAddress("HTTPS://host"));
    }
}
