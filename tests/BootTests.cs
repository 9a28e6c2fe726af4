/*
 * Boots a fresh session and checks the main menu screen: the OpenGamePanel form, its gold text at
 * 0 from an empty save, menu music, and no loading form.
 */
using Xunit;

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void BootShowsMainMenuWithSavedGoldAndMenuMusic()
        {
            using (GameSession session = new GameSession())
            {
                string screen = session.Screen();
                Assert.Contains("[OpenGamePanel]", screen);
                Assert.Contains("OpenGamePanel/Gold = \"0\"", screen);
                Assert.Contains("MenuBg", screen);
                Assert.DoesNotContain("UILoading", screen);
            }
        }
    }
}
