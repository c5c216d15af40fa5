// Stand-ins for the outside services of the site, on one local port (see the README).
var app = WebApplication.Create(args);
app.MapReCaptcha();
app.MapLineNotify();
app.Run();
