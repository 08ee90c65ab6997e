/*
 * Each server call is a static method that builds a relative path, sends it with one shared
 * HttpClient and turns the JSON reply into Result or one of its subtypes. Reads go through
 * GetAsync; form posts go through PostFormAsync into PostAsync, and the photo upload hands
 * multipart content to PostAsync directly. Only GetPostsAsync caches, in the MonkeyCache Barrel,
 * so a like, upload or removal shows in its replies only after forceRefresh or the 30-minute
 * expiry.
 */
using MonkeyCache.FileStore;
using Dallefen.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dallefen.Services
{
    /// <summary>
    /// The calls to the association's server. Its address is the setting DALLEFEN_API (an
    /// environment variable), read on each call; every reply is JSON with a Status and a Message.
    /// </summary>
    public static class ApiServices
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Relative resolution: a base ending in "/api/" turns "news" into "/api/news", but a base
        /// ending in "/api" gives "/news", since the last segment is replaced; an unset variable
        /// makes the Uri constructor throw.
        /// </summary>
        static Uri Url(string path) => new Uri(new Uri(Environment.GetEnvironmentVariable("DALLEFEN_API")), path);

        static async Task<T> GetAsync<T>(string path)
        {
            // GetStringAsync throws HttpRequestException on a non-success status, so the GET calls
            // fail with an exception instead of returning a Result.
            var json = await client.GetStringAsync(Url(path));
            return JsonConvert.DeserializeObject<T>(json);
        }

        static async Task<T> PostAsync<T>(string path, HttpContent content)
        {
            // The status code is not checked here: the body is parsed whatever it is, and its
            // Status tells the outcome.
            var response = await client.PostAsync(Url(path), content);
            var json = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(json);
        }

        static Task<T> PostFormAsync<T>(string path, Dictionary<string, string> fields) =>
            PostAsync<T>(path, new FormUrlEncodedContent(fields));

        public static Task<CategoryRoot> GetCategoriesAsync() => GetAsync<CategoryRoot>("categories");

        /// <summary>
        /// Posts filtered by whichever of the filters are not empty, at most count of them. The
        /// reply is kept in the Barrel under its address and answered from there until it expires,
        /// unless forceRefresh asks the server again.
        /// </summary>
        public static async Task<PostRoot> GetPostsAsync(string idCat, string idSubCat, string userId, string feedId, int count, bool forceRefresh)
        {
            // Every filter stays in the address even when empty, so equal arguments give an equal
            // cache key, as in posts?idCat=2&idSubCat=&userId=&feedId=&count=10; EscapeDataString
            // throws on null, so no filter may be null.
            var path = $"posts?idCat={Uri.EscapeDataString(idCat)}&idSubCat={Uri.EscapeDataString(idSubCat)}" +
                $"&userId={Uri.EscapeDataString(userId)}&feedId={Uri.EscapeDataString(feedId)}&count={count}";

            // IsExpired is true for a key never added, so the first request for an address always
            // reaches the server.
            if (!forceRefresh && !Barrel.Current.IsExpired(path))
                return Barrel.Current.Get<PostRoot>(path);

            var result = await GetAsync<PostRoot>(path);
            // Only successful replies are kept, so an error reply is never answered from the
            // cache.
            if (result.Status == "success")
                Barrel.Current.Add(path, result, TimeSpan.FromMinutes(30));
            return result;
        }

        public static Task<Result> LikeAsync(string feedId, string userId) =>
            PostFormAsync<Result>("like", new Dictionary<string, string> { { "feedId", feedId }, { "userId", userId } });

        public static async Task<bool> CreatePostAsync(string filename, byte[] image, string idCat, string idSubCat, string latitude, string longitude, string userId)
        {
            // A null idCat or idSubCat goes as an empty field; latitude, longitude and userId must
            // not be null, as StringContent throws on null.
            var content = new MultipartFormDataContent
            {
                { new ByteArrayContent(image), "image", filename },
                { new StringContent(idCat ?? ""), "idCat" },
                { new StringContent(idSubCat ?? ""), "idSubCat" },
                { new StringContent(latitude), "latitude" },
                { new StringContent(longitude), "longitude" },
                { new StringContent(userId), "userId" }
            };
            var result = await PostAsync<Result>("posts", content);
            return result.Status == "success";
        }

        public static Task<LoginRoot> LoginAsync(string nif, string password) =>
            PostFormAsync<LoginRoot>("login", new Dictionary<string, string> { { "nif", nif }, { "password", password } });

        public static Task<Result> PasswordResetAsync(string userId, string password) =>
            PostFormAsync<Result>("password", new Dictionary<string, string> { { "userId", userId }, { "password", password } });

        public static Task<PrizeRoot> GetPrizesAsync(string filter, string userId) =>
            GetAsync<PrizeRoot>($"prizes?filter={Uri.EscapeDataString(filter)}&userId={Uri.EscapeDataString(userId)}");

        public static Task<Result> RemovePhotoAsync(string feedId, string userId) =>
            PostFormAsync<Result>("remove", new Dictionary<string, string> { { "feedId", feedId }, { "userId", userId } });

        public static Task<NewsRoot> GetNewsAsync() => GetAsync<NewsRoot>("news");

        public static Task<ContestRoot> GetContestsAsync() => GetAsync<ContestRoot>("contests");
    }
}
