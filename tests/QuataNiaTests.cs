/*
 * Runs the QuataNia, SC1, listblocks and EditOD commands on the host's sample drawing and checks
 * the console output and the tblog.log file that SC1 writes; HP_Crypt is checked by an encrypt and
 * decrypt round trip. For SC1 and EditOD, the next input line answers the object selection with
 * handles, and an empty line cancels it. The log is deleted before each test, so every test reads
 * only its own run.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using AcadHost;
using Autodesk.Gis.Map;
using HPCrypt;
using Xunit;

namespace Tests
{
    public class QuataNiaTests
    {
        /// <summary>
        /// File.Delete does nothing when the file is missing.
        /// </summary>
        public QuataNiaTests() { File.Delete("tblog.log"); }

        [Fact]
        public void QuataNiaShowsTheDialogCentredAndModalUntilOk()
        {
            Form shown = null;
            // ShowDialog blocks the command, but Application.Idle still fires inside its modal
            // loop, so the handler clicks the accept button of each modal form; the list is copied
            // first because closing a form changes OpenForms. If no modal dialog appears, shown
            // stays null and the asserts fail.
            EventHandler pressOk = (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    shown = form;
                    ((Button)form.AcceptButton).PerformClick();
                }
            };
            Application.Idle += pressOk;
            // Idle is a static event, so the handler is removed even when the command throws, and
            // later tests are not affected.
            try { Session.Run("QuataNia"); }
            finally { Application.Idle -= pressOk; }

            Assert.Equal("QuataNia", shown.Text);
            Assert.Equal(FormStartPosition.CenterScreen, shown.StartPosition);
            Assert.Equal(DialogResult.OK, shown.DialogResult);
        }

        [Fact]
        public void SC1LogsGeometryXDataAndObjectData()
        {
            Session.Run("SC1", "4 6 8 9");

            string[] log = File.ReadAllLines("tblog.log");
            Assert.Equal("4 Elemente im Auswahlsatz oSelSet", log[0]);
            Assert.Equal("Handle: 4 Typ: Polyline (AcDbPolyline)  geschlossen 3 Stützpunkte: 0,0-20,0-20,12.5- XData: StadTCAD_NT Parkplatz 3  XData: StadTCAD_TB TB-4711  XData: StadTCAD_LEG 2.5 ", log[1]);
            // Each object data value follows a fixed run of dashes for its type (8 before
            // integers, 6 before reals, 13 before strings, 14 before points), and the next
            // object's header continues on the same line; log[2] and log[4] are not checked.
            Assert.Equal("Record 0 : --------7; ------250.5; -------------Parkplatz; --------------Point(10,6,0); Handle: 6 Typ: BlockReference (AcDbBlockReference) Block Name: Baum Einfügepunkt: 25,5 Skalierung: (X,Y,Z)1,1,1 Drehung: 0.5", log[3]);
            Assert.Equal("Record 0 : --------12; ------0.8; -------------Linde; --------------Point(25,5,0); Handle: 8 Typ: MText (AcDbMText) Text: Stadtpark Einfügepunkt: 2,3", log[5]);
            Assert.StartsWith("Handle: 9 Typ: Hatch (AcDbHatch) Schraffur Name: ANSI31 Skalierung:1 Winkel: 0.785", log[6]);
        }

        [Fact]
        public void SC1LogsOnlyTheHeaderOfAnObjectWithoutObjectDataOrXData()
        {
            Session.Run("SC1", "5");

            Assert.Equal("1 Elemente im Auswahlsatz oSelSet\nHandle: 5 Typ: Polyline (AcDbPolyline)  offen 2 Stützpunkte: 0,20-30,20-\n",
                File.ReadAllText("tblog.log").Replace("\r\n", "\n"));
        }

        [Fact]
        public void SC1EndsQuietlyOnACancelledSelectionAndKeepsTheLogWrittenBeforeAnError()
        {
            Assert.DoesNotContain("; error", Session.Run("SC1", ""));
            Assert.Equal("", File.ReadAllText("tblog.log"));

            Host host = new Host();
            HostMapApplicationServices.Application.ActiveProject = null;
            // ActiveProject belongs to the static Map application that every host shares; without
            // it SC1 ends in an error after logging the count and the first header, and the log
            // keeps both lines.
            Assert.Contains("; error", Session.Run(host, "SC1", "5"));
            Assert.Equal(new[] { "1 Elemente im Auswahlsatz oSelSet", "Handle: 5 Typ: Polyline (AcDbPolyline)  offen 2 Stützpunkte: 0,20-30,20-" }, File.ReadAllLines("tblog.log"));
        }

        [Fact]
        public void ListBlocksCountsTheBlockReferencesInModelSpace()
        {
            string output = Session.Run("listblocks");

            Assert.Equal(2, output.Split('\n').Count(line => line == "Name of BlockReference = Baum"));
            Assert.Contains("Total number of Block(s) Count: 2", output);
        }

        [Fact]
        public void EditODOverwritesTheObjectDataThatALaterSC1Shows()
        {
            // EditOD and SC1 run in one session on one host, so SC1 reads the records that EditOD
            // changed; the point value stays as before.
            string output = Session.Run("EditOD", "4", "SC1", "4");

            const string edited = "Record 0 : --------1111; ------1.2; -------------asdk_demo_string; --------------Point(10,6,0); ";
            Assert.Contains(edited, output);
            Assert.Equal(edited, File.ReadAllLines("tblog.log")[3]);
            // An empty line cancels EditOD's selection without an error.
            Assert.DoesNotContain("; error", Session.Run("EditOD", ""));
        }

        [Fact]
        public void HPCryptDecryptsWhatItEncryptedOnlyWithTheSamePassphrase()
        {
            string cipher = HP_Crypt.Encrypt("Grundstück 4711", "Pas5pr@se", "s@1tValue", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256);
            Assert.NotEqual("Grundstück 4711", cipher);
            Assert.Equal("Grundstück 4711", HP_Crypt.Decrypt(cipher, "Pas5pr@se", "s@1tValue", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256));

            string other;
            // Another second argument may throw on the padding check or produce other text; either
            // way the plain text must not come back.
            try { other = HP_Crypt.Decrypt(cipher, "other", "s@1tValue", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256); }
            catch (CryptographicException) { other = null; }
            Assert.NotEqual("Grundstück 4711", other);
        }
    }
}
