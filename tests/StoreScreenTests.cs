using Xunit;

namespace Reader.Tests
{
	// The store screen's job tests (tabs, detail popup, login popup, free book bought, downloaded and
	// opened from the library) join this file once the store screen's scripts are in Reader.csproj.
	[Collection("UnityEngine.Host")]
	public class StoreScreenTests
	{
		[Theory]
		[InlineData("Abcdefg1", true, null)]
		[InlineData("Abc1", false, "Password must be at least 8 characters long")]
		[InlineData("abcdefgh1", false, "Password must contain at least one lowercase letter, one uppercase letter, and one digit")]
		[InlineData("ABCDEFGH", false, "Password must contain at least one lowercase letter, one uppercase letter, and one digit")]
		public void Registration_form_judges_password_strength(string password, bool strong, string message)
		{
			string reason;
			Assert.Equal(strong, UserRegistrationFormLogic.CheckPasswordStrength(password, out reason));
			Assert.Equal(message, reason);
		}
	}
}
