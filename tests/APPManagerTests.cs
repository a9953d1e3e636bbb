/*
 * Tests the launcher's helpers against a fresh temporary folder. Each test instance creates a
 * uniquely named directory and points Prop's root at it; Dispose puts back the previous root and
 * deletes the folder with all it holds. The update.xml tests check two cases: a plain file
 * survives a read, change and write round trip with <root> still on its first line, and an
 * encrypted file reads as empty and is left as it was. The other tests cover investment groups
 * kept as INI sections, how checks spread between a Treenotes product and its months, and how a
 * spread symbol splits into its legs.
 */
using System;
using System.IO;
using System.Linq;
using APPManager;
using I4Framework;
using Xunit;

namespace Tests
{
    /// <summary>The launcher's logic that runs without WPF: update.xml (system update) and the alert's spread legs.</summary>
    [Collection("Prop")]
    public class APPManagerTests : IDisposable
    {
        /// <summary>
        /// A GUID in N form (32 hex digits, no hyphens) gives each test instance a folder of its
        /// own; xUnit makes a new instance per test.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "APPManagerTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor's SetRoot, so this captures the root in
        /// force before the test, ready for Dispose to restore.
        /// </summary>
        private readonly string oldRoot = Prop.AppRootPath;

        public APPManagerTests()
        {
            Directory.CreateDirectory(root);
            Prop.SetRoot(root, "");
        }

        public void Dispose()
        {
            // The root is restored before the folder goes. The recursive delete also removes
            // update.xml, plain.xml and the INI file the tests wrote inside it.
            Prop.SetRoot(oldRoot, "");
            Directory.Delete(root, true);
        }

        private string UpdateXml { get { return Path.Combine(root, "update.xml"); } }

        [Fact]
        public void PlainUpdateXmlIsReadAndWrittenBackPlainWithRootOnTheFirstLine()
        {
            File.WriteAllText(UpdateXml, "<root>\n  <property key=\"AppManagerKey\" value=\"TradingSuite\" />\n  <property key=\"AppManagerCurrVer\" value=\"1.0.0.0\" />\n</root>");

            Serializable.Property<string, string> data = Common.ReadUpdateXml();
            data["AppManagerNewVer"] = "1.2.0.0";
            Common.WriteUpdateXml(data);

            // The rewritten file must have <root> on its first line, so nothing such as an XML
            // declaration may come ahead of it.
            Assert.Contains("<root>", File.ReadLines(UpdateXml).First());
            Serializable.Property<string, string> again = Common.ReadUpdateXml();
            Assert.Equal("TradingSuite", again["AppManagerKey"]);
            Assert.Equal("1.2.0.0", again["AppManagerNewVer"]);
        }

        [Fact]
        public void WithoutTheHiddenKeyAnEncryptedUpdateXmlReadsEmptyAndIsLeftAsItWas()
        {
            string plain = Path.Combine(root, "plain.xml");
            File.WriteAllText(plain, "<root><property key=\"TCoreCurrVer\" value=\"3.1\" /></root>");
            // update.xml now holds only the encrypted bytes of plain.xml. The asserts below expect
            // a read to give an empty set and a write to leave those bytes untouched, so a read
            // that finds nothing does not lead to the file being overwritten.
            Common.AesEncryptFile(plain, UpdateXml, "0123456789abcdef");
            byte[] before = File.ReadAllBytes(UpdateXml);

            Serializable.Property<string, string> data = Common.ReadUpdateXml();
            Assert.Empty(data);
            data["TCoreNewVer"] = "9";
            Common.WriteUpdateXml(data);

            Assert.Equal(before, File.ReadAllBytes(UpdateXml));
        }

        [Fact]
        public void InvestmentGroupsAreKeptAsIniSectionsThatAGroupRenameRemoves()
        {
            string ini = Path.Combine(root, "InvestGroupSetting.ini");
            Common.WriteString("Growth", "Description", "tech", ini);
            Common.WriteString("Growth", "Account", "SIM-F000001;", ini);
            Common.WriteString("Hedge", "Product", "F,TWF,FITX;", ini);
            // Lower-case growth is expected to land in the existing Growth section and replace its
            // Account rather than add a third section; the GROWTH lookup below shows that reads
            // ignore case too.
            Common.WriteString("growth", "Account", "SIM-F000001;SIM-O000001;", ini);

            Assert.Equal(new[] { "Growth", "Hedge" }, Common.ReadSections(ini));
            Assert.Equal("SIM-F000001;SIM-O000001;", Common.ReadValue("Growth", "Account", ini));
            Assert.Equal("tech", Common.ReadValue("GROWTH", "Description", ini));

            // A null key and value remove the whole section; after that, reading any key of it
            // gives an empty string.
            Common.WriteString("Growth", null, null, ini);

            Assert.Equal(new[] { "Hedge" }, Common.ReadSections(ini));
            Assert.Equal("", Common.ReadValue("Growth", "Description", ini));
        }

        [Fact]
        public void CheckingAProductChecksItsMonthsAndTheGroupFollowsTheLastMonth()
        {
            Treenotes product = new Treenotes { Id = "FITX" };
            Treenotes near = new Treenotes { Id = "202612", Parent = product };
            Treenotes far = new Treenotes { Id = "202701", Parent = product };
            product.Children.Add(near);
            product.Children.Add(far);

            // Checking the product spreads down to both months.
            product.IsChecked = true;
            Assert.True(near.IsChecked && far.IsChecked);

            // Unchecking one month clears the product's check but leaves its sibling checked, and
            // GetCheckedNote then returns only that sibling; checking the month again restores the
            // product.
            near.IsChecked = false;
            Assert.False(product.IsChecked);
            Assert.True(far.IsChecked);
            Assert.Equal(new[] { far }, product.GetCheckedNote());

            near.IsChecked = true;
            Assert.True(product.IsChecked);
        }

        /// <summary>
        /// A spread symbol joins two contract months with ^ after a shared prefix, and each leg is
        /// that prefix plus one month: TC.F.TWF.FITX. with 202612, and with 202701. A symbol
        /// without ^ comes back whole as leg A, with an empty leg B.
        /// </summary>
        [Theory]
        [InlineData("TC.F.TWF.FITX.202612^202701", "TC.F.TWF.FITX.202612", "TC.F.TWF.FITX.202701")]
        [InlineData("TC.S.TWSE.2330", "TC.S.TWSE.2330", "")]
        public void SpreadSymbolGivesItsTwoLegs(string symbol, string legA, string legB)
        {
            // Both legs start as null, so the empty leg B in the second case must be set by
            // GetSymbolAB and is not a leftover.
            string a = null, b = null;

            Common.GetSymbolAB(symbol, ref a, ref b);

            Assert.Equal(legA, a);
            Assert.Equal(legB, b);
        }
    }
}
