// Stands in for the Dallefen server, which can't be had here: an in-memory API answering the
// requests of Dallefen/Services/ApiServices.cs, seeded from seed.json beside the dll.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null; // keep PascalCase, as the app's models
    o.SerializerOptions.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All);
});
var app = builder.Build();

var db = JsonSerializer.Deserialize<Db>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
// A tiny valid PNG (1x1) stands for every seeded image.
var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
var images = new Dictionary<string, (byte[] Bytes, string Type)>();
foreach (var name in db.Users.Select(u => u.Avatar).Concat(db.Posts.Select(p => p.Image))
             .Concat(db.News.Select(n => n.Image)).Concat(db.Contests.Select(c => c.Image)).Where(n => n != null))
    images[name] = (png, "image/png");
var nextFeedId = db.Posts.Select(p => p.FeedId).DefaultIfEmpty(0).Max() + 1;

string Url(HttpRequest r, string name) => name == null ? null : $"{r.Scheme}://{r.Host}/images/{Uri.EscapeDataString(name)}";
IResult Ok(object o) => Results.Json(o);
IResult Error(string message) => Results.Json(new { Status = "error", Message = message });
IResult Success() => Results.Json(new { Status = "success", Message = (string)null });
object UserReply(HttpRequest r, User u) => new { u.UserId, u.UserNome, u.Embarcacao, AvatarEmbarcacao = Url(r, u.Avatar) };
int? Int(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
double? Number(string s) => double.TryParse((s ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;

// Every reply is 200 with a Status, even when something goes wrong.
app.Use(async (ctx, next) =>
{
    try { await next(); }
    catch (Exception e) when (!ctx.Response.HasStarted)
    {
        ctx.Response.Clear();
        await Error("Erro no servidor: " + e.Message).ExecuteAsync(ctx);
    }
});

app.MapGet("/categories", () => { lock (db) return Ok(new { Status = "success", Message = (string)null, ListCategory = db.Categories }); });

app.MapGet("/posts", (HttpRequest r) =>
{
    string Q(string k) => r.Query[k].ToString();
    var count = Int(Q("count")) ?? int.MaxValue;
    lock (db)
    {
        var list = db.Posts.Where(p =>
                (Q("idCat") == "" || p.IdCat == Q("idCat")) &&
                (Q("idSubCat") == "" || p.IdSubCat?.ToString(CultureInfo.InvariantCulture) == Q("idSubCat")) &&
                (Q("userId") == "" || p.UserId.ToString(CultureInfo.InvariantCulture) == Q("userId")) &&
                (Q("feedId") == "" || p.FeedId.ToString(CultureInfo.InvariantCulture) == Q("feedId")))
            .OrderByDescending(p => p.FeedId).Take(Math.Max(count, 0))
            .Select(p =>
            {
                var u = db.Users.FirstOrDefault(x => x.UserId == p.UserId);
                return new
                {
                    p.FeedId, u?.UserNome, AvatarEmbarcacao = Url(r, u?.Avatar), p.DataCriacao,
                    Categoria = db.Categories.FirstOrDefault(c => c.IdCat == p.IdCat)?.NomeCat,
                    Imagem = Url(r, p.Image), Likes = p.Likes.ToList()
                };
            }).ToList();
        return Ok(new { Status = "success", Message = (string)null, ListPosts = list });
    }
});

app.MapPost("/like", async (HttpRequest r) =>
{
    var f = await Form(r);
    var feedId = Int(f["feedId"]); var userId = Int(f["userId"]);
    lock (db)
    {
        var post = db.Posts.FirstOrDefault(p => p.FeedId == feedId);
        if (post == null) return Error("Publicação não encontrada.");
        if (!db.Users.Any(u => u.UserId == userId)) return Error("Utilizador desconhecido.");
        if (!post.Likes.Remove(userId.Value)) post.Likes.Add(userId.Value);
        return Success();
    }
});

app.MapPost("/posts", async (HttpRequest r) =>
{
    var f = await Form(r);
    var file = f.Files["image"];
    if (file == null || file.Length == 0 || string.IsNullOrWhiteSpace(file.FileName)) return Error("Falta a fotografia.");
    var ext = Path.GetExtension(file.FileName).ToLowerInvariant();
    var type = ext switch { ".png" => "image/png", ".gif" => "image/gif", ".webp" => "image/webp", _ => "image/jpeg" };
    if (type == "image/jpeg") ext = ".jpg";
    var bytes = new byte[file.Length];
    using (var s = file.OpenReadStream()) await s.ReadExactlyAsync(bytes);
    var lat = Number(f["latitude"]); var lon = Number(f["longitude"]);
    if (lat == null || lon == null) return Error("Localização inválida.");
    string idCat = f["idCat"], idSubCat = f["idSubCat"];
    var userId = Int(f["userId"]);
    lock (db)
    {
        if (!db.Users.Any(u => u.UserId == userId)) return Error("Utilizador desconhecido.");
        var cat = db.Categories.FirstOrDefault(c => c.IdCat == idCat);
        if (cat == null) return Error("Escolha uma categoria.");
        int? sub = null;
        if (!string.IsNullOrWhiteSpace(idSubCat))
        {
            sub = Int(idSubCat);
            if (!cat.ListSubCategory.Any(s => s.IdCat == sub)) return Error("Subcategoria inválida.");
        }
        var id = nextFeedId++;
        var name = $"post{id}{ext}";
        images[name] = (bytes, type);
        db.Posts.Add(new Post
        {
            FeedId = id, UserId = userId.Value, IdCat = cat.IdCat, IdSubCat = sub, Image = name, Latitude = lat.Value, Longitude = lon.Value,
            DataCriacao = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), Likes = new List<int>()
        });
        return Success();
    }
});

app.MapPost("/login", async (HttpRequest r) =>
{
    var f = await Form(r);
    string nif = f["nif"], password = f["password"];
    lock (db)
    {
        var u = db.Users.FirstOrDefault(x => x.Nif == nif && x.Password == password);
        if (u == null || string.IsNullOrEmpty(password)) return Error("NIF ou senha incorretos.");
        if (u.Temporary)
            return Ok(new { Status = "resetpassword", Message = "Defina uma nova senha.", User = UserReply(r, u) });
        return Ok(new { Status = "success", Message = (string)null, User = UserReply(r, u) });
    }
});

app.MapPost("/password", async (HttpRequest r) =>
{
    var f = await Form(r);
    var userId = Int(f["userId"]); string password = f["password"];
    lock (db)
    {
        var u = db.Users.FirstOrDefault(x => x.UserId == userId);
        if (u == null) return Error("Utilizador desconhecido.");
        if (string.IsNullOrWhiteSpace(password)) return Error("A nova senha não pode estar vazia.");
        u.Password = password;
        u.Temporary = false;
        return Success();
    }
});

app.MapGet("/prizes", (HttpRequest r) =>
{
    string filter = r.Query["filter"], userId = r.Query["userId"];
    lock (db)
    {
        var list = db.Prizes.Where(p => p.UserId.ToString(CultureInfo.InvariantCulture) == userId &&
                (string.IsNullOrEmpty(filter) || p.ConcursoTitulo.Contains(filter, StringComparison.InvariantCultureIgnoreCase)))
            .Select(p => new { p.PremioDescricao, p.ConcursoTitulo }).ToList();
        return Ok(new { Status = "success", Message = (string)null, ListPrize = list });
    }
});

app.MapPost("/remove", async (HttpRequest r) =>
{
    var f = await Form(r);
    var feedId = Int(f["feedId"]); var userId = Int(f["userId"]);
    lock (db)
    {
        var post = db.Posts.FirstOrDefault(p => p.FeedId == feedId);
        if (post == null) return Error("Publicação não encontrada.");
        if (post.UserId != userId) return Error("Só pode remover as suas fotografias.");
        db.Posts.Remove(post);
        images.Remove(post.Image);
        return Success();
    }
});

app.MapGet("/news", (HttpRequest r) => Ok(new
{
    Status = "success", Message = (string)null,
    ListNews = db.News.Select(n => new { n.Titulo, Imagem = Url(r, n.Image), n.DataCriacao, n.Descricao }).ToList()
}));

app.MapGet("/contests", (HttpRequest r) => Ok(new
{
    Status = "success", Message = (string)null,
    ListContest = db.Contests.Select(c => new { c.Titulo, Imagem = Url(r, c.Image), c.Descricao, c.Regulamento }).ToList()
}));

app.MapGet("/images/{name}", (string name) =>
{
    lock (db)
        return images.TryGetValue(name, out var img) ? Results.Bytes(img.Bytes, img.Type) : Error("Imagem não encontrada.");
});

app.Run();

class Db
{
    public List<User> Users { get; set; }
    public List<Category> Categories { get; set; }
    public List<Post> Posts { get; set; }
    public List<News> News { get; set; }
    public List<Contest> Contests { get; set; }
    public List<Prize> Prizes { get; set; }
}
class User { public int UserId { get; set; } public string Nif { get; set; } public string Password { get; set; } public bool Temporary { get; set; } public string UserNome { get; set; } public string Embarcacao { get; set; } public string Avatar { get; set; } }
class Category { public string IdCat { get; set; } public string NomeCat { get; set; } public List<SubCategory> ListSubCategory { get; set; } }
class SubCategory { public int IdCat { get; set; } public string NomeCat { get; set; } }
class Post { public int FeedId { get; set; } public int UserId { get; set; } public string IdCat { get; set; } public int? IdSubCat { get; set; } public string DataCriacao { get; set; } public string Image { get; set; } public double Latitude { get; set; } public double Longitude { get; set; } public List<int> Likes { get; set; } }
class News { public string Titulo { get; set; } public string Image { get; set; } public string DataCriacao { get; set; } public string Descricao { get; set; } }
class Contest { public string Titulo { get; set; } public string Image { get; set; } public string Descricao { get; set; } public string Regulamento { get; set; } }
class Prize { public int UserId { get; set; } public string PremioDescricao { get; set; } public string ConcursoTitulo { get; set; } }
