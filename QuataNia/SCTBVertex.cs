/*
 * Holds one vertex as an AutoCAD 3D point paired with a Topobase graphic interpretation value; the
 * constructor sets both, and the properties let callers replace either later.
 */
using AcadGeo = Autodesk.AutoCAD.Geometry;
using Tb = Topobase.Graphic;

namespace QuataNia
{
    class SCTBVertex
    {
        private AcadGeo.Point3d _Point;
        private Tb.Interpretations _TBInterpretation;

        public AcadGeo.Point3d Point
        {
            get { return this._Point; }
            set { this._Point = value; }
        }

        public Tb.Interpretations TBInterpretation
        {
            get { return this._TBInterpretation; }
            set { this._TBInterpretation = value; }
        }

        /// <summary>
        /// Stores both arguments as given, with no checks or defaults, so callers must supply the
        /// intended interpretation.
        /// </summary>
        public SCTBVertex(AcadGeo.Point3d oPoint, Tb.Interpretations TBInterpretation)
        {
            this._Point = oPoint;
            this._TBInterpretation = TBInterpretation;
        }
    }
}
