/*
 * Builds cross-section annotations for a MicroStation design model and computes the fill and cut
 * areas they report. Drawing methods mostly create text, line and line-string elements and return
 * them to the caller without adding them to the model; the exception is DrawAreaHeightdifBackup,
 * which adds one shape. The area path runs from DrawAreaHeightdif to GetFillAndCutArea. That
 * method trims a design outline and the ground line at their crossings, rotates both with
 * TransFormCustom, and passes them to GetAreaCustom, which samples vertical lines through
 * CrossLineString3. Labels share the "secDimension" style from GetTextStyle and are oriented by
 * DrawTextAnnotation. Lengths are scaled by units-per-master from the model info or by
 * BELLEROUtil.UorPerMeter.
 */
using System;
using System.Collections.Generic;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using System.Linq;
using Kernelcpp;
using Bentley.CifNET.LinearGeometry;

namespace Zenmenex.Kernel
{
    public partial class AnnotationHelper
    {
        /// <summary>
        /// Shared instance, created the first time Instance is read. The members shown here keep no
        /// other fields, so callers share only this object.
        /// </summary>
        static AnnotationHelper sInstance;

        /// <summary>
        /// Internal, so code outside this assembly can get an object only through Instance.
        /// </summary>
        internal AnnotationHelper() { }

        public static AnnotationHelper Instance
        {
            get
            {
                // Lazy creation with no locking; the same object is returned from then on.
                if (sInstance == null)
                {
                    sInstance = new AnnotationHelper();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Reads the element's EC properties and returns the SurfaceArea value in square meters, or
        /// 0 for a null element or text that does not parse. Instances are scanned in the order the
        /// manager returns them until one yields a property named SurfaceArea. If none does, sArea
        /// still holds the text of the last property read, and that text is what gets parsed.
        /// </summary>
        public double GetAreaProperties(Element myElem)
        {
            if (myElem == null)
            {
                return 0;
            }
            DgnECManager mgr = DgnECManager.Manager;
            DgnModelRef modelRef = myElem.DgnModel;
            // Units of resolution per meter, used at the end to turn an area in UOR squared into
            // square meters.
            double uor_per_meter = modelRef.GetModelInfo().UorPerMeter;

            int i = 0;
            string sArea = "";
            double area = 0;

            // Inherited and derived-inherited properties are both included, so SurfaceArea is
            // found even when a base class declares it.
            foreach (IDgnECInstance primaryInstance in mgr.GetElementProperties(myElem, ECQueryProcessFlags.IncludeInherited | ECQueryProcessFlags.IncludeInheritedDerived))
            {
                // Set to a nonzero value only after SurfaceArea is read. Once that happens, no
                // later instance can overwrite sArea.
                if (i > 0) break;
                foreach (IECProperty property in primaryInstance.ClassDefinition)
                {
                    IECPropertyValue value = primaryInstance.GetPropertyValue(property.Name);
                    // For an array property, the first element stands in for the whole value. An
                    // empty array leaves value as the array itself, and none of the TryGet calls
                    // below changes sArea.
                    if (value.IsArray)
                    {
                        IECArrayValue structArrayValue = value as IECArrayValue;

                        if (structArrayValue.Count >= 1)
                        {
                            value = structArrayValue[0];
                        }
                    }

                    string stringValue;
                    double doubleValue;
                    int intValue;
                    // String, then double, then int is tried, so each value is kept as text.
                    // ToString and double.TryParse both use the current culture, so the round trip
                    // stays consistent.
                    if (value.TryGetStringValue(out stringValue))
                    {
                        sArea = stringValue;
                    }
                    else if (value.TryGetDoubleValue(out doubleValue))
                    {
                        sArea = doubleValue.ToString();
                    }
                    else if (value.TryGetIntValue(out intValue))
                    {
                        sArea = intValue.ToString();
                    }

                    // The property is tested after its value is stored, so on the break sArea
                    // holds the SurfaceArea text itself.
                    if(property.Name == "SurfaceArea")
                    {
                        i++;
                        break;
                    }
                }
            }

            // Example: with UorPerMeter 1000, a SurfaceArea of 2500000 gives 2500000 / (1000 *
            // 1000) = 2.5.
            if (double.TryParse(sArea, out area))
            {
                return area/(uor_per_meter* uor_per_meter);
            }
            return 0;
        }

        /// <summary>
        /// Same scan as GetAreaProperties, but it looks for the property named Volume and divides
        /// by the cube of units per meter.
        /// </summary>
        public double GetVolumeProperties(Element myElem)
        {
            if (myElem == null)
            {
                return 0;
            }
            DgnECManager mgr = DgnECManager.Manager;
            DgnModelRef modelRef = myElem.DgnModel;
            double uor_per_meter = modelRef.GetModelInfo().UorPerMeter;

            int i = 0;
            string sVolume = "";
            double volume = 0;

            foreach (IDgnECInstance primaryInstance in mgr.GetElementProperties(myElem, ECQueryProcessFlags.IncludeInherited | ECQueryProcessFlags.IncludeInheritedDerived))
            {
                if (i > 0) break;
                foreach (IECProperty property in primaryInstance.ClassDefinition)
                {
                    IECPropertyValue value = primaryInstance.GetPropertyValue(property.Name);
                    if (value.IsArray)
                    {
                        IECArrayValue structArrayValue = value as IECArrayValue;

                        if (structArrayValue.Count >= 1)
                        {
                            value = structArrayValue[0];
                        }
                    }

                    string stringValue;
                    double doubleValue;
                    int intValue;
                    if (value.TryGetStringValue(out stringValue))
                    {
                        sVolume = stringValue;
                    }
                    else if (value.TryGetDoubleValue(out doubleValue))
                    {
                        sVolume = doubleValue.ToString();
                    }
                    else if (value.TryGetIntValue(out intValue))
                    {
                        sVolume = intValue.ToString();
                    }

                    if (property.Name == "Volume")
                    {
                        value.TryGetStringValue(out stringValue);
                        i++;
                        break;
                    }
                }
            }

            // Unlike the area version, i > 0 means a 0 result whenever no Volume property was
            // found. Example: with UorPerMeter 1000, 3.0e9 gives 3.0e9 / 1e9 = 3.
            if(i > 0 && double.TryParse(sVolume,out volume))
            {
                return volume / (uor_per_meter * uor_per_meter* uor_per_meter);
            }
            return 0;
        }

        /// <summary>
        /// Builds slope text for the stretch from startPoint to endtPoint. The text is made upright
        /// and moved along the stretch by its own width less half the distance. It is lifted 0.5
        /// units, then turned to the stretch's heading and tilted to its slope. The element is
        /// returned but not added to the model.
        /// </summary>
        private Element DrawSlopeRateTextAnnotation(DgnModel dgnModel, DPoint3d startPoint,DPoint3d endtPoint, string noteStr, DgnTextStyle textStyle, Element elementTemplate)
        {
            var dis =  startPoint.Distance(endtPoint);
            DVector3d vec = new DVector3d(endtPoint, startPoint);
            vec.TryNormalize(out vec);
            // UorPerMaster, so the 0.5 lift below is in master units.
            double uorPerMeter = dgnModel.GetModelInfo().UorPerMaster;

            TextBlock textBlock = new TextBlock(textStyle, dgnModel);
            textBlock.SetUserOrigin(startPoint);
            // A 90 degree turn about X makes the text's up direction world Z, so the text stands
            // upright and reads along X.
            DMatrix3d rotMat = DMatrix3d.Rotation(DVector3d.UnitX, Angle.FromDegrees(90));
            textBlock.SetOrientation(rotMat);
            textBlock.AppendText(noteStr);

            TextHandlerBase textElem = TextHandlerBase.CreateElement(elementTemplate, textBlock);
            DRange3d range;
            // The range is measured before any transform, so XSize is the unrotated width of the
            // text along X.
            textElem.CalcElementRange(out range);

            // startPoint is moved here but the text's own origin is not. The two rotations below
            // pivot on the moved point, so they also carry the text.
            startPoint = DPoint3d.Add(startPoint, vec, range.XSize - dis / 2, DVector3d.UnitZ, 0.5 *uorPerMeter);

            // The axis X cross vecXY is plus or minus Z depending on the sign of vec.Y. Rotating
            // by the unsigned angle between X and vecXY therefore turns the baseline onto vecXY's
            // heading on either side.
            DVector3d vecXY = new DVector3d(vec.X, vec.Y);
            Angle angleX = vecXY.AngleTo(DVector3d.UnitX);
            DVector3d vecPedal = DVector3d.UnitX.CrossProduct(vecXY);  //向量1  X轴垂线
            vecPedal.TryNormalize(out vecPedal);

            rotMat = DMatrix3d.Rotation(vecPedal, angleX);
            TransformInfo ti1 = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(rotMat, startPoint));
            textElem.ApplyTransform(ti1);

            // Second turn tilts the baseline from the horizontal heading up or down to the slope
            // of vec, about the axis vecXY cross vec.
            Angle angleZ = vec.AngleTo(vecXY);
            vecPedal = vecXY.CrossProduct(vec);  
            vecPedal.TryNormalize(out vecPedal);
            rotMat = DMatrix3d.Rotation(vecPedal, angleZ);
                 TransformInfo ti2 = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(rotMat, startPoint));
            textElem.ApplyTransform(ti2);


            return textElem;
        }

        /// <summary>
        /// Returns an unadded line element from the two points, with the given template, which may
        /// be null.
        /// </summary>
        private Element DrawLineAnnotation(DgnModel dgnModel, DPoint3d startPoint, DPoint3d endPoint, Element elementTemplate)
        {
            DSegment3d segmentTemplate = new DSegment3d(startPoint, endPoint);
            var line = new LineElement(dgnModel, elementTemplate, segmentTemplate);
            return line;
        }

        /// <summary>
        /// Drops Z from both point lists and hands the XY points to basic.darea. It then divides
        /// each result twice by units per meter and rounds to two decimals. It always returns true.
        /// </summary>
        public bool GetArea(List<DPoint3d> Transsjx3D, List<DPoint3d> Transdmx3D, out double fill, out double cut)
        {
            List<DPoint2d> sjx = new List<DPoint2d>();
            List<DPoint2d> dmx = new List<DPoint2d>();

            foreach (DPoint3d v in Transsjx3D)
            {
                sjx.Add(new DPoint2d(v.X, v.Y));
            }
            foreach (DPoint3d v in Transdmx3D)
            {
                dmx.Add(new DPoint2d(v.X, v.Y));
            }

            // Example: a fill of 3456789 with 1000 units per meter becomes 3456789 / 1000 / 1000 =
            // 3.456789, which rounds to 3.46.
            double uor = BELLEROUtil.UorPerMeter();
            basic.darea(out fill, out cut, sjx, dmx);
            fill = fill / uor / uor;
            cut = cut / uor / uor;
            fill = Math.Round(fill, 2);
            cut = Math.Round(cut, 2);


            return true;
        }

        /// <summary>
        /// Estimates fill and cut between design line Transsjx3D and ground line Transdmx3D in the
        /// XY plane, with Y as height. Vertical lines are swept across the lines' combined X range
        /// one meter apart, and the height gaps at the crossings are summed. The linestring
        /// elements are built in the active model but never added. It always returns true.
        /// </summary>
        public bool GetAreaCustom(List<DPoint3d> Transsjx3D, List<DPoint3d> Transdmx3D, out double fill, out double cut)
        {
            // Z is dropped, so only the XY profile matters. Callers pass points already rotated by
            // TransFormCustom, where height ends up in Y.
            List<DPoint3d> sjx = new List<DPoint3d>();
            List<DPoint3d> dmx = new List<DPoint3d>();

            foreach (DPoint3d v in Transsjx3D)
            {
                sjx.Add(new DPoint3d(v.X, v.Y));
            }
            foreach (DPoint3d v in Transdmx3D)
            {
                dmx.Add(new DPoint3d(v.X, v.Y));
            }

            LineStringElement designLine = new LineStringElement(Session.Instance.GetActiveDgnModel(), null, sjx.ToArray());
            LineStringElement groundLine = new LineStringElement(Session.Instance.GetActiveDgnModel(), null, dmx.ToArray());

            fill = 0;
            cut = 0;

            // sjx reversed followed by dmx: this line string is used only for its range, which
            // must cover both lines so the sweep spans them.
            List<DPoint3d> comPoints = new List<DPoint3d>();
            comPoints.AddRange(sjx);
            comPoints.Reverse();
            comPoints.AddRange(dmx);
            LineStringElement shape = new LineStringElement(Session.Instance.GetActiveDgnModel(), null, comPoints.ToArray());

            DRange3d drange;
            shape.CalcElementRange(out drange);

            double uorPerMeter = BELLEROUtil.UorPerMeter();
            int n = 0;
            // The step is one meter in UOR. A range with no X extent gives no iterations and
            // leaves fill and cut at 0.
            for (double i = drange.Low.X; i < drange.High.X; i += uorPerMeter)
            {
                List<DPoint3d> LineP0P1 = new List<DPoint3d>();
                DPoint3d p0 = new DPoint3d(i, drange.High.Y);//点0
                DPoint3d p1 = new DPoint3d(i, drange.Low.Y);//点1
                LineP0P1.Add(p0);
                LineP0P1.Add(p1);
                LineStringElement LineStr = new LineStringElement(Session.Instance.GetActiveDgnModel(), null, LineP0P1.ToArray());

                List<DPoint3d> groundHits = CrossLineString3(LineStr, groundLine);   //计算直线法与实际地面的焦点
                List<DPoint3d> designHits = CrossLineString3(LineStr, designLine);   //计算直线法与设计线的焦点

                // Only the first crossing of each line counts. A station that misses either line
                // adds nothing.
                if (groundHits.Count > 0 && designHits.Count > 0)
                {
                    if (groundHits[0].Y > designHits[0].Y)
                    {
                        cut += groundHits[0].Y - designHits[0].Y;
                    }
                    else
                    {
                        fill += designHits[0].Y - groundHits[0].Y;
                    }
                }
                n++;
                // At most 1000 stations are sampled, so any part of the range beyond 1000 meters
                // from its low X is left out.
                if (n == 1000)
                {
                    break;
                }
            }
            // Each station stands for a one-meter strip, so the summed heights in UOR divided by
            // UOR per meter give square meters. Example: three stations each with the ground 2000
            // UOR above the design, at 1000 UOR per meter, give cut 6000 / 1000 = 6, rounded to a
            // whole number.
            fill = fill / uorPerMeter;
            cut = cut / uorPerMeter;
            fill = Math.Round(fill, 0);
            cut = Math.Round(cut, 0);
            return true;
        }

        #region 获取文字样式
        /// <summary>
        /// Gets or creates the style named "ground Style" in the model's file, then sets height and
        /// width 5 and font 7 on the returned object on every call.
        /// </summary>
        public DgnTextStyle GetTextStyle(DgnModel dgnModel)
        {
            // Get the DGN text style that fits the criteria.
            DgnTextStyle textStyle = DgnTextStyle.GetByName("ground Style", dgnModel.GetDgnFile());

            if (textStyle == null)
            {
                // Create a DGN text style that we will use to create a text element.
                textStyle = new DgnTextStyle("ground Style", dgnModel.GetDgnFile());
                textStyle.Add(dgnModel.GetDgnFile());
            }
            // These settings are made after Add, and even when the style already existed, so they
            // apply to the object handed back.
            textStyle.SetProperty(TextStyleProperty.Height, 5.0);
            textStyle.SetProperty(TextStyleProperty.Width, 5.0);
            textStyle.SetProperty(TextStyleProperty.Font, 7u);

            return textStyle;
        }

        /// <summary>
        /// Reuses the style of that name if the file has it; otherwise builds it and adds it to the
        /// file, the height one unit less than the width. Example: value 5 gives height 4 and width 5.
        /// </summary>
        public DgnTextStyle GetTextStyle(DgnModel dgnModel, string styleName, double value = 5)
        {
            DgnTextStyle textStyle = DgnTextStyle.GetByName(styleName, dgnModel.GetDgnFile());
            // An existing style is returned exactly as stored, so value has no effect once the
            // style exists.
            if (textStyle != null)
            {
                return textStyle;
            }

            textStyle = new DgnTextStyle(styleName, dgnModel.GetDgnFile());
            textStyle.SetProperty(TextStyleProperty.Height, value - 1);
            textStyle.SetProperty(TextStyleProperty.Width, value);
            textStyle.SetProperty(TextStyleProperty.Font, 1u);

            textStyle.Add(dgnModel.GetDgnFile());

            return textStyle;
        }
        #endregion

        #region 线相交点算法
        /// <summary>
        /// Intersects segment AB with segment CD in XY. AB is turned into a two-point B-spline and
        /// intersected with CD, viewed through an identity matrix. The first point of the first
        /// result list is returned.
        /// </summary>
        public DPoint3d CrossPoint(DPoint3d pointA, DPoint3d pointB, DPoint3d pointC, DPoint3d pointD)
        {
            DMatrix4d identity = DMatrix4d.Identity;
            DPoint3d[] ptea = new DPoint3d[2];
            DPoint3d[] pteb = new DPoint3d[2];
            ptea[0] = pointA;
            ptea[1] = pointB;
            pteb[0] = pointC;
            pteb[1] = pointD;
            MSBsplineCurve mSBsplineCurve = MSBsplineCurve.CreateFromPoints(ptea);
            List<DPoint3d> ptlist = new List<DPoint3d>();
            List<double> parmlist = new List<double>();
            List<DPoint3d> curvePoints = new List<DPoint3d>();
            List<double> linePrmlist = new List<double>();
            try
            {
                // Any exception from the intersection call yields the origin rather than
                // propagating.
                mSBsplineCurve.AddLineStringIntersectionsXY(ptlist, parmlist, curvePoints, linePrmlist, pteb, ref identity);
            }
            catch
            {
                return DPoint3d.Zero;
            }
            // The origin doubles as the "no crossing" result, so a real crossing at the origin
            // cannot be told apart from none.
            if (ptlist.Count > 0)
            {
                return ptlist[0];
            }
            return DPoint3d.Zero;
        }

        /// <summary>
        /// 基于XY平面的 线段求交点
        /// </summary>
        /// <param name="pointA"></param>
        /// <param name="pointB"></param>
        /// <param name="pointC"></param>
        /// <param name="pointD"></param>
        /// <returns>交点</returns>
        public DPoint3d CrossSegmend(DPoint3d pointA, DPoint3d pointB, DPoint3d pointC, DPoint3d pointD)
        {
            DSegment3d segment1 = new DSegment3d(pointA, pointB);
            DSegment3d segment2 = new DSegment3d(pointC, pointD);
            double parm1, parm2;
            DPoint3d point1, point2;
            // parm1 and parm2 are not checked against 0 to 1, so the hit is accepted whatever the
            // library reports for the parameters.
            bool intersects = DSegment3d.IntersectXY(segment1, segment2, out parm1, out point1, out parm2, out point2);
            // point1 and point2 share XY, so their distance is the height gap between the segments
            // there. A gap of 10000 units or more gives the origin.
            if (intersects && Math.Abs(point1.Distance(point2)) < 10000)
            {
                return point1;
            }
            return DPoint3d.Zero;
        }

        /// <summary>
        /// 两线段求交点   在 XY平面用线段和射线求的方法替代  射线可以不相交
        /// 不支持 两个线段 重叠的情况    用 两条射线 进行 延长线 相交也可能求不到
        /// 当射线同高程 不在XY平面上可能 求解不到
        /// </summary>
        /// <param name="pointA"></param>
        /// <param name="pointB"></param>
        /// <param name="pointC"></param>
        /// <param name="pointD"></param>
        /// <param name="isInLineAB">默认为假 ，线段求交；  ，为真时，射线和线段求交</param>
        /// <param name="isInLineCD">默认为假 ，线段求交；  ，为真时，射线和线段求交</param>
        /// <returns></returns>
        public DPoint3d CrossPointPlane(DPoint3d pointA, DPoint3d pointB, DPoint3d pointC, DPoint3d pointD, bool isInLineAB = false, bool isInLineCD = false)
        {
            // Unit direction of CD. It is compared below against the vertical axis, because a
            // vertical CD cannot define the vertical plane used later.
            DVector3d vec1 = pointC - pointD;
            vec1.TryNormalize(out vec1);

            // Exact comparison, so only a perfectly vertical CD makes the pairs swap roles. If AB
            // is vertical as well, the origin is returned.
            if (vec1 == DVector3d.UnitZ || vec1 == -DVector3d.UnitZ)
            {
                DPoint3d temp1 = pointC;
                DPoint3d temp2 = pointD;
                pointC = pointA;
                pointD = pointB;
                pointA = temp1;
                pointB = temp2;
                vec1 = pointC - pointD;
                vec1.TryNormalize(out vec1);
                if (vec1 == DVector3d.UnitZ || vec1 == -DVector3d.UnitZ)
                {
                    return DPoint3d.Zero;
                }
            }
            // vec3 lies horizontal and at right angles to CD, so the plane through C with that
            // normal is the vertical plane that holds CD.
            DVector3d vec3 = vec1.CrossProduct(DVector3d.UnitZ);
            DVector3d vec4 = vec3.CrossProduct(vec1);

            //通过C D两点和CD直线垂直面 的一个面
            DPlane3d plane = new DPlane3d(pointC, vec3);

            // oriA is A minus (A minus B), which is B, so the ray starts at B and runs toward A.
            // Example: A=(10,0,0), B=(4,0,0) gives vec2=(6,0,0) and oriA=(4,0,0).
            DVector3d vec2 = pointA - pointB;       //定义向量1  和向量2  用于构建延长线
            DPoint3d oriA = DPoint3d.Add(pointA, -vec2);
            DRay3d ray2 = new DRay3d(oriA, vec2);  //定义从A点延长线到B点

            // The plane is vertical, so the hit is the XY crossing of line AB with line CD, taken
            // at AB's height rather than CD's.
            DPoint3d v4 = DPlane3dRayIntersectPoint(plane, ray2);

            //线段方式 求AB CD方向（点是否在线段内）
            if (isInLineAB)
            {
                double a = pointA.Distance(v4);
                double b = pointB.Distance(v4);
                double ab = pointA.Distance(pointB);

                var excess = a + b - ab;
                if (Math.Abs(excess) < 0.1 && a != 0 && b != 0)
                {
                    // Same test against CD, using 3D distances, so a height gap between the hit
                    // and CD adds to the excess. CD is tested only when isInLineAB is also true.
                    if (isInLineCD)
                    {
                        a = pointC.Distance(v4);
                        b = pointD.Distance(v4);
                        ab = pointC.Distance(pointD);

                        excess = a + b - ab;
                        if (Math.Abs(excess) < 0.1 && a != 0 && b != 0)
                        {
                            return v4;
                        }

                        return DPoint3d.Zero;

                    }
                    else
                    {
                        return v4;
                    }

                }
                else
                {
                    return DPoint3d.Zero;
                }
            }
            else
            {
                // Without isInLineAB no range check is made, even if isInLineCD is true.
                return v4;
            }
        }

        /// <summary>
        /// Returns the point DPlane3d.Intersect writes for the line of the ray; the success flag it
        /// returns is not checked.
        /// </summary>
        private DPoint3d DPlane3dRayIntersectPoint(DPlane3d Plane, DRay3d ray1)
        {
            double d1;
            DPoint3d v1;
            DPlane3d.Intersect(Plane, ray1, out d1, out v1);
            return v1;
        }

        /// <summary>
        /// Returns the XY crossings of two line-string elements as points on lineStrA.
        /// IntersectionsXY fills curveVectorC with pieces of A and curveVectorD with matching
        /// pieces of B, one pair per index.
        /// </summary>
        public List<DPoint3d> CrossLineString(LineStringElement lineStrA, LineStringElement lineStrB)
        {
            List<DPoint3d> ps = new List<DPoint3d>();
            CurveVector curveVectorA = lineStrA.GetCurveVector();
            CurveVector curveVectorB = lineStrB.GetCurveVector();

            CurveVector curveVectorC = CurveVector.Create(CurveVector.BoundaryType.Open);
            CurveVector curveVectorD = CurveVector.Create(CurveVector.BoundaryType.Open);

            CurveCurve.IntersectionsXY(curveVectorC, curveVectorD, curveVectorA, curveVectorB);
            for (uint i = 0; i < curveVectorC.Count; ++i)
            {
                double fraction0 = 0.0;
                double fraction1 = 0.0;
                DPoint3d pointOnCurve0 = DPoint3d.Zero;
                DPoint3d pointOnCurve1 = DPoint3d.Zero;
                // Only pairs that reduce to a single point are kept, so overlapping stretches add
                // nothing.
                if (CurveCurve.IsSinglePointPair(curveVectorC, curveVectorD, i, out fraction0, out pointOnCurve0, out fraction1, out pointOnCurve1))
                {
                    // The two points share XY. A height gap between the lines of 10000 units or
                    // more drops the crossing.
                    if (Math.Abs(pointOnCurve0.Distance(pointOnCurve1)) < 10000)
                    {
                        ps.Add(pointOnCurve0);
                    }
                }
            }
            return ps;
        }

        /// <summary>
        /// Same as CrossLineString, except the curve vectors come from
        /// CurvePathQuery.ElementToCurveVector rather than the element's own GetCurveVector.
        /// </summary>
        public List<DPoint3d> CrossLineString2(LineStringElement lineStrA, LineStringElement lineStrB)
        {
            List<DPoint3d> ps = new List<DPoint3d>();
            CurveVector curveVectorA = CurvePathQuery.ElementToCurveVector(lineStrA);
            CurveVector curveVectorB = CurvePathQuery.ElementToCurveVector(lineStrB);

            CurveVector curveVectorC = CurveVector.Create(CurveVector.BoundaryType.Open);
            CurveVector curveVectorD = CurveVector.Create(CurveVector.BoundaryType.Open);

            CurveCurve.IntersectionsXY(curveVectorC, curveVectorD, curveVectorA, curveVectorB);
            for (uint i = 0; i < curveVectorC.Count; ++i)
            {
                double fraction0 = 0.0;
                double fraction1 = 0.0;
                DPoint3d pointOnCurve0 = DPoint3d.Zero;
                DPoint3d pointOnCurve1 = DPoint3d.Zero;
                if (CurveCurve.IsSinglePointPair(curveVectorC, curveVectorD, i, out fraction0, out pointOnCurve0, out fraction1, out pointOnCurve1))
                {
                    if (Math.Abs(pointOnCurve0.Distance(pointOnCurve1)) < 10000)
                    {
                        ps.Add(pointOnCurve0);
                    }
                }
            }
            return ps;
        }

        /// <summary>
        /// Intersects the two line strings as LinearElement objects from the linear geometry
        /// library and returns the intersection vertices. An empty list means no intersection. The
        /// order of the points is whatever GetVertices yields, and GetAreaCustom relies on the
        /// first one.
        /// </summary>
        public List<DPoint3d> CrossLineString3(LineStringElement lineStrA, LineStringElement lineStrB)
        {
            List<DPoint3d> crossings = new List<DPoint3d>();
            CurveVector cv1 = CurvePathQuery.ElementToCurveVector(lineStrA);
            CurveVector cv2 = CurvePathQuery.ElementToCurveVector(lineStrB);
            var line1 = LinearElement.CreateFromCurveVector(cv1, true);
            var line2 = LinearElement.CreateFromCurveVector(cv2, true);

            var intersection = line1.Intersect(line2);
            if (intersection.Count > 0)
            {
                crossings = intersection.GetVertices().ToList();
                // Distinct removes repeats as judged by DPoint3d equality, so a crossing reported
                // twice is counted once.
                crossings = crossings.Distinct().ToList();
            }

            return crossings;
        }

        /// <summary>
        /// 将三维点集转换为平面二维点集
        /// </summary>
        /// <param name="sjx2D"></param>
        /// <param name="dmx2D"></param>
        /// <param name="sjx3D"></param>
        /// <param name="dmx3D"></param>
        /// <returns></returns>
        private bool Point3Dto2D(out List<DPoint2d> sjx2D, out List<DPoint2d> dmx2D, List<DPoint3d> sjx3D, List<DPoint3d> dmx3D)
        {
            sjx2D = new List<DPoint2d>();
            dmx2D = new List<DPoint2d>();

            DPoint3d P0 = new DPoint3d();
            P0.X = 0;
            P0.Y = 0;
            P0.Z = 0;
            DVector3d vx = DVector3d.UnitX;
            DVector3d vz = DVector3d.UnitZ;

            bool Is3D = false;

            // With vx as X and vz as Z, vy is X cross Z, which is minus Y. The projection
            // therefore zeroes Y, and each point becomes its X and Z.
            List<DPoint3d> sjx = LinestringProjectonPlane(P0, vx, vz, sjx3D, Is3D);
            List<DPoint3d> dmx = LinestringProjectonPlane(P0, vx, vz, dmx3D, Is3D);

            foreach (var v in sjx)
            {
                DPoint2d p = new DPoint2d();
                p.X = v.X;
                p.Y = v.Z;
                sjx2D.Add(p);
            }

            foreach (var v in dmx)
            {
                DPoint2d p = new DPoint2d();
                p.X = v.X;
                p.Y = v.Z;
                dmx2D.Add(p);
            }
            if (dmx2D.Count != 0 && sjx2D.Count != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 将三维点集转换到任意平面坐标系并投影
        /// </summary>
        /// <param name="p0">假定坐标系原点</param>
        /// <param name="vx">假定坐标系Ｘ方向</param>
        /// <param name="vz">假定坐标系Ｚ方向</param>
        /// <param name="Pts">三维点集</param>
        /// <param name="Is3D">是否为三维坐标系</param>
        /// <returns></returns>
        public List<DPoint3d> LinestringProjectonPlane(DPoint3d p0, DVector3d vx, DVector3d vz, List<DPoint3d> Pts, bool Is3D)
        {
            List<DPoint3d> output = new List<DPoint3d>();//声明输出

            // vy is at right angles to both given axes and serves as the projection direction and
            // plane normal. If vx and vz are parallel, it is zero.
            DVector3d vy = vx.CrossProduct(vz);//计算得到Y轴方向

            DPlane3d Plane1 = new DPlane3d(p0, vy);  // 平面 以假定原点和假定方向为参数

            DPoint3d V1;
            V1 = new DPoint3d();
            for (int i = 0; i < Pts.Count; i++)  // 遍历所有点集
            {
                DRay3d ray1 = new DRay3d(Pts[i], vy);  // 直线 以遍历的各点为长点 假定Y轴方向为参数
                double d1; DPoint3d v;
                if (DPlane3d.Intersect(Plane1, ray1, out d1, out v))   // 如果假定平面与直线相交
                {
                    if (Is3D == false) //如果要求二维
                    {
                        // Length times the cosine of the angle to each axis gives the component
                        // along that axis when vx and vz are unit and perpendicular. Example: p0
                        // at the origin and projected point (3,0,4): length 5, cos to X 0.6, cos
                        // to Z 0.8, giving X=3 and Z=4.
                        DVector3d offset = new DVector3d(p0, v);
                        double offsetLength = p0.Distance(v);

                        Angle a01 = offset.AngleTo(vx);
                        Angle a02 = offset.AngleTo(vz);
                        V1.X = offsetLength * a01.Cos;
                        V1.Z = offsetLength * a02.Cos;
                    }
                    else
                    {
                        // V1 is a struct, so each Add stores a copy. Y stays 0 in 2D mode because
                        // only X and Z are ever assigned there.
                        V1 = v;    //返回三维点   直接返回平面
                    }
                    output.Add(V1);
                }
            }
            return output;
        }
        #endregion

        #region 采集属性表名称
        /// <summary>
        /// Lists the EC class name of every instance on the element, in the manager's order,
        /// repeats included.
        /// </summary>
        public List<string> GetPropertiesFromElement(Element element)
        {
            List<string> classNames = new List<string>();

            foreach (var v in DgnECManager.Manager.GetElementProperties(element, ECQueryProcessFlags.IncludeInherited | ECQueryProcessFlags.IncludeInheritedDerived))
            {
                classNames.Add(v.ClassDefinition.Name);
            }
            return classNames;
        }
        #endregion

        /// <summary>
        /// Rotates a point list into a working frame for the area sums. It turns about Z through
        /// the origin by the angle between vec and X, then by -90 degrees about X, and sets every Z
        /// to the average Z. The line string is built in GeometryHelper.DgnModel3d only as a
        /// carrier for the transforms and is not added.
        /// </summary>
        List<DPoint3d> TransFormCustom(List<DPoint3d> pts, DVector3d vec)
        {
            LineStringElement lines2 = new LineStringElement(GeometryHelper.DgnModel3d, null, pts.ToArray());
            DPoint3d origin = DPoint3d.Zero;
            //先这个点绕Z轴旋转
            int c = 1;
            // AngleTo is unsigned, so the sign of vec.Y picks the direction of the turn about Z.
            if (vec.Y < 0)
            {
                c = -1;
            }
            Angle a = vec.AngleTo(DVector3d.UnitX);
            TransformInfo ti = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(DVector3d.UnitZ, c * a), origin));
            lines2.ApplyTransform(ti);

            //绕X轴旋转
            a = Angle.FromDegrees(-90);
            // Under the right-hand rule, -90 degrees about X maps (x, y, z) to (x, z, -y). Former
            // heights become Y, which is what GetAreaCustom measures.
            ti = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(DVector3d.UnitX, a), origin));
            lines2.ApplyTransform(ti);


            List<DPoint3d> tempPoints = new List<DPoint3d>();
            // Points are read back from the transformed element's curve vector, one line-string
            // primitive at a time.
            foreach (var v in lines2.GetCurveVector())
            {
                List<DPoint3d> v2 = new List<DPoint3d>();
                v.TryGetLineString(v2);
                tempPoints.AddRange(v2);
            }

            List<double> ZDatas = new List<double>();
            foreach (var v in tempPoints)
            {
                ZDatas.Add(v.Z);
            }
            // Every point is put at the mean Z, so all points lie at one depth. With no points
            // read back, Average has nothing to average and throws.
            double average = ZDatas.Average();


            List<DPoint3d> outputs = new List<DPoint3d>();
            foreach (var v in tempPoints)
            {
                DPoint3d test = new DPoint3d(v.X, v.Y, average);
                outputs.Add(test);
            }

            return outputs;
        }

        /// <summary>
        /// Rotates a point list by -90 degrees about X first, then about Z by the signed angle
        /// between vec and X. Unlike TransFormCustom, it keeps each point's own Z.
        /// </summary>
        List<DPoint3d> TransFormToSection(List<DPoint3d> pts, DVector3d vec)
        {
            LineStringElement lines2 = new LineStringElement(GeometryHelper.DgnModel3d, null, pts.ToArray());

            //绕X轴旋转
            Angle a = Angle.FromDegrees(90);
            TransformInfo ti = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(DVector3d.UnitX, -a), DPoint3d.Zero));
            lines2.ApplyTransform(ti);
            //先这个点绕Z轴旋转
            a = vec.AngleTo(DVector3d.UnitX);
            // The turn below is by minus a, so the final angle is positive when vec.Y > 0 and
            // negative otherwise.
            if (vec.Y > 0)
            {
                a = -a;
            }
            ti = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(DVector3d.UnitZ, -a), DPoint3d.Zero));
            lines2.ApplyTransform(ti);



            List<DPoint3d> tempPoints = new List<DPoint3d>();
            foreach (var v in lines2.GetCurveVector())
            {
                List<DPoint3d> v2 = new List<DPoint3d>();
                v.TryGetLineString(v2);
                tempPoints.AddRange(v2);
            }

            return tempPoints;
        }

        /// <summary>
        /// 绘制文字
        /// </summary>
        /// <param name="dgnModel">模型</param>
        /// <param name="startPoint">绘制文字起始点</param>
        /// <param name="noteStr">绘制文字内容</param>
        /// <param name="textStyle">文字样式</param>
        /// <param name="elementTemplate">绘制文字模板</param>
        public Element DrawTextAnnotation2(DgnModel dgnModel, DPoint3d startPoint, string noteStr, DgnTextStyle textStyle, DVector3d vec, Element elementTemplate)
        {
            TextBlock textBlock = new TextBlock(textStyle, dgnModel);
            textBlock.SetUserOrigin(startPoint);
            DMatrix3d rotMat = DMatrix3d.Rotation(DVector3d.UnitX, Angle.FromDegrees(90));
            textBlock.SetOrientation(rotMat);
            textBlock.AppendText(noteStr);

            TextHandlerBase textElem = TextHandlerBase.CreateElement(elementTemplate, textBlock);

            DVector3d vecXY = new DVector3d(vec.X, vec.Y);
            Angle angleX = vecXY.AngleTo(DVector3d.UnitX);
            DVector3d vecPedal = DVector3d.UnitX.CrossProduct(vecXY);  //向量1  X轴垂线
            vecPedal.TryNormalize(out vecPedal);

            rotMat = DMatrix3d.Rotation(vecPedal, angleX);
            TransformInfo ti1 = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(rotMat, startPoint));
            textElem.ApplyTransform(ti1);

            // vecXY lies flat, so angleZ is 90 degrees, about vecXY cross Z, which is the upright
            // text's normal. This turns the baseline from vecXY to +Z, so the text reads upward in
            // the same vertical plane.
            Angle angleZ = DVector3d.UnitZ.AngleTo(vecXY);
            vecPedal = vecXY.CrossProduct(DVector3d.UnitZ);
            vecPedal.TryNormalize(out vecPedal);
            rotMat = DMatrix3d.Rotation(vecPedal, angleZ);
            TransformInfo ti2 = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(rotMat, startPoint));
            textElem.ApplyTransform(ti2);


            return textElem;
        }

        /// <summary>
        /// Draws a dimension across pt1 and pt2 offset along vec. It makes a distance label,
        /// extension lines, a slanted tick at each end and a line from pt1 to 0.8 units above pt2.
        /// The label text is the pt1-pt2 distance in master units with two decimals. The elements
        /// are returned, not added.
        /// </summary>
        public List<Element> CreateDimension(DPoint3d pt1, DPoint3d pt2, DVector3d vec)
        {
            DgnTextStyle dirTextStyle = GetTextStyle(GeometryHelper.DgnModel3d, "secDimension");
            double uorPerMeter = GeometryHelper.DgnModel3d.GetModelInfo().UorPerMaster;
            var dis = pt1.Distance(pt2);
            // Points closer than 0.1 master units get no dimension.
            if (dis / uorPerMeter < 0.1)
            {
                return new List<Element>();
            }
            var disStr = (dis / uorPerMeter).ToString("f2");

            DVector3d vec2 = new DVector3d(pt2, pt1);
            vec2.TryNormalize(out vec2);

            // Extension line ends, 0.2 units out along vec from each point.
            var p1 = DPoint3d.Add(pt1, vec, 0.2 * uorPerMeter);
            var p2 = DPoint3d.Add(pt2, vec, 0.2 * uorPerMeter);

            // The label sits 0.3 units out from pt2 and reads upward through DrawTextAnnotation2
            // with -vec as its direction.
            var startPoint = DPoint3d.Add(p2, vec, 0.1 * uorPerMeter);
            var labelText = DrawTextAnnotation2(GeometryHelper.DgnModel3d, startPoint, disStr, dirTextStyle, -vec, null);
            var line1 = DrawLineAnnotation(GeometryHelper.DgnModel3d, pt1, p1, null);
            var line2 = DrawLineAnnotation(GeometryHelper.DgnModel3d, pt2, p2, null);

            // Moving back 0.2 units returns p1 and p2 to pt1 and pt2, so the ticks and the final
            // line start on the measured points.
            p1 = DPoint3d.Add(p1, vec, -0.2 * uorPerMeter);
            p2 = DPoint3d.Add(p2, vec, -0.2 * uorPerMeter);

            // Each tick runs from +0.1 to -0.1 units along both vec and vec2, a 45 degree stroke
            // through the point when vec and vec2 are perpendicular.
            var p11 = DPoint3d.Add(p1, vec, 0.1 * uorPerMeter, vec2, 0.1 * uorPerMeter);
            var p12 = DPoint3d.Add(p1, vec, -0.1 * uorPerMeter, vec2, -0.1 * uorPerMeter);
            var p13 = DPoint3d.Add(p2, vec, 0.1 * uorPerMeter, vec2, 0.1 * uorPerMeter);
            var p14 = DPoint3d.Add(p2, vec, -0.1 * uorPerMeter, vec2, -0.1 * uorPerMeter);

            // Built from p2 after the reset, so it is pt2 raised 0.8 units.
            var p15 = DPoint3d.Add(p2, DVector3d.UnitZ, 0.8 * uorPerMeter);

            var line4 = DrawLineAnnotation(GeometryHelper.DgnModel3d, p1, p15, null);
            var line5 = DrawLineAnnotation(GeometryHelper.DgnModel3d, p11, p12, null);
            var line6 = DrawLineAnnotation(GeometryHelper.DgnModel3d, p13, p14, null);

            return new List<Element>() { labelText, line1, line2, line4, line5, line6 };
        }

        /// <summary>
        /// Draws a dimension above two points. Both are raised 0.2 master units, and extension
        /// lines rise 0.7 more. The dimension line sits 0.5 above the raised points, with slanted
        /// end ticks and a label laid along vec. Example: pt1=(0,0,0), pt2=(10,0,0) give label
        /// "10.00", extension lines from Z 0.2 to 0.9 and the dimension line at Z 0.7.
        /// </summary>
        public List<Element> CreateDimension(DPoint3d pt1, DPoint3d pt2)
        {
            DgnTextStyle dirTextStyle = GetTextStyle(GeometryHelper.DgnModel3d, "secDimension");
            double uorPerMeter = GeometryHelper.DgnModel3d.GetModelInfo().UorPerMaster;
            // Raised before the length check, which does not change the distance since both points
            // move equally.
            pt1 = DPoint3d.Add(pt1, DVector3d.UnitZ, 0.2 * uorPerMeter);
            pt2 = DPoint3d.Add(pt2, DVector3d.UnitZ, 0.2 * uorPerMeter);

            var dis = pt1.Distance(pt2);
            if (dis / uorPerMeter < 0.1)
            {
                return new List<Element>();
            }
            var disStr = (dis / uorPerMeter).ToString("f2");

            DVector3d vec = new DVector3d(pt2, pt1);
            vec.TryNormalize(out vec);




            var p1 = DPoint3d.Add(pt1, DVector3d.UnitZ, 0.7 * uorPerMeter);
            var p2 = DPoint3d.Add(pt2, DVector3d.UnitZ, 0.7 * uorPerMeter);

            // The label starts 0.1 above the extension tops and a quarter of the distance along
            // vec from pt2.
            var startPoint = DPoint3d.Add(p2, DVector3d.UnitZ, 0.1 * uorPerMeter, vec, dis / 4);
            var labelText = DrawTextAnnotation(GeometryHelper.DgnModel3d, startPoint, disStr, dirTextStyle, vec, null);
            var line1 = DrawLineAnnotation(GeometryHelper.DgnModel3d, pt1, p1, null);
            var line2 = DrawLineAnnotation(GeometryHelper.DgnModel3d, pt2, p2, null);

            // Lowered 0.2 units from the extension tops, giving the dimension line's height.
            p1 = DPoint3d.Add(p1, DVector3d.UnitZ, -0.2 * uorPerMeter);
            p2 = DPoint3d.Add(p2, DVector3d.UnitZ, -0.2 * uorPerMeter);

            var p11 = DPoint3d.Add(p1, DVector3d.UnitZ, 0.1 * uorPerMeter, vec, 0.1 * uorPerMeter);
            var p12 = DPoint3d.Add(p1, DVector3d.UnitZ, -0.1 * uorPerMeter, vec, -0.1 * uorPerMeter);
            var p13 = DPoint3d.Add(p2, DVector3d.UnitZ, 0.1 * uorPerMeter, vec, 0.1 * uorPerMeter);
            var p14 = DPoint3d.Add(p2, DVector3d.UnitZ, -0.1 * uorPerMeter, vec, -0.1 * uorPerMeter);

            var line3 = DrawLineAnnotation(GeometryHelper.DgnModel3d, p1, p2, null);
            var line4 = DrawLineAnnotation(GeometryHelper.DgnModel3d, p11, p12, null);
            var line5 = DrawLineAnnotation(GeometryHelper.DgnModel3d, p13, p14, null);

            return new List<Element>() { labelText, line1, line2, line3, line4, line5 };
        }

        /// <summary>
        /// Draws a design-elevation marker beside pt2. It makes a leader polyline out along the
        /// side's direction, a label with pt1's height to three decimals and a downward-pointing
        /// triangle. It returns the polyline, label and triangle in that order.
        /// </summary>
        public List<Element> DrawDesignElevation(DPoint3d pt1, DPoint3d pt2, ZenmenexData.SecSectionParam secParam, bool isRight = true, bool isDitch = false, double offset = 1.5)
        {
            List<Element> output = new List<Element>();
            DgnTextStyle dirTextStyle = GetTextStyle(GeometryHelper.DgnModel3d, "secDimension");
            double uorPerMeter = GeometryHelper.DgnModel3d.GetModelInfo().UorPerMaster;
            // The label uses pt1's original height, read before pt1 is reassigned below.
            var hei = Math.Round(pt1.Z / uorPerMeter, 3);

            DVector3d vec = secParam.NormalVec;

            if (isRight)
            {
                vec = -vec;
            }
            // From here pt1 is the marker base: pt2 moved offset master units along vec.
            pt1 = DPoint3d.Add(pt2, vec, offset * uorPerMeter);
            List<DPoint3d> pointList = new List<DPoint3d>();
            DPoint3d p1 = DPoint3d.Add(pt1, vec, 1.0 * uorPerMeter);
            pointList.Add(p1);
            p1 = DPoint3d.Add(p1, vec, 3.0 * uorPerMeter);
            pointList.Add(p1);
            // The ditch variant raises the last vertex 1 unit, then adds a point 0.2 further out
            // and 0.3 lower.
            if (isDitch)
            {
                p1.Z = p1.Z + 1.0 * uorPerMeter;
                pointList.Add(p1);
                p1 = DPoint3d.Add(p1, vec, 0.2 * uorPerMeter, DVector3d.UnitZ, -0.3 * uorPerMeter);
                pointList.Add(p1);
            }

            var line3 = new LineStringElement(GeometryHelper.DgnModel3d, null, pointList.ToArray());

            p1 = DPoint3d.Add(pt1, vec, 1.3 * uorPerMeter, DVector3d.UnitZ, 0.2 * uorPerMeter);
            // In both branches sign * vec equals -secParam.NormalVec, so the label always reads
            // the same way. Only its position changes, 1.3 or 3.0 units out.
            int sign = 1;
            if (!isRight)
            {
                p1 = DPoint3d.Add(pt1, vec, 3.0 * uorPerMeter, DVector3d.UnitZ, 0.2 * uorPerMeter);
                sign = -1;
            }

            var labelText = DrawTextAnnotation(GeometryHelper.DgnModel3d, p1, hei.ToString("f3"), dirTextStyle, sign * vec, null);

            DPoint3d[] pts = new DPoint3d[4];
            // -4.2 then +5.2 puts pts[0] 1.0 unit out from the base, at the polyline's first
            // vertex. The top corners lie ±0.2 along vec and 0.3464 up, so every side is about 0.4
            // units: an equilateral triangle with its apex at pts[0]. pts[3] closes it.
            pt1 = DPoint3d.Add(pt1, vec, -4.2 * uorPerMeter);
            pts[0] = DPoint3d.Add(pt1, vec, 5.2 * uorPerMeter);
            pts[1] = DPoint3d.Add(pts[0], vec, 0.2 * uorPerMeter, DVector3d.UnitZ, 0.3464 * uorPerMeter);
            pts[2] = DPoint3d.Add(pts[0], vec, -0.2 * uorPerMeter, DVector3d.UnitZ, 0.3464 * uorPerMeter);
            pts[3] = pts[0];
            LineStringElement line2 = new LineStringElement(GeometryHelper.DgnModel3d, null, pts);

            output.Add(line3);
            output.Add(labelText);
            output.Add(line2);

            return output;
        }
        //draw text
        public Element WriteTextString(string displayText, DPoint3d drawStartPoint, DgnModel dgnModel, DgnTextStyle txtStyle, DVector3d normalVec)
        {
            TextBlock textBlock = new TextBlock(txtStyle, dgnModel);

            textBlock.AppendText(displayText);
            TextHandlerBase textElem = TextHandlerBase.CreateElement(null, textBlock);
            Angle angle;
            angle = DVector3d.UnitX.AngleTo(normalVec);

            int sign = 1;
            if (normalVec.Y < 0)
            {
                sign = -1;
            }
            // AngleTo is unsigned, so normalVec.Y's sign chooses the turn direction.
            TransformInfo transInfo1 = new TransformInfo(DTransform3d.FromMatrixAndTranslation(DMatrix3d.Rotation(DVector3d.UnitZ, sign * angle), drawStartPoint));

            textElem.ApplyTransform(transInfo1);

            TransformInfo transInfo2 = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(normalVec, Angle.FromDegrees(90)), drawStartPoint));


            textElem.ApplyTransform(transInfo2);

            return textElem;
        }
        //draw text
        public Element WriteTextStringXY(string displayText, DPoint3d drawStartPoint, DgnModel dgnModel, DgnTextStyle txtStyle, DVector3d normalVec)
        {
            TextBlock textBlock = new TextBlock(txtStyle, dgnModel);

            textBlock.AppendText(displayText);
            TextHandlerBase textElem = TextHandlerBase.CreateElement(null, textBlock);
            Angle angle;
            angle = DVector3d.UnitX.AngleTo(normalVec);

            int sign = 1;
            if (normalVec.Y < 0)
            {
                sign = -1;
            }
            TransformInfo transInfo1 = new TransformInfo(DTransform3d.FromMatrixAndTranslation(DMatrix3d.Rotation(DVector3d.UnitZ, sign * angle), drawStartPoint));

            textElem.ApplyTransform(transInfo1);

            return textElem;
        }

        /// <summary>
        /// Marks a point's horizontal distance from a centre point. It draws a vertical line from 2
        /// to 7 units above the centre's height at the mark's XY, with an optional name and an
        /// optional "Hsg" elevation label. It adds the distance text with an underline and a short
        /// slanted stroke. Lengths use BELLEROUtil.UorPerMeter.
        /// </summary>
        public List<Element> DrawDistanceToCenter(DPoint3d markPt, DPoint3d ptCentre, DVector3d normalVec, string markName = "", bool markElevation = true)
        {
            double uor = BELLEROUtil.UorPerMeter();
            DgnTextStyle dirTextStyle = GetTextStyle(GeometryHelper.DgnModel3d);
            var p1 = ptCentre;
            p1.Z = markPt.Z;
            var vec1 = markPt - p1;
            vec1.TryNormalize(out vec1);
            // The angle is between the horizontal centre-to-mark direction and normalVec. Within 5
            // degrees, AntiNormal is set and sign becomes -1, putting the distance text and
            // strokes on the side toward the centre.
            var angle = vec1.AngleTo(normalVec);
            bool AntiNormal = true;
            if (angle.Degrees > 5)
            {
                AntiNormal = false;
            }
            int sign = 1;
            if (AntiNormal)
            {
                sign = -1;
            }

            // The line is placed at the mark's XY but at the centre's height.
            p1 = markPt;
            p1.Z = ptCentre.Z;
            var p2 = DPoint3d.Add(p1, DVector3d.UnitZ, 2.0 * uor);
            var p3 = DPoint3d.Add(p2, DVector3d.UnitZ, 5.0 * uor);
            List<Element> output = new List<Element>();
            var line = BELLEROUtil.CreateLine(p3, p2, GeometryHelper.DgnModel3d);
            output.Add(line);
            DPoint3d p4;




            // An empty markName skips the name label.
            if (markName != "")
            {
                p4 = DPoint3d.Add(p3, DVector3d.UnitZ, 0.5 * uor, -normalVec, 0.2 * uor);
                var t = WriteTextString(markName, p4, GeometryHelper.DgnModel3d, dirTextStyle, normalVec);
                output.Add(t);
            }
            if (markElevation)
            {
                var p5 = DPoint3d.Add(p2, -normalVec, 0.4 * uor);
                var expStr = "Hsg" + (markPt.Z / uor).ToString("f3");
                var t2 = WriteTextString(expStr, p5, GeometryHelper.DgnModel3d, dirTextStyle, normalVec);

                // Axis -(Z cross normalVec) turns the upright text's baseline from normalVec to
                // +Z, so the elevation label reads upward beside the line, pivoting at p5.
                TransformInfo transInfo2 = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(-DVector3d.UnitZ.CrossProduct(normalVec), Angle.FromDegrees(90)), p5));
                t2.ApplyTransform(transInfo2);
                output.Add(t2);

            }


            p4 = DPoint3d.Add(p3, sign * normalVec, 1.5 * uor);
            // p2 shares the mark's XY, so this is the horizontal distance to the centre. Example:
            // 12.3456 rounds to 12.346 and then to 12.3 with markElevation, shown as "12.300".
            // Without markElevation it rounds to 12.35, shown as "12.350".
            var distanceToCentre = Math.Round(ptCentre.DistanceXY(p2) / uor, 3);
            if (markElevation)
            {
                distanceToCentre = Math.Round(distanceToCentre, 1);
            }
            else
            {
                distanceToCentre = Math.Round(distanceToCentre, 2);
            }

            var distanceStr = distanceToCentre.ToString("f3");

            // With AntiNormal, the text starts 1.5 units along sign * normalVec from the line top;
            // otherwise it starts at the top itself.
            if (AntiNormal)
            {
                var t3 = WriteTextString(distanceStr, p4, GeometryHelper.DgnModel3d, dirTextStyle, normalVec);
                output.Add(t3);
            }
            else
            {
                var t4 = WriteTextString(distanceStr, p3, GeometryHelper.DgnModel3d, dirTextStyle, normalVec);
                output.Add(t4);
            }
            // Both ends drop 0.4 units to form the underline. p3 stays lowered for the stroke
            // below.
            p4 = DPoint3d.Add(p4, -DVector3d.UnitZ, 0.4 * uor);
            p3 = DPoint3d.Add(p3, -DVector3d.UnitZ, 0.4 * uor);
            line = BELLEROUtil.CreateLine(p4, p3, GeometryHelper.DgnModel3d);
            output.Add(line);

            // The short stroke starts 0.7 units along sign * normalVec and 0.1 lower, and ends at
            // the lowered p3.
            p4 = DPoint3d.Add(p3, sign * normalVec, 0.7 * uor, -DVector3d.UnitZ, 0.1 * uor);
            line = BELLEROUtil.CreateLine(p4, p3, GeometryHelper.DgnModel3d);
            output.Add(line);
            return output;
        }

        /// <summary>
        /// Labels the slope between two points as "1:n", or as a percentage when the slope is
        /// shallow. An optional arrow is drawn under the label. It returns an empty list when the
        /// points share XY or height.
        /// </summary>
        public List<Element> DrawSlopeRate(DPoint3d pt1, DPoint3d pt2, DVector3d NormalVec, bool markArrow = false)
        {
            List<Element> output = new List<Element>();
            // The points are swapped when pt1-to-pt2 points more than 90 degrees away from
            // NormalVec, so pt1 is always on the side NormalVec points from.
            if (NormalVec.AngleTo(pt2 - pt1).Degrees > 90)
            {
                var temp = pt1;
                pt1 = pt2;
                pt2 = temp;
            }

            DPoint3d p1 = new DPoint3d(pt1.X, pt1.Y);
            DPoint3d p2 = new DPoint3d(pt2.X, pt2.Y);
            double distance = p1.Distance(p2);
            double height = Math.Abs(pt1.Z - pt2.Z);
            if (distance == 0 || height == 0) return output;

            // Run over rise, rounded to two decimals; the units cancel. Example: run 15, rise 10
            // gives "1:1.5". Run 30, rise 2 gives 15, which is over 10, so the label is 2/30
            // formatted with P0, about 7 percent in the current culture's format.
            double ratio = Math.Round(distance / height, 2);
            double uorPerMeter = GeometryHelper.DgnModel3d.GetModelInfo().UorPerMaster;
            string slopeLabel;
            slopeLabel = "1:" + ratio.ToString();
            if (ratio > 10)
            {
                slopeLabel = (height / distance).ToString("P0");
            }

            DgnTextStyle dirTextStyle = GetTextStyle(GeometryHelper.DgnModel3d, "secDimension");
            var dis = pt1.Distance(pt2);
            DVector3d vec = new DVector3d(pt2, pt1);
            vec.TryNormalize(out vec);

            // This text is built at the origin only to measure the label's width and is not
            // returned.
            TextBlock textBlock = new TextBlock(dirTextStyle, Session.Instance.GetActiveDgnModel());
            textBlock.SetUserOrigin(DPoint3d.Zero);
            DMatrix3d rotMat = DMatrix3d.Rotation(DVector3d.UnitX, Angle.FromDegrees(90));
            textBlock.SetOrientation(rotMat);
            textBlock.AppendText(slopeLabel);
            TextHandlerBase textElem = TextHandlerBase.CreateElement(null, textBlock);
            DRange3d range1;
            textElem.CalcElementRange(out range1);
            // Steps back from pt1 by half the pt1-pt2 distance plus half the label width. When vec
            // runs from pt2 toward pt1, the label straddles the midpoint, lifted 0.3 units.
            var startPoint = DPoint3d.Add(pt1, -vec, dis / 2 + range1.XSize / 2, DVector3d.UnitZ, 0.3 * uorPerMeter);
            if (markArrow) startPoint.Z += 0.1 * uorPerMeter;
            var labelText = DrawTextAnnotation(GeometryHelper.DgnModel3d, startPoint, slopeLabel, dirTextStyle, vec, null);
            output.Add(labelText);

            // The arrow shaft starts 0.2 below and 0.2 behind the label start and runs 0.8 units
            // along vec.
            if (markArrow)
            {
                var pt = DPoint3d.Add(startPoint, -DVector3d.UnitZ, 0.2 * uorPerMeter, -vec, 0.2 * uorPerMeter);
                var pt3 = DPoint3d.Add(pt, vec, 0.8 * uorPerMeter);
                var line1 = BELLEROUtil.CreateLine(pt, pt3, GeometryHelper.DgnModel3d);
                output.Add(line1);

                // The head stroke goes at the shaft's vec end when pt1 is lower, and at its start
                // otherwise. It slants back 0.4 units and down 0.05.
                if (pt1.Z < pt2.Z)
                {
                    pt = DPoint3d.Add(pt3, -vec, 0.4 * uorPerMeter, -DVector3d.UnitZ, 0.05 * uorPerMeter);
                    line1 = BELLEROUtil.CreateLine(pt, pt3, GeometryHelper.DgnModel3d);
                    output.Add(line1);
                }
                else
                {
                    pt3 = DPoint3d.Add(pt, vec, 0.4 * uorPerMeter, -DVector3d.UnitZ, 0.05 * uorPerMeter);
                    line1 = BELLEROUtil.CreateLine(pt, pt3, GeometryHelper.DgnModel3d);
                    output.Add(line1);
                }
            }

            return output;
        }


        /// <summary>
        /// Creates upright text at startPoint whose baseline runs along vec: first turned to vec's
        /// heading, then tilted to its slope. Example: vec=(0,1,1)/√2 gives vecXY=(0,0.707,0). That
        /// is a 90 degree turn about Z moving the baseline from X to Y, then a 45 degree turn about
        /// X raising it to vec. The element is returned, not added.
        /// </summary>
        public Element DrawTextAnnotation(DgnModel dgnModel, DPoint3d startPoint, string noteStr, DgnTextStyle textStyle, DVector3d vec, Element elementTemplate)
        {
            TextBlock textBlock = new TextBlock(textStyle, dgnModel);
            textBlock.SetUserOrigin(startPoint);
            DMatrix3d rotMat = DMatrix3d.Rotation(DVector3d.UnitX, Angle.FromDegrees(90));
            textBlock.SetOrientation(rotMat);
            textBlock.AppendText(noteStr);

            TextHandlerBase textElem = TextHandlerBase.CreateElement(elementTemplate, textBlock);

            DVector3d vecXY = new DVector3d(vec.X, vec.Y);
            Angle angleX = vecXY.AngleTo(DVector3d.UnitX);
            DVector3d vecPedal = DVector3d.UnitX.CrossProduct(vecXY);  //向量1  X轴垂线
            vecPedal.TryNormalize(out vecPedal);

            rotMat = DMatrix3d.Rotation(vecPedal, angleX);
            TransformInfo ti1 = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(rotMat, startPoint));
            textElem.ApplyTransform(ti1);

            Angle angleZ = vec.AngleTo(vecXY);
            vecPedal = vecXY.CrossProduct(vec);
            vecPedal.TryNormalize(out vecPedal);
            rotMat = DMatrix3d.Rotation(vecPedal, angleZ);
            TransformInfo ti2 = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(rotMat, startPoint));
            textElem.ApplyTransform(ti2);


            return textElem;
        }

        /// <summary>
        /// Computes fill and cut area for one section. It builds a design outline from the right
        /// slope points reversed, insertPs and the left slope points, and cuts the outline and the
        /// ground line at their crossings. Both are rotated by TransFormCustom and passed to
        /// GetAreaCustom. It returns false only when a slope list is empty or the outline has under
        /// two points.
        /// </summary>
        private bool GetFillAndCutArea(ZenmenexData.SecSectionParam secParam, List<DPoint3d> insertPs, out double fillArea, out double cutArea)
        {
            fillArea = 0;
            cutArea = 0;
            List<DPoint3d> ps = new List<DPoint3d>();
            foreach (var v in secParam.RightSlopeAreaPts)
            {
                ps.Add(v);
            }

            if (ps.Count == 0)
            {
                return false;
            }
            // ps is a copy, so reversing it and replacing its ends below leaves secParam's lists
            // unchanged.
            ps.Reverse();

            // insertPs go through BELLEROUtil.GetUORPoint while the slope points are used as
            // stored.
            foreach (var v in insertPs)
            {
                ps.Add(BELLEROUtil.GetUORPoint(v));
            }

            List<DPoint3d> leftPoints = new List<DPoint3d>();
            foreach (var v in secParam.LeftSlopeAreaPts)
            {
                leftPoints.Add(v);
            }
            if (leftPoints.Count == 0)
            {
                return false;
            }
            ps.AddRange(leftPoints);

            var dmx = secParam.DMXpts;

            List<DPoint3d> points = new List<DPoint3d>();

            foreach (var v in ps)
            {
                points.Add(v);
            }

            // Each end is pushed 1000 units along its end segment's direction, so crossings just
            // past the outline's ends are still found.
            if (ps.Count > 2)
            {
                DVector3d vec6 = new DVector3d(ps[1], ps[0]);
                vec6.TryNormalize(out vec6);
                DPoint3d pt6 = DPoint3d.Add(ps[0], vec6, 1000);
                points.Insert(0, pt6);

                vec6 = new DVector3d(ps[ps.Count - 2], ps[ps.Count - 1]);
                vec6.TryNormalize(out vec6);
                pt6 = DPoint3d.Add(ps[ps.Count - 1], vec6, 1000);
                points.Add(pt6);
            }

            if (points.Count < 2)
            {
                return false;
            }
            LineStringElement designLine = new LineStringElement(GeometryHelper.DgnModel3d, null, points.ToArray());
            LineStringElement groundLine = new LineStringElement(GeometryHelper.DgnModel3d, null, dmx.ToArray());
            List<DPoint3d> pts1 = CrossLineString3(designLine, groundLine);

            List<DPoint3d> crossPoints = new List<DPoint3d>();
            // A crossing is kept if it lies on some design segment within 10000 units of slack.
            // One lying near several segments is added once per segment, and Distinct then drops
            // the repeats.
            for (int i = 0; i < points.Count - 1; i++)
            {
                double dis1 = points[i].Distance(points[i + 1]);
                foreach (var v in pts1)
                {
                    double dis2 = v.Distance(points[i]);
                    double dis3 = v.Distance(points[i + 1]);
                    if (Math.Abs(dis2 + dis3 - dis1) < 10000)
                    {
                        crossPoints.Add(v);
                    }
                }
            }
            crossPoints = crossPoints.Distinct().ToList();

            // Two or fewer crossings, two included, are replaced by the outline's own first and
            // last points.
            if (crossPoints.Count <= 2)
            {
                crossPoints.Clear();
                crossPoints.Insert(0, ps[0]);
                crossPoints.Add(ps[ps.Count - 1]);
            }

            List<int> segmentIndexes = new List<int>();
            // Collects ground segments that hold a crossing but not at either end vertex, since a
            // zero product means the crossing sits on a vertex.
            for (int i = 0; i < dmx.Count - 1; i++)
            {
                double dis1 = dmx[i].Distance(dmx[i + 1]);
                foreach (var v in crossPoints)
                {
                    double dis2 = dmx[i].Distance(v);
                    double dis3 = dmx[i + 1].Distance(v);
                    if (Math.Abs(dis2 + dis3 - dis1) < 10000 && dis2 * dis3 != 0)
                    {
                        segmentIndexes.Add(i);
                    }
                }
            }

            segmentIndexes = segmentIndexes.Distinct().ToList();

            segmentIndexes.Sort();

            // Ground is trimmed to the crossings. Example: crossings C0 and C1 found on segments 0
            // and 2 give [C1, dmx[1], dmx[2], C0]. Fewer than two segments leave the ground line
            // untouched.
            if (segmentIndexes.Count >= 2)
            {
                List<DPoint3d> groundPoints = new List<DPoint3d>();
                groundPoints.Add(crossPoints[crossPoints.Count - 1]);
                for (int i = segmentIndexes[0] + 1; i <= segmentIndexes[segmentIndexes.Count - 1]; i++)
                {
                    if (i < 0 || i >= dmx.Count)
                    {
                        continue;
                    }
                    groundPoints.Add(dmx[i]);
                }
                groundPoints.Add(crossPoints[0]);
                if (groundPoints.Count > 1)
                {
                    dmx = groundPoints;       //dmx is Ground Point      sjx is Design Line
                }
            }
            // The outline's ends are moved onto the first and last crossing, so both lines span
            // the same stretch.
            ps[0] = crossPoints[0];
            ps[ps.Count - 1] = crossPoints[crossPoints.Count - 1];

            List<DPoint3d> sjx3D = TransFormCustom(ps, secParam.NormalVec);
            List<DPoint3d> dmx3D = TransFormCustom(dmx, secParam.NormalVec);

            GetAreaCustom(sjx3D, dmx3D, out fillArea, out cutArea);
            return true;
        }

        /// <summary>
        /// Converts both lists through BELLEROUtil.GetMeterPoint and integrates each line's Z over
        /// its XY length with trapezoids. The difference goes to fill when the design total is
        /// larger, otherwise to cut. It always returns true.
        /// </summary>
        public bool GetAreaCustom2(List<DPoint3d> sjx3D, List<DPoint3d> dmx3D, out double fill, out double cut)
        {
            List<DPoint3d> sjx = new List<DPoint3d>();
            List<DPoint3d> dmx = new List<DPoint3d>();

            foreach (var v in sjx3D)
            {
                sjx.Add(BELLEROUtil.GetMeterPoint(v));
            }
            foreach (var v in dmx3D)
            {
                dmx.Add(BELLEROUtil.GetMeterPoint(v));
            }

            fill = 0;
            cut = 0;

            double SjxArea = 0;
            // Example: design points (0,0,2) and (10,0,2) give (2+2)*10/2 = 20. Ground at Z 1 over
            // the same run gives 10, so fill is 10. XY lengths are unsigned, so a segment that
            // doubles back still adds.
            for (int i = 0; i < sjx.Count - 1; i++)
            {
                DPoint3d T1 = new DPoint3d(sjx[i].X, sjx[i].Y);
                DPoint3d T2 = new DPoint3d(sjx[i + 1].X, sjx[i + 1].Y);
                double dis = T1.Distance(T2);
                SjxArea = SjxArea + (sjx[i].Z + sjx[i + 1].Z) * dis / 2;
            }

            double DmxArea = 0;
            for (int i = 0; i < dmx.Count - 1; i++)
            {
                DPoint3d T1 = new DPoint3d(dmx[i].X, dmx[i].Y);
                DPoint3d T2 = new DPoint3d(dmx[i + 1].X, dmx[i + 1].Y);
                double dis = T1.Distance(T2);
                DmxArea = DmxArea + (dmx[i].Z + dmx[i + 1].Z) * dis / 2;
            }

            double areaDifference = Math.Abs(SjxArea - DmxArea);
            areaDifference = Math.Round(areaDifference, 2);
            // Equal totals give cut 0 and fill 0.
            if (SjxArea > DmxArea)
            {
                fill = areaDifference;
            }
            else
            {
                cut = areaDifference;
            }



            return true;
        }

        /// <summary>
        /// Builds the height-difference and area labels for a section, stacked downward from the
        /// mark point and reading along -NormalVec. It also writes the nonzero areas back into
        /// secParam. A label and its field are skipped when that area is 0, so earlier values in
        /// FillDownArea, FillUpArea and CutArea then stay as they were.
        /// </summary>
        public List<Element> DrawAreaHeightdif(ZenmenexData.SecSectionParam secParam)
        {
            List<Element> output = new List<Element>();
            DgnTextStyle dirTextStyle = GetTextStyle(GeometryHelper.DgnModel3d, "secDimension");
            double uorPerMeter = GeometryHelper.DgnModel3d.GetModelInfo().UorPerMaster;
            DPoint3d markPt = secParam.MarkStationPosition;

            // A design elevation of exactly 0 means no height label.
            if (secParam.DesignElevation != 0)
            {
                markPt.Z = markPt.Z - 0.7 * uorPerMeter;
                double heightDif = Math.Round(secParam.DesignElevation - secParam.Elevation, 2);
                // Positive values get an explicit plus; negative ones carry their own minus.
                // Example: 1.234 - 0.5 rounds to 0.73, giving "h=+0.73".
                string heightStr = string.Format("h={0}{1}", heightDif > 0 ? "+" : "", heightDif);
                var heightText = DrawTextAnnotation(GeometryHelper.DgnModel3d, markPt, heightStr, dirTextStyle, -secParam.NormalVec, null);
                output.Add(heightText);
            }

            double fillArea = 0;
            double baseCutArea = 0;
            double baseFillArea = 0;
            double cutArea = 0;
            // The bool result is not read. A false result leaves both areas 0, so no labels
            // follow.
            GetFillAndCutArea(secParam, secParam.pavementAreaPts, out fillArea, out cutArea);
            // The base areas are computed only when either side is marked as fill; otherwise they
            // stay 0.
            if (secParam.leftIsFill || secParam.rightIsFill)
            {
                GetFillAndCutArea(secParam, secParam.BasePts, out baseFillArea, out baseCutArea);
            }

            if (baseFillArea != 0)
            {
                markPt.Z = markPt.Z - 0.5 * uorPerMeter;
                string areaStr = string.Format("A={0}{1}(土)", "+", baseFillArea);
                var areaText = DrawTextAnnotation(GeometryHelper.DgnModel3d, markPt, areaStr, dirTextStyle, -secParam.NormalVec, null);
                output.Add(areaText);
                secParam.FillDownArea = baseFillArea;
            }
            // Reports fill minus base fill. Example: fillArea 12 and baseFillArea 5 give a label
            // and FillUpArea of 7.
            if (fillArea != 0)
            {
                markPt.Z = markPt.Z - 0.5 * uorPerMeter;
                string areaStr = string.Format("A={0}{1}(基床底层土)", "+", fillArea - baseFillArea);
                var areaText = DrawTextAnnotation(GeometryHelper.DgnModel3d, markPt, areaStr, dirTextStyle, -secParam.NormalVec, null);
                output.Add(areaText);
                secParam.FillUpArea = fillArea - baseFillArea;
            }
            if (cutArea != 0)
            {
                markPt.Z = markPt.Z - 0.5 * uorPerMeter;
                string areaStr = string.Format("A={0}{1}(II)", "-", cutArea);
                var areaText = DrawTextAnnotation(GeometryHelper.DgnModel3d, markPt, areaStr, dirTextStyle, -secParam.NormalVec, null);
                output.Add(areaText);
                secParam.CutArea = cutArea;
            }
            return output;
        }

        /// <summary>
        /// Returns one unadded line string through the base points converted by GetUORPoint, or an
        /// empty list when there are none.
        /// </summary>
        public List<Element> DrawBase(ZenmenexData.SecSectionParam secParam)
        {
            List<Element> output = new List<Element>();
            List<DPoint3d> basePoints = new List<DPoint3d>();
            foreach (var v in secParam.BasePts)
            {
                basePoints.Add(BELLEROUtil.GetUORPoint(v));
            }
            if (basePoints.Count == 0)
            {
                return output;
            }
            LineStringElement baseLine = new LineStringElement(GeometryHelper.DgnModel3d, null, basePoints.ToArray());
            output.Add(baseLine);
            return output;
        }

        /// <summary>
        /// Older variant of DrawAreaHeightdif. It always draws the height label and adds a colored
        /// base shape to the model to read its area. It computes fill and cut with the same
        /// trimming steps and labels them 0.7 units apart. It writes nothing back to secParam.
        /// </summary>
        public List<Element> DrawAreaHeightdifBackup(ZenmenexData.SecSectionParam secParam)
        {
            List<Element> output = new List<Element>();
            DgnTextStyle dirTextStyle = GetTextStyle(GeometryHelper.DgnModel3d, "secDimension");
            double uorPerMeter = GeometryHelper.DgnModel3d.GetModelInfo().UorPerMaster;
            DPoint3d markPt = secParam.MarkStationPosition;
            markPt.Z = markPt.Z - 0.8 * uorPerMeter;
            double heightDif = Math.Round(secParam.DesignElevation - secParam.Elevation, 2);
            string noteStr = string.Format("h={0}{1}", heightDif > 0 ? "+" : "", heightDif);
            Element heightText = DrawTextAnnotation(GeometryHelper.DgnModel3d, markPt, noteStr, dirTextStyle, -secParam.NormalVec, null);
            ElementPropertiesSetter setter = new ElementPropertiesSetter();

            double baseArea = 0;
            List<DPoint3d> basePoints = new List<DPoint3d>();
            foreach (var v in secParam.BasePts)
            {
                basePoints.Add(BELLEROUtil.GetUORPoint(v));
            }
            basePoints.Reverse();
            foreach (var v in secParam.pavementAreaPts)
            {
                basePoints.Add(BELLEROUtil.GetUORPoint(v));
            }
            // Outline: base points reversed, then pavement points. The shape is added to the model
            // so GetAreaProperties can read its SurfaceArea.
            ShapeElement baseShape = new ShapeElement(GeometryHelper.DgnModel3d, null, basePoints.ToArray());
            setter.SetColor(6u);
            setter.Apply(baseShape);
            baseShape.AddToModel();
            baseArea = GetAreaProperties(baseShape);
            baseArea = Math.Round(baseArea, 2);

            List<DPoint3d> ps = new List<DPoint3d>();
            foreach (var v in secParam.RightSlopeAreaPts)
            {
                ps.Add(v);
            }
            // Returning here leaves output empty, while the shape added above stays in the model.
            if (ps.Count == 0)
            {
                return output;
            }
            // Unlike GetFillAndCutArea, the first slope point is dropped on each side and the base
            // points fill the middle.
            ps.RemoveAt(0);
            ps.Reverse();
            foreach (var v in secParam.BasePts)
            {
                ps.Add(BELLEROUtil.GetUORPoint(v));
            }

            if (secParam.LeftSlopeAreaPts.Count == 0)
            {
                return output;
            }
            List<DPoint3d> leftPoints = new List<DPoint3d>();
            foreach (var v in secParam.LeftSlopeAreaPts)
            {
                leftPoints.Add(v);
            }
            leftPoints.RemoveAt(0);
            ps.AddRange(leftPoints);

            var dmx = secParam.DMXpts;

            List<DPoint3d> points = new List<DPoint3d>();
            foreach (var v in ps)
            {
                points.Add(v);
            }

            if (ps.Count > 2)
            {
                DVector3d vec6 = new DVector3d(ps[1], ps[0]);
                vec6.TryNormalize(out vec6);
                DPoint3d pt6 = DPoint3d.Add(ps[0], vec6, 1000);
                points.Insert(0, pt6);

                vec6 = new DVector3d(ps[ps.Count - 2], ps[ps.Count - 1]);
                vec6.TryNormalize(out vec6);
                pt6 = DPoint3d.Add(ps[ps.Count - 1], vec6, 1000);
                points.Add(pt6);
            }

            // From here the steps match GetFillAndCutArea, without its check for fewer than two
            // outline points.
            LineStringElement designLine = new LineStringElement(GeometryHelper.DgnModel3d, null, points.ToArray());
            LineStringElement groundLine = new LineStringElement(GeometryHelper.DgnModel3d, null, dmx.ToArray());
            List<DPoint3d> pts1 = CrossLineString3(designLine, groundLine);

            List<DPoint3d> crossPoints = new List<DPoint3d>();
            for (int i = 0; i < points.Count - 1; i++)
            {
                double dis1 = points[i].Distance(points[i + 1]);
                foreach (var v in pts1)
                {
                    double dis2 = v.Distance(points[i]);
                    double dis3 = v.Distance(points[i + 1]);
                    if (Math.Abs(dis2 + dis3 - dis1) < 10000)
                    {
                        crossPoints.Add(v);
                    }
                }
            }
            crossPoints = crossPoints.Distinct().ToList();

            if (crossPoints.Count <= 2)
            {
                crossPoints.Clear();
                crossPoints.Insert(0, ps[0]);
                crossPoints.Add(ps[ps.Count - 1]);
            }

            List<int> segmentIndexes = new List<int>();
            for (int i = 0; i < dmx.Count - 1; i++)
            {
                double dis1 = dmx[i].Distance(dmx[i + 1]);
                foreach (var v in crossPoints)
                {
                    double dis2 = dmx[i].Distance(v);
                    double dis3 = dmx[i + 1].Distance(v);
                    if (Math.Abs(dis2 + dis3 - dis1) < 10000 && dis2 * dis3 != 0)
                    {
                        segmentIndexes.Add(i);
                    }
                }
            }

            segmentIndexes = segmentIndexes.Distinct().ToList();
            segmentIndexes.Sort();

            if (segmentIndexes.Count >= 2)
            {
                List<DPoint3d> groundPoints = new List<DPoint3d>();
                groundPoints.Add(crossPoints[crossPoints.Count - 1]);
                for (int i = segmentIndexes[0] + 1; i <= segmentIndexes[segmentIndexes.Count - 1]; i++)
                {
                    if (i >= 0 && i < dmx.Count)
                    {
                        groundPoints.Add(dmx[i]);
                    }
                }
                groundPoints.Add(crossPoints[0]);
                if (groundPoints.Count > 1)
                {
                    dmx = groundPoints;
                }
            }
            ps[0] = crossPoints[0];
            ps[ps.Count - 1] = crossPoints[crossPoints.Count - 1];

            List<DPoint3d> sjx3D = TransFormCustom(ps, secParam.NormalVec);
            List<DPoint3d> dmx3D = TransFormCustom(dmx, secParam.NormalVec);

            double fill, cut;
            GetAreaCustom(sjx3D, dmx3D, out fill, out cut);
            // The height label is added only here, after the area work, so the early returns above
            // leave it out.
            output.Add(heightText);

            // Each label present moves 0.7 units lower than the one before it.
            if (fill != 0)
            {
                markPt.Z = markPt.Z - 0.7 * uorPerMeter;
                noteStr = string.Format("A={0}{1}(土)", "+", fill);
                var fillText = DrawTextAnnotation(GeometryHelper.DgnModel3d, markPt, noteStr, dirTextStyle, -secParam.NormalVec, null);
                output.Add(fillText);
            }
            if (baseArea != 0)
            {
                markPt.Z = markPt.Z - 0.7 * uorPerMeter;
                noteStr = string.Format("A={0}{1}(基床底层土)", "+", baseArea);
                var baseText = DrawTextAnnotation(GeometryHelper.DgnModel3d, markPt, noteStr, dirTextStyle, -secParam.NormalVec, null);
                output.Add(baseText);
            }
            if (cut != 0)
            {
                markPt.Z = markPt.Z - 0.7 * uorPerMeter;
                noteStr = string.Format("A={0}{1}(II)", "-", cut);
                var cutText = DrawTextAnnotation(GeometryHelper.DgnModel3d, markPt, noteStr, dirTextStyle, -secParam.NormalVec, null);
                output.Add(cutText);
            }
            return output;
        }
    }
}
