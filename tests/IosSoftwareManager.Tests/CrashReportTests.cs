using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IosSoftwareManager.utillity;
using Xunit;

// The crash report uploads a copy of the log with its details through MultipartForm
// (reportCrashLog itself reads Application.Current, so the form is driven here as it drives it).
public class CrashReportTests
{
    [Fact]
    public void LogCopyAndPropertiesArePostedAsOneMultipartBody()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        string log = Path.GetTempFileName();
        File.WriteAllText(log, "line 1\r\nline 2");
        try
        {
            Task<string> received = Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] answer = Encoding.ASCII.GetBytes("{\"ok\":1}");
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
                return ctx.Request.ContentType + "\n" + body;
            });

            MultipartForm form = new MultipartForm(url + "IPSW_DownloaderLog.files");
            form.SetField("properties", "{\"Exception\":\"x\"}");
            form.SendFile(log, "user", "password");

            string request = received.Result;
            Assert.StartsWith("multipart/form-data; boundary=" + form.BeginBoundary, request);
            Assert.Contains("name=\"properties\"\r\n\r\n{\"Exception\":\"x\"}\r\n", request);
            Assert.Contains("name=\"sendfile\"; filename=\"" + Path.GetFileName(log) + "\"", request);
            Assert.Contains("\r\n\r\nline 1\r\nline 2\r\n--" + form.BeginBoundary + "--", request);
            Assert.Equal("{\"ok\":1}", form.ResponseText.ToString());
        }
        finally
        {
            listener.Close();
            File.Delete(log);
        }
    }
}
