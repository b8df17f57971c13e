/*
 * Test of UserError: a user-facing message carrying the LauncherHelp flag.
 */
using NUnit.Framework;
using CysaLix.Installer;

namespace CysaLix.Installer.Tests
{
    public class UserErrorTests
    {
        [Test]
        public void UserErrorCarriesMessageAndLauncherHelp()
        {
            // Message is the text exactly as passed. The two-argument constructor sets
            // LauncherHelp from its second argument, while the one-argument constructor leaves it
            // false.
            UserError e = Assert.Throws<UserError>(() => { throw new UserError("شغّل اللعبة مرة واحدة", true); });
            Assert.AreEqual("شغّل اللعبة مرة واحدة", e.Message);
            Assert.IsTrue(e.LauncherHelp);
            Assert.IsFalse(new UserError("خطأ").LauncherHelp);
        }
    }
}
