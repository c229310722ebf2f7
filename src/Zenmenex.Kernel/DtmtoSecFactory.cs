/*
 * Builds cross-section text for a road alignment by draping lines across a terrain model, and
 * reads that text back into section objects. Both GenerateSecT overloads step along the alignment
 * at a fixed spacing and drape a left and a right line through the centreline ground point. After
 * four fixed header lines, each overload emits four records per section: station (type 0), ground
 * pairs (type 1), elevations (type 10) and an end marker (type -1). GetSecParam parses those
 * record types after skipping the header. The file-writing overload shifts its range by the
 * smallest mileage found in text labels of the active model's cells.
 */
using System.Windows.Forms;
using Bentley.Windowing;
using Zenmenex.Kernel;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.CifNET.LinearGeometry;
using System.IO;
using Bentley.TerrainModelNET;
using Bentley.DgnPlatformNET.Elements;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System;
using ZenmenexData;


namespace Zenmenex.Kernel
{
    public class DtmtoSecFactory
    {
        static DtmtoSecFactory sInstance;
        internal DtmtoSecFactory()
        {
        }

        /// <summary>
        /// Created on the first read and then reused by every caller; the null check and assignment
        /// are not locked.
        /// </summary>
        public static DtmtoSecFactory Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new DtmtoSecFactory();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Splits on spaces and '+' and joins the kilometre and metre parts as digits. For example,
        /// "CK 12+345.600" gives ID "CK" and 12345.6, and "12+345.600" gives an empty ID and the
        /// same number. A failed parse leaves station at 0 and still returns true. A string with no
        /// separator has one part and throws IndexOutOfRangeException.
        /// </summary>
        private static bool SplitStationStr(string stationStr, out string stationID, out double station)
        {
            string[] stationSplit = stationStr.Split(new char[] { ' ', '+' });
            string strStation = string.Empty;
            if (stationSplit.Length == 3)
            {
                stationID = stationSplit[0];
                strStation = stationSplit[1] + stationSplit[2];
            }
            else
            {
                stationID = string.Empty;
                strStation = stationSplit[0] + stationSplit[1];
            }
            double.TryParse(strStation, out station);
            return true;

        }

        /// <summary>
        /// Returns the section lines instead of writing a file. stations[0] and stations[1] are the
        /// start and end distances along the alignment, and leftWidth and rightWidth are the
        /// offsets draped on each side.
        /// </summary>
        public System.Collections.Generic.List<string> GenerateSecT(Alignment al, DTM dtm, double secSpace, double leftWidth, double rightWidth, System.Collections.Generic.List<double> stations)
        {
            DgnModel model = GeometryHelper.DgnModel3d;
            // Alignment coordinates are multiplied by this to reach the terrain's units, and
            // terrain results are divided by it to come back.
            double uorPerMeter = SelectUtil.UorPerMeter();
            DPoint3d[] points = new DPoint3d[2];
            List<DPoint3d> allpts = new List<DPoint3d>();
            List<string> strtotal = new List<string>();
            // GetSecParam starts reading at index 4, so these four header lines must stay exactly
            // four.
            strtotal.Add("sec文件反向生成");
            strtotal.Add("6.900 6.600 6.000 5.600");
            strtotal.Add("12.000 8.000 2.000 0.080 21.000 12.000 2.000 0.080 40.000 20.000");
            strtotal.Add("1.000");
            DPoint3d startPoint = DPoint3d.Zero;
            double distanceAlong = 0;
            double countMile = stations[0];
            for (distanceAlong = stations[0]; distanceAlong <= stations[1]; distanceAlong = distanceAlong + secSpace)
            {
                // The first and last chainages are kept as given. Interior ones snap down to a
                // multiple of secSpace in station terms. With secSpace 20, station 12345.6 becomes
                // 12340, mapped back to distance along. A snapped station that is not on the
                // alignment (in the gap of a station equation) leaves the chainage as it is.
                if (distanceAlong != stations[0] && distanceAlong != stations[1])
                {
                    string stationID;
                    double station;
                    SplitStationStr(GeometryHelper.GetStationFromDistanceAlong(al, distanceAlong), out stationID, out station);
                    if (station % secSpace != 0)
                    {
                        station = station - station % secSpace;
                        double snapped = GeometryHelper.GetDistanceAlongFromStation(al, stationID, station);
                        distanceAlong = snapped < 0 ? distanceAlong : snapped;
                    }
                }

                // Offset 0 gives the centreline point; its Z is set to 0 and replaced by the
                // draped ground elevation.
                LinearPoint linePoint = al.LinearGeometry.GetPointAtDistanceOffset(distanceAlong, 0);
                DPoint3d linePnt = new DPoint3d(linePoint.Coordinates.X * uorPerMeter, linePoint.Coordinates.Y * uorPerMeter, 0);
                startPoint = dtm.DrapePoint(linePnt).Coordinates;
                // A chainage whose draped ground lies below 1 unit gets no section. The continue
                // also skips the end-of-range adjustment at the bottom of the loop.
                if (startPoint.Z < 1)
                {
                    continue;
                }
                // The negative offset is the side written with negative distances as the left half
                // of the ground record.
                LinearPoint linePointL = al.LinearGeometry.GetPointAtDistanceOffset(distanceAlong, -leftWidth);
                DPoint3d linePntL = new DPoint3d(linePointL.Coordinates.X * uorPerMeter, linePointL.Coordinates.Y * uorPerMeter, 0);
                LinearPoint linePointR = al.LinearGeometry.GetPointAtDistanceOffset(distanceAlong, rightWidth);
                DPoint3d linePntR = new DPoint3d(linePointR.Coordinates.X * uorPerMeter, linePointR.Coordinates.Y * uorPerMeter, 0);
                points[0] = linePntL;

                points[1] = startPoint;

                // The left drape runs from the left edge in to the centre ground point, so its
                // points arrive outermost first.
                DTMDrapedLinearElement drapedLeft = dtm.DrapeLinearPoints(points);
                allpts.Clear();
                string leftText = "";
                int pairCount = 0;
                double stringStationL = 1;
                // A point is kept while its horizontal distance exceeds a threshold that starts at
                // 1 and rises by 1 per kept point. For left points at 20, 15, 10, 5 and 2 m, the
                // first four are kept (threshold reaches 5) and 2 m is dropped.
                foreach (DTMDrapedLinearElementPoint item in drapedLeft)
                {
                    DPoint3d point = item.Coordinates;
                    allpts.Add(point);
                    // Distance is horizontal only, because disTwoPnt ignores Z; deltaZ is the
                    // height above or below the centre ground, both in metres.
                    double distance = disTwoPnt(point, startPoint) / uorPerMeter;
                    double deltaZ = (point.Z - startPoint.Z) / uorPerMeter;
                    if (distance > stringStationL)
                    {
                        // string.Format uses the current culture, so the decimal separator follows
                        // the machine settings; "0.###" keeps at most three decimals.
                        leftText = string.Format(leftText + " -{0:0.###} {1:0.###}", distance, deltaZ);
                        pairCount += 1;
                        stringStationL += 1;
                    }
                }

                points[0] = startPoint;

                points[1] = linePntR;

                DTMDrapedLinearElement drapedRight = dtm.DrapeLinearPoints(points);
                string rightText = "";

                double stringStationR = 1;
                // The right drape runs outward from the centre, so with the same threshold, points
                // within the first metre are dropped. Points at 0, 2, 5 and 10 m keep 2, 5 and 10.
                foreach (DTMDrapedLinearElementPoint item in drapedRight)
                {
                    DPoint3d point = item.Coordinates;
                    allpts.Add(point);
                    double distance = disTwoPnt(point, startPoint) / uorPerMeter;
                    double deltaZ = (point.Z - startPoint.Z) / uorPerMeter;
                    if (distance > stringStationR)
                    {
                        rightText = string.Format(rightText + " {0:0.###} {1:0.###}", distance, deltaZ);
                        pairCount += 1;
                        stringStationR += 1;
                    }
                }

                // The extra pair is the centre point "0.0 0.0" placed between the left and right
                // text.
                pairCount += 1;


                LineStringElement element = new LineStringElement(model, null, allpts.ToArray());
                // The profile elevation is sampled at the current chainage.
                double profileElevation = Math.Floor(al.ActiveProfile.ProfileGeometry.GetYAtX(distanceAlong) * 1000 + 0.5) / 1000;
                startPoint.Z = startPoint.Z / uorPerMeter;
                //精度控制，大于1mm就要切断,10m内不能存在 m级精度，mm级直接丢掉即可。
                startPoint.Z = Math.Floor(startPoint.Z * 1000 + 0.5) / 1000;
                string groundRecord = "";
                // 1 0 0.0 0 4  168.2 1.32 10.7 3.13  0.0 0.0  -9.537 -0.448  8.121 -0.377  0.0 0.0

                groundRecord = "1 0 0.0 0 " + pairCount.ToString() + leftText + " 0.0 0.0" + rightText;

                string elevationRecord = "";
                //10 426.16 0.0 31.040 0.000 0.000 0.000 0.000

                elevationRecord = "10 " + startPoint.Z.ToString() + " 0.0 " + profileElevation.ToString() + " 0.000 0.000 0.000 0.000";

                string endRecord = "-1 1 1 0.000 0.000";

                string countStationID;
                double countStation;
                // The station text is taken again from the chainage actually used, so a snapped
                // section is labelled with its snapped station.
                SplitStationStr(GeometryHelper.GetStationFromDistanceAlong(al, distanceAlong), out countStationID, out countStation);
                string stationRecord = "0 " + countStation.ToString() + " " + countStationID + "  1 <1>";


                strtotal.Add(stationRecord);
                strtotal.Add(groundRecord);
                strtotal.Add(elevationRecord);
                strtotal.Add(endRecord);


                countMile += secSpace;
                // Pulls the next step onto the end exactly. With start 0, end 95 and spacing 20,
                // after 80 the remainder 15 is under 20, so the chainage is set to 75 and the next
                // step lands on 95.
                if (stations[1] - distanceAlong < secSpace && distanceAlong != stations[1])
                {
                    distanceAlong = stations[1] - secSpace;
                }
            }

            return strtotal;

        }

        /// <summary>
        /// Adds sections to secs without clearing it. It returns false only when a station record
        /// is off the alignment before more than one section has been read.
        /// </summary>
        public bool GetSecParam(Alignment centerLine, List<string> lines, ref List<SGSection> secs)
        {
            string[] arr_attr;
            char[] attr_split = new char[] { ' ' };
            int ele_type;
            int num;
            SectionDZ sec_dz = null;
            SGSection sec_sg = null;
            DCX ele_dcx;
            ZCInfo ele_zcinfo;
            int line_count = lines.Count;
            int index = 4;
            while (index < line_count)
            {
                string str_line = lines[index];
                str_line.Trim();
                // RemoveEmptyEntries drops leading and repeated spaces, so field positions count
                // only non-empty tokens, such as the double space before "1 <1>".
                arr_attr = str_line.Split(attr_split, StringSplitOptions.RemoveEmptyEntries);
                if (arr_attr.Length != 0)
                {
                    // A first token that is not an integer makes int.Parse throw, and the
                    // exception leaves this method.
                    ele_type = int.Parse(arr_attr[0]);//这是Ele类型
                    switch (ele_type)
                    {
                        case 0:
                            // A new station record starts a new section. One left open without a
                            // -1 record is dropped, never added to secs.
                            sec_dz = new SectionDZ();
                            // Field 1 is the station number and field 2 its ID, as written by the
                            // generators.
                            sec_dz.Station = GeometryHelper.GetDistanceAlongFromStation(centerLine, arr_attr[2], double.Parse(arr_attr[1]));
                            if (sec_dz.Station < 0)
                            {//地址数据文件有问题，第一个文件就是桩号错误，
                                // With two or more sections read, the error is reported after the
                                // last good station and those sections are kept. With none or one,
                                // the method returns false.
                                if (secs.Count > 1)
                                {
                                    MessageBox.Show(GeometryHelper.GetStationFromDistanceAlong(centerLine, secs.Last().Station) + "后面地址数据存在错误,没有全部读完地质线!");
                                    return true;
                                }
                                return false;
                            }
                            double elevation;
                            // A non-numeric field leaves ZZGC as it was; a type 10 record later in
                            // the section replaces it.
                            if (double.TryParse(arr_attr[3], out elevation))
                            {
                                sec_dz.ZZGC = elevation;
                            }

                            break;
                        case 1://点那么数目后面的数字，表示桩前下方线
                            // Records of types 1, 2, 5 and 10 need a type 0 record earlier in the
                            // same section, or sec_dz is null and the access throws. Field 4 is
                            // the pair count and pairs start at field 5. A count of 3 reads fields
                            // 5 to 10.
                            num = int.Parse(arr_attr[4]);
                            ele_dcx = new DCX();
                            num *= 2;
                            for (int i = 0; i < num; i += 2)
                            {
                                DPoint3d ptDcx = DPoint3d.FromXY(double.Parse(arr_attr[5 + i]), double.Parse(arr_attr[6 + i]));
                                ele_dcx.PointXYs.Add(ptDcx);
                            }
                            sec_dz.DCXs.Add(ele_dcx);
                            break;
                        case 2://断面设计线起终点

                            ele_zcinfo = new ZCInfo();
                            ele_zcinfo.Coordinates = DPoint3d.FromXY(double.Parse(arr_attr[1]), double.Parse(arr_attr[2]));
                            // Field 8 supplies the label when present; otherwise two spaces stand
                            // in.
                            if (arr_attr.Count() > 8)
                            {
                                ele_zcinfo.Text = arr_attr[8];
                            }
                            else
                            {
                                ele_zcinfo.Text = "  ";
                            }
                            sec_dz.DWInfos.Add(ele_zcinfo);

                            break;

                        case 5://地面线起终点

                            ele_zcinfo = new ZCInfo();
                            ele_zcinfo.Coordinates = DPoint3d.FromXY(double.Parse(arr_attr[1]), double.Parse(arr_attr[2]));
                            if (arr_attr.Count() > 8)
                            {
                                ele_zcinfo.Text = arr_attr[8];
                            }
                            else
                            {
                                ele_zcinfo.Text = "  ";
                            }

                            sec_dz.DCDHInfos.Add(ele_zcinfo);


                            break;
                        case 10://中桩设计标志

                            // In records written by GenerateSecT, field 1 is the centre ground
                            // elevation.
                            sec_dz.ZZGC = double.Parse(arr_attr[1]);


                            break;

                        case -1://每节横断面结束
                            // Closing a section links the SectionDZ and SGSection both ways and
                            // copies the station. A stray -1 with no open section is ignored.
                            if (sec_dz != null)
                            {
                                sec_sg = new SGSection();
                                sec_sg.SectionDZ = sec_dz;
                                sec_sg.Station = sec_dz.Station;
                                sec_dz.SGSection = sec_sg;
                                secs.Add(sec_sg);
                                sec_dz = null;
                                sec_sg = null;
                            }
                            break;
                        // Types 3 and 4 are read past, and any type with no case falls out of the
                        // switch unchanged.
                        case 3://断面点地质信息
                            break;
                        case 4://无效数据
                            break;
                    }
                }
                index++;
            }
            return true;
        }

        /// <summary>
        /// Writes the section file to strPath using a fixed 200 m width on each side. startMile and
        /// endMile are mileages that are turned into distances along by subtracting the smallest
        /// mileage labelled in the model's cells. A negative startMile writes nothing.
        /// </summary>
        public void GenerateSecT(Alignment al, DTM dtm, string strPath, string stationPrefix, double disSecs, double startMile, double endMile, DgnModel model3d)
        {
            if (startMile < 0)
            {
                return;
            }
            double width = 200;
            // For example, with labels starting at K242+000 (242000) and startMile 242500,
            // sections start at a distance along of 500.
            double startMileGrown = GetAnnotationElementStartMile();
            double relateStartMileGrown = startMile - startMileGrown;
            double relateEndMileGrown = endMile - startMileGrown;
            double uorPerMeter = SelectUtil.UorPerMeter();
            DPoint3d[] points = new DPoint3d[2];
            List<DPoint3d> allpts = new List<DPoint3d>();
            // The file is created and overwritten here, before the range check, and written in
            // GB2312.
            StreamWriter sw = new StreamWriter(strPath, false, Encoding.GetEncoding("gb2312"));
            sw.WriteLine("sec文件反向生成");
            sw.WriteLine("6.900 6.600 6.000 5.600");
            sw.WriteLine("12.000 8.000 2.000 0.080 21.000 12.000 2.000 0.080 40.000 20.000");
            sw.WriteLine("1.000");

            ProgressUtil progressBar = ProgressUtil.Instance;
            progressBar.StartProgressBar("正在生成横断面...", 0, 100);
            DPoint3d startPoint = DPoint3d.Zero;
            double distanceAlong = 0;

            double countMile = 0;
            double totalLength = al.LinearGeometry.GetLength(0.01);
            // A range longer than the alignment closes the file with only the four header lines in
            // it.
            if (relateEndMileGrown - relateStartMileGrown > totalLength)
            {
                progressBar.EndProgressBar();
                sw.Close();
                return;
            }
            double curMileGrown = relateStartMileGrown / 1000;
            string startMileStr = stationPrefix + " " + curMileGrown.ToString() + " 000.000";
            double relStartMileGrown = GeometryHelper.GetDistanceAlongFromStation(al, startMileStr);//从某桩号处开始设置断面
            countMile = relateStartMileGrown;
            // Unlike the list overload, this loop has no end adjustment. With start 500, end 990
            // and spacing 20, the last section is at 980.
            for (distanceAlong = relateStartMileGrown; distanceAlong <= relateEndMileGrown; distanceAlong = distanceAlong + disSecs)
            {
                // Progress compares the integer chainage with the whole alignment length, not with
                // the requested range. Chainage 500 on a 2000 m alignment shows 25.
                progressBar.UpdateProcessBar(100 * (int)distanceAlong / (int)al.LinearGeometry.Length);
                LinearPoint linePoint = al.LinearGeometry.GetPointAtDistanceOffset(distanceAlong, 0);
                DPoint3d linePnt = new DPoint3d(linePoint.Coordinates.X * uorPerMeter, linePoint.Coordinates.Y * uorPerMeter, 0);
                startPoint = dtm.DrapePoint(linePnt).Coordinates;
                if (startPoint.Z < 1)
                {
                    continue;
                }
                LinearPoint linePointL = al.LinearGeometry.GetPointAtDistanceOffset(distanceAlong, -width);
                DPoint3d linePntL = new DPoint3d(linePointL.Coordinates.X * uorPerMeter, linePointL.Coordinates.Y * uorPerMeter, 0);
                LinearPoint linePointR = al.LinearGeometry.GetPointAtDistanceOffset(distanceAlong, width);
                DPoint3d linePntR = new DPoint3d(linePointR.Coordinates.X * uorPerMeter, linePointR.Coordinates.Y * uorPerMeter, 0);
                points[0] = linePntL;
                points[1] = startPoint;

                DTMDrapedLinearElement drapedLeft = dtm.DrapeLinearPoints(points);
                allpts.Clear();
                string leftText = "";
                int pairCount = 0;
                double stringStationL = 1;
                foreach (DTMDrapedLinearElementPoint item in drapedLeft)
                {
                    DPoint3d point = item.Coordinates;
                    allpts.Add(point);
                    double distance = disTwoPnt(point, startPoint) / uorPerMeter;
                    double deltaZ = (point.Z - startPoint.Z) / uorPerMeter;
                    if (distance > stringStationL)
                    {
                        leftText = string.Format(leftText + " -{0:0.###} {1:0.###}", distance, deltaZ);
                        pairCount += 1;
                        stringStationL += 1;
                    }
                }

                points[0] = startPoint;

                points[1] = linePntR;

                DTMDrapedLinearElement drapedRight = dtm.DrapeLinearPoints(points);
                string rightText = "";

                double stringStationR = 1;
                foreach (DTMDrapedLinearElementPoint item in drapedRight)
                {
                    DPoint3d point = item.Coordinates;
                    allpts.Add(point);
                    double distance = disTwoPnt(point, startPoint) / uorPerMeter;
                    double deltaZ = (point.Z - startPoint.Z) / uorPerMeter;
                    if (distance > stringStationR)
                    {
                        rightText = string.Format(rightText + " {0:0.###} {1:0.###}", distance, deltaZ);
                        pairCount += 1;
                        stringStationR += 1;
                    }
                }

                pairCount += 1;

                LineStringElement element = new LineStringElement(model3d, null, allpts.ToArray());
                double profileElevation = Math.Floor(al.ActiveProfile.ProfileGeometry.GetYAtX(distanceAlong) * 1000 + 0.5) / 1000;
                countMile = distanceAlong;
                // "CK" is the ID used when the alignment has no stationing.
                string stationID = ("CK");
                if (al.Stationing != null)
                {
                    LinearPoint lp = al.LinearGeometry.GetPointAtDistanceOffset(distanceAlong, 0);
                    StationRegion sr = al.Stationing.GetStationRegionFromDistanceAlong(lp.DistanceAlong);
                    double mileStr = al.Stationing.DistanceAlong;
                    // The station record then carries the Station of the station region containing
                    // this chainage in place of the raw distance along.
                    countMile = sr.Station;//考虑分段桩号修改
                    string strStationSave = GeometryHelper.GetStationFromDistanceAlong(al, distanceAlong);
                    int indexK = strStationSave.IndexOf("K");
                    // The ID is the text up to and including the last 'K' of the formatted
                    // station, such as "CK" from "CK12+345.600". With no 'K', IndexOf gives -1 and
                    // the ID is empty.
                    stationID = strStationSave.Substring(0, indexK + 1);
                    double countMileGrownToAlignment = GeometryHelper.GetDistanceAlongFromStation(al, strStationSave);
                }

                startPoint.Z = startPoint.Z / uorPerMeter;
                //精度控制，大于1mm就要切断,10m内不能存在 m级精度，mm级直接丢掉即可。
                startPoint.Z = Math.Floor(startPoint.Z * 1000 + 0.5) / 1000;
                string groundRecord = "";
                groundRecord = "1 0 0.0 0 " + pairCount.ToString() + leftText + " 0.0 0.0" + rightText;
                string elevationRecord = "";
                elevationRecord = "10 " + startPoint.Z.ToString() + " 0.0 " + profileElevation.ToString() + " 0.000 0.000 0.000 0.000";
                string endRecord = "-1 1 1 0.000 0.000";
                string stationRecord = "0 " + countMile.ToString() + " " + stationID + "  1 <1>";
                sw.WriteLine(stationRecord);
                sw.WriteLine(groundRecord);
                sw.WriteLine(elevationRecord);
                sw.WriteLine(endRecord);
                // Flushing after each section puts sections already written into the file even if
                // a later step throws.
                sw.Flush();

                relStartMileGrown += disSecs;


            }
            progressBar.UpdateProcessBar(100);
            progressBar.EndProgressBar();
            sw.Close();

			MessageBox.Show("输出完毕！");
        }

        /// <summary>
        /// Scans every cell in the active model and keeps the smallest mileage found in any of
        /// them; 0 when no cell holds one.
        /// </summary>
        private double GetAnnotationElementStartMile()
        {
            double startMileGrown = double.MaxValue;
            Bentley.CifNET.GeometryModel.SDK.GeometricModel model = new Bentley.CifNET.SDK.ConsensusConnection(Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel()).GetActiveGeometricModel();
            foreach (Element item in model.DgnModel.GetElements())
            {
                // The element type is matched by its name text, and the cell is fetched again by
                // id to get a CellHeaderElement.
                if (item.ElementType.ToString() == "CellHeader")
                {
                    var cellEle = (CellHeaderElement)model.DgnModel.FindElementById(item.ElementId);
                    startMileGrown = Math.Min(startMileGrown, queryCellChildrenForMinMileGrown(cellEle));
                }
            }
            return startMileGrown == double.MaxValue ? 0 : startMileGrown;
        }
        /// <summary>
        ///找到cell中标注元素的最小里程
        /// </summary>
        /// <param name="cellEle"></param>
        /// <returns></returns>
        private double queryCellChildrenForMinMileGrown(CellHeaderElement cellEle)
        {
            // beginMile carries the kilometre of the most recent 'K' label in child order and is
            // added to later colon labels, so label order matters. A colon label before any 'K'
            // label counts from 0.
            double beginMile = 0;
            Dictionary<string, double> dicMileKeyAndKiloLab = new Dictionary<string, double>();////<K242+339,242>
            List<double> milegrowns = new List<double>();
            ChildElementEnumerator ienumerator = new ChildElementEnumerator(cellEle);
            while (ienumerator.MoveNext())
            {
                if (ienumerator.Current.ElementType.ToString() == "Text")
                {
                    string text = ienumerator.Current.Description;//找到'k'
                    // The search is on the upper-cased text, so a lower-case 'k' also marks a
                    // label.
                    int gChar = text.ToUpper().LastIndexOf('K');
                    if (gChar >= 0)
                    {
                        string strKLabel = text.Substring(0, gChar + 1);
                        string strKValue = text.Substring(gChar + 1, text.Length - gChar - 1);
                        // '+' parts kilometres from metres; a '-' without it is the kilometre's sign.
                        if (strKValue.Contains("+"))
                        {//里程标
                            int indexMeter = strKValue.LastIndexOf('+');
                            string strK = strKValue.Substring(0, indexMeter);
                            string strMeter = strKValue.Substring(indexMeter + 1, strKValue.Length - indexMeter - 1);
                            // Unlike the colon branch, these parses throw on text after the 'K'
                            // that is not a number. "K242+339.5" gives 242000 + 339.5 = 242339.5.
                            double K = double.Parse(strK) * 1000;
                            beginMile = K;
                            double meter = double.Parse(strMeter);
                            double milegrown = K + meter;
                            milegrowns.Add(milegrown);
                            // A second child with the same text makes Dictionary.Add throw
                            // ArgumentException.
                            dicMileKeyAndKiloLab.Add(text, milegrown);
                        }
                        else
                        {//标注'一千米'
                            // A plain kilometre label such as "K242" gives 242000.
                            double K = double.Parse(strKValue);
                            K = K * 1000;
                            beginMile = K;
                            milegrowns.Add(K);
                            dicMileKeyAndKiloLab.Add(text, K);
                        }

                    }
                    else
                    {
                        // With no ':' the index is -1 and the whole text is parsed.
                        gChar = text.LastIndexOf(':');
                        double milegrown;
                        // A text that is no number is no mileage, and is passed over.
                        if (double.TryParse(text.Substring(gChar + 1, text.Length - gChar - 1), out milegrown))
                        {
                            // The number counts hundreds of metres past the last kilometre label,
                            // so "...:3" after "K242" gives 242000 + 300 = 242300.
                            milegrown = milegrown * 100;
                            milegrown = beginMile + milegrown;
                            milegrowns.Add(milegrown);
                        }
                    }

                }

            }
            // A cell without a mileage gives double.MaxValue, which no smallest mileage takes.
            double milegrownMin = milegrowns.DefaultIfEmpty(double.MaxValue).Min();
            var dicFilter = dicMileKeyAndKiloLab
                                .Select(x => new { x = x.Key, y = x.Value })
                                .OrderBy(x => x.y).FirstOrDefault();

            return milegrownMin; //找最小一个里程。
        }

        /// <summary>
        /// Horizontal distance only; Z is ignored, and the result is in the same units as the
        /// points.
        /// </summary>
        private double disTwoPnt(DPoint3d p0, DPoint3d p1)
        {
            return Math.Sqrt((p0.X - p1.X) * (p0.X - p1.X) + (p0.Y - p1.Y) * (p0.Y - p1.Y));
        }
    }
}
