/*
 * Registers AutoCAD commands that show a dialog, write selected objects to a log file, count block
 * references in model space, and overwrite then echo the object data of one picked entity. The
 * class holds no fields, so the commands share no state; each one reads the active document's
 * editor and either the working database or the active Map project. SC1 and EditOD reach object
 * data the same way: they take the active project's ODTables, get an object's records, look up
 * each record's table by name, and switch on each MapValue's type to read or format it. SC1 and
 * ListBlocks get a block reference's name by opening its block table record in their transaction.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

using System.Data.SqlClient;
using System.IO;

using Topobase.Data;
using Topobase.Graphic;

using Autodesk.Gis.Map;
using Autodesk.Gis.Map.ObjectData;
using Autodesk.Gis.Map.Constants;
using Autodesk.Gis.Map.MapException;
using Autodesk.Gis.Map.Utilities;
using Autodesk.Gis.Map.DisplayManagement;
using Autodesk.Gis.Map.Project;

using OpenMode = Autodesk.AutoCAD.DatabaseServices.OpenMode;
using DataType = Autodesk.Gis.Map.Constants.DataType;
using Table = Autodesk.Gis.Map.ObjectData.Table;


namespace QuataNia
{
    /// <summary>
    /// EditOD and GetEditor are instance members, and EditOD calls GetEditor for its output; the
    /// other commands are static and read the editor themselves.
    /// </summary>
    public class QuataNia
    {
        /// <summary>
        /// Shows the dialog modally, so the command does not return until it closes. An exception
        /// from creating or showing it is written to the command line.
        /// </summary>
        [CommandMethod("QuataNia")]
        public static void QuataNia_()
        {
            try
            {             
                dlgQuataNia dlg1 = new dlgQuataNia();
                dlg1.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                dlg1.ShowDialog();
            }
            catch (System.Exception ex)
            {
                // The full exception text, including the stack trace, goes to the command line of
                // the active document.
                Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Unexpected Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes one line per selected object to tblog.log. Each line holds the handle, the .NET
        /// type and the RX class name, plus geometry for polylines, hatches, block references and
        /// multiline text, followed by XData values. Object data records are written after that
        /// line. The file is overwritten on every run, and the relative path resolves against the
        /// process working directory. A cancelled selection leaves it empty.
        /// </summary>
        [CommandMethod("SC1")]
        public static void SC1_()// Test Programm: Auswahlsatz mit XData und Objektdaten in Logdatei schreiben
        {
            // Both are declared outside the try so the finally block can release whichever of them
            // was created before an exception or an early return.
            StreamWriter sw = null;
            Transaction myT = null;
            try
            {
                sw = new StreamWriter("tblog.log", false);

                Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
                PromptSelectionResult selRes = ed.GetSelection();
                // This return still runs the finally block while myT is null, so the truncated
                // file is closed with nothing written.
                if (selRes.Status != PromptStatus.OK) return;
                SelectionSet selSet = selRes.Value;

                // The header line holds only the object count, e.g. three selected objects give "3
                // Elemente im Auswahlsatz oSelSet".
                sw.WriteLine((selSet.Count).ToString() + " Elemente im Auswahlsatz oSelSet");

                ObjectId[] objIdList = selSet.GetObjectIds();

                Autodesk.AutoCAD.DatabaseServices.TypedValue[] result;
                string RXType;
                // One transaction covers all selected objects. It is disposed without Commit, so
                // it is aborted.
                myT = db.TransactionManager.StartTransaction();
               
                // ObjectId.GetObject opens through the top transaction, so the transaction started
                // above must already be active before this loop runs.
                foreach (ObjectId objId in objIdList)
                {
                    //: Objektreferenzen erzeugen
                    
                    DBObject itemObj = objId.GetObject(OpenMode.ForRead);
                    // The handle and the managed type name come first on every line, whatever the
                    // object's kind.
                    sw.Write("Handle: " + itemObj.Handle.ToString() + " Typ: " + itemObj.GetType().Name);

                    // The switch matches exact RX class names, so any object whose RX name is not
                    // one of the four cases gets only handle, type and XData on its line.
                    RXType = itemObj.GetRXClass().Name;
                    sw.Write(" (" + RXType + ") ");
                    switch (RXType)
                    {
                        // Vertices are written as "x,y-" with a trailing dash, e.g. a polyline
                        // through (0,0) and (10,5) gives "2 Stützpunkte: 0,0-10,5-"; the
                        // coordinates use the current culture's number format.
                        case "AcDbPolyline":
                            Autodesk.AutoCAD.DatabaseServices.Polyline pline = (Autodesk.AutoCAD.DatabaseServices.Polyline)itemObj;
                            if (pline.Closed == true)
                            {
                                sw.Write(" geschlossen ");
                            }
                            else
                            {
                                sw.Write(" offen ");
                            }
                            sw.Write(pline.NumberOfVertices.ToString() + " Stützpunkte: ");
                            for (int P = 0; P < pline.NumberOfVertices; P++)
                            {
                                sw.Write(pline.GetPoint2dAt(P).X.ToString() + "," + pline.GetPoint2dAt(P).Y.ToString() + "-");

                            }
                            break;

                        case "AcDbHatch":
                            Autodesk.AutoCAD.DatabaseServices.Hatch hatch = (Autodesk.AutoCAD.DatabaseServices.Hatch)itemObj;
                            // Scale and angle are written as the Hatch properties return them,
                            // with no unit conversion.
                            sw.Write("Schraffur Name: " + hatch.PatternName + " Skalierung:" + hatch.PatternScale.ToString() + " Winkel: " + hatch.PatternAngle.ToString());
                            break;

                        case "AcDbBlockReference":
                            Autodesk.AutoCAD.DatabaseServices.BlockReference blkRef = (Autodesk.AutoCAD.DatabaseServices.BlockReference)itemObj;
                            // The reference only holds the ObjectId of its definition, so the
                            // block name is read from the definition record, opened through the
                            // same transaction.
                            Autodesk.AutoCAD.DatabaseServices.BlockTableRecord blkDef = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)myT.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead);
                            // Rotation is written as the API returns it, with no conversion, and
                            // the Z coordinate of the insertion point is left out.
                            sw.Write("Block Name: " + blkDef.Name + " Einfügepunkt: " + blkRef.Position.X.ToString() + "," + blkRef.Position.Y.ToString() + " Skalierung: (X,Y,Z)" + blkRef.ScaleFactors.X.ToString() + "," + blkRef.ScaleFactors.Y.ToString() + "," + blkRef.ScaleFactors.Z.ToString() + " Drehung: " + blkRef.Rotation.ToString());
                            break;
                        case "AcDbMText":
                            Autodesk.AutoCAD.DatabaseServices.MText mtext = (Autodesk.AutoCAD.DatabaseServices.MText)itemObj;
                            // Contents is written unchanged, so any line breaks in it split this
                            // object's log line.
                            sw.Write("Text: " + mtext.Contents + " Einfügepunkt: " + mtext.Location.X.ToString() + "," + mtext.Location.Y.ToString());
                            break;
                    }
                   // Each application's XData is fetched twice, once to test for it and once to
                   // read it. The written values include the leading entry of the buffer, which
                   // holds the registered application name.
                   if (itemObj.GetXDataForApplication("StadTCAD_NT") != null)
                    {
						result = itemObj.GetXDataForApplication("StadTCAD_NT").AsArray();
					
	                    if (result != null)
	                    {
	                        sw.Write(" XData: ");
	                        foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue item in result)
	                        {
	                            sw.Write(item.Value.ToString() + " ");
	                        }
	                    }
					}
                    // All three application blocks are written with the same " XData: " label, so
                    // the log line does not show which application a group of values belongs to.
                    if (itemObj.GetXDataForApplication("StadTCAD_TB") != null)
                    {
						result = itemObj.GetXDataForApplication("StadTCAD_TB").AsArray();
					
	                    if (result != null)
	                    {
	                        sw.Write(" XData: ");
	                        foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue item in result)
	                        {
	                            sw.Write(item.Value.ToString() + " ");
	                        }
	                    }
					}
                    if (itemObj.GetXDataForApplication("StadtCAD_LEG") != null)
                    {
						result = itemObj.GetXDataForApplication("StadTCAD_LEG").AsArray();
					
	                    if (result != null)
	                    {
	                        sw.Write(" XData: ");
	                        foreach (Autodesk.AutoCAD.DatabaseServices.TypedValue item in result)
	                        {
	                            sw.Write(item.Value.ToString() + " ");
	                        }
	                    }
					}

                    // This ends the object's line; each object data record below starts a new line
                    // with its own "\nRecord n" prefix.
                    sw.Write("\n");
                    

                    // The active project and its object data tables are fetched again for every
                    // selected object rather than once before the loop.
                    Tables ExtendedTables = null;


                    ProjectModel mPrjMdl;
                    MapApplication mapApp = HostMapApplicationServices.Application;

                    mPrjMdl = null;
                    mPrjMdl = mapApp.ActiveProject;

                    ExtendedTables = mPrjMdl.ODTables;

                    // The object is opened again through the same transaction, for read, as its
                    // records are only read.
                    Autodesk.AutoCAD.DatabaseServices.DBObject gdboTemp = myT.GetObject(itemObj.Id, OpenMode.ForRead);
                    // An exception while reading records is caught here and ignored, so the loop
                    // goes on with the next object and any record text already written stays in
                    // the file.
                    try
                    {
                        Records myRecords = ExtendedTables.GetObjectRecords(0, gdboTemp, Autodesk.Gis.Map.Constants.OpenMode.OpenForRead, false); // Alle Records werden gelesen
                        // The record counter restarts at 0 for each object, so record numbers are
                        // only unique within one object's block of lines.
                        Int32 i = 0;

                        // Loop through each record(row)

                        foreach (Record MyRecord in myRecords) /// Alle Zeilen
                        {
                            string strInfo = null;

                            strInfo = string.Format(
                              "\nRecord {0} : ", i);
                            i++;
                            sw.Write(strInfo);
                            Table table = null;
                            // The record's table supplies the field definitions, and field j is
                            // taken to describe column j of the record.
                            table = ExtendedTables[MyRecord.TableName];

                            int int32Value = 0;
                            double doubleValue = 0.0;
                            string strValue = null;

                            // Loop through each column

                            for (int j = 0; j < MyRecord.Count; j++) // Alle Columns
                            {


                                FieldDefinitions mFieldDefinitions = table.FieldDefinitions;
                                FieldDefinition fieldDefinition = null;
                                fieldDefinition = mFieldDefinitions[j];
                                string fieldName = fieldDefinition.Name;

                                MapValue mapvalue = null;
                                mapvalue = MyRecord[j];


                                // Each type has its own dash prefix, e.g. an integer 5 is written
                                // as "--------5; " and a real 2.5 as "------2.5; " under the
                                // current culture. Any other type writes "Wrong data type" on a
                                // line of its own.
                                switch (mapvalue.Type)
                                {
                                    case DataType.Integer:
                                        int32Value = mapvalue.Int32Value;
                                        strInfo = string.Format(
                                              "--------{0}; ", int32Value);
                                        sw.Write(strInfo);
                                        break;
                                    case DataType.Real:
                                        doubleValue = mapvalue.DoubleValue;
                                        strInfo = string.Format(
                                              "------{0}; ", doubleValue);
                                        sw.Write(strInfo);
                                        break;
                                    case DataType.Character:
                                        strValue = mapvalue.StrValue;
                                        strInfo = string.Format(
                                              "-------------{0}; ", strValue);
                                        sw.Write(strInfo);
                                        break;
                                    case DataType.Point:
                                        Point3d pt3d = mapvalue.Point;
                                        double x = pt3d.X;
                                        double y = pt3d.Y;
                                        double z = pt3d.Z;
                                        strInfo = string.Format(
                                              "--------------Point({0},{1},{2}); ", x, y, z);
                                        sw.Write(strInfo);
                                        break;
                                    default:
                                        sw.Write("\nWrong data type\n");
                                        break;

                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            finally
            {
                // Also on an error, so that the lines written so far are kept.
                if (myT != null) myT.Dispose();
                if (sw != null) sw.Close();
            }
        }

       [CommandMethod("ListBlocks")]
        public static void ListBlocks()
        {
            // get the current document and database

            Autodesk.AutoCAD.DatabaseServices.Database acCurDb;
            // The block table is read from the working database, while messages go to the editor
            // of the active document.
            acCurDb = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;

            // get the current document editor
            Editor acDocEd;
            acDocEd = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            // open the block table for read
            int i = 0;

            // The using block disposes the transaction on every path; when an exception skips the
            // Commit below, disposing aborts it.
            using (Transaction acTransColl = acCurDb.TransactionManager.StartTransaction())
            {

                try
                {
                    Autodesk.AutoCAD.DatabaseServices.BlockTable acBlkTbl;
                    acBlkTbl = (Autodesk.AutoCAD.DatabaseServices.BlockTable)acTransColl.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);

                    // open the model space block table record for read
                    Autodesk.AutoCAD.DatabaseServices.BlockTableRecord acBlkTblRec;
                    acBlkTblRec = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)acTransColl.GetObject(
                                                                      acBlkTbl[BlockTableRecord.ModelSpace],
                                                                      OpenMode.ForRead);


                    // Only model space is scanned, so references placed in paper space layouts or
                    // nested inside other block definitions are not listed.
                    foreach (ObjectId acObjId in acBlkTblRec)
                    {
                        // The cast to Entity holds because only entities are stored in a model
                        // space record; the using disposes each entity once it has been checked.
                        using (Autodesk.AutoCAD.DatabaseServices.Entity acEnt = (Autodesk.AutoCAD.DatabaseServices.Entity)acTransColl.GetObject(acObjId, OpenMode.ForRead, false))
                        {
                            // check if the entity is a block reference
                            if (acEnt.GetRXClass().Name == "AcDbBlockReference")
                            {
                                // type cast the entity to a block reference
                                Autodesk.AutoCAD.DatabaseServices.BlockReference acBlkRef;
                                acBlkRef = (Autodesk.AutoCAD.DatabaseServices.BlockReference)acEnt;

                                // get the block reference name
                                Autodesk.AutoCAD.DatabaseServices.BlockTableRecord btr;
                                // The name is read from the referenced definition record, since
                                // the reference itself only holds that record's ObjectId.
                                btr = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)acTransColl.GetObject(acBlkRef.BlockTableRecord, OpenMode.ForRead);

                                // print the name of the entity to the editor's command line window
                                acDocEd.WriteMessage("Name of BlockReference = " + btr.Name + "\n");
                                // The count covers references, not distinct blocks, e.g. three
                                // inserts of one block print the same name three times and add 3.
                                i = i + 1;
                            }

                        }
                    }

                    // Commit the changes and dispose of the transaction

                    acTransColl.Commit();

                    // display the count of block references on the command line

                    acDocEd.WriteMessage("Total number of Block(s) Count: " + i.ToString());
                }
                catch (System.Exception ex)
                {
                    //:If an exception occurs, display a message

                    acDocEd.WriteMessage("Unexpected Error: " + ex.ToString());
                }
            }
        }

        
        

        /// <summary>
        /// The entity is picked through the active document's editor, while the transaction comes
        /// from the active Map project's database, so both are taken to be the same drawing.
        /// </summary>
        [CommandMethod("EditOD")]
        public void EditOD()
        {
            // Prompt user to select an entity
            PromptEntityResult Entityresult = null;
            Editor myEditor = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            
            Entityresult = myEditor.GetEntity("select entity which contained object data");
            // A cancelled pick returns before any transaction is started, so there is nothing to
            // dispose on that path.
            if (Entityresult.Status != PromptStatus.OK) return;
           
            //get the objectID of the selected entity
            Autodesk.AutoCAD.DatabaseServices.ObjectId FieldObjectId = Entityresult.ObjectId;

            Tables ExtendedTables = null;


            ProjectModel mPrjMdl;
            MapApplication mapApp = HostMapApplicationServices.Application;

            mPrjMdl = null;
            mPrjMdl = mapApp.ActiveProject;

            Autodesk.AutoCAD.DatabaseServices.Database thisDB = mPrjMdl.Database;

            ExtendedTables = mPrjMdl.ODTables;

            //get the transaction event
            Autodesk.AutoCAD.DatabaseServices.DBObject gdboTemp;
            // The transaction is started outside the try so that the finally block can always
            // dispose it; without the Commit, disposing undoes every change to the records.
            Transaction myT = thisDB.TransactionManager.StartTransaction();
            Records myRecords = null;
            try
            {

                // The entity is opened for write because its records are opened with OpenForWrite
                // below and changed in place.
                gdboTemp = myT.GetObject(FieldObjectId, OpenMode.ForWrite);
                myRecords = ExtendedTables.GetObjectRecords(0, gdboTemp, Autodesk.Gis.Map.Constants.OpenMode.OpenForWrite, false); // Alle Records werden gelesen


                // Loop through each record(row)

                foreach (Autodesk.Gis.Map.ObjectData.Record MyRecord in myRecords)
                {
                    // Loop through each column

                    for (int j = 0; j < MyRecord.Count; j++)
                    {

                        MapValue mapvalue = null;
                        mapvalue = MyRecord[j];

                        //update each field in the record according their data type
                        switch (mapvalue.Type)
                        {
                            case DataType.Integer:
                                mapvalue.Assign(1111);
                                break;
                            case DataType.Real:
                                mapvalue.Assign(1.2);
                                break;
                            case DataType.Character:
                                mapvalue.Assign("asdk_demo_string");
                                break;
                            case DataType.Point:

                                break;
                            default:
                                // Fields of other types are not changed, and a message is written
                                // to the command line for each of them.
                                GetEditor().WriteMessage("\nWrong data type\n");
                                break;

                        }
                    }

                    //Update the the record
                    myRecords.UpdateRecord(MyRecord);
                }
                // The second pass walks the same records again and prints each field to the
                // command line, so it shows the values after the update.
                Int32 i = 0;

                // Loop through each record(row)
                foreach (Record MyRecord in myRecords)
                {
                    string strInfo = null;

                    strInfo = string.Format(
                      "\nRecord {0} : ", i);
                    i++;
                    GetEditor().WriteMessage(strInfo);
                    Table table = null;
                    // The table is looked up by the record's own name, so records from different
                    // tables attached to the same entity each get their own field definitions.
                    table = ExtendedTables[MyRecord.TableName];

                    int int32Value = 0;
                    double doubleValue = 0.0;
                    string strValue = null;

                    // Loop through each column

                    for (int j = 0; j < MyRecord.Count; j++)
                    {


                        FieldDefinitions mFieldDefinitions = table.FieldDefinitions;
                        FieldDefinition fieldDefinition = null;
                        fieldDefinition = mFieldDefinitions[j];
                        string fieldName = fieldDefinition.Name;

                        MapValue mapvalue = null;
                        mapvalue = MyRecord[j];


                        // The output format matches the log lines of SC1, with the same dash
                        // prefixes per type, but it goes to the command line instead of a file.
                        switch (mapvalue.Type)
                        {
                            case DataType.Integer:
                                int32Value = mapvalue.Int32Value;
                                strInfo = string.Format(
                                      "--------{0}; ", int32Value);
                                GetEditor().WriteMessage(strInfo);
                                break;
                            case DataType.Real:
                                doubleValue = mapvalue.DoubleValue;
                                strInfo = string.Format(
                                      "------{0}; ", doubleValue);
                                GetEditor().WriteMessage(strInfo);
                                break;
                            case DataType.Character:
                                strValue = mapvalue.StrValue;
                                strInfo = string.Format(
                                      "-------------{0}; ", strValue);
                                GetEditor().WriteMessage(strInfo);
                                break;
                            case DataType.Point:
                                Point3d pt3d = mapvalue.Point;
                                double x = pt3d.X;
                                double y = pt3d.Y;
                                double z = pt3d.Z;
                                strInfo = string.Format(
                                      "--------------Point({0},{1},{2}); ", x, y, z);
                                GetEditor().WriteMessage(strInfo);
                                break;
                            default:
                                GetEditor().WriteMessage("\nWrong data type\n");
                                break;

                        }
                    }
                }

                // Commit runs only after both passes have finished; an exception in either pass
                // skips it, and the dispose below then discards all updates.
                myT.Commit();
            }
            finally
            {
                // The records are disposed before the transaction they were read through, and only
                // if GetObjectRecords returned them.
                if (myRecords != null) myRecords.Dispose();
                myT.Dispose();
            }
        }


        /// <summary>
        /// The editor is looked up again on every call, so output always goes to whichever document
        /// is active at that moment.
        /// </summary>
        private Editor GetEditor()
        { return Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor; }

    }
}
