using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace updmanager_cli_net;

/// <summary>
/// Класс, представляющий описание компонента в файле descript.ini
/// </summary>
public class Ini {
    /// <summary>
    /// File names and short names that AddInnerScript matches without regard to case. Each one
    /// forces a fixed script type.
    /// </summary>
    public const string DATA_STRING = "data";
    public const string DATA_FILENAME = "data.fc";
    public const string CLIENT_STRING = "client";
    public const string CLIENT_FILENAME = "client.fc";

    /// <summary>
    /// Идентификатор компонента
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Тип пакета. Может принимать один из трёх типов: SCRIPT, INTERNAL, EXTERNAL
    /// </summary>
    public string PackageType { get; set; }

    /// <summary>
    /// Для какой СУБД предназначен компонент. Значение может варьироваться от 0 до 9.
    /// Константами определены следующие значения: 0 - для первой СУБД, 1 - для второй СУБД.
    /// </summary>
    public int DBMSType { get; set; }

    /// <summary>
    /// Имя компонента. Загружается только в DataManger.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Отображаемое имя компонента
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Дополнительные параметры файла - то, что не разобрано из файла. Сохраняются без изменений.
    /// Сохраняется в виде строки key=value
    /// </summary>
    public string AdditionalParams { get; set; }

    /// <summary>
    /// Автор компонента.
    /// </summary>
    public string Author { get; set; }

    /// <summary>
    /// Является ли компонент включённым?
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Требуется ли интервенция пользователя для установки компонента? По умолчанию устанавливается значение в true.
    /// </summary>
    public bool WaitUser { get; set; }

    /// <summary>
    /// Является ли компонент обязательным для установки? По умолчанию устанавливается значение в true.
    /// </summary>
    public bool Required { get; set; }

    /// <summary>
    /// Адрес сервиса, по которому попадает поиск обновлений в случае, если:
    /// * он не указан в конфигурационном файле configDm.ini
    /// * он непустой и отличен от того, что указан в файле по умолчанию
    /// </summary>
    public string ServiceAddress { get; set; }

    
    
    private string version;

    /// <summary>
    /// Версия пакета
    /// </summary>
    public string Version {
        get => version;
        // The value is stored only if System.Version can parse it, for example "5.1.2". Otherwise
        // the Version constructor throws and the previous value is kept.
        set
        {
            try {
                _ = new Version(value);
                version = value;
            } catch (ArgumentException e) {
                throw e;
            }
        }
    }

    private string databaseType;

    /// <summary>
    /// Тип базы данных, для которой предназначен пакет
    /// </summary>
    public string DatabaseType {
        get => databaseType;
        set {
            // The value must be "*" or integer text. int.Parse throws on anything else, and the
            // stored value is then left unchanged.
            try {
                if (value != "*") {
                    _ = int.Parse(value);
                }
                databaseType = value;
            } catch (ArgumentException e) {
                throw e;
            }
        }
    }

    /// <summary>
    /// Минимальная версия системы для данного пакета.
    /// </summary>
    private string build;

    public string Build {
        get => build;
        // Accepts empty to 7 digits and nothing else. A null value fails on the Length access
        // before any check runs.
        set {
            if (value.Length > 7) {
                throw new ArgumentException("Длина билда не может быть больше 7 символов");
            }
            foreach (char c in value) {
                if (c < '0' || c > '9') {
                    throw new ArgumentException("Билд должен состоять только из цифр");
                }
            }

            // Shorter values are left-padded with zeros to 4 characters, for example "12" ->
            // "0012" and "" -> "0000". Values of 4 to 7 digits are stored as given, for example
            // "12345".
            build = "";
            int len = value.Length;
            for (int i = 4 - len; i > 0; i--) {
                build += "0";
            }

            build += value;
        }
    }

    private string dependence;

    public string Dependence {
        get => dependence;
        set => dependence = value;
    }

    private List<PackageDBTypeVersionBuild> dbtype_version;
    private List<PackageDBTypeVersionBuild> dependences;
    private List<IniInnerScript> files;
    private List<IniInnerDesc> descs;

    /// <summary>
    /// Конструктор с заполнением полей по умолчанию
    /// </summary>
    public Ini() {
        // These are the same defaults both stream constructors assume for missing keys, which is
        // why ConvertToStream writes enabled, waituser and required only when they are false.
        Enabled = true;
        WaitUser = true;
        Required = true;
        Author = Environment.UserName;
        files = new List<IniInnerScript>();
        descs = new List<IniInnerDesc>();
        dbtype_version = new List<PackageDBTypeVersionBuild>();
        dependences = new List<PackageDBTypeVersionBuild>();
    }

    /// <summary>
    /// Констурктор создания из потока. Используется клиентом.
    /// </summary>
    /// <param name="input">Входной поток</param>
    /// <param name="name">Имя файла</param>
    /// <param name="old">Файл из архива 4-й версии. Требуется осуществлять корректировку при вычленении компонент в 5-ю версию</param>
    /// <exception cref="PackageException"></exception>
    public Ini(Stream input, string name, bool old) {
        // The stateful Decoder carries a multibyte sequence that is split across two 8192-byte
        // reads over to the next call. Decoding each chunk on its own would corrupt such
        // characters.
        StringBuilder sb = new StringBuilder();
        byte[] buff = new byte[8192];
        Decoder decoder = System.Text.Encoding.Default.GetDecoder();
        char[] chars = new char[System.Text.Encoding.Default.GetMaxCharCount(buff.Length)];
        int n;
        while ((n = input.Read(buff, 0, buff.Length)) > 0) {
            sb.Append(chars, 0, decoder.GetChars(buff, 0, n, chars, 0));
        }

        // Lines are split on '\n' only. Trim then removes the '\r' of CRLF files and surrounding
        // blanks, and blank lines are dropped.
        List<string> keys = sb.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                              .Select(x => x.Trim()).ToList();

        Name = name;

        // title, guid, dbmstype, packagetype and typeversion are required here: First() throws
        // InvalidOperationException if no line starts with the key. Matching is by prefix, so the
        // first line beginning with the key wins. Remove takes out only that one line, so
        // duplicates end up in AdditionalParams.
        string title = keys.Where(x => x.StartsWith("title")).First();
        keys.Remove(title);
        int pos = title.IndexOf('=');
        // For "title=My pkg", pos = 5 and the result is "My pkg". Without '=', pos = -1 and the
        // whole line becomes the title.
        Title = title.Substring(pos + 1, title.Length - pos - 1).Trim();

        // author is optional. A missing, empty or '='-less author line falls back to the current
        // OS user name.
        string author = keys.Where(x => x.StartsWith("author")).FirstOrDefault();
        if (!string.IsNullOrEmpty(author)) {
            keys.Remove(author);
            pos = author.IndexOf('=');
            if (pos != -1) {
                Author = author.Substring(pos + 1, author.Length - pos - 1).Trim();
            }
        }
        if (string.IsNullOrEmpty(Author)) {
            Author = Environment.UserName;
        }
        string guid = keys.Where(x => x.StartsWith("guid")).First();
        keys.Remove(guid);
        pos = guid.IndexOf('=');
        Id = guid.Substring(pos + 1, guid.Length - pos - 1).Trim();

        // Only the exact value "1" gives true. Any other value, such as "true" or "yes", gives
        // false. A missing key keeps the default true.
        Enabled = true;
        string enabled = keys.Where(x => x.StartsWith("enabled")).FirstOrDefault();
        if (enabled != null) {
            keys.Remove(enabled);
            pos = enabled.IndexOf('=');
            Enabled = enabled.Substring(pos + 1, enabled.Length - pos - 1).Trim() == "1";
        }

        WaitUser = true;
        string waituser = keys.Where(x => x.StartsWith("waituser")).FirstOrDefault();
        if (waituser != null) {
            keys.Remove(waituser);
            pos = waituser.IndexOf('=');
            WaitUser = waituser.Substring(pos + 1, waituser.Length - pos - 1).Trim() == "1";
        }
        Required = true;
        string required = keys.Where(x => x.StartsWith("required")).FirstOrDefault();
        if (required != null) {
            keys.Remove(required);
            pos = required.IndexOf('=');
            Required = required.Substring(pos + 1, required.Length - pos - 1).Trim() == "1";
        }

        string dbmstype = keys.Where(x => x.StartsWith("dbmstype")).First();
        keys.Remove(dbmstype);
        pos = dbmstype.IndexOf('=');
        string strtype = dbmstype.Substring(pos + 1, dbmstype.Length - pos - 1).Trim();
        // A non-numeric value throws FormatException out of the constructor.
        DBMSType = int.Parse(strtype);

        string packagetype = keys.Where(x => x.StartsWith("packagetype")).First();
        keys.Remove(packagetype);
        pos = packagetype.IndexOf('=');
        string strPackageType = packagetype.Substring(pos + 1, packagetype.Length - pos - 1).Trim();
        PackageType = strPackageType;

        dbtype_version = new List<PackageDBTypeVersionBuild>();
        string typeversion = keys.Where(x => x.StartsWith("typeversion")).First();
        keys.Remove(typeversion);
        pos = typeversion.IndexOf('=');
        // The format is "complex;version[;build]" entries joined by '|', for example
        // "0;5.1;123|*;*" gives two entries, the second without a build. Empty parts are dropped,
        // so each entry needs at least two non-empty fields or pp[1] throws.
        foreach (var item in typeversion.Substring(pos + 1, typeversion.Length - pos - 1).Trim().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
            string[] pp = item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            PackageDBTypeVersionBuild it = new PackageDBTypeVersionBuild { complex = pp[0].Trim(), version = pp[1].Trim() };
            if (pp.Length == 3) {
                it.build = pp[2].Trim();
            }
            dbtype_version.Add(it);
        }

        var builds = keys.Where(x => x.StartsWith("build")).ToList();
        // A missing build defaults to "0000". A present one goes through the Build setter and may
        // throw.
        if (builds.Count == 0) {
            Build = "0000";
        } else {
            string build = keys.Where(x => x.StartsWith("build")).First();
            keys.Remove(build);
            pos = build.IndexOf('=');
            Build = build.Substring(pos + 1, build.Length - pos - 1).Trim();
        }

        dependences = new List<PackageDBTypeVersionBuild>();
        // dependence is optional and has the same entry format as typeversion.
        var dependence_props = keys.Where(x => x.StartsWith("dependence")).ToList();
        if (dependence_props.Count > 0) {
            string dependence_prop = keys.Where(x => x.StartsWith("dependence")).First();
            keys.Remove(dependence_prop);
            pos = dependence_prop.IndexOf('=');
            foreach (var item in dependence_prop.Substring(pos + 1, dependence_prop.Length - pos - 1).Trim().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] pp = item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                PackageDBTypeVersionBuild it = new PackageDBTypeVersionBuild { complex = pp[0].Trim(), version = pp[1].Trim() };
                if (pp.Length == 3) {
                    it.build = pp[2].Trim();
                }
                dependences.Add(it);
            }
        }

        files = new List<IniInnerScript>();
        // FILE and DESC prefixes are case-sensitive. Every matching line becomes its own entry, in
        // file order.
        var fs = keys.Where(x => x.StartsWith("FILE")).ToList();
        foreach (var f in fs) {
            files.Add(new IniInnerScript(f));
            keys.Remove(f);
        }

        descs = new List<IniInnerDesc>();
        var descLines = keys.Where(x => x.StartsWith("DESC")).ToList();
        foreach (string desc in descLines) {
            this.descs.Add(new IniInnerDesc(desc));
            keys.Remove(desc);
        }

        // Every line not consumed above is kept verbatim with CRLF endings, including any
        // "service" line, since this constructor does not parse it. AdditionalParams stays null
        // when nothing is left.
        if (keys.Count > 0) {
            AdditionalParams = "";
            foreach (string ss in keys) {
                AdditionalParams += ss + "\r\n";
            }
        }
    }

    /// <summary>
    /// Конструктор для создания объекта в data-библиотеке
    /// </summary>
    /// <param name="input">Входной поток</param>
    /// <param name="name">Имя файла</param>
    /// <exception cref="PackageException"></exception>
    public Ini(Stream input, string name) {
        // Unlike the other stream constructor, no key is required: missing title or guid leave
        // Title and Id null.
        StringBuilder sb = new StringBuilder();
        byte[] buff = new byte[8192];
        Decoder decoder = System.Text.Encoding.Default.GetDecoder();
        char[] chars = new char[System.Text.Encoding.Default.GetMaxCharCount(buff.Length)];
        int n;
        while ((n = input.Read(buff, 0, buff.Length)) > 0) {
            sb.Append(chars, 0, decoder.GetChars(buff, 0, n, chars, 0));
        }

        // The sequence is lazy but is enumerated only once, in the loop below.
        var keys = sb.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim());

        Name = name;
        Author = Environment.UserName;
        Enabled = true;
        WaitUser = true;
        Required = true;
        // This default is replaced if a build line appears. It goes through the setter, so a bad
        // value throws.
        Build = "0000";
        dbtype_version = new List<PackageDBTypeVersionBuild>();
        dependences = new List<PackageDBTypeVersionBuild>();
        files = new List<IniInnerScript>();
        descs = new List<IniInnerDesc>();
        // AdditionalParams is never null after this constructor, so ConvertToStream always emits
        // its line, even if that line is empty.
        AdditionalParams = "";
        // A single pass over the lines. A repeated scalar key overwrites the earlier value, while
        // repeated typeversion and dependence lines append to their lists.
        foreach (string item in keys) {
            int ind = item.IndexOf('=');
            if (item.StartsWith("title")) {
                // A known key without '=' is dropped here, not kept in AdditionalParams.
                if (ind != -1)
                    Title = item.Substring(ind + 1, item.Length - ind - 1).Trim();
            } else if (item.StartsWith("author")) {
                if (ind != -1)
                    Author = item.Substring(ind + 1, item.Length - ind - 1).Trim();
            } else if (item.StartsWith("guid")) {
                if (ind != -1)
                    Id = item.Substring(ind + 1, item.Length - ind - 1).Trim();
            } else if (item.StartsWith("enabled")) {
                if (ind != -1)
                    Enabled = item.Substring(ind + 1, item.Length - ind - 1).Trim() == "1";
            } else if (item.StartsWith("waituser")) {
                if (ind != -1)
                    WaitUser = item.Substring(ind + 1, item.Length - ind - 1).Trim() == "1";
            } else if (item.StartsWith("required")) {
                if (ind != -1)
                    Required = item.Substring(ind + 1, item.Length - ind - 1).Trim() == "1";
            } else if (item.StartsWith("dbmstype")) {
                if (ind != -1) {
                    var stringType = item.Substring(ind + 1, item.Length - ind - 1).Trim();
                    DBMSType = int.Parse(stringType);
                }
            } else if (item.StartsWith("packagetype")) {
                if (ind != -1)
                    PackageType = item.Substring(ind + 1, item.Length - ind - 1).Trim();
            } else if (item.StartsWith("typeversion")) {
                if (ind != -1)
                    foreach (var it in item.Substring(ind + 1, item.Length - ind - 1).Trim().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
                        string[] pp = it.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        PackageDBTypeVersionBuild ii = new PackageDBTypeVersionBuild { complex = pp[0].Trim(), version = pp[1].Trim() };
                        if (pp.Length == 3) {
                            ii.build = pp[2].Trim();
                        }
                        dbtype_version.Add(ii);
                    }
            } else if (item.StartsWith("build")) {
                if (ind != -1)
                    Build = item.Substring(ind + 1, item.Length - ind - 1).Trim();
            } else if (item.StartsWith("dependence")) {
                if (ind != -1)
                    foreach (var it in item.Substring(ind + 1, item.Length - ind - 1).Trim().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
                        string[] pp = it.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        PackageDBTypeVersionBuild ii = new PackageDBTypeVersionBuild { complex = pp[0].Trim(), version = pp[1].Trim() };
                        if (pp.Length == 3) {
                            ii.build = pp[2].Trim();
                        }
                        dependences.Add(ii);
                    }
            } else if (item.StartsWith("FILE")) {
                files.Add(new IniInnerScript(item));
            } else if (item.StartsWith("DESC")) {
                this.descs.Add(new IniInnerDesc(item));
            } else if (item.StartsWith("service")) {
                if (ind != -1)
                    ServiceAddress = item.Substring(ind + 1, item.Length - ind - 1).Trim();
            } else if (item.Trim().Length != 0) {
                // Unrecognised lines are preserved with CRLF so that ConvertToStream can write
                // them back unchanged.
                AdditionalParams += (item + "\r\n");
            }
        }
    }

    /// <summary>
    /// Список файлов для выполнения
    /// </summary>
    /// <returns></returns>
    public List<IniInnerScript> InnerFiles() {
        // This returns the live list, so changes made by the caller change this object.
        return files;
    }

    /// <summary>
    /// Список описаний для выбора рабочего каталога
    /// </summary>
    /// <returns></returns>
    public List<IniInnerDesc> InnerDescs() {
        return descs;
    }

    /// <summary>
    /// Список совместимых БД, попадающих под пакет
    /// </summary>
    /// <returns></returns>
    public List<PackageDBTypeVersionBuild> GetDBTypeVersionList() {
        // This returns a new list, so adding to it or removing from it does not affect this
        // object.
        return dbtype_version.ToList();
    }

    /// <summary>
    /// Добавить тип БД, для которой применяется данный пакет
    /// </summary>
    /// <param name="dbtype">Тип базы данных (0, 1 или *)</param>
    /// <param name="version">Совместимая версия или *</param>
    /// <returns>true  - если прошло успешно</returns>
    public bool AddDBTypeVersion(string dbtype, string version) {
        return AddDBTypeVersion(dbtype, version, null);
    }

    /// <summary>
    /// Добавить тип БД, для которой применяется данный пакет
    /// </summary>
    /// <param name="dbtype">Тип базы данных (0, 1 или *)</param>
    /// <param name="version">Совместимая версия или *</param>
    /// <param name="build">Билд или null</param>
    /// <returns>true  - если прошло успешно</returns>
    public bool AddDBTypeVersion(string dbtype, string version, string? build) {
        // "all" for the version, and "all" or "-1" for dbtype, are normalised to "*" before the
        // duplicate check. AddDependence does not normalise.
        if (version == "all") {
            version = "*";
        }
        if (dbtype == "all" || dbtype == "-1") {
            dbtype = "*";
        }
        bool exist_elem = false;
        foreach (PackageDBTypeVersionBuild item in dbtype_version) {
            // A duplicate needs all three fields equal. A null build and an empty build count as
            // different here.
            if (dbtype == item.complex && version == item.version && build == item.build) {
                exist_elem = true;
                break;
            }
        }
        if (!exist_elem) {
            dbtype_version.Add(new PackageDBTypeVersionBuild { complex = dbtype, version = version, build = build });
        }
        // Returns false when an identical entry already existed and nothing was added.
        return !exist_elem;
    }

    /// <summary>
    /// Удалить БД из пакета
    /// </summary>
    /// <param name="dbtype">Тип базы данных (0, 1 или *)</param>
    /// <param name="version">Версмя БД или *</param>
    /// <param name="build">Билд или null</param>
    public void DeleteDBTypeVersion(string dbtype, string version, string build) {
        // The loop runs backwards so RemoveAt does not shift unvisited items, and every match is
        // removed.
        for (int i = dbtype_version.Count - 1; i >= 0; i--) {
            if (dbtype_version[i].complex == dbtype && dbtype_version[i].version == version) {
                // A null or empty build matches an entry whose build is null or empty.
                if ((String.IsNullOrEmpty(build) && String.IsNullOrEmpty(dbtype_version[i].build)) || build == dbtype_version[i].build) {
                    dbtype_version.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Список зависимостей
    /// </summary>
    /// <returns></returns>
    public List<PackageDBTypeVersionBuild> GetDependenceList() {
        return dependences.ToList();
    }

    /// <summary>
    /// Добавить зависимость
    /// </summary>
    /// <param name="dbtype">Тип базы данных (0, 1 или *)</param>
    /// <param name="version">Версмя БД или *</param>
    /// <returns>Если элемент успешно добавлен - true </returns>
    public bool AddDependence(string dbtype, string version) {
        return AddDependence(dbtype, version, null);
    }

    /// <summary>
    /// Добавить зависимость
    /// </summary>
    /// <param name="dbtype">Тип базы данных (0, 1 или *)</param>
    /// <param name="version">Версмя БД или *</param>
    /// <param name="build">Билд или null</param>
    /// <returns>Если элемент успешно добавлен - true </returns>
    public bool AddDependence(string dbtype, string version, string? build) {
        bool exist_elem = false;
        foreach (PackageDBTypeVersionBuild item in dependences) {
            if (dbtype == item.complex && version == item.version && build == item.build) {
                exist_elem = true;
                break;
            }
        }
        if (!exist_elem) {
            dependences.Add(new PackageDBTypeVersionBuild { complex = dbtype, version = version, build = build });
        }
        return !exist_elem;
    }

    /// <summary>
    /// Удалить зависимость
    /// </summary>
    /// <param name="dbtype">Тип базы данных (0, 1 или *)</param>
    /// <param name="version">Версия БД или *</param>
    public void DeleteDependence(string dbtype, string version) {
        DeleteDependence(dbtype, version, null);
    }

    /// <summary>
    /// Удалить зависимость
    /// </summary>
    /// <param name="dbtype">Тип базы данных (0, 1 или *)</param>
    /// <param name="version">Версия БД или *</param>
    /// <param name="build">Билд или null</param>
    public void DeleteDependence(string dbtype, string version, string build) {
        for (int i = dependences.Count - 1; i >= 0; i--) {
            if (dependences[i].complex == dbtype && dependences[i].version == version) {
                if ((String.IsNullOrEmpty(build) && String.IsNullOrEmpty(dependences[i].build)) || build == dependences[i].build) {
                    dependences.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Добавление скрипта данных
    /// </summary>
    /// <param name="name"></param>
    /// <param name="type"></param>
    public void AddInnerScript(string name, int type) {
        // For data and client scripts, the type passed in is replaced by 2 and 4 respectively.
        string lower = name.ToLower();
        if (lower == DATA_FILENAME || lower == DATA_STRING) {
            type = 2;
        }
        if (lower == CLIENT_FILENAME || lower == CLIENT_STRING) {
            type = 4;
        }
        IniInnerScript script = new IniInnerScript {
            Name = name,
            Type = type
        };
        files.Add(script);
    }

    /// <summary>
    /// Добавление скрипта данных
    /// </summary>
    /// <param name="name"></param>
    public void AddInnerScript(string name) {
        // Ordinary scripts default to type 1.
        AddInnerScript(name, 1);
    }

    /// <summary>
    /// Добавление скрипта данных
    /// </summary>
    /// <param name="file"></param>
    public void AddInnerScript(IniInnerScript file) {
        files.Add(file);
    }

    /// <summary>
    /// Добавление файла-описания для выбора рабочего каталога
    /// </summary>
    /// <param name="name"></param>
    public void AddInnerDesc(string name) {
        IniInnerDesc desc = new IniInnerDesc {
            Name = name
        };
        this.descs.Add(desc);
    }

    /// <summary>
    /// Добавление файла-описания для выбора рабочего каталога
    /// </summary>
    /// <param name="desc"></param>
    public void AddInnerDesc(IniInnerDesc desc) {
        this.descs.Add(desc);
    }

    /// <summary>
    /// Преобразование текущего состояния объекта в поток
    /// </summary>
    /// <returns></returns>
    public MemoryStream ConvertToStream(Encoding enc) {
        // The keys are written in a fixed order, one per line with CRLF. The stream constructors
        // read them in any order.
        MemoryStream ms = new MemoryStream();

        byte[] content = enc.GetBytes("guid=" + Id + "\r\n");
        ms.Write(content);
        if (!Enabled) {
            content = enc.GetBytes("enabled=0" + "\r\n");
            ms.Write(content);
        }

        content = enc.GetBytes("dbmstype=" + DBMSType + "\r\n");
        ms.Write(content);

        content = enc.GetBytes("title=" + Title + "\r\n");
        ms.Write(content);

        // When author is omitted, reading back falls back to the current OS user name.
        if (!String.IsNullOrEmpty(Author)) {
            content = enc.GetBytes("author=" + Author + "\r\n");
            ms.Write(content);
        }

        content = enc.GetBytes("packagetype=" + PackageType + "\r\n");
        ms.Write(content);

        // typeversion is always written, even as an empty "typeversion=", because the
        // four-argument stream constructor fails without it.
        string dbtypeversions = "";
        foreach (var item in dbtype_version) {
            // A null build writes no third field. An empty build writes "0;5.1;", which reads back
            // with a null build because empty parts are dropped.
            dbtypeversions += item.complex + ";" + item.version + (item.build != null ? ";" + item.build : "") + "|";
        }

        // TrimEnd removes the trailing '|', for example "0;5.1|*;*|" -> "0;5.1|*;*".
        dbtypeversions = dbtypeversions.TrimEnd('|');
        content = enc.GetBytes("typeversion=" + dbtypeversions + "\r\n");
        ms.Write(content);

        content = enc.GetBytes("build=" + Build + "\r\n");
        ms.Write(content);

        if (!WaitUser) {
            content = enc.GetBytes("waituser=0" + "\r\n");
            ms.Write(content);
        }
        if (!Required) {
            content = enc.GetBytes("required=0" + "\r\n");
            ms.Write(content);
        }

        if (dependences.Count != 0) {
            string dependence = "";
            foreach (var item in dependences) {
                dependence += item.complex + ";" + item.version + (item.build != null ? ";" + item.build : "") + "|";
            }
            // This is safe because Count != 0 guarantees at least one trailing '|' to remove.
            dependence = dependence.Remove(dependence.Length - 1);
            content = enc.GetBytes("dependence=" + dependence + "\r\n");
            ms.Write(content);
        }

        if (!String.IsNullOrEmpty(ServiceAddress)) {
            content = enc.GetBytes("service=" + ServiceAddress + "\r\n");
            ms.Write(content);
        }

        if (AdditionalParams != null) {
            // Edge CRLFs are trimmed and one is re-added, so there is no blank-line growth across
            // round trips. An empty string still writes one empty line.
            content = enc.GetBytes(AdditionalParams.Trim(new[] { '\r', '\n' }) + "\r\n");
            ms.Write(content);
        }

        foreach (IniInnerScript script in files) {
            StringBuilder sb = new StringBuilder();
            // There are always seven fields. Flags that are off, and an empty condition, leave an
            // empty field between the semicolons.
            sb.AppendFormat("FILE={0};{1};{2};{3};{4};{5};{6}\r\n",
                            script.Type,
                            script.Name,
                            script.Label,
                            script.SkipErrors ? "SkipErrors" : "",
                            script.FullExec ? "FullExec" : "",
                            String.IsNullOrEmpty(script.Condition) ? "" : script.Condition,
                            script.Utf8 ? "UTF8" : "");
            content = enc.GetBytes(sb.ToString());
            ms.Write(content);
        }

        foreach (IniInnerDesc script in this.descs) {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DESC={0};{1}\r\n", script.Name, script.Label);
            content = enc.GetBytes(sb.ToString());
            ms.Write(content);
        }

        // Rewound so the caller can read from the start. The caller owns and disposes the stream.
        ms.Position = 0;
        return ms;
    }
}
