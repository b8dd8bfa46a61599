/*
 * Lets AutoLISP write an ArcView shapefile through a set of LISP-callable functions that share one
 * ShapeFiles object. SC_SHPCreate must run first: it opens a new .shp file and stores it in
 * _oSHPFiles. Every later function checks that field for null and skips its library call when it
 * is null. SC_SHPAddVertex adds points, SC_SHPCloseObject calls CreateShape on the open file,
 * SC_SHPCreateField defines attribute columns and SC_SHPAddData sets a column's value. Each
 * function returns a short integer, 1 for success and 0 otherwise, except that
 * SC_SHPCreateNewObject and SC_SHPCreateField always return 1.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using ArcViewShapeFileDLL;

namespace CYRAVEL
{
	public class CYRAVEL
	{
		/// <summary>
		/// Result-buffer type codes taken from LispDataType; every result here is built with rbINT,
		/// so LISP receives a short integer.
		/// </summary>
		const int rbDOUBLE = (int)LispDataType.Double;
		const int rbINT = (int)LispDataType.Int16;
		const int rbSTRING = (int)LispDataType.Text;

		/// <summary>
		/// Set by SC_SHPCreate and read by all later calls; it is null before the first create and
		/// after a create whose open threw IOException.
		/// </summary>
		ShapeFiles _oSHPFiles;
		/// <summary>
		/// Set to 1 by a successful SC_SHPCreate and raised by one on each SC_SHPCreateNewObject
		/// call.
		/// </summary>
		short _nObjectCount;

		public CYRAVEL()
		{
		}

		/// <summary>
		/// Needs at least two arguments, a file name and a shape type name such as "SHPPOLYLINEZ";
		/// with fewer, GetValue throws.
		/// </summary>
		[LispFunction("SC_SHPCreate")]
		public ResultBuffer SC_SHPCreate(ResultBuffer theArgs)
		{
			TypedValue tv1 = (TypedValue)theArgs.AsArray().GetValue(0);
			TypedValue tv2 = (TypedValue)theArgs.AsArray().GetValue(1);
			ShapeFiles.eShapeType eShapeType;

			int nRetVal = 0;
			string sFileName = tv1.Value.ToString();
			string strShapeType = tv2.Value.ToString().ToUpper();

			// The extension test ignores case, so "a.SHP" is kept as is, while "roads" becomes
			// "roads.shp".
			if (!sFileName.ToUpper().EndsWith(".SHP")) sFileName += ".shp";

			// The type name was upper-cased first, so "shpPoint" also matches; an unknown name
			// becomes shpNull instead of failing.
			switch (strShapeType)
			{
				case "SHPPOINT":
					eShapeType = ShapeFiles.eShapeType.shpPoint;
					break;
				case "SHPPOLYLINE":
					eShapeType = ShapeFiles.eShapeType.shpPolyLine;
					break;
				case "SHPPOLYGON":
					eShapeType = ShapeFiles.eShapeType.shpPolygon;
					break;
				case "SHPMULTIPOINT":
					eShapeType = ShapeFiles.eShapeType.shpMultiPoint;
					break;
				case "SHPPOINTZ":
					eShapeType = ShapeFiles.eShapeType.shpPointZ;
					break;
				case "SHPPOLYLINEZ":
					eShapeType = ShapeFiles.eShapeType.shpPolyLineZ;
					break;
				case "SHPPOLYGONZ":
					eShapeType = ShapeFiles.eShapeType.shpPolygonZ;
					break;
				case "SHPMULTIPOINTZ":
					eShapeType = ShapeFiles.eShapeType.shpMultiPointZ;
					break;
				case "SHPPOINTM":
					eShapeType = ShapeFiles.eShapeType.shpPointM;
					break;
				case "SHPPOLYLINEM":
					eShapeType = ShapeFiles.eShapeType.shpPolyLineM;
					break;
				case "SHPPOLYGONM":
					eShapeType = ShapeFiles.eShapeType.shpPolygonM;
					break;
				case "SHPMULTIPOINTM":
					eShapeType = ShapeFiles.eShapeType.shpMultiPointM;
					break;
				case "SHPMULTIPATCH":
					eShapeType = ShapeFiles.eShapeType.shpMultiPatch;
					break;

				default:
					eShapeType = ShapeFiles.eShapeType.shpNull;
					break;
			}

			// Each call replaces the previous ShapeFiles object, so later functions work on the
			// newest file.
			_oSHPFiles = new ShapeFiles();

			try
			{
				// Only IOException is caught; any other exception from OpenShape reaches the LISP
				// caller.
				_oSHPFiles.OpenShape(sFileName, ShapeFiles.eNew.eNew, eShapeType);
			}
			catch(IOException e)
			{
				MessageBox.Show("Ich konnte die Datei "+sFileName+" nicht anlegen!\n("+e.Message+")", "Fehler beim Erzeugen der SHP-Datei");
				_oSHPFiles = null;
			}

			// Success needs OpenShape to return and the file to exist on disk; a file left from
			// an earlier run does not count when the open failed.
			if (_oSHPFiles != null && File.Exists(sFileName))
			{
				_nObjectCount = 1;
				nRetVal = 1;
			}

			ResultBuffer ans = new ResultBuffer(new TypedValue(rbINT, nRetVal));
			return ans;
		}

		/// <summary>
		/// All arguments are optional and positional: X, Y, Z, part number and part type,
		/// defaulting to 0, 0, 0, 1 and "RING". For example, (SC_SHPAddVertex 10.5 20.0) adds
		/// (10.5, 20, 0) to part 1 as a ring.
		/// </summary>
		[LispFunction("SC_SHPAddVertex")]
		public ResultBuffer SC_SHPAddVertex(ResultBuffer theArgs)
		{
			int nArgCount = theArgs.AsArray().Length;
			double dX = 0, dY = 0, dZ = 0;
			int nRetVal = 0;
			short nPartNumber = 1;
			string strPartType = "RING";
			ArcViewShapeFileDLL.Vertices.crpPartType crpPartType;

			if (nArgCount > 0)
			{
				TypedValue tv1 = (TypedValue)theArgs.AsArray().GetValue(0);
				// Values pass through ToString and Convert, so the numbers are parsed with the
				// current culture.
				dX = Convert.ToDouble(tv1.Value.ToString());
			}

			if (nArgCount > 1)
			{
				TypedValue tv2 = (TypedValue)theArgs.AsArray().GetValue(1);
				dY = Convert.ToDouble(tv2.Value.ToString());
			}
			
			if (nArgCount > 2)
			{
				TypedValue tv3 = (TypedValue)theArgs.AsArray().GetValue(2);
				dZ = Convert.ToDouble(tv3.Value.ToString());
			}

			if (nArgCount > 3)
			{
				TypedValue tv4 = (TypedValue)theArgs.AsArray().GetValue(3);
				nPartNumber = Convert.ToInt16(tv4.Value.ToString());
			}

			if (nArgCount > 4)
			{
				TypedValue tv5 = (TypedValue)theArgs.AsArray().GetValue(4);
				strPartType = tv5.Value.ToString().ToUpper();
			}

			// An unknown part type falls back to PART_RING, the same as omitting it.
			switch (strPartType)
			{
				case "RING":
					crpPartType = ArcViewShapeFileDLL.Vertices.crpPartType.PART_RING;
					break;
				case "OUTERRING":
					crpPartType = ArcViewShapeFileDLL.Vertices.crpPartType.PART_OUTERRING;
					break;
				case "INNERRING":
					crpPartType = ArcViewShapeFileDLL.Vertices.crpPartType.PART_INNERRING;
					break;

				default:
					crpPartType = ArcViewShapeFileDLL.Vertices.crpPartType.PART_RING;
					break;
			}

			if (_oSHPFiles != null)
			{
				_oSHPFiles.Vertices.AddVertice(dX, dY, nPartNumber, null, dZ, crpPartType, null);
				nRetVal = 1;
			}

			ResultBuffer ans = new ResultBuffer(new TypedValue(rbINT, nRetVal));
			return ans;
		}

		/// <summary>
		/// Ignores its arguments and makes no library call; it only raises the counter.
		/// </summary>
		[LispFunction("SC_SHPCreateNewObject")]
		public ResultBuffer SC_SHPCreateNewObject(ResultBuffer theArgs)
		{
			_nObjectCount += 1;

			ResultBuffer ans = new ResultBuffer(new TypedValue(rbINT, 1));
			return ans;
		}

		/// <summary>
		/// Returns 0 without calling CreateShape when no file is open.
		/// </summary>
		[LispFunction("SC_SHPCloseObject")]
		public ResultBuffer SC_SHPCloseObject(ResultBuffer theArgs)
		{
			int nRetVal = 0;
			if (_oSHPFiles != null)
			{
				_oSHPFiles.CreateShape();
				nRetVal = 1;
			}

			ResultBuffer ans = new ResultBuffer(new TypedValue(rbINT, nRetVal));
			return ans;
		}

		/// <summary>
		/// Expects four arguments: field name, type letter, width and decimal count.
		/// </summary>
		[LispFunction("SC_SHPCreateField")]
		public ResultBuffer SC_SHPCreateField(ResultBuffer theArgs)
		{
			string strFieldName;
			int nWidth;
			int nDecimals;
			ShapeFiles.eFieldType[] arFieldTypes = new ShapeFiles.eFieldType[]
				{
					ShapeFiles.eFieldType.DBFT_Character, 
					ShapeFiles.eFieldType.DBFT_Numeric,
					ShapeFiles.eFieldType.DBFT_DateTime,
					ShapeFiles.eFieldType.DBFT_Logical,
					ShapeFiles.eFieldType.DBFT_BinaryNumeric
				};

			TypedValue tvFieldName = (TypedValue)theArgs.AsArray().GetValue(0);
			TypedValue tvFieldType = (TypedValue)theArgs.AsArray().GetValue(1);
			TypedValue tvFieldWidth = (TypedValue)theArgs.AsArray().GetValue(2);
			TypedValue tvFieldDecs = (TypedValue)theArgs.AsArray().GetValue(3);

			strFieldName = tvFieldName.Value.ToString();
			
			// A letter's position in "CNDLM" indexes arFieldTypes, so both must keep the same
			// order: "N" gives 1, DBFT_Numeric, and "M" gives 4, DBFT_BinaryNumeric.
			string strFieldTypes = "CNDLM";
			string strFieldType = tvFieldType.Value.ToString().ToUpper();
			int nFieldType = strFieldTypes.IndexOf(strFieldType);
			
			// An unmatched letter shows a message and falls back to index 1, a numeric field.
			if (nFieldType == -1)
			{
				MessageBox.Show("Parameter für Feldtyp falsch!");
				nFieldType = 1;
			}

			// Convert.ToInt16 throws for values outside the short range, such as 40000.
			nWidth = Convert.ToInt16(tvFieldWidth.Value.ToString());
			nDecimals = Convert.ToInt16(tvFieldDecs.Value.ToString());

			if (_oSHPFiles != null)
			{
				_oSHPFiles.ShapeFields.CreateField(strFieldName, arFieldTypes[nFieldType], nWidth, nDecimals);
				// Each new field definition is appended to the file right after it is created.
				_oSHPFiles.AppendFieldDefs();
			}

			ResultBuffer ans = new ResultBuffer(new TypedValue(rbINT, 1));
			return ans;
		}

		[LispFunction("SC_SHPAddData")]
		public ResultBuffer SC_SHPAddData(ResultBuffer theArgs)
		{
			int nRetVal = 0;
			// The value is passed on as the raw object from LISP, with no conversion to the
			// field's type.
			TypedValue tvFieldName = (TypedValue)theArgs.AsArray().GetValue(0);
			TypedValue tvFieldValue = (TypedValue)theArgs.AsArray().GetValue(1);
			string strFieldName = tvFieldName.Value.ToString();
			object oFieldValue = tvFieldValue.Value;

			if (_oSHPFiles != null)
			{
				if (_oSHPFiles.ShapeFields != null)
				{
					// Returns 0 when the field lookup by name yields null, so data for an
					// undefined field is ignored.
					if (_oSHPFiles.ShapeFields[strFieldName] != null)
					{
						_oSHPFiles.ShapeFields[strFieldName].Value = oFieldValue;
						nRetVal = 1;
					}
				}
			}
			ResultBuffer ans = new ResultBuffer(new TypedValue(rbINT, nRetVal));
			return ans;
		}
	}
}
