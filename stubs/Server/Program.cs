// Stand-in backend: dotnet run --project stubs/Server --urls http://127.0.0.1:5080
await Server.StandInServer.Build(args).App.RunAsync();
