// Stand-in replacement of mibeRio's web API (the real server can't be had).
// Lenient reader of the request fields. The app builds its multipart bodies by hand:
//   --B\r\nContent-Disposition: form-data; name="username";\r\n\r\nvalue\r\n ... --B\r\n
// with a ';' after the name, no Content-Type line for text parts, and no closing "--B--"
// (login even ends without any final boundary). This reader accepts that.
using System.Text;
using System.Text.RegularExpressions;

namespace MibeRio.StubServer;

public sealed class FormPart
{
    public string Name { get; init; } = "";
    public string? FileName { get; init; }
    public byte[] Data { get; init; } = Array.Empty<byte>();

    /// <summary>The value as text, trimmed (getUserBook sends maxRecs as "1000\r\n").</summary>
    public string Text => Encoding.UTF8.GetString(Data).Trim();
}

public sealed partial class FormData
{
    private readonly Dictionary<string, FormPart> _parts = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyDictionary<string, FormPart> Parts => _parts;

    /// <summary>The trimmed text of a field, or null when the request has no such field.</summary>
    public string? this[string name] => _parts.TryGetValue(name, out var p) ? p.Text : null;

    public FormPart? Part(string name) => _parts.TryGetValue(name, out var p) ? p : null;

    private void Add(FormPart part)
    {
        if (part.Name.Length > 0) _parts[part.Name] = part;   // the last one wins
    }

    public static async Task<FormData> ReadAsync(HttpRequest request)
    {
        var form = new FormData();
        using var buffer = new MemoryStream();
        await request.Body.CopyToAsync(buffer);
        byte[] body = buffer.ToArray();
        if (body.Length == 0) return form;

        string contentType = request.ContentType ?? "";
        string? boundary = null;
        var m = BoundaryRegex().Match(contentType);
        if (m.Success) boundary = m.Groups[1].Value.Trim();
        // No usable header: a body that starts with "--" names its own boundary in its first line.
        if ((boundary is null || IndexOf(body, Encoding.ASCII.GetBytes("--" + boundary), 0) < 0)
            && body.Length > 2 && body[0] == '-' && body[1] == '-')
        {
            int eol = IndexOf(body, "\n"u8.ToArray(), 0);
            if (eol > 2) boundary = Encoding.ASCII.GetString(body, 2, eol - 2).TrimEnd('\r');
        }

        if (boundary is not null && boundary.Length > 0)
            form.ParseMultipart(body, boundary);
        return form;
    }

    private void ParseMultipart(byte[] body, string boundary)
    {
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        // Delimiters count only at the start of the body or of a line.
        var starts = new List<int>();
        for (int at = IndexOf(body, delimiter, 0); at >= 0; at = IndexOf(body, delimiter, at + delimiter.Length))
            if (at == 0 || body[at - 1] == '\n') starts.Add(at);

        for (int i = 0; i < starts.Count; i++)
        {
            int from = starts[i] + delimiter.Length;
            int to = i + 1 < starts.Count ? starts[i + 1] : body.Length;
            var segment = body.AsSpan(from, to - from);
            if (segment.StartsWith("\r\n"u8)) segment = segment[2..];
            else if (segment.StartsWith("\n"u8)) segment = segment[1..];

            int headerEnd = segment.IndexOf("\r\n\r\n"u8), gap = 4;
            if (headerEnd < 0) { headerEnd = segment.IndexOf("\n\n"u8); gap = 2; }
            if (headerEnd < 0) continue;                  // nothing but the tail after the last boundary

            string headers = Encoding.UTF8.GetString(segment[..headerEnd]);
            var name = NameRegex().Match(headers);
            if (!name.Success) continue;
            var file = FileNameRegex().Match(headers);

            var data = segment[(headerEnd + gap)..];
            // Each value is followed by the CRLF that starts the next delimiter line.
            if (data.EndsWith("\r\n"u8)) data = data[..^2];
            else if (data.EndsWith("\n"u8)) data = data[..^1];

            Add(new FormPart
            {
                Name = name.Groups[1].Value.Trim(),
                FileName = file.Success ? file.Groups[1].Value : null,
                Data = data.ToArray(),
            });
        }
    }

    private static int IndexOf(byte[] haystack, byte[] needle, int start)
    {
        if (start >= haystack.Length) return -1;
        int i = haystack.AsSpan(start).IndexOf(needle);
        return i < 0 ? -1 : start + i;
    }

    [GeneratedRegex(@"boundary=""?([^"";]+)""?", RegexOptions.IgnoreCase)]
    private static partial Regex BoundaryRegex();

    [GeneratedRegex(@"\bname=""([^""]*)""", RegexOptions.IgnoreCase)]
    private static partial Regex NameRegex();

    [GeneratedRegex(@"\bfilename=""([^""]*)""", RegexOptions.IgnoreCase)]
    private static partial Regex FileNameRegex();
}
