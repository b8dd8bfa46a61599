using System;
using AcadHost;
using nsHTMLBrowserFramework;
using Xunit;

namespace Tests
{
    public class StlbBauTests : IDisposable
    {
        const string Aushub = "<Item><ShortText>Aushub</ShortText></Item>";
        const string Mauerwerk = "<Item><ShortText>Mauerwerk</ShortText></Item>";
        const string Putz = "<Item><ShortText>Putz</ShortText></Item>";
        /// <summary>
        /// StlbBau_Disconnect prints this after a blank line even when nothing is connected, and so
        /// does a switch from one product to the other.
        /// </summary>
        const string Disconnected = "\nIch beende zunächst eine bestehende Verbindung zum STLB-Bau ...\n";

        /// <summary>
        /// xUnit calls Dispose after each test and the constructor calls it before, so the static
        /// lists start empty whatever ran earlier.
        /// </summary>
        public StlbBauTests() { Dispose(); }

        public void Dispose()
        {
            TProductBrowserUI.LicensedProducts.Clear();
            THTMLBrowserUI.PositionsToPick.Clear();
        }

        static string Run(Host host, params string[] calls)
        {
            // Carriage returns are dropped so the expected text can use \n alone.
            return Session.Run(host, calls).Replace("\r", "");
        }

        // GAEB XML holding the positions, as the host prints the string.
        static string Gaeb(params string[] items)
        {
            return "\"<GAEB><GAEBInfo><Version>3.1</Version></GAEBInfo><Award><BoQ><BoQBody>" + string.Concat(items) + "</BoQBody></BoQ></Award></GAEB>\"\n";
        }

        [Fact]
        public void WithoutALicensedProductEveryFunctionGivesZeroOrEmpty()
        {
            Assert.Equal("0\n\"\"\n\"\"\n0\n\"\"\n" + Disconnected + "0\n\"\"\n\"\"\n", Run(new Host(), "(StlbBau_IsInstalled)", "(StlbBau_GetProductTE)", "(StlbBau_GetProductBT)",
                "(StlbBau_ConnectToStlbBau)", "(StlbBau_GetActiveConnection)", "(StlbBau_Disconnect)", "(StlbBau_Positions_Create)", "(StlbBau_Clear)"));
        }

        [Fact]
        public void IsInstalledTellsWhichProductTypesAreLicensed()
        {
            TProductBrowserUI.LicensedProducts.Add("{TE-1}", "TE");
            // IsInstalled gives 1 for TE alone, 3 with BT added and 2 for BT alone, so TE counts 1
            // and BT 2; GetProductBT gives an empty string while no BT product is licensed.
            Assert.Equal("1\n\"<ProductList><Product GUID=\\\"{TE-1}\\\" Type=\\\"TE\\\" /></ProductList>\"\n\"\"\n",
                Run(new Host(), "(StlbBau_IsInstalled)", "(StlbBau_GetProductTE)", "(StlbBau_GetProductBT)"));

            TProductBrowserUI.LicensedProducts.Add("{BT-1}", "BT");
            Assert.Equal("3\n", Run(new Host(), "(StlbBau_IsInstalled)"));

            TProductBrowserUI.LicensedProducts.Remove("{TE-1}");
            Assert.Equal("2\n", Run(new Host(), "(StlbBau_IsInstalled)"));
        }

        [Fact]
        public void ConnectionsSwitchBetweenTheProductsAndClose()
        {
            TProductBrowserUI.LicensedProducts.Add("{TE-1}", "TE");
            TProductBrowserUI.LicensedProducts.Add("{BT-1}", "BT");

            // Connect gives 1 with TE active; switching to the component product prints the
            // message and gives 1 with BT; Disconnect prints it again and gives 0, leaving no
            // connection.
            Assert.Equal("1\n\"TE\"\n" + Disconnected + "1\n\"BT\"\n" + Disconnected + "0\n\"\"\n", Run(new Host(), "(StlbBau_ConnectToStlbBau)", "(StlbBau_GetActiveConnection)",
                "(StlbBau_ConnectToBauTeil)", "(StlbBau_GetActiveConnection)", "(StlbBau_Disconnect)", "(StlbBau_GetActiveConnection)"));
        }

        [Fact]
        public void PositionsCreateGivesThePickedPositionsOrClearsAndTakesOne()
        {
            TProductBrowserUI.LicensedProducts.Add("{TE-1}", "TE");
            Host host = new Host();
            THTMLBrowserUI.PositionsToPick.AddRange(new[] { Aushub, Mauerwerk });
            Assert.Equal(Gaeb(Aushub, Mauerwerk), Run(host, "(StlbBau_Positions_Create)"));

            THTMLBrowserUI.PositionsToPick.AddRange(new[] { Putz, Aushub });
            // The plan held Aushub and Mauerwerk, yet only Putz comes back: the plan is emptied
            // first and only one position is taken, which leaves Aushub for the next call.
            Assert.Equal(Gaeb(Putz), Run(host, "(StlbBau_Positions_Create \"True\" \"True\")"));
            Assert.Equal(Gaeb(Aushub), Run(host, "(StlbBau_Positions_Create \"True\")"));
        }

        [Fact]
        public void PositionsEditGivesBackItsPositionsAndThePickedOnes()
        {
            TProductBrowserUI.LicensedProducts.Add("{TE-1}", "TE");
            THTMLBrowserUI.PositionsToPick.Add(Putz);

            // The given GAEB text replaces the plan, and the picked Putz is added after it; the
            // second call, with nil and nothing left to pick, gives an empty string.
            Assert.Equal(Gaeb(Aushub, Putz) + "\"\"\n", Run(new Host(),
                "(StlbBau_Positions_Edit \"<GAEB><Award><BoQ><BoQBody>" + Aushub + "</BoQBody></BoQ></Award></GAEB>\" \"False\")",
                "(StlbBau_Positions_Edit nil \"False\")"));

            THTMLBrowserUI.PositionsToPick.Add(Putz);
            // Without the second argument the edit still returns the loaded position followed by
            // the picked one.
            Assert.Equal(Gaeb(Mauerwerk, Putz), Run(new Host(), "(StlbBau_Positions_Edit \"<GAEB><Award><BoQ><BoQBody>" + Mauerwerk + "</BoQBody></BoQ></Award></GAEB>\")"));
        }

        [Fact]
        public void KostenelementeCreateConnectsToTheComponentProductAndStartsAfresh()
        {
            TProductBrowserUI.LicensedProducts.Add("{BT-1}", "BT");
            Host host = new Host();
            THTMLBrowserUI.PositionsToPick.Add(Aushub);
            // This connects to the BT product without being asked; on the same host the second
            // call returns only Mauerwerk, so Aushub from the first call is not kept.
            Assert.Equal(Gaeb(Aushub), Run(host, "(StlbBau_Kostenelemente_Create)"));

            THTMLBrowserUI.PositionsToPick.Add(Mauerwerk);
            Assert.Equal(Gaeb(Mauerwerk) + "\"BT\"\n", Run(host, "(StlbBau_Kostenelemente_Create)", "(StlbBau_GetActiveConnection)"));
        }

        [Fact]
        public void ClearEmptiesThePlanDocument()
        {
            TProductBrowserUI.LicensedProducts.Add("{TE-1}", "TE");
            Host host = new Host();
            THTMLBrowserUI.PositionsToPick.Add(Aushub);
            Run(host, "(StlbBau_Positions_Create)");

            THTMLBrowserUI.PositionsToPick.Add(Putz);
            // Clear prints an empty string, and the next Create gives Putz alone, not the earlier
            // Aushub.
            Assert.Equal("\"\"\n" + Gaeb(Putz), Run(host, "(StlbBau_Clear)", "(StlbBau_Positions_Create)"));
        }

        [Fact]
        public void AnEditWithNothingToPickGivesEmpty()
        {
            TProductBrowserUI.LicensedProducts.Add("{TE-1}", "TE");
            Assert.Equal("\"\"\n", Run(new Host(), "(StlbBau_Positions_Create)"));
        }
    }
}
