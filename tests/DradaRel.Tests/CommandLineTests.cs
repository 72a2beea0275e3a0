/*
 * Checks CommandLineClass.Parse, which fills static properties from /name:value switches and bare
 * /flags. Switch names match in any case. Type and user names come back lower-cased, while the
 * configuration path and passwords keep their case, and an unknown switch is skipped. Because the
 * properties are static and shared, the second test shows that each Parse call first resets every
 * value.
 */
using DradaRel;
using Xunit;

namespace DradaRel.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void ParseReadsEveryArgumentInAnyCase()
        {
            CommandLineClass.Parse(new string[] { "/TYPE:Plc", @"/config:C:\cfg\a.xml", "/Write", "/run", "/top",
                "/user1:oper", "/password1:1234", "/USER2:Nal", "/password2:55", "/user3:pov", "/Password3:7",
                "/broadcast:127.0.0.1", "/other:1" });

            // Plc is lowered to plc, while the configuration path below keeps its capitals.
            Assert.Equal("plc", CommandLineClass.Type);
            Assert.Equal(@"C:\cfg\a.xml", CommandLineClass.Configuration);
            Assert.True(CommandLineClass.WriteConfig);
            Assert.True(CommandLineClass.Run);
            Assert.True(CommandLineClass.Top);
            Assert.Equal("127.0.0.1", CommandLineClass.Broadcast);
            // User names are lowered (Nal becomes nal), but the passwords on the next line are
            // compared exactly as given.
            Assert.Equal(new[] { "oper", "nal", "pov" }, new[] { CommandLineClass.User1, CommandLineClass.User2, CommandLineClass.User3 });
            Assert.Equal(new[] { "1234", "55", "7" }, new[] { CommandLineClass.Password1, CommandLineClass.Password2, CommandLineClass.Password3 });
        }

        [Fact]
        public void ParseWithoutArgumentsLeavesEveryValueEmpty()
        {
            // Sets values first so the empty Parse that follows has something to clear.
            CommandLineClass.Parse(new string[] { "/type:ivk", "/write", "/broadcast:127.0.0.1", "/user1:oper", "/password1:1" });
            CommandLineClass.Parse(new string[0]);

            Assert.Equal("", CommandLineClass.Type);
            Assert.Equal("", CommandLineClass.Configuration);
            Assert.False(CommandLineClass.WriteConfig);
            Assert.False(CommandLineClass.Run);
            Assert.False(CommandLineClass.Top);
            Assert.Equal("", CommandLineClass.Broadcast);
            Assert.Equal(new[] { "", "", "" }, new[] { CommandLineClass.User1, CommandLineClass.User2, CommandLineClass.User3 });
            Assert.Equal(new[] { "", "", "" }, new[] { CommandLineClass.Password1, CommandLineClass.Password2, CommandLineClass.Password3 });
        }
    }
}
