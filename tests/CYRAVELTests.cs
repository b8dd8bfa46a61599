/*
 * Drives the SC_SHP Lisp functions through a host session and checks the bytes of the shapefile
 * set they write: the .shp geometry, the .shx index and the .dbf attribute table. A file is made
 * with SC_SHPCreate, then fields are defined, and then objects get vertices and data and are
 * finished with SC_SHPCloseObject. Each test works in its own fresh temporary folder and reads one
 * result line per call. The helpers read header integers in big-endian order and the other fields
 * in BitConverter's machine order, because the format mixes both.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace Tests
{
    public class CYRAVELTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder; the
        /// folder is not removed afterwards.
        /// </summary>
        readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// Blank lines are dropped, so result i matches call i only while each call prints exactly
        /// one non-empty line.
        /// </summary>
        static string[] Lisp(params string[] calls)
        {
            return Session.Run(calls).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The file code, the file length, and each record's number and content length are
        /// big-endian, so NetworkToHostOrder swaps them; the remaining integers and doubles are
        /// little-endian, which BitConverter reads directly on a little-endian machine.
        /// </summary>
        static int Big(byte[] bytes, int at) { return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes, at)); }
        static int Int(byte[] bytes, int at) { return BitConverter.ToInt32(bytes, at); }
        static double Real(byte[] bytes, int at) { return BitConverter.ToDouble(bytes, at); }

        [Fact]
        public void SHPCreateMakesEmptyFilesOfTheNamedTypeAndANullShapeFileForAnUnknownName()
        {
            // The first name is lower case to show that type names match regardless of case;
            // SHPCIRCLE is no shape type, yet the call still gives 1 and writes type 0, the null
            // shape.
            string[] names = { "shppoint", "SHPPOLYLINE", "SHPPOLYGON", "SHPMULTIPOINT", "SHPPOINTZ", "SHPPOLYLINEZ", "SHPPOLYGONZ",
                "SHPMULTIPOINTZ", "SHPPOINTM", "SHPPOLYLINEM", "SHPPOLYGONM", "SHPMULTIPOINTM", "SHPMULTIPATCH", "SHPCIRCLE" };
            int[] codes = { 1, 3, 5, 8, 11, 13, 15, 18, 21, 23, 25, 28, 31, 0 };

            string[] results = Lisp(names.Select((name, i) => "(SC_SHPCreate \"" + _dir + "/t" + i + "\" \"" + name + "\")").ToArray());

            Assert.All(results, result => Assert.Equal("1", result));
            for (int i = 0; i < names.Length; i++)
            {
                byte[] shp = File.ReadAllBytes(_dir + "/t" + i + ".shp");
                // The header holds the file code 9994 at byte 0, the length in 16-bit words at 24
                // (50 means the 100-byte header alone), version 1000 at 28 and the shape type at
                // 32. With no records the index is the same header byte for byte, and the 33-byte
                // table is a 32-byte header plus the 0x0D terminator.
                Assert.Equal(new[] { 9994, 50, 1000, codes[i] }, new[] { Big(shp, 0), Big(shp, 24), Int(shp, 28), Int(shp, 32) });
                Assert.Equal(shp, File.ReadAllBytes(_dir + "/t" + i + ".shx"));
                Assert.Equal(33, File.ReadAllBytes(_dir + "/t" + i + ".dbf").Length);
            }
        }

        [Fact]
        public void AddVertexAndCloseObjectWriteShapesWithTheirParts()
        {
            // The arguments are x, y, then optional z and part number; the first vertex gives no
            // part and the next two give 2, so the first object gets two parts, while the second
            // object's vertices form one.
            string[] results = Lisp("(SC_SHPCreate \"" + _dir + "/roads\" \"SHPPOLYLINE\")",
                "(SC_SHPCreateNewObject)", "(SC_SHPAddVertex 0 0)", "(SC_SHPAddVertex 10 5 0 2)", "(SC_SHPAddVertex 12.5 -3 0 2)", "(SC_SHPCloseObject)",
                "(SC_SHPCreateNewObject)", "(SC_SHPAddVertex 1 1)", "(SC_SHPAddVertex 2 2)", "(SC_SHPCloseObject)");

            Assert.All(results, result => Assert.Equal("1", result));
            byte[] shp = File.ReadAllBytes(_dir + "/roads.shp");
            byte[] shx = File.ReadAllBytes(_dir + "/roads.shx");
            // Record 1 starts at byte 100 with content length 50 words: 4 type + 32 box + 4 part
            // count + 4 point count + 2×4 part starts + 3×16 points = 100 bytes; the counts sit at
            // 144 and 148, the part starts 0 and 1 at 152 and 156.
            Assert.Equal(new[] { shp.Length / 2, 1, 50, 3, 2, 3, 0, 1 },
                new[] { Big(shp, 24), Big(shp, 100), Big(shp, 104), Int(shp, 108), Int(shp, 144), Int(shp, 148), Int(shp, 152), Int(shp, 156) });
            // The header's bounding box at byte 36 spans every point written: Xmin 0, Ymin -3,
            // Xmax 12.5, Ymax 5.
            Assert.Equal(new[] { 0, -3, 12.5, 5 }, Enumerable.Range(0, 4).Select(i => Real(shp, 36 + 8 * i)));
            Assert.Equal(new[] { 0, 0, 10, 5, 12.5, -3 }, Enumerable.Range(0, 6).Select(i => Real(shp, 160 + 8 * i)));
            Assert.Equal(2, Big(shp, 208));
            // The index is the 100-byte header plus two 8-byte entries, 116 bytes or 58 words;
            // entry 2 points to word 104 (byte 208) with length 40 words, the 80 bytes of a
            // one-part, two-point polyline.
            Assert.Equal(new[] { 116 / 2, 50, 50, 104, 40 }, new[] { Big(shx, 24), Big(shx, 100), Big(shx, 104), Big(shx, 108), Big(shx, 112) });
        }

        [Fact]
        public void MultiPatchWritesRingTypesAndZ()
        {
            // SC_SHPCreateNewObject is not called, yet the vertices still form one object; the
            // fifth argument is the ring type, matched regardless of case, and the last vertex
            // gives none.
            Lisp("(SC_SHPCreate \"" + _dir + "/patch\" \"SHPMULTIPATCH\")",
                "(SC_SHPAddVertex 0 0 1 1 \"OUTERRING\")", "(SC_SHPAddVertex 10 0 2 1 \"OuterRing\")", "(SC_SHPAddVertex 0 0 1 1 \"OUTERRING\")",
                "(SC_SHPAddVertex 2 2 4 2 \"INNERRING\")", "(SC_SHPAddVertex 3 3 4 2 \"INNERRING\")",
                "(SC_SHPAddVertex 5 5 7 3)", "(SC_SHPCloseObject)");

            byte[] shp = File.ReadAllBytes(_dir + "/patch.shp");
            // After type 31 at 108 come, from 144, part count 3, point count 6, part starts 0, 3,
            // 5 and part types 2, 3, 5, the multipatch codes for outer ring, inner ring and ring,
            // so a vertex with no ring type gets 5.
            Assert.Equal(new[] { 31, 3, 6, 0, 3, 5, 2, 3, 5 }, Enumerable.Range(0, 9).Select(i => Int(shp, 108 + (i == 0 ? 0 : 32 + 4 * i))));
            // The Z block follows the part starts and types (24 bytes from 152) and the six
            // 16-byte XY points; it starts with Zmin 1 and Zmax 7, then the six Z values.
            int z = 152 + 24 + 6 * 16;
            Assert.Equal(new double[] { 1, 7, 1, 2, 1, 4, 4, 7 }, Enumerable.Range(0, 8).Select(i => Real(shp, z + 8 * i)));
            // The file header's Z range at bytes 68 and 76 holds the same minimum and maximum.
            Assert.Equal(new double[] { 1, 7 }, new[] { Real(shp, 68), Real(shp, 76) });
        }

        [Fact]
        public void CreateFieldWritesTheFieldDefinitions()
        {
            // The type letter is given as lower-case n and stored as N.
            string[] results = Lisp("(SC_SHPCreate \"" + _dir + "/roads\" \"SHPPOINT\")", "(SC_SHPCreateField \"NAME\" \"C\" 20 0)", "(SC_SHPCreateField \"LEN\" \"n\" 10 2)");

            Assert.Equal(new[] { "1", "1", "1" }, results);
            byte[] dbf = File.ReadAllBytes(_dir + "/roads.dbf");
            // These are version byte 3, record count 0, header length 97 = 32 + 2×32 descriptors +
            // 1 terminator, and record length 31 = 1 deletion flag + 20 + 10.
            Assert.Equal(new[] { 3, 0, 97, 31 }, new[] { dbf[0], Int(dbf, 4), BitConverter.ToInt16(dbf, 8), BitConverter.ToInt16(dbf, 10) });
            // Each 32-byte descriptor holds the name padded with zero bytes to 11, the type
            // letter, and then the length and decimal count at offsets 16 and 17.
            Assert.Equal("NAME\0\0\0\0\0\0\0C", Encoding.ASCII.GetString(dbf, 32, 12));
            Assert.Equal(new byte[] { 20, 0 }, new[] { dbf[48], dbf[49] });
            Assert.Equal("LEN\0\0\0\0\0\0\0\0N", Encoding.ASCII.GetString(dbf, 64, 12));
            Assert.Equal(new byte[] { 10, 2, 0x0D }, new[] { dbf[80], dbf[81], dbf[96] });
        }

        [Fact]
        public void AddDataPutsTheValueIntoTheObjectsRecordAndRefusesAnUnknownField()
        {
            // An unknown field name makes SC_SHPAddData give 0 without ending the object.
            string[] results = Lisp("(SC_SHPCreate \"" + _dir + "/trees\" \"SHPPOINT\")", "(SC_SHPCreateField \"NAME\" \"C\" 20 0)", "(SC_SHPCreateField \"LEN\" \"N\" 10 2)",
                "(SC_SHPAddVertex 3 4)", "(SC_SHPAddData \"NAME\" \"Hauptstr\")", "(SC_SHPAddData \"LEN\" 12.5)", "(SC_SHPAddData \"TYP\" \"Linde\")", "(SC_SHPCloseObject)");

            Assert.Equal(new[] { "1", "1", "1", "1", "1", "1", "0", "1" }, results);
            byte[] dbf = File.ReadAllBytes(_dir + "/trees.dbf");
            Assert.Equal(1, Int(dbf, 4));
            // The record starts at header length 97 with a blank deletion flag; the text is
            // left-aligned in 20 characters and the number right-aligned in 10 with 2 decimals,
            // and nothing follows the 31 bytes.
            Assert.Equal(" Hauptstr                 12.50", Encoding.ASCII.GetString(dbf, 97, dbf.Length - 97));
            byte[] shp = File.ReadAllBytes(_dir + "/trees.shp");
            // A point record holds shape type 1, then X and Y.
            Assert.Equal(new[] { 1, 3.0, 4.0 }, new[] { Int(shp, 108), Real(shp, 112), Real(shp, 120) });
        }

        [Fact]
        public void AddVertexBeforeAnyFileGivesZero()
        {
            Assert.Equal(new[] { "0" }, Lisp("(SC_SHPAddVertex 1 2)"));
        }
    }
}
