using Xunit;

namespace TALVITIA.Tests
{
    public class StartTests
    {
        [Fact]
        public void SignInWithPasswordShowsTheGrantedTabs()
        {
            using var phone = new Phone();
            string screen = phone.SignIn();
            Assert.Contains("tabs: [1] 找客户", screen);
            Assert.DoesNotContain("运营", screen);
        }
    }
}
