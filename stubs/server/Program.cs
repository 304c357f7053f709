// Stand-in replacement of mibeRio's web API (the real server can't be had).
// dotnet run --project stubs/server -- --urls http://127.0.0.1:5080
MibeRio.StubServer.ServerHost.Run(args);
