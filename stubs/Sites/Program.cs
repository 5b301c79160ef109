// Stands in for the LinkedIn and Google sites: runs the stand-in server (default https://127.0.0.1:8443).
Sites.SitesApp.Build(args).Run();
