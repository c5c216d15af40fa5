// Stand-in for Google reCAPTCHA v2: /recaptcha/api.js puts a "我不是機器人" box in every
// .g-recaptcha element of the page; ticking it asks this service for a token, which goes into the
// form as g-recaptcha-response. grecaptcha.execute() asks for a token without a box, as v3 does.
// /recaptcha/api/siteverify accepts a token it issued, once.
using System.Collections.Concurrent;

public static class ReCaptcha
{
    static readonly ConcurrentDictionary<string, DateTime> Tokens = new();

    public static void MapReCaptcha(this IEndpointRouteBuilder app)
    {
        app.MapGet("/recaptcha/api.js", () => Results.Text(Script, "text/javascript"));

        app.MapPost("/recaptcha/api2/token", (HttpResponse response) =>
        {
            var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()) + Convert.ToHexString(Guid.NewGuid().ToByteArray());
            Tokens[token] = DateTime.UtcNow;
            response.Headers.AccessControlAllowOrigin = "*";
            return Results.Text(token);
        });

        app.MapMethods("/recaptcha/api/siteverify", new[] { "GET", "POST" }, async (HttpRequest request) =>
        {
            var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            string secret = form?["secret"].FirstOrDefault() ?? request.Query["secret"];
            string token = form?["response"].FirstOrDefault() ?? request.Query["response"];
            var errors = new List<string>();
            // Any non-empty secret passes here; Google also rejects a wrong one with
            // invalid-input-secret.
            if (string.IsNullOrEmpty(secret))
                errors.Add("missing-input-secret");
            if (string.IsNullOrEmpty(token))
                errors.Add("missing-input-response");
            // A token is good for two minutes and one check, as Google's are.
            else if (!Tokens.TryRemove(token, out var issued) || DateTime.UtcNow - issued > TimeSpan.FromMinutes(2))
                errors.Add("invalid-input-response");
            // Only success and error-codes are returned; Google's reply also carries challenge_ts
            // and hostname.
            return Results.Json(new Dictionary<string, object> { ["success"] = errors.Count == 0, ["error-codes"] = errors });
        });
    }

    /// <summary>
    /// Here render takes only an element, not an element id as Google's does, and returns no widget
    /// id; execute ignores the site key and action that Google's takes.
    /// </summary>
    const string Script = """
        (function () {
            var src = document.currentScript.src;
            var base = src.substring(0, src.indexOf('/recaptcha/'));
            var onload = new URL(src).searchParams.get('onload');
            function render(el) {
                if (el.querySelector('textarea[name="g-recaptcha-response"]')) return;
                var label = document.createElement('label');
                var box = document.createElement('input');
                box.type = 'checkbox';
                var answer = document.createElement('textarea');
                answer.name = 'g-recaptcha-response';
                answer.style.display = 'none';
                box.onchange = function () {
                    answer.value = '';
                    if (box.checked) fetch(base + '/recaptcha/api2/token', { method: 'POST' }).then(function (r) { return r.text(); }).then(function (t) { answer.value = t; });
                };
                label.appendChild(box);
                label.appendChild(document.createTextNode(' 我不是機器人'));
                el.appendChild(label);
                el.appendChild(answer);
            }
            window.grecaptcha = {
                render: render,
                // The invisible form (v3): a token for the form when it is sent, no box.
                ready: function (callback) { callback(); },
                execute: function () { return fetch(base + '/recaptcha/api2/token', { method: 'POST' }).then(function (r) { return r.text(); }); },
                getResponse: function () { var a = document.querySelector('textarea[name="g-recaptcha-response"]'); return a ? a.value : ''; }
            };
            if (onload) window[onload]();
            else document.querySelectorAll('.g-recaptcha').forEach(render);
        })();
        """;
}
