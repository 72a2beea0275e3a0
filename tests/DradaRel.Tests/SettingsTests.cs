/*
 * Checks how CSettings loads from and saves to an XML file with channel, localization and options
 * nodes. The load helper writes the given XML to a temporary file, loads a new instance from it
 * and deletes the file afterwards. Loading maps each attribute to a property, keeps the instance
 * defaults for missing nodes and uses attribute defaults for missing attributes. It throws on an
 * id that does not fit a byte. Saving updates an existing file in place, keeping content it does
 * not know and adding the nodes it lacks.
 */
using System;
using System.IO;
using System.Xml;
using DradaRel;
using Xunit;

namespace DradaRel.Tests
{
    public class SettingsTests
    {
        private static CSettings load(string xml)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, xml);
                CSettings settings = new CSettings();
                settings.LoadSettings(path);
                return settings;
            }
            finally
            {
                // Runs even when LoadSettings throws, as in the overflow test.
                File.Delete(path);
            }
        }

        [Fact]
        public void LoadSettings_ReadsEveryAttribute()
        {
            // ftp maps to DisableFTP and rtuip to RtuOverIP, so both are checked under those
            // names.
            CSettings s = load("<settings><channel id=\"7\" serial=\"True\" comport=\"COM4\" baud=\"19200\" timeout=\"250\" rtuip=\"True\" ftp=\"True\" ip=\"10.1.2.3\" port=\"1502\" interval=\"9\"/>"
                + "<localization language=\"ru-RU\"/>"
                + "<options namecol=\"False\" valuecol=\"False\" addresscol=\"False\" typecol=\"False\" tagcol=\"False\"/></settings>");

            Assert.Equal(7, s.ID);
            Assert.True(s.IsSerial);
            Assert.Equal("COM4", s.ComPort);
            Assert.Equal(19200, s.BaudRate);
            Assert.Equal(250, s.Timeout);
            Assert.True(s.RtuOverIP);
            Assert.True(s.DisableFTP);
            Assert.Equal("10.1.2.3", s.IP);
            Assert.Equal(1502, s.Port);
            Assert.Equal(9, s.Interval);
            Assert.Equal("ru-RU", s.Language);
            // Every column flag was False in the file, so none may be visible.
            Assert.False(s.NameColumnVisible || s.ValueColumnVisible || s.AddressColumnVisible || s.TypeColumnVisible || s.TagColumnVisible);
        }

        [Fact]
        public void LoadSettings_MissingNodesAndAttributesKeepDefaults()
        {
            // No channel node: the fresh instance's values stay, including Timeout 1000.
            CSettings s = load("<settings><options tagcol=\"False\"/></settings>");
            Assert.Equal(1000, s.Timeout);
            Assert.Equal("192.168.3.100", s.IP);
            Assert.Equal("en-US", s.Language);
            // The options node is there but has no namecol, and the flag stays visible.
            Assert.True(s.NameColumnVisible);
            Assert.False(s.TagColumnVisible);

            // A channel node without attributes takes the attribute defaults, where timeout is 100.
            s = load("<settings><channel/></settings>");
            Assert.Equal(100, s.Timeout);
            Assert.Equal(502, s.Port);
            Assert.Equal("COM1", s.ComPort);
        }

        [Fact]
        public void LoadSettings_IdOutOfByteRangeThrows()
        {
            // 300 is above 255, the largest byte, so reading id into ID overflows.
            Assert.Throws<OverflowException>(() => load("<settings><channel id=\"300\"/></settings>"));
        }

        [Fact]
        public void Save_KeepsOtherContentAndAddsMissingNodes()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The extra node, the custom attribute and channel id 5 are in the file before
                // saving.
                File.WriteAllText(path, "<settings><extra keep=\"1\"/><channel id=\"5\" custom=\"x\"/></settings>");
                CSettings s = new CSettings();
                s.ID = 12;
                s.IP = "127.0.0.1";
                s.Language = "ru-RU";
                s.TypeColumnVisible = false;
                s.Save(path);

                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                Assert.Equal("1", doc.SelectSingleNode("/settings/extra/@keep").Value);
                Assert.Equal("x", doc.SelectSingleNode("/settings/channel/@custom").Value);
                // The existing channel node is updated rather than a second one added.
                Assert.Single(doc.SelectNodes("/settings/channel"));
                Assert.NotNull(doc.SelectSingleNode("/settings/localization"));
                Assert.NotNull(doc.SelectSingleNode("/settings/options"));

                CSettings loaded = new CSettings();
                loaded.LoadSettings(path);
                // Loading the saved file back gives settings equal to those saved; language and
                // the column flag are checked on their own as well.
                Assert.True(loaded.IsSameSettings(s));
                Assert.Equal("ru-RU", loaded.Language);
                Assert.False(loaded.TypeColumnVisible);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
