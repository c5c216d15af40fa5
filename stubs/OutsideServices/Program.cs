// Stand-ins for the outside services of the site, on one local port (see the README).
var app = WebApplication.Create(args);
app.MapEcPayPayment();
app.MapLinePay();
app.MapECPayLogistics();
app.MapReCaptcha();
app.MapLineNotify();
app.Run();
