// Stands in for the vendor cloud: runs the stand-in server (default http://127.0.0.1:5080, API under /api/v3).
CloudServer.CloudServerApp.Build(args).Run();
