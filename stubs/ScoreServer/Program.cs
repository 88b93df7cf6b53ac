// Stand-in of the game's online highscore server (penguinxrunhighscore*.php), for local tests.
using System.Globalization;
using System.Text;

ScoreServerApp.Create(args).Run();

public static class ScoreServerApp
{
    record Entry(string Name, int Score, int GamesPlayed, string PlayedWhen, int HighestSolved);

    // Builds the app (routes mapped) without running it; pass "--urls http://127.0.0.1:0" for a free port.
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        var app = builder.Build();
        var packs = new Dictionary<int, Dictionary<string, Entry>>();

        // Any path: the game sends absolute-form targets through a proxy setting.
        app.MapGet("/{**path}", (HttpRequest req) =>
        {
            var q = req.Query;
            string name = q["name"].ToString();
            int.TryParse(q["levelpack"], out int pack);
            int.TryParse(q["score"], out int score);
            int.TryParse(q["gamesplayed"], out int played);
            List<Entry> ranked;
            lock (packs)
            {
                if (!packs.TryGetValue(pack, out var entries)) packs[pack] = entries = new();
                if (score > 0)
                {
                    string when = DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
                    int best = entries.TryGetValue(name, out var old) ? Math.Max(old.Score, score) : score;
                    // the last level (counted from 1) with a score above 0
                    int highest = q["levelscores"].ToString().Split(',').Select(s => int.TryParse(s, out int v) ? v : 0).ToList().FindLastIndex(v => v > 0) + 1;
                    entries[name] = new Entry(name, best, played, when, highest);
                }
                ranked = entries.Values.OrderByDescending(e => e.Score)
                    .ThenBy(e => e.Name, StringComparer.Ordinal).ToList();
            }
            int idx = ranked.FindIndex(e => e.Name == name);
            int rank = idx < 0 ? -1 : idx + 1;
            int start = idx < 0 ? 0 : Math.Max(0, idx - 5);
            int end = idx < 0 ? Math.Min(10, ranked.Count) : Math.Min(ranked.Count, idx + 6);

            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<lists>\n");
            AppendList(sb, "scorelist", start + 1, rank, ranked.Skip(start).Take(end - start));
            AppendList(sb, "topscore", 1, rank, ranked.Take(50));
            sb.Append("</lists>\n");
            return Results.Text(sb.ToString(), "text/xml; charset=utf-8");
        });
        return app;
    }

    static void AppendList(StringBuilder sb, string tag, int baseRank, int playerRank, IEnumerable<Entry> list)
    {
        sb.Append($"<{tag} baserank=\"{baseRank}\" playerrank=\"{playerRank}\">\n");
        foreach (var e in list)
            sb.Append($"<player name=\"{Escape(e.Name)}\" score=\"{e.Score}\" gamesplayed=\"{e.GamesPlayed}\" playedwhen=\"{e.PlayedWhen}\" highestsolved=\"{e.HighestSolved}\"/>\n");
        sb.Append($"</{tag}>\n");
    }

    static string Escape(string s) =>
        s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
}
