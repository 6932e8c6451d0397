/*
 * HTTP client for an update service. Every call builds a method name with query parameters, adds a
 * db parameter for Oracle or Postgres, encodes it as UTF-16, encrypts it with a TripleDES
 * encryptor built from fixed key and IV bytes, and base64-encodes the result after serviceAddress
 * plus "Execute?". Uploads send the file body by POST and read the answer with a default
 * StreamReader, while other calls use a GET through ExecuteRequest and decode the whole answer as
 * code page 1251. The path-based UploadFile_New compresses .sql files and the client/data
 * directories through Compressor before sending and then deletes Compressor's temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Net;

namespace updmanager_cli_net
{
    class UpdateServiceProvider
    {
        /// <summary>
        /// The numeric values match the ini DBMSType codes and the db query values that
        /// HttpUploadFile and ExecuteRequest send for Oracle (1) and Postgres (2).
        /// </summary>
        public enum DBMS_TYPE
        {
            MSSQL = 0,
            Oracle = 1,
            Postgres = 2
        }
        public enum PROV_MODE
        {
            Updates,
            XPKS,
            Shared,
            Log
        }
        /// <summary>
        /// These names make the path-based UploadFile_New compress the item and send it under the
        /// .fc name.
        /// </summary>
        public const string DATA_STRING = "data";
        public const string DATA_FILENAME = "data.fc";
        public const string CLIENT_STRING = "client";
        public const string CLIENT_FILENAME = "client.fc";

        /// <summary>
        /// When non-empty, sent as the Cookie header on both upload and GET requests.
        /// </summary>
        public string AuthCookie;

        private string address;

        /// <summary>
        /// Both constructors overwrite this initial value through Settings.
        /// </summary>
        public string serviceAddress = "http://updates.example/SrvUpdateService/Update.mvc/";
        /// <summary>
        /// Fixed IV and key bytes for the encryptor created in Settings; the service must use the
        /// same values to read the encrypted method names.
        /// </summary>
        byte[] InitVals = Convert.FromBase64String("SVZfUExBQ0U=");
        byte[] Key = Convert.FromBase64String("S0VZX1BMQUNFSE9MREVSXw==");
        /// <summary>
        /// Static and incremented in Settings, so each instance gets the next Id, starting from 0.
        /// </summary>
        private static int instanceCounter = 0;
        private const string defaultName = "service";
        private const string servicePath = "/SrvUpdateService/Update.mvc/";
        private Encoding enc1251;
        public DBMS_TYPE dbms { get; set; }

        public string Name { get; set; }
        public int Id { get; private set; }
        public PROV_MODE Mode { get; set; }
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                serviceAddress = value.TrimEnd(new char[] {'\\', '/'}) + servicePath;
                address = value;
            }
        }
        private ICryptoTransform encryptor;

        /// <summary>
        /// The address doubles as the provider name.
        /// </summary>
        public UpdateServiceProvider(string address, Encoding enc)
        {
            this.enc1251 = enc;
            Settings(address, address);
        }

        public UpdateServiceProvider(string address, string name, Encoding enc)
        {
            this.enc1251 = enc;
            Settings(address, name ?? defaultName);
        }

        /// <summary>
        /// serviceAddress is computed directly and then again through the Address setter, with the
        /// same result. The encryptor is created once here and reused for every request.
        /// </summary>
        private void Settings(string address, string name)
        {
            Id = instanceCounter++;
            serviceAddress = (address.TrimEnd(new char[] {'\\', '/'})) + servicePath;
            Name = name;
            Address = address;
            Mode = PROV_MODE.Updates;

            encryptor = new TripleDESCryptoServiceProvider { IV = InitVals, KeySize = 128, Key = Key }
                .CreateEncryptor();
        }


        public static string NormalizeAddress(string addr)
        {
            string result = addr.Replace('\\', '/').TrimStart(new char[] { '/' });
            if (!result.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && !result.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                result = "http://" + result;
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the body is exactly "1"; a failed request yields null and so
        /// false.
        /// </summary>
        public bool DeleteForVerBuild_New(string type, string version, string build)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DeleteForVerBuild_New?type={0}&version={1}&build={2}", type, version, build);

            string s = ExecuteRequest(sb.ToString());

            if (s == "1")
                return true;
            return false;
        }

        public bool UploadFile_New(string filename, Stream fileStream, string guid, string type, string version, string build, string packageType)
        {
            string author = string.Format("{0}.{1}\\{2}"
                , System.Environment.MachineName
                , System.Environment.UserDomainName
                , System.Environment.UserName);
            return HttpUploadFile(
                String.Format(
                    "FileUpload_New?id={0}&type={1}&version={2}&build={3}&packageType={4}&name={5}&author={6}", guid,
                    type, version, build, packageType, filename, author), fileStream) == "1";
        }

        private string HttpUploadFile(string method, Stream fileStream)
        {
            return HttpUploadFile(method, fileStream, false);
        }

        /// <summary>
        /// first selects "?" or "&amp;" for the db parameter; the shown callers pass false because
        /// the method already has a query string.
        /// </summary>
        private string HttpUploadFile(string method, Stream fileStream, bool first)
        {
            if (dbms == DBMS_TYPE.Oracle)
            {
                if (first) method += "?db=1";
                else method += "&db=1";
            }
            else if (dbms == DBMS_TYPE.Postgres)
            {
                if (first) method += "?db=2";
                else method += "&db=2";
            }
            byte[] mArr = Encoding.Unicode.GetBytes(method);
            string methodBase64 = Convert.ToBase64String(encryptor.TransformFinalBlock(mArr, 0, mArr.Length));

            

            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(serviceAddress + "Execute?" + methodBase64);
            wr.ContentType = "application/binary";
            wr.Method = "POST";
            if (!String.IsNullOrEmpty(AuthCookie))
            {
                wr.Headers.Set("Cookie", AuthCookie);
            }
            // Uploads may take up to 15 minutes, and write streaming is unbounded; with buffering
            // off the body goes to the network as it is read.
            wr.Timeout = 15 * 60 * 1000;
            wr.ReadWriteTimeout = int.MaxValue;
            wr.AllowWriteStreamBuffering = false;
            wr.Credentials = CredentialCache.DefaultCredentials;
            long fileSize = 0;
            try
            {
                fileSize = fileStream.Length;
            }
            catch (Exception ex)
            {
                Logger.Write("fileStream.Length exception: " + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : ""));
                fileSize = 0;
            }

            // A zero length, whether real or caused by an unreadable Length, switches to chunked
            // transfer, because a Content-Length must be known before writing.
            if (fileSize != 0)
            {
                wr.ContentLength = fileSize;
            }
            else
            {
                wr.SendChunked = true;
            }
            // Exceptions while opening or writing the request stream are not caught here and reach
            // the caller; in Program they end with exit code 4.
            Stream stream = wr.GetRequestStream();

            byte[] buffer = new byte[4096];
            int readed = 0;
            while ((readed = fileStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                stream.Write(buffer, 0, readed);
            }
            stream.Close();
            // The method takes ownership of fileStream and closes it once the body has been sent.
            fileStream.Close();
            StreamReader rsp = null;
            WebResponse resp = null;
            try
            {
                // Failures while getting the response are only logged and give null, which callers
                // treat as a failed upload.
                resp = wr.GetResponse();

                rsp = new StreamReader(resp.GetResponseStream());
            }
            catch (Exception ex)
            {
                if (resp != null)
                {
                    resp.Close();
                }
                rsp = null;
                Logger.Write("wr.GetResponse exception" + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : ""));
                return null;
            }
            
            string _rtn = rsp.ReadToEnd();
            rsp.Dispose();
            resp.Close();

            return _rtn;
        }

        private string ExecuteRequest(string method)
        {
            return ExecuteRequest(method, false, null);
        }

        private string ExecuteRequest(string method, int timeout)
        {
            return ExecuteRequest(method, false, timeout);
        }

        private string ExecuteRequest(string method, bool first)
        {
            return ExecuteRequest(method, first, null);
        }

        /// <summary>
        /// Always decodes as code page 1251, not the encoding given to the constructor, and turns a
        /// failed request into null instead of an exception.
        /// </summary>
        private string ExecuteRequest(string method, bool first, int? timeout)
        {
            string result = null;

            try
            {
                result = ExecuteRequest(method, first, timeout, Encoding.GetEncoding(1251));
            }
            catch (UpdateServiceException)
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Wraps the WebException from a failed GET so the wrapper above can tell request failures
        /// from other errors.
        /// </summary>
        public class UpdateServiceException : ApplicationException
        {
            public UpdateServiceException(string message, Exception innerException)
                : base(message, innerException)
            { }

        }

        private string ExecuteRequest(string method, bool first, int? timeout, Encoding enc)
        {
            if (dbms == DBMS_TYPE.Oracle)
            {
                if (first) method += "?db=1";
                else method += "&db=1";
            } else if (dbms == DBMS_TYPE.Postgres)
            {
                if (first) method += "?db=2";
                else method += "&db=2";
            }
            byte[] mArr = Encoding.Unicode.GetBytes(method);
            byte[] methodArr = encryptor.TransformFinalBlock(mArr, 0, mArr.Length);
            // The timeout is given in seconds and defaults to 10 seconds; for example 30 becomes
            // 30000 ms.
            int t = 10000;
            if (timeout != null)
                t = ((int)timeout) * 1000;

            string methodBase64 = Convert.ToBase64String(methodArr);
            string adr = serviceAddress + "Execute?" + methodBase64;

            HttpWebRequest request = null;
            HttpWebResponse response = null;
                try
                {
                    request = (HttpWebRequest)WebRequest.Create(adr);
                    request.Timeout = t;
                    if (!String.IsNullOrEmpty(AuthCookie))
                    {
                        request.Headers.Set("Cookie", AuthCookie);
                    }
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex)
                {
                    Logger.Write("wr.GetResponse exception  " + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : ""));
                    throw new UpdateServiceException(ex.Message, ex);
                }

                Stream receiveStream = response.GetResponseStream();

                // The whole response is buffered in memory before decoding, so a multibyte
                // character is never split between reads.
                MemoryStream ms = new MemoryStream();
                receiveStream.CopyTo(ms);
                response.Close();

                return enc.GetString(ms.ToArray());                
        }

        /// <summary>
        /// Items named .sql, data, data.fc, client or client.fc are compressed and sent under an
        /// .fc name; anything else is opened from path + "\" + filename and sent as is. For example
        /// "01_tab.sql" compresses "01_tab.sql" and uploads "01_tab.fc", the directory "data"
        /// compresses "data" and uploads "data.fc", and "client.fc" compresses "client".
        /// </summary>
        public bool UploadFile_New(string filename, string path, string id, string type, string version, string build, string packageType)
        {
            Stream stream = null;

            if (filename.EndsWith(".sql")
                || filename == DATA_STRING || filename == DATA_FILENAME
                || filename == CLIENT_STRING || filename == CLIENT_FILENAME)
            {
                int point = filename.LastIndexOf('.');
                string fileOnly = filename;
                if (point != -1)
                {
                    if (filename == DATA_FILENAME)
                    {
                        fileOnly = DATA_STRING;
                    }
                    else if (filename == CLIENT_FILENAME)
                    {
                        fileOnly = CLIENT_STRING;
                    }
                    else
                    {
                        string name = filename.Substring(0, point);
                        filename = name + ".fc";
                        fileOnly = name + ".sql";
                    }
                }
                else
                {
                    if (filename == DATA_STRING)
                    {
                        filename = DATA_FILENAME;
                    }
                    else if (filename == CLIENT_STRING)
                    {
                        filename = CLIENT_FILENAME;
                    }
                }



                stream = Compressor.Compress(path, fileOnly);

            }
            else
            {
                stream = new FileStream(path + "\\" + filename, FileMode.Open, FileAccess.Read);
            }

            // A null stream from Compressor is reported as a failed upload without contacting the
            // service.
            if (stream == null)
                return false;

            var result = UploadFile_New(filename, stream, id, type, version, build, packageType);
            // Temporary files are removed after the upload call returns, whether it reported
            // success or not.
            Compressor.DeleteTempFiles();
            return result;
        }

        /// <summary>
        /// majorVersion is added only when non-empty. The raw response body is returned, or null if
        /// the request failed.
        /// </summary>
        public string GetLastVersion(int type, string majVersion)
        {
            var query = "GetLastVersion?type=" + type;
            if (!String.IsNullOrEmpty(majVersion))
            {
                query += "&majorVersion=" + majVersion;
            }

            return ExecuteRequest(query);
        }
    }
}
