// Stand-in for the server that commands connectors (wss://ba.connector.example:8444/), which is not
// rebuilt. `ConnectorServer <file of SQL>` listens on 127.0.0.1:8444, accepts the connector's WebSocket
// at /, prints the t and id it was given, sends each line of the file as one message and prints each
// answer as it comes back; it prints "closed" when the connector closes the link.
using System.Net.WebSockets;
using System.Text;

var app = WebApplication.Create();
app.Urls.Add("http://127.0.0.1:8444");
app.UseWebSockets();
app.Map("/", async (HttpContext context) =>
{
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    Console.WriteLine($"t={context.Request.Query["t"]} id={context.Request.Query["id"]}");
    var buffer = new byte[65536];
    // Stopping the stand-in drops the link, as a server going away does.
    var stop = app.Lifetime.ApplicationStopping;
    // The next whole message, or null once the connector closes the link.
    async Task<string> Receive()
    {
        var message = new MemoryStream();
        WebSocketReceiveResult part;
        do
        {
            part = await socket.ReceiveAsync(buffer, stop);
            if (part.MessageType == WebSocketMessageType.Close) return null;
            message.Write(buffer, 0, part.Count);
        } while (!part.EndOfMessage);
        return Encoding.UTF8.GetString(message.ToArray());
    }
    string answer = "";
    foreach (var sql in File.ReadAllLines(args[0]).Where(line => line.Trim() != ""))
    {
        await socket.SendAsync(Encoding.UTF8.GetBytes(sql), WebSocketMessageType.Text, true, stop);
        if ((answer = await Receive()) == null) break;
        Console.WriteLine(answer);
    }
    while (answer != null) answer = await Receive();
    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, stop);
    Console.WriteLine("closed");
});
app.Run();
