/*
 * Tests localization, logging, general strings and global property updates. The first test builds
 * a preset request list through a Broker whose user substitutes "!(loc.X)" placeholders. It checks
 * that a brand table's override beats the default table and that unknown keys pass through, then
 * localizes text nodes separately. The logging test points GlobalLog at a temp file at Warning
 * level, then switches it off with null. Only the two Error entries should reach the file.
 */
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using Installer.InstallerUtil;
using InstallTools.Utility;
using Xunit;

namespace Installer.Core.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// A brand's string table that overrides UninstallProduct.
        /// </summary>
        private class BrandStrings : ResourceManager
        {
            /// <summary>
            /// Every other key returns null; the second expected name below shows the default table
            /// still supplies them.
            /// </summary>
            public override string GetString(string name)
            {
                return name == "UninstallProduct" ? "Remove Brand" : null;
            }
        }

        /// <summary>
        /// Localizes as BrokerUser.LocalizeXml does.
        /// </summary>
        private class LocalizingBrokerUser : RecordingBrokerUser
        {
            public override void LocalizeXml(XContainer container)
            {
                // The default table comes first and the brand table second, yet the brand's
                // "Remove Brand" is what the test expects for UninstallProduct.
                new XmlAttributeLocalizer(UninstResources.ResourceUninst.ResourceManager, new BrandStrings())
                    .SubstituteResourceStrings(container);
            }
        }

        [Fact]
        public void RequestListUINamesComeOutLocalizedCustomFirst()
        {
            XElement page = new XElement("Page", new XAttribute("Name", "UninstallPage"),
                new XElement("PresetRequestList",
                    new XElement("RunProgram", new XAttribute("UIName", "!(loc.UninstallProduct)")),
                    new XElement("RunProgram", new XAttribute("UIName", "!(loc.RemoveProductData)")),
                    new XElement("RunProgram", new XAttribute("UIName", "!(loc.NoSuchString)"))));
            object reqList;

            // The request list passes through the localizing user, so UIName values come back
            // already substituted.
            XElement requestList = new LocalizingBrokerUser().Broker.SetReadyExecuteRequest(
                BrokerRequestFactory.ReadPresetRequestList(new XElement("InstallGlobal"), page), out reqList);

            // Brand override, default-table string, then the unknown key left as its raw
            // placeholder.
            Assert.Equal(new[] { "Remove Brand", UninstResources.ResourceUninst.RemoveProductData, "!(loc.NoSuchString)" },
                requestList.Elements().Select(r => (string)r.Attribute("UIName")));

            XElement text = new XElement("Info", new XElement("Text", "!(loc.Pleasewait)"));
            // The expected result is the default table's Pleasewait, so the custom table must not
            // replace it.
            new XmlTextLocalizer(InstResources.ResourceStrings.ResourceManager,
                new ResourceManager[] { InstResourcesCustom.ResourceStrings.ResourceManager }).SubstituteResourceStrings(text);
            Assert.Equal(InstResources.ResourceStrings.Pleasewait, text.Value);
        }

        [Fact]
        public void LogWritesFromItsLevelUpToItsFile()
        {
            string logFile = Path.GetTempFileName();
            GlobalLog.SetLogOptionBySetupXml(new XElement("LogOption",
                new XAttribute("LogFile", logFile), new XAttribute("LogLevel", "Warning")));

            // Debug is below Warning and is not written; with the later Emergency entry dropped,
            // the file holds exactly two lines.
            GlobalLog.Log(GlobalLog.LogLevel.Debug, "below the level");
            GlobalLog.Log(this, GlobalLog.LogLevel.Error, "with attachment", new XElement("Attached"));
            GlobalLog.LogError("formatted {0}", 7);
            // Passing null switches logging off, so the Emergency entry that follows is not
            // written.
            GlobalLog.SetLogOptionBySetupXml(null);
            GlobalLog.Log(GlobalLog.LogLevel.Emergency, "after the log is off");

            string[] lines = File.ReadAllLines(logFile);
            Assert.Equal(2, lines.Length);
            // Each line holds the level, the source object's class name, the message and the
            // attached element as XML.
            Assert.Contains("Error UtilityTests: with attachment <Attached />", lines[0]);
            // With no source object the name part is empty, which leaves "Error : ".
            Assert.Contains("Error : formatted 7", lines[1]);
        }

        [Fact]
        public void GeneralStringIsFormattedWithItsArguments()
        {
            // The argument is formatted into the named message.
            Assert.Contains("setup.xml", LocalizationString.GetGeneralString("CannotFindConfigXml", "setup.xml"));
        }

        [Fact]
        public void SetGlobalPropQueryChangesTheGlobalElement()
        {
            GlobalPropertyStore global = new GlobalPropertyStore(
                new XElement("InstallGlobal", new XAttribute("GlobalBrandProductTitle", "Old")), true);

            // One SetGlobalProp element replaces an existing value and adds an attribute that was
            // absent; both end up in GlobalElement.
            global.SetValueByXml(new XElement("SetGlobalProp",
                new XAttribute("GlobalBrandProductTitle", "New"), new XAttribute("globalSqlServer", "db1")));

            Assert.Equal("New", global.GlobalBrandProductTitle);
            Assert.Equal("db1", (string)global.GlobalElement.Attribute("globalSqlServer"));
        }
    }
}
