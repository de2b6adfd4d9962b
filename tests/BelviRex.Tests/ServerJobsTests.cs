/*
 * Checks NewsManager and ApiClient against StubServer, which points ADH_LAUNCHER_URL, and so
 * Config.LauncherUrl, at its loopback port.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BelviRex.Tests
{
    public class ServerJobsTests
    {
        [Fact]
        public async Task News_items_come_with_their_fields_and_titles_fall_back_to_english()
        {
            using (var server = new StubServer())
            {
                // The stub serves news.json unchanged; title is an object keyed by language, while
                // text is a plain string.
                File.WriteAllText(Path.Combine(server.Data, "news.json"),
                    "{\"news\":[{\"id\":\"7\",\"date\":\"2026-12-01\",\"tag\":\"Event\",\"image\":\"\",\"effect\":\"pulse\",\"author_name\":\"Belvirex\"," +
                    "\"title\":{\"en\":\"Open\",\"fr\":\"Ouvert\"},\"text\":\"Plain text\"}]}");

                var items = await NewsManager.GetAsync(true);

                var n = Assert.Single(items);
                Assert.Equal("7", n.Id);
                Assert.Equal("pulse", n.Effect);
                Assert.Equal("Belvirex", n.Author);
                Assert.Equal("Ouvert", n.TitleFor("fr"));
                // "ru" is missing from title, so the "en" title is expected; a plain-string text
                // is expected for any language.
                Assert.Equal("Open", n.TitleFor("ru"));
                Assert.Equal("Plain text", n.TextFor("es"));
            }
        }

        [Fact]
        public async Task Sign_in_accepts_the_right_password_only()
        {
            using (var server = new StubServer())
            {
                // The stub accepts a trimmed line equal to "user:password" and ignores the hwid,
                // here "abc".
                File.WriteAllText(Path.Combine(server.Data, "accounts.txt"), "player:honor\n");

                Assert.True((await ApiClient.VerifyAsync("player", "honor", "abc")).Ok);
                // A wrong password gets ok false together with the stub's reason text, so Reason
                // must be filled.
                var wrong = await ApiClient.VerifyAsync("player", "nope", "abc");
                Assert.False(wrong.Ok);
                Assert.False(string.IsNullOrEmpty(wrong.Reason));
            }
        }
    }
}
