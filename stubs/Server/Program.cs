// Stand-in for the game's server (the real one is not part of this project): run it with
//   dotnet run --project stubs/Server
// It listens on this machine only (http://127.0.0.1:5080 unless --urls says otherwise) and keeps
// everything in memory.
Scroller.StandIn.StandInServer.Build(args).Run();
