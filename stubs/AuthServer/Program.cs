// Stand-in for the sign-in server (https://auth.example:8443/japp/api.php?action=checkapp), which is
// not rebuilt. `AuthServer login:password ...` listens on 127.0.0.1:8443 and answers the form fields
// uid, pwd and id: it prints uid and id, then answers {"state":"success"} when uid and pwd are one of
// the accounts given, else {"state":"error"}.
var accounts = args.ToHashSet();
var app = WebApplication.Create();
app.Urls.Add("http://127.0.0.1:8443");
app.MapPost("/japp/api.php", async (HttpRequest request) =>
{
    if (request.Query["action"] != "checkapp") return Results.NotFound();
    var form = await request.ReadFormAsync();
    Console.WriteLine($"uid={form["uid"]} id={form["id"]}");
    var state = accounts.Contains($"{form["uid"]}:{form["pwd"]}") ? "success" : "error";
    return Results.Text($"{{\"state\":\"{state}\"}}", "application/json");
});
app.Run();
