// Replaces MimeMapping (not served): the one call the project makes, the content type of a file
// name, handed on to ASP.NET Core's extension table.
using Microsoft.AspNetCore.StaticFiles;

namespace MimeMapping;

public static class MimeUtility
{
    static readonly FileExtensionContentTypeProvider Provider = new();

    public static string GetMimeMapping(string file)
        => Provider.TryGetContentType(file ?? "", out var type) ? type : "application/octet-stream";
}
