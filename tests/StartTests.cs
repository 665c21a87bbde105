using Xunit;

public class StartTests
{
    [Fact]
    public void SplashLeadsToTheTitleMenuInTheRoom()
    {
        using (var play = new Play(splash: true))
        {
            Assert.DoesNotContain("Panel-Menu", play.Screen());
            play.Do("wait 8");
            string screen = play.Screen();
            Assert.Contains("[Panel-Menu/Button-NewGame]", screen);
            Assert.Contains("goldLabel: &", screen);
        }
    }
}
