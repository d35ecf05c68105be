// Stand-in for the game's web server (not rebuilt): a plain HTTP server on 127.0.0.1 that keeps
// what is sent to it (received) and answers each URL of SocialFacade and PluginMessageReciever in
// the shape that the client parses, JSON numbers as strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public class GameServerStandIn
{
    private class StoredUser
    {
        public string id, name, photo, fbid, vkid;
        public int games, wins, losses, points, status;
    }

    private class Subscription
    {
        public bool paid;
        public DateTime expires;
    }

    public string address;
    public List<KeyValuePair<string, Dictionary<string, string>>> received = new List<KeyValuePair<string, Dictionary<string, string>>>();
    private WebApplication app;
    private List<StoredUser> users = new List<StoredUser>();
    private Dictionary<string, string[]> sessions = new Dictionary<string, string[]>();
    private Dictionary<string, byte[]> saves = new Dictionary<string, byte[]>();
    private Dictionary<string, Dictionary<string, string>> achievements = new Dictionary<string, Dictionary<string, string>>();
    private Dictionary<string, Dictionary<string, string>> bills = new Dictionary<string, Dictionary<string, string>>();
    private Dictionary<string, string> messages = new Dictionary<string, string>();
    private Dictionary<string, Subscription> subscriptions = new Dictionary<string, Subscription>();

    // Port 0 takes a free port; address then holds the one taken.
    public static GameServerStandIn Start(int port = 0)
    {
        GameServerStandIn server = new GameServerStandIn();
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        server.app = builder.Build();
        server.app.Run(server.Handle);
        server.app.StartAsync().Wait();
        server.address = server.app.Urls.First();
        return server;
    }

    public void Stop()
    {
        app.StopAsync().Wait();
    }

    private async Task Handle(HttpContext context)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        byte[] file = null;
        if (context.Request.HasFormContentType)
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in form)
                fields[field.Key] = field.Value.ToString();
            if (form.Files.Count > 0)
            {
                MemoryStream stream = new MemoryStream();
                await form.Files[0].CopyToAsync(stream);
                file = stream.ToArray();
            }
        }
        object answer;
        lock (this)
        {
            received.Add(new KeyValuePair<string, Dictionary<string, string>>(context.Request.Path, fields));
            answer = Answer(context.Request.Path, fields, file);
        }
        if (answer == null)
            context.Response.StatusCode = 404;
        else if (answer is byte[])
            await context.Response.Body.WriteAsync((byte[])answer);
        else
            await context.Response.WriteAsync(answer is string ? (string)answer : JsonSerializer.Serialize(answer));
    }

    private static string Field(Dictionary<string, string> fields, string name)
    {
        string value;
        return fields.TryGetValue(name, out value) ? value : string.Empty;
    }

    private StoredUser FindUser(string uid, string fbid, string vkid)
    {
        return users.FirstOrDefault(u => (uid != string.Empty && u.id == uid)
            || (fbid != string.Empty && u.fbid == fbid) || (vkid != string.Empty && u.vkid == vkid));
    }

    private static Dictionary<string, object> UserJson(StoredUser user)
    {
        return new Dictionary<string, object> { { "id", user.id }, { "name", user.name }, { "photo", user.photo },
            { "games", user.games.ToString() }, { "wins", user.wins.ToString() }, { "losses", user.losses.ToString() } };
    }

    private static Dictionary<string, object> Json(string key, object value)
    {
        return new Dictionary<string, object> { { key, value } };
    }

    private object Answer(string path, Dictionary<string, string> fields, byte[] file)
    {
        string uid = Field(fields, "uid");
        StoredUser user;
        switch (path)
        {
            case "/time.php":
                return DateTime.Now.ToString();
            case "/push/push_service.php":
                return "OK";
            case "/users/add_user_service.php":
                user = FindUser(uid, Field(fields, "fbid"), Field(fields, "vkid"));
                if (user == null)
                {
                    user = new StoredUser { id = (users.Count + 1).ToString() };
                    users.Add(user);
                }
                user.name = Field(fields, "name");
                user.photo = Field(fields, "photo");
                if (Field(fields, "fbid") != string.Empty)
                    user.fbid = Field(fields, "fbid");
                if (Field(fields, "vkid") != string.Empty)
                    user.vkid = Field(fields, "vkid");
                return user.id;
            case "/users/get_info_service.php":
                user = FindUser(uid, Field(fields, "fbid"), Field(fields, "vkid"));
                return Json("response", user == null ? null : new[] { UserJson(user) });
            case "/users/get_users_service_test.php":
                return Json("response", users.Select(UserJson).ToArray());
            case "/users/get_friends_service.php":
                string[] socialIds = Field(fields, "friends").Split(';');
                return Json("response", users.Where(u => socialIds.Contains(u.fbid) || socialIds.Contains(u.vkid)).Select(u =>
                    new Dictionary<string, object> { { "uid", u.id }, { socialIds.Contains(u.fbid) ? "fbid" : "vkid", socialIds.Contains(u.fbid) ? u.fbid : u.vkid },
                        { "games", u.games.ToString() }, { "wins", u.wins.ToString() }, { "losses", u.losses.ToString() }, { "points", u.points.ToString() } }).ToArray());
            case "/users/add_statistics_service.php":
                StoredUser first = FindUser(uid, string.Empty, string.Empty);
                StoredUser second = FindUser(Field(fields, "enemyuid"), string.Empty, string.Empty);
                if (first == null || second == null)
                    return "Unknown user";
                first.games++;
                second.games++;
                first.points += int.Parse(Field(fields, "points"));
                second.points += int.Parse(Field(fields, "enemypoints"));
                if (Field(fields, "state") == "1") { first.wins++; second.losses++; }
                if (Field(fields, "state") == "2") { second.wins++; first.losses++; }
                return "OK";
            case "/users/update_status.php":
                user = FindUser(uid, string.Empty, string.Empty);
                if (user != null)
                    user.status = int.Parse(Field(fields, "status"));
                return "OK";
            case "/users/get_users_status.php":
                string[] ids = Field(fields, "uids").Split(',').Select(id => id.Trim('"')).ToArray();
                return Json("response", users.Where(u => ids.Contains(u.id)).Select(u =>
                    new Dictionary<string, object> { { "uid", u.id }, { "status", u.status.ToString() } }).ToArray());
            case "/users/add_session_service.php":
                sessions[Field(fields, "sessionId")] = new[] { Field(fields, "state"), Field(fields, "stamp") };
                return "OK";
            case "/users/get_session_service.php":
                return Json("session", Field(fields, "session").Split(';').Where(sessions.ContainsKey).Select(id =>
                    new Dictionary<string, object> { { "sessionId", id }, { "state", sessions[id][0] }, { "stamp", sessions[id][1] },
                        { "hasValue", saves.ContainsKey(id) ? "1" : "0" } }).ToArray());
            case "/users/add_save_service.php":
                saves[Field(fields, "sessionId")] = file;
                return "OK";
            case "/users/get_save_service.php":
                byte[] save;
                return saves.TryGetValue(Field(fields, "session"), out save) ? save : new byte[0];
            case "/users/add_achievment_service.php":
                if (!achievements.ContainsKey(uid))
                    achievements[uid] = new Dictionary<string, string>();
                achievements[uid][Field(fields, "AchievmentId")] = Field(fields, "value");
                return "OK";
            case "/users/get_achievment_service.php":
                Dictionary<string, string> owned = achievements.ContainsKey(uid) ? achievements[uid] : new Dictionary<string, string>();
                return Json("achievement", owned.Select(a => new Dictionary<string, object> { { "AchievementId", a.Key }, { "Value", a.Value } }).ToArray());
            case "/users/add_bill_service.php":
                bills[uid] = new Dictionary<string, string> { { "freeGames", Field(fields, "freeGames") }, { "pay", Field(fields, "pay") },
                    { "state", Field(fields, "state") }, { "lastPayDate", DateTime.Now.ToString() } };
                return "OK";
            case "/users/get_bill_service.php":
                return Json("bill", bills.ContainsKey(uid) ? new[] { bills[uid] } : new Dictionary<string, string>[0]);
            case "/services/send_message_service.php":
                messages[Field(fields, "userId")] = Field(fields, "message");
                return "OK";
            case "/services/get_message_service.php":
                return Json("message", messages.ContainsKey(uid) ? new[] { Json("message", messages[uid]) } : null);
            case "/release_subscription/set_subscription.php":
                subscriptions[Field(fields, "userId")] = new Subscription { paid = true,
                    expires = DateTime.Parse(Field(fields, "subscriptionDate")).AddDays(int.Parse(Field(fields, "expirationPeriod"))) };
                return "OK";
            case "/release_subscription/get_subscription_and_date.php":
                return CheckSubscription(Field(fields, "userId"), DateTime.Parse(Field(fields, "expirationDate")), int.Parse(Field(fields, "trialPeriod")));
        }
        return null;
    }

    // A user with no subscription gets a trial of trialPeriod days from now.
    private string CheckSubscription(string userId, DateTime now, int trialPeriod)
    {
        Subscription subscription;
        string state;
        if (!subscriptions.TryGetValue(userId, out subscription))
        {
            subscription = new Subscription { paid = false, expires = now.AddDays(trialPeriod) };
            subscriptions[userId] = subscription;
            state = "AddedTrial";
        }
        else if (subscription.expires > now)
            state = subscription.paid ? "NotExpired" : "NotExpiredTrial";
        else
            state = subscription.paid ? "Expired" : "ExpiredTrial";
        return state + "@" + subscription.expires.ToString();
    }
}
