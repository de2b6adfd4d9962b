/*
 * Tests language switching and lookup; Lang.Current is process-wide, so each test sets it first
 * and leaves it at "en".
 */
using Xunit;

namespace BelviRex.Tests
{
    public class LangTests
    {
        [Fact]
        public void Set_saves_the_language_and_raises_Changed_unknown_code_changes_nothing()
        {
            // Init points Settings at a new temp folder, so the save done by Set lands there and
            // the later Init can reload it.
            string root = TestFolder.Create();
            Settings.Init(root);
            Lang.Current = "en";
            int raised = 0;
            System.Action count = () => raised++;
            Lang.Changed += count;
            try
            {
                Lang.Set("ru");
                // An unknown code is expected to be rejected: Changed is not raised a second time
                // and Current stays "ru".
                Lang.Set("xx");
            }
            finally { Lang.Changed -= count; }

            Assert.Equal(1, raised);
            Assert.Equal("ru", Lang.Current);
            // Language is overwritten in memory before reloading, so "ru" afterwards can only come
            // from the saved file.
            Settings.Language = "en";
            Settings.Init(root);
            Assert.Equal("ru", Settings.Language);
        }

        [Fact]
        public void T_gives_current_language_then_english_then_the_key()
        {
            Lang.Current = "ru";
            Assert.Equal("ИГРАТЬ", Lang.T("play"));
            Lang.Current = "de";
            // "de" has no entry, so the English text is expected; a key missing everywhere comes
            // back unchanged.
            Assert.Equal("PLAY", Lang.T("play"));
            Assert.Equal("no_such_key", Lang.T("no_such_key"));
            Lang.Current = "en";
        }
    }
}
