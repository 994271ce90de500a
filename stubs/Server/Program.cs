// Stand-in back end's start: listens on this machine at the app's setting DRABETOR_HOST.
using System;
using System.IO;
using Stubs;

var url = (Environment.GetEnvironmentVariable("DRABETOR_HOST") ?? "http://127.0.0.1:5080/").TrimEnd('/');
var store = Environment.GetEnvironmentVariable("DRABETOR_SERVER_STORE") ?? Path.Combine(Path.GetTempPath(), "drabetor-server");
BackEnd.Create(url, store).Run();
