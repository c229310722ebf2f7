/*
 * Reads geological cross-section data from two text formats, a space-delimited .sec layout and a
 * comma-delimited .rwsg layout. Each section's station is turned into a distance along a given
 * alignment, and the sections are collected as SGSection objects that wrap a SectionDZ. These
 * lists then feed three consumers: WriteSec draws each section as a cell inside a named group,
 * CreateSecDTM triangulates the ground lines into terrain elements, and SaveSecParam computes the
 * same placement into SecSectionParam objects without drawing. Every placement starts from
 * GetLXCenPtAndNormalVec and offsets along the reversed normal in meters, then converts to UORs
 * through SelectUtil. SetAreaData separately derives pavement, base and slope-area polylines from
 * a section's three road-surface points.
 */
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.TerrainModelNET;
using Bentley.TerrainModelNET.Element;
using ZenmenexData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zenmenex.Kernel;
using Zenmenex.Kernel.EC;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using System.Text;
namespace general
{
	/// <summary>
	/// Reached through the lazily created Instance; holds no per-call state apart from the
	/// singleton reference.
	/// </summary>
	public class BentleysecFactory
	{
		/// <summary>
		/// Backing field for Instance, left null until the first read.
		/// </summary>
		private static BentleysecFactory sInstance;
		/// <summary>
		/// Read through GeometryHelper on every access, so every element created here goes into
		/// whatever model that helper currently reports.
		/// </summary>
		public DgnModel DgnModel3d
		{
			get
			{
			    return GeometryHelper.DgnModel3d;
			}
		}
		/// <summary>
		/// Creates the factory on first read with a plain null check and returns the same object
		/// afterwards.
		/// </summary>
		public static BentleysecFactory Instance
		{
			get
			{
				if (BentleysecFactory.sInstance == null)
				{ 
					BentleysecFactory.sInstance = new BentleysecFactory();
				}
				return BentleysecFactory.sInstance;
			}
		}
		/// <summary>
		/// Internal, so code outside this assembly can only obtain the factory through Instance.
		/// </summary>
		internal BentleysecFactory()
		{
		}
        /// <summary>
        /// 按照断链类型备份读地质
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="centerLine"></param>
        /// <param name="secs"></param>
        /// <returns></returns>
		private static bool ReadFromRwsgFileBackup(string fileName, Alignment centerLine, ref List<SGSection> secs)
		{
            //异常处理
            if (centerLine == null)
			{
				// A null alignment fails at once, before the file is opened, because station
				// conversion needs it.
				return false;
			}
            string line;
            // The first line, as read, must equal this quoted header, quotes included, or the
            // method returns false without adding sections.
            string str = "\"路基辅助设计2008\"";
            char[] delimiterChars = new char[]
            {
                ','
            };
            string[] fields;
            // Read with the system default encoding so that the Chinese markers can be matched.
            using (StreamReader sr = new StreamReader(fileName, Encoding.Default))
            {
                //头
                line = sr.ReadLine();
                line.Trim();
                if (string.Compare(str, line) != 0)
                {
                    sr.Close();
                    return false;
                }
                // The three lines after the header carry nothing this reader uses.
                line = sr.ReadLine();
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Scans forward to the line containing this marker; the section count sits on the
                // third line after it. Reaching the end first makes line null and throws.
                str = "Section=对象数量";
                do
                {
                    line = sr.ReadLine();
                }
                while (!line.Contains(str));
                line = sr.ReadLine();
                line = sr.ReadLine();
                line = sr.ReadLine();
                line.Trim();
                int proNums = int.Parse(line);
                for (int n = 0; n < proNums; n++)
                {
                    ZenmenexData.SectionDZ sec = new ZenmenexData.SectionDZ();
                    // Skips to the next section header: exactly 15 comma fields with fields 8 and
                    // 9 both equal to "#FALSE#". Any other line in between is discarded.
                    do
                    {
                        line = sr.ReadLine();
                        line.Trim();
                        fields = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    } while (fields.Length != 15 || fields[8] != "#FALSE#" || fields[9] != "#FALSE#");
                    // Fields 0 to 4 are the sizes of the blocks that follow this header, in order:
                    // ground and stratum lines, three blocks this reader skips, and station
                    // records.
                    int proDatas = int.Parse(fields[0]);
                    int pro2Datas = int.Parse(fields[1]);
                    int pro3Datas = int.Parse(fields[2]);
                    int pro4Datas = int.Parse(fields[3]);
                    int stationDatas = int.Parse(fields[4]);
                    /****************************地表类型*************************/
                    for (int j = 0; j < proDatas; j++)
                    {
                        line = sr.ReadLine();
                        line.Trim();
                        fields = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        // A blank line still counts toward proDatas, so the block stays aligned
                        // even though no DCX is added for it.
                        if (fields.Length == 0)
                        {
                            continue;
                        }
                        // Field 0 is the point count, and the points start at field 8 as x,y
                        // pairs.
                        int pointCount = 0;
                        int.TryParse(fields[0], out pointCount);
                        int typeIndex = 0;
                        int.TryParse(fields[2], out typeIndex);
                        int colorIndex = 0;
                        int.TryParse(fields[3], out colorIndex);
                        int jianzuIndex = 0;
                        int.TryParse(fields[7], out jianzuIndex);
                        ZenmenexData.DCX dcx = new ZenmenexData.DCX();
                        int nPt = pointCount;
                        int nStep = 2;
                        nPt *= nStep;
                        // The loop index steps by two over count times two. A count of 3 gives i =
                        // 0, 2, 4, so fields (8,9), (10,11) and (12,13) are read.
                        for (int i = 0; i < nPt; i += 2)
                        {
                            DPoint3d pt = DPoint3d.FromXY(double.Parse(fields[8 + i]), double.Parse(fields[9 + i]));
                            dcx.PointXYs.Add(pt);
                        }
                        // Lines are added in file order; the first one becomes DCXs[0], which the
                        // drawing code treats as the ground line.
                        sec.DCXs.Add(dcx);
                    }
                    //跳过其余数据行
                    for (int j = 0; j < pro2Datas; j++)
                    {
                        // The second, third and fourth blocks are consumed line by line only to
                        // keep the reader positioned.
                        line = sr.ReadLine();
                    }
                    for (int j = 0; j < pro3Datas; j++)
                    {
                        line = sr.ReadLine();
                    }
                    for (int j = 0; j < pro4Datas; j++)
                    {
                        line = sr.ReadLine();
                    }
                    // One extra line sits between the skipped blocks and the station records.
                    line = sr.ReadLine();
                    for (int j = 0; j < stationDatas; j++)
                    {
                        // For each station record, this first line is discarded. The loop below
                        // then searches for a 25-field record that starts with "#TRUE#" and has a
                        // quoted station name in field 2.
                        line = sr.ReadLine();
                        line.Trim();
                        fields = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        do
                        {
                            line = sr.ReadLine();
                            line.Trim();
                            fields = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        } while (fields.Length != 25 || !(fields[2].Length > 2 && fields[0] == "#TRUE#"));
                        if (fields.Length == 25 && fields[2].Length > 2 && fields[0] == "#TRUE#")
                        {
                            // Drops the first and last characters, which are the quotes, so a
                            // 5-character field keeps its middle 3.
                            string stationName = fields[2].Substring(1, fields[2].Length - 2);
                            double xl = 0d;
                            if (double.TryParse(fields[3], out xl))
                            {
                                // Converts the name and value to a distance along the alignment.
                                // When the station is not on it, the raw value is kept as the
                                // station instead. A later record overwrites an earlier one, so
                                // the last match wins.
                                double dis = GeometryHelper.GetDistanceAlongFromStation(centerLine, stationName, xl);
                                if (dis == 0)
                                {
                                    MessageBox.Show("lsjfl");
                                }
                                if (dis == GeometryHelper.NotOnAlignment)
                                {
                                    sec.Station = xl;
                                }
                                else
                                {
                                    sec.Station = dis;
                                }
                            }
                        }
                        // Each station record is followed by 12 lines that are skipped.
                        for (int k = 0; k < 12; k++)
                        {
                            line = sr.ReadLine();
                        }
                    }
                    //设计面数据
                    line = sr.ReadLine();
                    line.Trim();
                    fields = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    if (fields[0].Length > 2)
                    {
                        string zzgcText = fields[0].Substring(1, fields[0].Length - 2);
                        double zzgc = 0d;
                        if (double.TryParse(zzgcText, out zzgc))
                        {
                            sec.ZZGC = zzgc;
                        }
                    }
                    // Links section and wrapper both ways and copies the station, so that later
                    // sorting and drawing can work from either object.
                    ZenmenexData.SGSection secSG = new ZenmenexData.SGSection();
                    secSG.SectionDZ = sec;
                    secSG.Station = sec.Station;
                    sec.SGSection = secSG;
                    secs.Add(secSG);
                }
            }
            // Returns true even when the count was zero and nothing was added.
            return true;
		}
        /// <summary>
        /// 写断面
        /// </summary>
        /// <param name="secs"></param>
        /// <param name="m_aligment"></param>
        private void WriteSec(List<SGSection> secs, Alignment m_aligment)
		{
			// Every section cell becomes a member of one new group whose name is made unique from
			// the base "SubGradeSec". After the loop, the group element receives the list of all
			// distances.
			NamedGroupFlags ngFlags = new NamedGroupFlags();
			NamedGroupMemberFlags m_flags = new NamedGroupMemberFlags();
			NamedGroup namedGroup = new NamedGroup(new NamedGroupCollection(this.DgnModel3d).GetUniqueNameFromBase("SubGradeSec"), "sample", ngFlags, this.DgnModel3d);
			SubGradeSec subParam = new SubGradeSec();
			List<double> stations = new List<double>();
			ProgressUtil progress = ProgressUtil.Instance;
			progress.StartProgressBar("正在初始化横断面...", 0, 100);
			int i = 0;
			foreach (SGSection sg in secs)
			{
				SecSectionParam secParam = new SecSectionParam();
				ElementPropertiesSetter setter = new ElementPropertiesSetter();
				// This colour, and the line styles set below, reach only the stratum line strings,
				// because the triangle and text elements are never passed through the setter.
				setter.SetColor(5u);
                List<Element> elems = new List<Element>();
				SectionDZ secDZ = sg.SectionDZ;
				DVector3d normalVec;
				DVector3d tangentVec;
				DPoint3d cenPt;
				// Normal and tangent are stored as points in secParam before the normal is
				// reversed, so the stored values keep the alignment's own direction.
				this.GetLXCenPtAndNormalVec(m_aligment, secDZ.Station, out normalVec, out tangentVec, out cenPt);
				secParam.NormalPoint = (DPoint3d)normalVec;
				secParam.TrangentPoint = (DPoint3d)tangentVec;
				secParam.cenPt = cenPt;
				// From here on, positive section X offsets run along the reversed normal.
				normalVec = -normalVec;
				DgnTextStyle style = AnnotationHelper.Instance.GetTextStyle(this.DgnModel3d);
				DPoint3d startPoint = cenPt;
				// The distance is recomputed from Station through the one-argument overload; this
				// value is the one recorded and labelled.
				double distance = GeometryHelper.GetDistanceAlongFromStation(m_aligment, secDZ.Station);
				stations.Add(distance);
				secParam.Station = distance;
				startPoint.Z = secDZ.ZZGC;
				// Builds a closed, downward-pointing marker with its apex at the design elevation.
				// The top corners lie 0.2 to either side and sqrt(3)/5 ≈ 0.346 higher, which makes
				// an equilateral triangle with a side of 0.4.
				DPoint3d[] pts = new DPoint3d[4];
				pts[0] = startPoint;
				pts[1] = DPoint3d.Add(startPoint, normalVec, 0.2);
				pts[1].Z += Math.Sqrt(3.0) / 5.0;
				pts[2] = DPoint3d.Add(startPoint, normalVec, -0.2);
				pts[2].Z += Math.Sqrt(3.0) / 5.0;
				pts[3] = pts[0];
				for (int j = 0; j < pts.Length; j++)
				{
					// The geometry is computed in meters and converted to UORs only at the end,
					// point by point.
					pts[j] = SelectUtil.GetUORPoint(pts[j]);
				}
				LineStringElement line = new LineStringElement(this.DgnModel3d, null, pts);
                elems.Add(line);
				Element valElement;
				// Elevation text is placed 0.5 against the reversed normal and 1 above the
				// elevation. The station text below uses the same offset but sits 0.5 under the
				// elevation.
				startPoint = DPoint3d.Add(startPoint, normalVec, -0.5);
				startPoint.Z = secDZ.ZZGC + 1;
				DPoint3d textPoint = SelectUtil.GetUORPoint(startPoint);
				string content = secDZ.ZZGC.ToString();
				valElement = AnnotationHelper.Instance.WriteTextString(content, textPoint, this.DgnModel3d, style, normalVec);
				elems.Add(valElement);
				secParam.Elevation = secDZ.ZZGC;
				startPoint.Z = secDZ.ZZGC - 0.5;
				textPoint = SelectUtil.GetUORPoint(startPoint);
				string stationStr = string.Empty;
				stationStr = GeometryHelper.GetStationFromDistanceAlong(m_aligment, distance);
				valElement = AnnotationHelper.Instance.WriteTextString(stationStr, textPoint, this.DgnModel3d, style, normalVec);
				elems.Add(valElement);
				// textPoint still holds the station-text position, and the label-spacing loop
				// below measures against it.
				secParam.MarkStationPosition = textPoint;
				secParam.StationStr = stationStr;
				foreach (DCX dcx in secDZ.DCXs)
				{
					LineStringElement lineString = this.DrawSecDCXLinestring(ref normalVec, ref cenPt, secDZ.ZZGC, dcx);
					// This is a reference comparison, so only the first DCX object gets the solid
					// style; every later one gets style 2.
					if (dcx == secDZ.DCXs[0])
					{
                        //地表线为实线
                        setter.SetLinestyle(0, null);
					}
					else
					{
                        //地质分界线为虚线
                        setter.SetLinestyle(2, null);
					}
                    setter.Apply(lineString);
                    elems.Add(lineString);
				}
				// Needs at least one DCX; an empty list throws here.
				secParam.DMXpts = this.GetSecDCXPts(ref normalVec, ref cenPt, secDZ.ZZGC, secDZ.DCXs[0]);
				foreach (ZCInfo zcInfo in secDZ.DCDHInfos)
				{
					// Each stratum label is pushed along the normal by its current distance from
					// the station text until it is at least 40000 UORs away. Labels already that
					// far away are not moved.
					DPoint3d point = this.GetTextPoint(ref normalVec, ref cenPt, secDZ.ZZGC, zcInfo.Coordinates);
					double dis = point.Distance(textPoint);
					while (dis < 40000)
					{
						//避免文字冲突
						point = DPoint3d.Add(point, normalVec, dis);
						dis = point.Distance(textPoint);
					}
					valElement = AnnotationHelper.Instance.WriteTextString(zcInfo.Text, point, this.DgnModel3d, style, normalVec);
					elems.Add(valElement);
				}
				foreach (ZCInfo zcInfo2 in secDZ.DWInfos)
				{
					DPoint3d point2 = this.GetTextPoint(ref normalVec, ref cenPt, secDZ.ZZGC, zcInfo2.Coordinates);
					valElement = AnnotationHelper.Instance.WriteTextString(zcInfo2.Text, point2, this.DgnModel3d, style, normalVec);
					elems.Add(valElement);
				}
				// Every cell uses the alignment start as its origin, and its name is the alignment
				// name followed by the station string.
				DPoint3d cellPt = m_aligment.LinearGeometry.StartPoint.Coordinates;
				CellHeaderElement valCell = new CellHeaderElement(this.DgnModel3d, m_aligment.Name + stationStr, cellPt, DMatrix3d.Identity, elems);
				valCell.AddToModel();
				// The parameters are attached after the cell is in the model, and the group
				// references the cell by its element id.
				ECClassHandler.SetMainInfoObject<SecSectionParam>(valCell, secParam);
				namedGroup.AddMember(valCell.ElementId, this.DgnModel3d, m_flags);
				// The percentage is taken before the increment, so 10 sections report 0, 10, …,
				// 90.
				progress.UpdateProcessBar(100 * i / secs.Count, null);
				i++;
			}
			progress.EndProgressBar();
			// The group is written before its element is fetched; the station list is attached
			// only if that element exists.
			namedGroup.WriteToFile(true);
			Bentley.DgnPlatformNET.Elements.Element element = namedGroup.GetElement();
			if (element != null)
			{
				subParam.Stations = new List<double>();
				foreach (double station in stations)
				{
					subParam.Stations.Add(station);
				}
				ECClassHandler.SetMainInfoObject<SubGradeSec>(element, subParam);
			}
		}
        /// <summary>
        /// Adds the points as point features and triangulates with the default parameters, then
        /// colours the element 2 and adds it to the model.
        /// </summary>
        private void CreateDtmF(List<DPoint3d> pts)
		{
			DTM dtm = new DTM();
			dtm.AddPointFeature(pts);
			dtm.Triangulate();
			DTMElement dtmelement = new DTMElement(this.DgnModel3d, null, dtm);
			dtmelement.Name = "DTMSection";
			ElementPropertiesSetter setter = new ElementPropertiesSetter();
			setter.SetColor(2u);
			setter.Apply(dtmelement);
			dtmelement.AddToModel();
		}
		/// <summary>
		/// The points form one breakline. Triangle edges longer than 150 m, converted to UORs, are
		/// removed so the surface does not bridge large gaps. Returns the element after it has been
		/// added to the model.
		/// </summary>
		public DTMElement CreateDtmCustom(List<DPoint3d> points)
		{
			double unitMeter = SelectUtil.UorPerMeter();
			DTM dtm = new DTM();
			dtm.AddLinearFeature(points, DTMFeatureType.Breakline);
			dtm.SetTriangulationParameters(0.001, 0.001, DTMEdgeOption.RemoveMaxSide, 150.0 * unitMeter);
			dtm.Triangulate();
			DTMElement dtmelement = new DTMElement(this.DgnModel3d, null, dtm);
			dtmelement.Name = "DTMCustom";
			ElementPropertiesSetter setter = new ElementPropertiesSetter();
			setter.SetColor(2u);
			setter.Apply(dtmelement);
			dtmelement.AddToModel();
			return dtmelement;
		}
        /// <summary>
        /// 3D画面
        /// </summary>
        /// <param name="listPoints"></param>
        /// <param name="m_aligment"></param>
        /// <param name="subParam0"></param>
		private void CreateDtmCustom(List<List<DPoint3d>> listPoints, Alignment m_aligment, SubGradeSec subParam0)
		{
			// Each list in listPoints is one section's ground line in UORs. The outer list and
			// each inner list must be non-empty, because First and Last throw otherwise.
			double unitMeter = SelectUtil.UorPerMeter();
			List<DPoint3d> dtmPoints = new List<DPoint3d>();
			foreach (List<DPoint3d> pts in listPoints)
			{
				// Projection onto the alignment works in meters, so the section's first point is
				// converted back before projecting.
				DPoint3d meterpt = SelectUtil.GetMeterPoint(pts.First<DPoint3d>());
				LinearPoint secCenPoint = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(meterpt);
				foreach (DPoint3d secPt in pts)
				{
					// Every section's points are shifted by 10.0 along the tangent at that
					// section's projection.
					dtmPoints.Add(DPoint3d.Add(secPt, secCenPoint.Tangent, 10.0));
				}
			}
			// Copies the first section 20 m back along its tangent and the last section 20 m
			// forward, so the triangulated surface extends past both end sections.
			DPoint3d meterPt2 = SelectUtil.GetMeterPoint(listPoints.First<List<DPoint3d>>().First<DPoint3d>());
			LinearPoint secCenPoint2 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(meterPt2);
			foreach (DPoint3d secPt2 in listPoints.First<List<DPoint3d>>())
			{
				dtmPoints.Add(DPoint3d.Add(secPt2, secCenPoint2.Tangent, -20.0 * unitMeter));
			}
			DPoint3d meterPt3 = SelectUtil.GetMeterPoint(listPoints.Last<List<DPoint3d>>().Last<DPoint3d>());
			LinearPoint secCenPoint3 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(meterPt3);
			foreach (DPoint3d secPt3 in listPoints.Last<List<DPoint3d>>())
			{
				dtmPoints.Add(DPoint3d.Add(secPt3, secCenPoint3.Tangent, 20.0 * unitMeter));
			}
			// The DTM element carries the alignment's SubGradeSec object, read by the caller.
			ECClassHandler.SetMainInfoObject<SubGradeSec>(this.CreateDtmCustom(dtmPoints), subParam0);
		}
        //3D画面
		public void CreateSecDTM(List<SGSection> secs, Alignment m_aligment)
		{
			// Reads the SubGradeSec stored on the alignment element, which is then attached to
			// every DTM produced below.
			SubGradeSec subParam0 = ECClassHandler.GetMainInfoObject<SubGradeSec>(m_aligment.Element);
			ProgressUtil progress = ProgressUtil.Instance;
			progress.StartProgressBar("正在生成地膜...", 0, 100);
			List<List<DPoint3d>> dtmPts = new List<List<DPoint3d>>();
			// Sorting relies on SGSection's own ordering, and the sort changes the caller's list.
			secs.Sort();
			for (int i = 0; i < secs.Count; i++)
			{
				SectionDZ dz = secs[i].SectionDZ;
                //面片距离大于50米就形成一个DTM
				if (i > 0 && secs[i].SectionDZ.Station - secs[i - 1].SectionDZ.Station > 50.0)
				{
					this.CreateDtmCustom(dtmPts, m_aligment, subParam0);
					dtmPts = new List<List<DPoint3d>>();
				}
				DVector3d normalVec;
				DVector3d tangentVec;
				DPoint3d cenPt;
				this.GetLXCenPtAndNormalVec(m_aligment, dz.Station, out normalVec, out tangentVec, out cenPt);
				normalVec = -normalVec;
				DPoint3d point = cenPt;
				// Only the ground line, DCXs[0], contributes to the terrain.
				DCX dcx = dz.DCXs[0];
				DPoint3d[] ptarray = new DPoint3d[dcx.NPoint];
				for (int j = 0; j < dcx.NPoint; j++)
				{
					DPoint3d pt = dcx.PointXYs[j];
					// Section X becomes an offset along the reversed normal, and section Y is
					// added to the design elevation. For example, (5, -1.2) with ZZGC 10 lies 5
					// along the normal at Z 8.8.
					point = DPoint3d.Add(cenPt, normalVec, pt.X);
					point.Z = pt.Y + dz.ZZGC;
					point = SelectUtil.GetUORPoint(point);
					ptarray[j] = point;
				}
				dtmPts.Add(ptarray.ToList<DPoint3d>());
				progress.UpdateProcessBar(100 * i / secs.Count, null);
			}
			// The last open group is always emitted, so an empty secs list reaches First on an
			// empty list and throws.
			this.CreateDtmCustom(dtmPts, m_aligment, subParam0);
			progress.EndProgressBar();
		}
		/// <summary>
		/// Text is oriented by rotating about Z through the XY angle of the tangent turned 90°
		/// clockwise. A null template is passed through to the text handler.
		/// </summary>
		private static Bentley.DgnPlatformNET.Elements.Element DrawTextAnnotation(string stationStr, DPoint3d drawStartPoint, DgnModel dgnModel, DgnTextStyle textStyle, ref DVector3d normalVec, ref DVector3d tangent, Bentley.DgnPlatformNET.Elements.Element elementTemplate = null)
		{
			DVector3d up = tangent.Rotate90CWXY();
			double scale = dgnModel.GetModelInfo().UorPerMaster;
			double textScale;
			textStyle.GetProperty(TextStyleProperty.FixedWidth, out textScale);
			TextBlock txtBlock = new TextBlock(textStyle, dgnModel);
			txtBlock.SetUserOrigin(drawStartPoint);
			DMatrix3d matrix;
			Angle rotAngle = up.AngleXY;
			matrix = DMatrix3d.Rotation(DVector3d.UnitZ, rotAngle);
			txtBlock.SetOrientation(matrix);
			txtBlock.AppendText(stationStr);
			return TextHandlerBase.CreateElement(elementTemplate, txtBlock);
		}
		/// <summary>
		/// Uses the same mapping as GetSecDCXPts, raised by a further 0.3 so labels sit above their
		/// lines.
		/// </summary>
		private DPoint3d GetTextPoint(ref DVector3d cenNormalVec, ref DPoint3d cenPt, double zzgc, DPoint3d pt)
		{
			DPoint3d uorPt = DPoint3d.Add(cenPt, cenNormalVec, pt.X);
			uorPt.Z = pt.Y + zzgc + 0.3;
			uorPt = SelectUtil.GetUORPoint(uorPt);
			return uorPt;
		}
		private LineStringElement DrawSecDCXLinestring(ref DVector3d cenNormalVec, ref DPoint3d cenPt, double zzgc, DCX dcx)
		{
			List<DPoint3d> okPts = this.GetSecDCXPts(ref cenNormalVec, ref cenPt, zzgc, dcx);
			return new LineStringElement(this.DgnModel3d, null, okPts.ToArray());
		}
		/// <summary>
		/// Converts a line's NPoint section points into UOR model points. X runs along the given
		/// normal from the center point, and Z is the point's Y plus the design elevation.
		/// </summary>
		private List<DPoint3d> GetSecDCXPts(ref DVector3d cenNormalVec, ref DPoint3d cenPt, double zzgc, DCX dcx)
		{
			DPoint3d[] ptarray = new DPoint3d[dcx.NPoint];
			for (int i = 0; i < dcx.NPoint; i++)
			{
				DPoint3d pt = dcx.PointXYs[i];
				DPoint3d uorPt = DPoint3d.Add(cenPt, cenNormalVec, pt.X);
				uorPt.Z = pt.Y + zzgc;
				uorPt = SelectUtil.GetUORPoint(uorPt);
				ptarray[i] = uorPt;
			}
			return ptarray.ToList<DPoint3d>();
		}
		/// <summary>
		/// The station is a distance along (the readers have converted it), and the point is taken at
		/// zero offset. Its normal and tangent define the section plane.
		/// </summary>
		public void GetLXCenPtAndNormalVec(Alignment alignment, double distanceAlong, out DVector3d normalVec, out DVector3d tangentVec, out DPoint3d cenPt)
		{
			// The point is taken at zero lateral offset, so cenPt lies on the alignment itself.
			LinearElement lxElement = alignment.LinearGeometry;
			LinearPoint startLP = lxElement.GetPointAtDistanceOffset(distanceAlong, 0.0);
			normalVec = startLP.NormalVector;
			tangentVec = startLP.TangentVector;
			cenPt = startLP.Coordinates;
		}
		/// <summary>
		/// Does nothing unless there are exactly three road-surface points. Point 2 is handled as
		/// the right edge, point 1 as the crown and point 0 as the left edge.
		/// </summary>
		public void SetAreaData(ref SecSectionParam secParam)
		{
			if (secParam.RoadSurfacePts.Count != 3)
			{
				return;
			}
			List<DPoint3d> basePts = secParam.RoadSurfacePts;
			Designprinciple param = secParam.designParam;
			DVector3d normalVec = secParam.NormalVec;
			// v1 points from the right edge toward the crown and v2 from the left edge toward the
			// crown. These unit vectors move points 0.5 inward from the edges.
			DVector3d v1 = basePts[1] - basePts[2];
			v1.TryNormalize(out v1);
			DVector3d v2 = basePts[1] - basePts[0];
			v2.TryNormalize(out v2);
			double bedSurf = param.SurfaceBedThick;
			double offset = 0.5;
			double gd = param.siderDitchParam.gd;
			double bottomSurfThick = param.SurfaceBottomThick;
			// Without at least one horizontal and one vertical bank slope entry, the method leaves
			// every list as it was.
			if (param.HoriBankSlope.Count == 0 || param.VertiBankSlope.Count == 0)
			{
				return;
			}
			// Only the first slope pair is used; 1.5 horizontal over 1 vertical gives 1.5.
			double bankSlope = param.HoriBankSlope[0] / param.VertiBankSlope[0];
			double ditchSideSlope = param.siderDitchParam.m_bpl;
			// The ditch depth is measured along a side slope: gd / cos(atan(m)) equals gd·sqrt(1 +
			// m²), so gd 0.6 with m 1 gives about 0.849.
			double CutDitchLen = gd / Math.Cos(Math.Atan(ditchSideSlope));
			// Rebuilt as three points one bed thickness below the surface: 0.5 inside the right
			// edge, under the crown, and 0.5 inside the left edge.
			secParam.FillMidRoadPts.Clear();
			DPoint3d pt = DPoint3d.Add(basePts[2], v1, offset, DVector3d.UnitZ, -bedSurf);
			secParam.FillMidRoadPts.Add(pt);
			pt = DPoint3d.Add(basePts[1], DVector3d.UnitZ, -bedSurf);
			secParam.FillMidRoadPts.Add(pt);
			pt = DPoint3d.Add(basePts[0], v2, offset, DVector3d.UnitZ, -bedSurf);
			secParam.FillMidRoadPts.Add(pt);
			secParam.pavementAreaPts.Clear();
			secParam.BasePts.Clear();
			// Fill on the right prepends the right edge point to FillMidRoadPts; the left fill
			// branch later appends the left one.
			if (secParam.rightIsFill)
			{
				secParam.FillerRightRoadPts.Clear();
				pt = DPoint3d.Add(basePts[2], v1, offset);
				secParam.FillMidRoadPts.Insert(0, pt);
				secParam.FillerRightRoadPts.Add(pt);
				pt = DPoint3d.Add(pt, DVector3d.UnitZ, -bedSurf);
				secParam.FillerRightRoadPts.Add(pt);
				if (secParam.RightProjectPts.Count == 0)
				{
					// The outer toe point of the bed layer is added only when there is no right
					// projection. It lies bedSurf * bankSlope outward, for example 0.8 * 1.5 =
					// 1.2.
					pt = DPoint3d.Add(basePts[2], normalVec, -bedSurf * bankSlope, DVector3d.UnitZ, -bedSurf);
					secParam.FillerRightRoadPts.Add(pt);
				}
				// pavementAreaPts[0] is always the right-hand point, because both branches add
				// exactly one point here.
				pt = DPoint3d.Add(basePts[2], normalVec, -bedSurf * bankSlope, DVector3d.UnitZ, -bedSurf);
				secParam.pavementAreaPts.Add(pt);
				secParam.RightSlopeAreaPts.Clear();
				secParam.RightSlopeAreaPts.AddRange(secParam.RightSlopePts);
				if (secParam.RightProjectAreaPts.Count > 0)
				{
					secParam.RightSlopeAreaPts.AddRange(secParam.RightProjectAreaPts);
				}
				if (secParam.RightSlopeAreaPts.Count > 0)
				{
					// The first slope-area point is replaced by the pavement toe, converted to
					// UORs, so that the slope area joins the pavement area.
					secParam.RightSlopeAreaPts[0] = SelectUtil.GetUORPoint(secParam.pavementAreaPts[0]);
				}
			}
			else
			{
				secParam.CuttingRightRoadPts.Clear();
				pt = DPoint3d.Add(basePts[2], v1, offset, DVector3d.UnitZ, -bedSurf);
				secParam.CuttingRightRoadPts.Add(pt);
				// The cut toe is offset by -(bedSurf·m - CutDitchLen) along the normal. With
				// bedSurf 0.8, m 1 and gd 0.6 this is -(0.8 - 0.849), which gives +0.049.
				pt = DPoint3d.Add(basePts[2], normalVec, -(bedSurf * ditchSideSlope - CutDitchLen), DVector3d.UnitZ, -bedSurf);
				secParam.CuttingRightRoadPts.Add(pt);
				pt = DPoint3d.Add(basePts[2], normalVec, -(bedSurf * ditchSideSlope - CutDitchLen), DVector3d.UnitZ, -bedSurf);
				secParam.pavementAreaPts.Add(pt);
				secParam.RightSlopeAreaPts.Clear();
				if (secParam.RightProjectAreaPts.Count > 0)
				{
					secParam.RightSlopeAreaPts.AddRange(secParam.RightProjectAreaPts);
				}
				secParam.RightSlopeAreaPts.AddRange(secParam.RightSlopePts);
				// Only ditch lists longer than six points contribute. The first six are dropped,
				// and the rest are converted to UORs and placed ahead of the slope points.
				if (secParam.RightDitchPts.Count > 6)
				{
					List<DPoint3d> ptList = new List<DPoint3d>();
					foreach (DPoint3d pt2 in secParam.RightDitchPts)
					{
						ptList.Add(SelectUtil.GetUORPoint(pt2));
					}
					ptList.RemoveRange(0, 6);
					secParam.RightSlopeAreaPts.InsertRange(0, ptList);
				}
			}
			// pavementAreaPts[1] is the point under the crown, which leaves index 2 for the left
			// side.
			pt = DPoint3d.Add(basePts[1], DVector3d.UnitZ, -bedSurf);
			secParam.pavementAreaPts.Add(pt);
			// Base points lie one bottom thickness below the surface and spread outward by
			// thickness times slope. A thickness of 0.3 with slope 1.5 moves them 0.45, to the
			// right along -normal and to the left along +normal.
			pt = DPoint3d.Add(basePts[2], normalVec, -bottomSurfThick * bankSlope, -DVector3d.UnitZ, bottomSurfThick);
			secParam.BasePts.Add(pt);
			pt = DPoint3d.Add(basePts[1], -DVector3d.UnitZ, bottomSurfThick);
			secParam.BasePts.Add(pt);
			pt = DPoint3d.Add(basePts[0], normalVec, bottomSurfThick * bankSlope, -DVector3d.UnitZ, bottomSurfThick);
			secParam.BasePts.Add(pt);
			if (secParam.leftIsFill)
			{
				secParam.FillerLeftRoadPts.Clear();
				pt = DPoint3d.Add(basePts[0], v2, offset);
				secParam.FillMidRoadPts.Add(pt);
				secParam.FillerLeftRoadPts.Add(pt);
				pt = DPoint3d.Add(pt, DVector3d.UnitZ, -bedSurf);
				secParam.FillerLeftRoadPts.Add(pt);
				if (secParam.LeftProjectPts.Count == 0)
				{
					pt = DPoint3d.Add(basePts[0], normalVec, bedSurf * bankSlope, DVector3d.UnitZ, -bedSurf);
					secParam.FillerLeftRoadPts.Add(pt);
				}
				pt = DPoint3d.Add(basePts[0], normalVec, bedSurf * bankSlope, DVector3d.UnitZ, -bedSurf);
				secParam.pavementAreaPts.Add(pt);
				secParam.LeftSlopeAreaPts.Clear();
				secParam.LeftSlopeAreaPts.AddRange(secParam.LeftSlopePts);
				if (secParam.LeftProjectAreaPts.Count > 0)
				{
					secParam.LeftSlopeAreaPts.AddRange(secParam.LeftProjectAreaPts);
				}
				if (secParam.LeftSlopeAreaPts.Count > 0)
				{
					// Index 2 is the left toe added just above, after the right toe and the crown
					// point.
					secParam.LeftSlopeAreaPts[0] = SelectUtil.GetUORPoint(secParam.pavementAreaPts[2]);
				}
				// Returning here skips the left cut branch below.
				return;
			}
			// Mirrors the right cut branch, with the normal offset taking the opposite sign.
			secParam.CuttingLeftRoadPts.Clear();
			pt = DPoint3d.Add(basePts[0], v2, offset, DVector3d.UnitZ, -bedSurf);
			secParam.CuttingLeftRoadPts.Add(pt);
			pt = DPoint3d.Add(basePts[0], normalVec, bedSurf * ditchSideSlope - CutDitchLen, DVector3d.UnitZ, -bedSurf);
			secParam.CuttingLeftRoadPts.Add(pt);
			pt = DPoint3d.Add(basePts[0], normalVec, bedSurf * ditchSideSlope - CutDitchLen, DVector3d.UnitZ, -bedSurf);
			secParam.pavementAreaPts.Add(pt);
			secParam.LeftSlopeAreaPts.Clear();
			if (secParam.LeftProjectAreaPts.Count > 0)
			{
				secParam.LeftSlopeAreaPts.AddRange(secParam.LeftProjectAreaPts);
			}
			secParam.LeftSlopeAreaPts.AddRange(secParam.LeftSlopePts);
			if (secParam.LeftDitchPts.Count > 6)
			{
				List<DPoint3d> ptList2 = new List<DPoint3d>();
				foreach (DPoint3d pt3 in secParam.LeftDitchPts)
				{
					ptList2.Add(SelectUtil.GetUORPoint(pt3));
				}
				ptList2.RemoveRange(0, 6);
				secParam.LeftSlopeAreaPts.InsertRange(0, ptList2);
			}
		}
		/// <summary>
		/// Computes the same placement as WriteSec but stores it in SecSectionParam objects instead
		/// of drawing elements. Station is used directly as a distance along the alignment.
		/// </summary>
		public List<SecSectionParam> SaveSecParam(List<SGSection> secs, Alignment m_aligment)
		{
			List<SecSectionParam> sectionParams = new List<SecSectionParam>();
			ProgressUtil progress = ProgressUtil.Instance;
			progress.StartProgressBar("正在保存地质信息...", 0, 100);
			int i = 0;
			foreach (SGSection sg in secs)
			{
				SecSectionParam secParam = new SecSectionParam();
				SectionDZ secDZ = sg.SectionDZ;
				DVector3d normalVec;
				DVector3d tangentVec;
				DPoint3d cenPt;
				this.GetLXCenPtAndNormalVec(m_aligment, secDZ.Station, out normalVec, out tangentVec, out cenPt);
				secParam.NormalPoint = (DPoint3d)normalVec;
				secParam.TrangentPoint = (DPoint3d)tangentVec;
				secParam.Station = secDZ.Station;
				normalVec = -normalVec;
				DgnTextStyle style = AnnotationHelper.Instance.GetTextStyle(this.DgnModel3d);
				DPoint3d startPoint = cenPt;
				double distance = secDZ.Station;
				// A negative station is skipped completely. No parameters are added and the
				// counter does not advance, so the progress bar may stop short of 100.
				if (!(distance < 0.0))
				{
					secParam.Station = distance;
					startPoint.Z = secDZ.ZZGC;
					secParam.cenPt = startPoint;
					DPoint3d[] pts = new DPoint3d[4];
					pts[0] = startPoint;
					pts[1] = DPoint3d.Add(startPoint, normalVec, 0.2);
					pts[1].Z += Math.Sqrt(3.0) / 5.0;
					pts[2] = DPoint3d.Add(startPoint, normalVec, -0.2);
					pts[2].Z += Math.Sqrt(3.0) / 5.0;
					pts[3] = pts[0];
					for (int j = 0; j < pts.Length; j++)
					{
						pts[j] = SelectUtil.GetUORPoint(pts[j]);
					}
					secParam.TrianglePts = pts.ToList<DPoint3d>();
					startPoint = DPoint3d.Add(startPoint, normalVec, -0.5);
					startPoint.Z = secDZ.ZZGC + 1;
					DPoint3d textPoint = SelectUtil.GetUORPoint(startPoint);
					secParam.ElevationPosition = textPoint;
					secParam.Elevation = secDZ.ZZGC;
					// The station text sits 0.3 below the elevation here.
					startPoint.Z = secDZ.ZZGC - 0.3;
					textPoint = SelectUtil.GetUORPoint(startPoint);
					string stationStr = string.Empty;
					stationStr = GeometryHelper.GetStationFromDistanceAlong(m_aligment, distance);
					secParam.MarkStationPosition = textPoint;
					secParam.StationStr = stationStr;
					List<DPoint3d> geologyPts = new List<DPoint3d>();
					List<int> geologyPointCounts = new List<int>();
					// The ground line goes to DMXpts. The other lines are concatenated into
					// DCXpts, with each line's point count in dcxEachNums, so two strata of 4 and
					// 6 points give 10 points and counts [4, 6].
					foreach (DCX dcx in secDZ.DCXs)
					{
						if (dcx != secDZ.DCXs[0])
						{
							List<DPoint3d> pt = this.GetSecDCXPts(ref normalVec, ref cenPt, secDZ.ZZGC, dcx);
							geologyPts.AddRange(pt);
							geologyPointCounts.Add(pt.Count);
						}
						else
						{
							secParam.DMXpts = this.GetSecDCXPts(ref normalVec, ref cenPt, secDZ.ZZGC, secDZ.DCXs[0]);
						}
					}
					secParam.DCXpts = geologyPts;
					secParam.dcxEachNums = geologyPointCounts;
					List<string> infosText = new List<string>();
					List<DPoint3d> infosPos = new List<DPoint3d>();
					foreach (ZCInfo zcInfo in secDZ.DCDHInfos)
					{
						DPoint3d point = this.GetTextPoint(ref normalVec, ref cenPt, secDZ.ZZGC, zcInfo.Coordinates);
						infosText.Add(zcInfo.Text);
						infosPos.Add(point);
					}
					secParam.DCInfoStr = infosText;
					secParam.DCInfoPosition = infosPos;
					foreach (ZCInfo zcInfo2 in secDZ.DWInfos)
					{
						DPoint3d point2 = this.GetTextPoint(ref normalVec, ref cenPt, secDZ.ZZGC, zcInfo2.Coordinates);
						// Text and positions are appended to the lists the new SecSectionParam
						// already holds.
						secParam.ZCInfoStr.Add(zcInfo2.Text);
						secParam.ZCInfoPosition.Add(point2);
					}
					sectionParams.Add(secParam);
					i++;
					// The counter is advanced before the percentage is computed, so the last
					// section reports 100.
					progress.UpdateProcessBar(100 * i / secs.Count, null);
				}
			}
			progress.EndProgressBar();
			return sectionParams;
		}
        /// <summary>
        /// 读地质文件
        /// </summary>
        /// <param name="secs"></param>
        /// <param name="m_aligment"></param>
        /// <returns></returns>
		public bool ReadSecFile(ref List<SGSection> secs, Alignment m_aligment)
		{
			// Lets the user pick one file and dispatches on its lower-cased extension. Sections
			// are appended to the caller's list, and any other extension returns true without
			// reading.
			OpenFileDialog fileDlg = new OpenFileDialog();
			fileDlg.Filter = "地面线文件(*.sec,*.rwsg)|*.sec;*.rwsg;";
			fileDlg.Title = "选择地面线文件";
			fileDlg.Multiselect = false;
			if (fileDlg.ShowDialog() != DialogResult.OK || !File.Exists(fileDlg.FileName))
			{
				MessageBox.Show("未选择文件或者文件不存在！");
				return false;
			}
			string extension = Path.GetExtension(fileDlg.FileName);
			if (extension.ToLower() == ".sec")
			{
				// A false result from a reader produces a mismatch message and returns false.
				if (!BentleysecFactory.ReadFromFile(fileDlg.FileName, m_aligment, ref secs))
				{
					MessageBox.Show("地址数据文件与路线不匹配");
					return false;
				}
			}
			else
			{
				//地质文件匹配III
				if (extension.ToLower() == ".rwsg")
				{
					if (!BentleysecFactory.ReadFromRwsgFile(fileDlg.FileName, m_aligment, ref secs))
					{
						MessageBox.Show("地址数据文件与路线不匹配");
						return false;
					}
				}

			}
			return true;
		}
        /// <summary>
        /// 读多个地质文件
        /// </summary>
        /// <param name="secs"></param>
        /// <param name="m_aligment"></param>
        /// <returns></returns>
		public bool ReadSecFiles(ref List<SGSection> secs, Alignment m_aligment)
		{
			// All chosen files are read into the same list in dialog order. The first failure
			// stops the loop, and sections added by earlier files stay in secs.
			OpenFileDialog fileDlg = new OpenFileDialog();
			fileDlg.Filter = "地面线文件(*.sec,*.rwsg)|*.sec;*.rwsg;";
			fileDlg.Title = "选择地面线文件";
			fileDlg.Multiselect = true;
			if (fileDlg.ShowDialog() != DialogResult.OK || fileDlg.FileNames.Count<string>() == 0)
			{
				MessageBox.Show("未选择文件或者文件不存在！");
				return false;
			}
			string[] fileNames = fileDlg.FileNames;
			for (int i = 0; i < fileNames.Length; i++)
			{
				string fileName = fileNames[i];
				string extension = Path.GetExtension(fileName);
                
				if (extension.ToLower() == ".sec")
				{
					if (!BentleysecFactory.ReadFromFile(fileName, m_aligment, ref secs))
					{
						MessageBox.Show("地址数据文件与路线不匹配");
						return false;
					}
				}
				else
				{
					if (extension.ToLower() == ".rwsg")
					{
						if (!BentleysecFactory.ReadFromRwsgFile(fileName, m_aligment, ref secs))
						{
							MessageBox.Show("地址数据文件与路线不匹配");
							return false;
						}
					}
				}
			}
			return true;
		}
        /// <summary>
        /// 读地质文件I
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="centerLine"></param>
        /// <param name="secs"></param>
        /// <returns></returns>
		public static bool ReadFromFile(string fileName, Alignment centerLine, ref List<SGSection> secs)
		{
			// Sections are read only when an alignment is given, because each station must be
			// converted into a distance along it.
			if (centerLine == null)
			{
				return false;
			}
			char[] delimiterChars = new char[]
			{
				' '
			};
			string[] parts;
			using (StreamReader sr = new StreamReader(fileName, Encoding.Default))
			{
                //文件头-geo地质文件头格式
				sr.ReadLine();
				sr.ReadLine();
				sr.ReadLine();
				sr.ReadLine();
				ZenmenexData.SectionDZ sec = null;
				while (!sr.EndOfStream)
				{
					string line = sr.ReadLine();
					line.Trim();
					parts = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length != 0)
					{
						// Types 3 and 4 are skipped, and so is any type not handled below. Records
						// of types 1, 2, 5 and 10 need an open section from a type 0 record.
						int groupType = int.Parse(parts[0]);
						if (groupType != 3)
						{
							if (groupType != 4)
							{
                                //地质类型为0的文件类型，在地质文件中是断面信息
								if (groupType == 0)
								{
									// Fields 1 and 2 are the station value and name, and field 3
									// is the design elevation.
									sec = new ZenmenexData.SectionDZ();
									sec.Station = GeometryHelper.GetDistanceAlongFromStation(centerLine, parts[2], double.Parse(parts[1]));
									if (sec.Station < 0.0)
									{
										// Only when more than one section has already been read
										// does a bad station stop the reading with a warning and
										// keep what was read. Otherwise the whole read fails.
										if (secs.Count > 1)
										{
											MessageBox.Show(GeometryHelper.GetStationFromDistanceAlong(centerLine, secs.Last<SGSection>().Station) + "后面地址数据存在错误,没有全部读完地质线!");
											return true;
										}

										return false;
									}
									else
									{
										sec.ZZGC = double.Parse(parts[3]);
									}
								}
                                //地质类型为1的文件类型，在地质文件中是地表线信息
								else if (groupType == 1)
								{
									ZenmenexData.DCX dcx = new ZenmenexData.DCX();
									// Field 4 is the point count, and the pairs start at field 5.
									// A count of 2 reads (5,6) and (7,8).
									int nPt = int.Parse(parts[4]);
									int nStep = 2;
									nPt *= nStep;
									for (int i = 0; i < nPt; i += 2)
									{
										DPoint3d pt = DPoint3d.FromXY(double.Parse(parts[5 + i]), double.Parse(parts[6 + i]));
										dcx.PointXYs.Add(pt);
									}
									sec.DCXs.Add(dcx);
								}
                                //地质类型为2的文件类型，在地质文件中是文字信息
								else if (groupType == 2)
								{
									ZenmenexData.ZCInfo info = new ZenmenexData.ZCInfo();
									info.Coordinates = DPoint3d.FromXY(double.Parse(parts[1]), double.Parse(parts[2]));
									// The label is field 8 when it exists; otherwise two spaces
									// stand in as the text.
									if (parts.Count<string>() > 8)
									{
										info.Text = parts[8];
									}
									else
									{
										info.Text = "  ";
									}
									sec.DWInfos.Add(info);
								}
                                //地质类型为5的文件类型，在地质文件中是段落线信息
								else if (groupType == 5)
								{
									ZenmenexData.ZCInfo info = new ZenmenexData.ZCInfo();
									info.Coordinates = DPoint3d.FromXY(double.Parse(parts[1]), double.Parse(parts[2]));
									if (parts.Count<string>() > 8)
									{
										info.Text = parts[8];
									}
									else
									{
										info.Text = "  ";
									}
									sec.DCDHInfos.Add(info);
								}
                                //地质类型为10的文件类型，在地质文件中是设计面信息
								else if (groupType == 10)
								{
									// A type 10 record replaces the elevation set by the type 0
									// record.
									sec.ZZGC = double.Parse(parts[1]);
								}
                                //结束
								else if (groupType == -1 && sec != null)
								{
									// A type -1 record closes the open section and appends it. A
									// section still open when the file ends is not added.
									ZenmenexData.SGSection secSG = new ZenmenexData.SGSection();
									secSG.SectionDZ = sec;
									secSG.Station = sec.Station;
									sec.SGSection = secSG;
									secs.Add(secSG);
									sec = null;
									secSG = null;
								}
							}
						}
					}
				}
			}
			return true;
		}

        /// <summary>
        /// 读地质文件3
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="centerLine"></param>
        /// <param name="secs"></param>
        /// <returns></returns>
        public static bool ReadFromRwsgFile(string fileName, Alignment centerLine, ref List<SGSection> secs)
        {
            // Unlike the .sec reader, this one ends the read with false as soon as a station is
            // not on the alignment.
            if (centerLine == null)
            {
                return false;
            }
            string line;
            string str = "\"路基辅助设计2008\"";
            char[] delimiterChars = new char[]
				{
					','
				};
            string[] properties;
            StreamReader sr1 = new StreamReader(fileName, Encoding.Default);
            using (sr1)
            {
                //头
                line = sr1.ReadLine();
                line.Trim();
                line = sr1.ReadLine();
                line = sr1.ReadLine();
                line = sr1.ReadLine();

                int proDatas;
                int pro2Datas;
                int pro5Datas;

                str = "Section=对象数量";
                // As in the .sec reader, the section count is on the third line after the count
                // marker.
                do
                {
                    line = sr1.ReadLine();
                }
                while (!line.Contains(str));
                line = sr1.ReadLine();
                line = sr1.ReadLine();
                line = sr1.ReadLine();
                line.Trim();
                {
                    int proNums = int.Parse(line);

                    for (int i = 0; i < proNums; i++)
                    {
                        //可能会有Len！=15问题
                        ZenmenexData.SectionDZ sec = new ZenmenexData.SectionDZ();
                        // Lines are skipped until a 15-field header with "#FALSE#" in fields 8 and
                        // 9.
                        do
                        {
                            line = sr1.ReadLine();
                            line.Trim();
                            properties = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        } while (!(properties.Length == 15) || !(properties[8] == "#FALSE#" && properties[9] == "#FALSE#"));

                        //这个地质面类型中的nRow数据
                        proDatas = int.Parse(properties[0]);
                        //这个地质面类型中的nRow2数据
                        pro2Datas = int.Parse(properties[1]);
                        //这个地质面类型中的nRow5数据
                        pro5Datas = int.Parse(properties[2]);
                        //未知
                        int proUnknow = int.Parse(properties[3]);
                        //兼容数据
                        int proCompatibleData = int.Parse(properties[4]);
                        /****************************地表类型*************************/
                        {
                            for (int j = 0; j < proDatas; j++)
                            {
                                // Each non-blank line is one DCX: field 0 holds the point count,
                                // and x,y pairs start at field 8.
                                line = sr1.ReadLine();
                                line.Trim();
                                properties = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                                if (properties.Length == 0)
                                {
                                    continue;
                                }
                                int pointCount = 0;
                                int.TryParse(properties[0], out pointCount);
                                int TypeIndex = 0;
                                int.TryParse(properties[2], out TypeIndex);
                                int ColorIndex = 0;
                                int.TryParse(properties[3], out ColorIndex);
                                int JianzuIndex = 0;
                                int.TryParse(properties[7], out JianzuIndex);
                                int nPt = pointCount;
                                ZenmenexData.DCX dcx = new ZenmenexData.DCX();
                                int nStep = 2;
                                nPt *= nStep;
                                for (int l = 0; l < nPt; l += 2)
                                {
                                    DPoint3d pt = DPoint3d.FromXY(double.Parse(properties[8 + l]), double.Parse(properties[9 + l]));
                                    dcx.PointXYs.Add(pt);
                                }
                                sec.DCXs.Add(dcx);

                            }

                            /*********************************断层数据类型*************************************************/
                            {
                                // Each annotation line gives its kind in field 0, coordinates in
                                // fields 1 to 3, and a quoted label in field 4. Kind "5" goes to
                                // DCDHInfos and every other kind to DWInfos.
                                for (int l = 0; l < pro2Datas; l++)
                                {
                                    line = sr1.ReadLine();
                                    line.Trim();
                                    properties = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                                    ZenmenexData.ZCInfo info = new ZenmenexData.ZCInfo();
                                    info.Coordinates = DPoint3d.FromXYZ(double.Parse(properties[1]), double.Parse(properties[2]), double.Parse(properties[3]));
                                    // Quotes are removed only from fields longer than two
                                    // characters; shorter ones are kept as read.
                                    if (properties[4].Length > 2)
                                    {
                                        info.Text = properties[4].Substring(1, properties[4].Length - 2);
                                    }
                                    else
                                    {
                                        info.Text = properties[4];
                                    }
                                    if (properties[0] == "5")
                                    {
                                        sec.DCDHInfos.Add(info);
                                    }
                                    else
                                    {
                                        sec.DWInfos.Add(info);
                                    }
                                }
                            }
                        }

                        /********************断面数据类型******************/
                        //读断面线数据
                        //可能存在的匹配问题25vs22 但是数据不同位置  这个问题用do while循环解决
                        do
                        {
                            line = sr1.ReadLine();
                            line.Trim();
                            properties = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        } while (!(properties.Length == 25) || !(properties[2].Length > 2 && properties[0] == "#TRUE#"));
                        string stationName = properties[2].Substring(1, properties[2].Length - 2);
                        double xl = 0d;
                        // If the station value does not parse, Station keeps its default.
                        if (double.TryParse(properties[3], out xl))
                        {
                            double dis = GeometryHelper.GetDistanceAlongFromStation(centerLine, stationName, xl);
                            // A result of -1000 (not on the alignment) is rejected and abandons
                            // the whole file; distance 0 is the alignment's start.
                            if (dis == GeometryHelper.NotOnAlignment)
                            {
                                MessageBox.Show("桩号不匹配");
                                return false;
                            }
                            else
                            {
                                sec.Station = dis;
                            }
                        }

                        double zzgc = 0;
                        bool f = false;
                        // The elevation record is the first two-field line whose first field, with
                        // its surrounding quotes removed, parses as a number. The flag is set anew
                        // on each line, so both conditions must hold on the same line.
                        do
                        {
                            line = sr1.ReadLine();
                            line.Trim();
                            properties = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            f = properties.Length > 0 && properties[0].Length > 2
                                && double.TryParse(properties[0].Substring(1, properties[0].Length - 2), out zzgc);
                        } while (!(properties.Length == 2 && f));



                        // Every section read here is appended to the caller's list.
                        sec.ZZGC = zzgc;
                        ZenmenexData.SGSection secSG = new ZenmenexData.SGSection();
                        secSG.SectionDZ = sec;
                        secSG.Station = sec.Station;
                        sec.SGSection = secSG;
                        secs.Add(secSG);
                    }
                }
                sr1.Close();
                    }

            // Reaching the end means every counted section was found and appended.
            return true;
        }
    }
}
