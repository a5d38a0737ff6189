using StandIn;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class LoginScreenTests
    {
        [Fact]
        public void EyeButtonShowsThePasswordAndHidesItAgain()
        {
            Device phone = TestPhone.Start();
            phone.Type("password_edit", "abc");

            phone.Click("ShowPasswordBtn");
            Assert.Contains("password_edit EditText \"abc\"", phone.Screen());

            phone.Click("ShowPasswordBtn");
            Assert.Contains("password_edit EditText \"•••\" (hidden)", phone.Screen());
        }
    }
}
