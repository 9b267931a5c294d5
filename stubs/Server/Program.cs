// The stand-in for the app's backend: starts it. Options: --urls http://127.0.0.1:PORT (default
// port 5080), --forced-version V3.1.0 (AppInfo answers that version as a forced update), --seed PATH.
TALVITIA.StandIn.Server.ServerApp.Build(args).Run();
