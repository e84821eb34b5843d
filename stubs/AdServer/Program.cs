// Stand-in for the ad server that Advertisment posts to, which can't be had here: not the real
// service. Start it with --urls http://127.0.0.1:PORT and point the program's proxy setting at it;
// requests for http://license.example/... arrive with their full address and are routed by path.
// It answers POST /advert/ with an advert whose banner lies on the same host, serves that banner
// (a blank PNG) and writes each serial and operation that it receives to its console.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.Create(args);
app.MapPost("/advert/", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    Console.WriteLine("serial {0} operation {1}", form["guid"], form["operation"]);
    var host = "http://" + request.Host;
    return Results.Content("<advert><id>1</id><banner>" + host + "/banner.png</banner><text>Stand-in advert</text><link>" + host + "/</link></advert>", "text/xml");
});
app.MapGet("/banner.png", () => Results.File(Convert.FromBase64String(
    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="), "image/png"));
app.Run();
