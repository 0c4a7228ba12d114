// Stand-in for the company's web server (image upload + file downloads), for running MivaLia headless.
// Start: dotnet run -- --urls http://127.0.0.1:5080   Root folder: $MIVALIA_WWW (default /tmp/mivalia-www).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using System;
using System.IO;

var root = Environment.GetEnvironmentVariable("MIVALIA_WWW");
if (string.IsNullOrEmpty(root)) root = "/tmp/mivalia-www";
root = Path.GetFullPath(root);
Directory.CreateDirectory(root);

var app = WebApplication.CreateBuilder(args).Build();

// Upload: multipart field "userfile" -> <root>/mivalia/images/<file name>
app.MapPost("/mivalia/upimg.php", async (HttpRequest request) =>
{
    if (!request.HasFormContentType)
        return Results.Text("no userfile", statusCode: 400);
    var form = await request.ReadFormAsync();
    var file = form.Files.GetFile("userfile");
    var name = file == null ? "" : Path.GetFileName(file.FileName ?? "");
    if (string.IsNullOrEmpty(name) || name == "." || name == "..")
        return Results.Text("no userfile", statusCode: 400);

    var dir = Path.Combine(root, "mivalia", "images");
    Directory.CreateDirectory(dir);
    await using (var output = File.Create(Path.Combine(dir, name)))
        await file.CopyToAsync(output);
    return Results.Text("OK " + name);
});

// Downloads: any file under the root, as-is.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(root),
    ServeUnknownFileTypes = true,
    DefaultContentType = "application/octet-stream",
});

app.Run();
