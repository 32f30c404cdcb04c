/*
 * Exercises shared helpers one at a time: a camera snapshot written to disk, the language chosen
 * for a country key, a web client with basic authorization and a timeout, colour parsing from
 * hexadecimal, and a grid that selects its first item. The web client test runs a small TCP server
 * on a background task. The server answers the first connection and holds the second open without
 * replying, so the first client gets a response and the second hits its timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Universal.Deployment;
using Universal.Imaging;
using Universal.Localization;
using Universal.Math;
using Universal.NGUI;
using Xunit;

public class UniversalTests : TestHost
{
    [Fact]
    public void SnapshotIsWrittenAsAPngOfTheAskedSize()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        var camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var taker = camera.gameObject.AddComponent<SnapShotTaker>();
        taker.Path = Path.Combine(Host.DataPath, "shots");
        Host.Frame();

        taker.Snap(64, 32);
        // Two seconds let the capture finish and write its file, and only the first png found in
        // the folder is read.
        Host.Seconds(2f);

        byte[] png = File.ReadAllBytes(Directory.GetFiles(taker.Path, "*.png")[0]);
        // The file must start with the PNG signature. The header chunk then holds width and height
        // as big-endian 32-bit integers at bytes 16 to 19 and 20 to 23. For example, 64 is read
        // from 0, 0, 0, 64 as 0<<24 | 0<<16 | 0<<8 | 64.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png[..4]);
        Assert.Equal(64, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
        Assert.Equal(32, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
    }

    [Theory]
    [InlineData("EG", "Arabic")]
    [InlineData("RU", "Russian")]
    [InlineData("UA", "Ukrainian")]
    [InlineData("DE", "English")]
    public void LanguageFollowsTheCountryKey(string country, string language)
    {
        // Three countries map to their own language, while DE maps to English.
        Assert.Equal(language, GeoLocalizer.GetLanguageToCountryKey(country));
    }

    [Fact]
    public void WebClientSendsBasicAuthorizationAndTimesOut()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 lets the system pick a free port, which is read back from the local endpoint.
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        string received = null;
        Task server = Task.Run(() =>
        {
            using (TcpClient first = listener.AcceptTcpClient())
            {
                var stream = first.GetStream();
                var buffer = new byte[4096];
                // The request is read once into a 4096-byte buffer and decoded as ASCII. The reply
                // announces a two-byte body and closes the connection.
                received = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                stream.Write(reply, 0, reply.Length);
            }
            using (TcpClient second = listener.AcceptTcpClient())
                Thread.Sleep(3000);
        });

        using (var client = new TimeoutWebClient())
        {
            client.AddAuth("login", "pw");
            Assert.Equal("ok", client.DownloadString("http://127.0.0.1:" + port + "/"));
        }
        // The header must carry the base64 of login:pw encoded as UTF-8, the form basic
        // authorization uses.
        Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("login:pw")), received);

        using (var client = new TimeoutWebClient(500))
        {
            var e = Assert.Throws<WebException>(() => client.DownloadString("http://127.0.0.1:" + port + "/"));
            Assert.Equal(WebExceptionStatus.Timeout, e.Status);
        }
        // Waiting on the task lets the three-second hold end before the listener stops.
        server.Wait();
        listener.Stop();
    }

    [Fact]
    public void HexValueSetsTheColour()
    {
        var colour32 = new Color32();
        colour32.FromHex(0x336699);
        // The Color32 gets one byte per channel with alpha at 255. For Color, 0xFF0000 gives full
        // red with zero green and blue, which equals Color.red.
        Assert.Equal(new byte[] { 0x33, 0x66, 0x99, 255 }, new[] { colour32.r, colour32.g, colour32.b, colour32.a });
        Color colour = Color.black;
        colour.FromHex(0xFF0000);
        Assert.Equal(Color.red, colour);
    }

    [Fact]
    public void FirstItemOfAGridOutsideAScrollViewIsSelected()
    {
        var grid = new GameObject("Grid", typeof(UIGrid), typeof(GridExtensions));
        var item = new GameObject("Item", typeof(UIButton));
        item.transform.parent = grid.transform;
        bool clicked = false;
        item.GetComponent<UIButton>().onClick.Add(new EventDelegate(() => clicked = true));
        Host.Frame();

        grid.GetComponent<GridExtensions>().SelectFirstItem();
        // The click may come on a later frame, so the test waits for it. One more frame follows,
        // and the host must have recorded no exceptions.
        Assert.True(Host.RunUntil(() => clicked));
        Host.Frame();
        Assert.Empty(Host.Exceptions);
    }
}
