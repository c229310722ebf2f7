/*
 * Converts between a civil alignment's geometry and tabular rows, in both directions. GetPMX walks
 * the plan's linear sub-elements and builds one PMX row per curve, with intersection coordinates,
 * transition lengths and stations. GetZDM walks the active profile and builds PDB grade rows, and
 * GetBreakChains reads station equations. CreateAlignment goes the other way: CreatePMX rebuilds
 * the plan from intersection coordinates and curve data, stationing and equations are added from
 * the break chains, and a profile complex with vertical arcs is fitted through the grade rows.
 * Meter values are scaled into master units by the inverse of the master-units-to-meters factor
 * before any geometry is created.
 */
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.GeometryModel.SDK.Edit;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Zenmenex.Kernel;
using SecrectKernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;

namespace general
{//得到线路中的PMX和ZDM
    /// <summary>
    /// 提供从AlignmentData到PMX、ZDM、PDBSc的转换
    /// </summary>
    public class AlignmentTool
    {
        /// <summary>
        /// Shared instance. It stays null until Instance is first read, and from then on that
        /// getter returns the same object.
        /// </summary>
        private static AlignmentTool sInstance = null;



        /// <summary>
        /// Because the constructor is internal, code in the same assembly can still create separate
        /// instances besides the shared one.
        /// </summary>
        internal AlignmentTool()
        {

        }

        /// <summary>
        /// Lazily creates the shared instance on first access.
        /// </summary>
        static public AlignmentTool Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new AlignmentTool();
                }

                return sInstance;
            }
        }


        /// <summary>
        /// Takes the pieces of a station string split on spaces and '+', and joins the numeric
        /// pieces without the '+'. With three pieces, the first is the prefix: ["DK","12","345"]
        /// gives stationID "DK" and station 12345. Any other length is read as two pieces with an
        /// empty prefix: ["12","005"] gives station 12005. A failed parse leaves station at 0, and
        /// the method returns true regardless of the outcome.
        /// </summary>
        private bool SplitStationStr(string[] str, out string stationID, out double station)
        {
            string stationStr = string.Empty;
            if (str.Length == 3)
            {
                stationID = str[0];
                stationStr = str[1] + str[2];
            }
            else
            {
                stationID = string.Empty;
                stationStr = str[0] + str[1];
            }

            double.TryParse(stationStr, out station);

            return true;
        }
        /// <summary>
        /// Folds one plan element into the row being built. groupPos is the element's position
        /// within the current group and is read here; a line also rewrites it. Returns false only
        /// for an element type other than line, spiral or arc, and GetPMX then stops with false.
        /// </summary>
        private bool ReadPMX(ref PMX mPMX, ref List<Line> tangentLines, LinearElement le, ref int groupPos, Alignment al)
        {
            if (le is Line)
            {
                Line l = le as Line;
                // Overwritten by every line, so the field holds the length of the latest line read
                // into this row.
                mPMX.IncludedLineLength = l.Length;
                LinearPoint start1 = l.StartPoint;


                // The station of the line's start is turned into a prefix and a number through
                // SplitStationStr.
                string[] str = GeometryHelper.GetStation(al, start1).Split(new char[] { ' ', '+' });
                string stationID; double station;
                SplitStationStr(str, out stationID, out station);

                // Every line is kept, so GetPMX can intersect the incoming and outgoing tangents
                // once a curve is closed.
                tangentLines.Add(l);
                // A row that starts with a line is a bare tangent row. ZH, HZ and the coordinates
                // all take the line's start point, which for the first row is the alignment start.
                if (groupPos == 0)
                {
                    mPMX.StrZHFlag = stationID;
                    mPMX.ZHStation = station;
                    mPMX.CoordinateE = start1.Coordinates.X;
                    mPMX.CoordinateN = start1.Coordinates.Y;
                    mPMX.HZStation = station;
                    mPMX.StrHZFlag = stationID;
                }
                // Forcing position 3 makes GetPMX's increment reach 4, so every line closes the
                // current group. For line, spiral, arc, spiral, line: the first line forms a row
                // by itself. The spiral, arc and spiral then fill positions 0 to 2 of the next
                // row, and the second line closes that row.
                if (groupPos != 3)
                {
                    groupPos = 3;
                }
            }
            else if (le is Spiral)
            {
                Spiral spiral = le as Spiral;
                // A spiral at position 0 is the entering transition. Its length and the station of
                // its start give the ZH values.
                if (groupPos == 0)//需此处判断
                {
                    mPMX.PreTransitionCurve = spiral.Length;
                    string[] str = GeometryHelper.GetStation(al, spiral.StartPoint).Split(new char[] { ' ', '+' });
                    string stationID; double station;
                    SplitStationStr(str, out stationID, out station);

                    mPMX.StrZHFlag = stationID;
                    mPMX.ZHStation = station;
                }
                else if (groupPos == 2)//需此处判断
                {
                    mPMX.SufTransitionCurve = spiral.Length;
                    string[] str = GeometryHelper.GetStation(al, spiral.EndPoint).Split(new char[] { ' ', '+' });
                    string stationID; double station;
                    SplitStationStr(str, out stationID, out station);

                    mPMX.StrHZFlag = stationID;
                    mPMX.HZStation = station;
                }

                // Each spiral and the arc contribute their full sweep. Deflection accumulates with
                // a minus sign.
                mPMX.DeflectionAngle -= Angle.RadiansToDegrees(spiral.SweepAngle);
            }
            else if (le is CircularArc)
            {
                CircularArc circularArc = le as CircularArc;
                // Radius and arc-only length. GetPMX adds the transition lengths to CurveLength
                // later, and only when the tangent intersection succeeds.
                mPMX.CurveRadius = circularArc.Radius;
                mPMX.CurveLength = circularArc.Length;
                mPMX.DeflectionAngle -= Angle.RadiansToDegrees(circularArc.SweepAngle);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 得到总PMX
        /// </summary>
        /// <param name="PMXs"></param>
        /// <param name="al"></param>
        /// <returns></returns>
        public bool GetPMX(ref List<PMX> PMXs, Alignment al)
        {
            // Reads the alignment as a list of sub-elements. If splitting a complex throws, or the
            // geometry is not a complex, the whole geometry is treated as a single element.
            LinearElement[] subLinearElements = new LinearElement[0];
            if (al.LinearGeometry is LinearComplex)
            {
                try
                {
                    subLinearElements = (al.LinearGeometry as LinearComplex).GetSubLinearElements();
                }
                catch
                {

                    subLinearElements = new LinearElement[1];
                    subLinearElements[0] = al.LinearGeometry;
                }
            }
            else
            {
                subLinearElements = new LinearElement[1];
                subLinearElements[0] = al.LinearGeometry;
            }
            int groupPos = 0;
            PMX pmx = null;
            List<Line> tangentLines = new List<Line>();

            // Elements are consumed in groups of four (line, spiral, arc, spiral), with groupPos as the
            // position inside the group. A group is closed when groupPos reaches 4.
            for (int i = 0; i < subLinearElements.Count(); i++)
            {
                // A fresh row begins at the start of each group. Its HZ prefix is set to an empty
                // string rather than left at the type's default.
                if (groupPos == 0)
                {
                    pmx = new PMX();
                    //特殊处理
                    pmx.StrHZFlag = string.Empty;
                }
                // An exception while reading an element is swallowed. The element still advances
                // groupPos, so the grouping continues as if it had been read.
                try
                {
                    if (!ReadPMX(ref pmx, ref tangentLines, subLinearElements[i], ref groupPos, al))
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                }
                groupPos++;
                if (groupPos == 4)
                {
                    // Two collected tangents mean a curve lies between them, and the curve's
                    // intersection point is found by extending both tangents until they cross.
                    if (tangentLines.Count == 2)
                    {
                        // Both tangents are extended by 100 times the model's UORs per master
                        // unit. The incoming one starts from its start point, and the outgoing one
                        // is given a negative length from its start point. A missing or empty
                        // intersection aborts the whole read with false.
                        double extension = Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster * 100;
                        double d = tangentLines[0].Direction;
                        Line extendedIn = Line.Create2(tangentLines[0].StartPoint.Coordinates, d, extension);
                        d = tangentLines[1].Direction;
                        Line extendedOut = Line.Create2(tangentLines[1].StartPoint.Coordinates, d, -extension);


                        LinearIntersectionCollection colInter = extendedIn.Intersect(extendedOut);
                        if (colInter == null)
                        {
                            return false;
                        }

                        if (colInter.Count == 0)
                        {
                            return false;
                        }

                        DPoint3d[] vers = colInter.GetVertices();
                        // Only a single crossing vertex is used. Otherwise the row is added with
                        // whatever coordinates ReadPMX left in it.
                        if (vers.Length == 1)
                        {
                            pmx.CoordinateE = vers[0].X;
                            pmx.CoordinateN = vers[0].Y;
                            // Tangent lengths run from the intersection point to the end of the
                            // incoming tangent and to the start of the outgoing tangent.
                            pmx.PreTangentLength = vers[0].Distance(tangentLines[0].EndPoint.Coordinates);
                            pmx.NextTangentLength = vers[0].Distance(tangentLines[1].StartPoint.Coordinates);

                            // CurveLength becomes the full curve length including both
                            // transitions. For example, an arc of 300 with transitions of 100 and
                            // 80 gives 480.
                            pmx.CurveLength = pmx.CurveLength + pmx.PreTransitionCurve + pmx.SufTransitionCurve;
                        }
                        PMXs.Add(pmx);
                        // Dropping the incoming tangent makes the outgoing one the incoming
                        // tangent of the next curve, so each row shares a tangent with its
                        // neighbour.
                        tangentLines.RemoveAt(0);
                    }
                    else
                    {
                        // With fewer than two tangents (the first row), the row is added as
                        // ReadPMX filled it.
                        PMXs.Add(pmx);
                    }
                    groupPos = 0;
                }
            }

            // A closing row holds the end point of the last element, with the same prefix and station
            // in both its ZH and HZ fields.
            pmx = new PMX();
            // The closing row is taken from the end point of the last sub-element.
            LinearPoint end = subLinearElements[subLinearElements.Count() - 1].EndPoint;
            string[] strStation = GeometryHelper.GetStation(al, end).Split(new char[] { ' ', '+' });
            string stationFlag; double stationDis;
            SplitStationStr(strStation, out stationFlag, out stationDis);
            pmx.StrZHFlag = stationFlag;
            pmx.StrHZFlag = stationFlag;
            pmx.ZHStation = stationDis;
            pmx.CoordinateE = end.Coordinates.X;
            pmx.CoordinateN = end.Coordinates.Y;
            pmx.HZStation = stationDis;
            PMXs.Add(pmx);

            return true;
        }

        /// <summary>
        /// 得到总纵断面
        /// </summary>
        /// <param name="ZDMs"></param>
        /// <param name="al"></param>
        /// <returns></returns>
        public bool GetZDM(ref List<PDB> ZDMs, Alignment al)
        {
            // Works on the alignment's active profile and returns false when there is none.
            Profile profile = al.ActiveProfile;
            if (profile == null)
            {
                return false;
            }

            // Only a profile complex or a single profile line is accepted. Any other profile
            // geometry returns false and leaves ZDMs untouched.
            ProfileElement[] subProfileElements;
            if (profile.ProfileGeometry is ProfileComplex)
            {
                subProfileElements = (profile.ProfileGeometry as ProfileComplex).GetSubProfileElements();
            }
            else if (profile.ProfileGeometry is ProfileLine)
            {
                ProfileLine p = profile.ProfileGeometry as ProfileLine;
                subProfileElements = new ProfileElement[] { p };
            }
            else
            {
                return false;
            }

            string stationID = string.Empty;
            string[] str = null;

            PDB mData = new PDB();
            for (int i = 0; i < subProfileElements.Length; i++)
            {
                ProfileElement profileItem = subProfileElements[i];
                if (profileItem is ProfileLine)
                {
                    ProfileLine line = profileItem as ProfileLine;
                    mData.Length += line.Length;

                    // Only the first element sets the starting grade point. Its X is a distance
                    // along the alignment and is turned into a station, and its Y is the
                    // elevation.
                    if (i == 0)//坡度起点坐标,偏移量
                    {
                        DPoint3d point = line.StartPoint.Coordinates;
                        string station = GeometryHelper.GetStationFromDistanceAlong(al, point.X);
                        // The elevation goes through the distance formatter and is parsed back, so
                        // it carries whatever rounding the formatted text has.
                        string elevation = GeometryHelper.FormatDistance(point.Y);

                        str = station.Split(new char[] { ' ', '+' });
                        double stationDis;
                        string stationFlag;
                        SplitStationStr(str, out stationFlag, out stationDis);

                        mData.StrGradientChangePointStationFlag = stationFlag;
                        mData.GradientChangePointStation = stationDis;
                        mData.DesignElevation = double.Parse(elevation);
                    }

                    // When the last element is a line, the current row is added here. The closing
                    // row built after the loop still follows it.
                    if (i == subProfileElements.Length - 1)
                    {
                        if (ZDMs.Count > 0)//末变坡点前一坡段的坡度
                        {
                            // The slope of the previous row is the rise to this row's elevation
                            // over the previous row's length, in per mille, rounded to 3 decimals.
                            // Example: from 100.0 to 102.5 over 250 gives 10.000.
                            ZDMs[ZDMs.Count - 1].Slope = Math.Round((mData.DesignElevation - ZDMs.Last().DesignElevation) / ZDMs.Last().Length * 1000, 3);
                        }
                        ZDMs.Add(mData);
                    }
                }
                else if (profileItem is ProfileCircularArc)//坡度终点坐标,坡度
                {
                    ProfileCircularArc arc = profileItem as ProfileCircularArc;
                    // The first half of the vertical arc belongs to the grade that ends at this
                    // arc's PVI.
                    mData.Length += arc.Length / 2;
                    if (ZDMs.Count > 0)
                    {
                        // The previous row's slope is fixed here, once the elevation of the row
                        // being closed is known. It uses the same per-mille formula as for the
                        // last line.
                        ZDMs[ZDMs.Count - 1].Slope = (mData.DesignElevation - ZDMs.Last().DesignElevation) / ZDMs.Last().Length * 1000;
                        ZDMs[ZDMs.Count - 1].Slope = Math.Round(ZDMs[ZDMs.Count - 1].Slope, 3);
                    }

                    // The row is rounded and stored, and the arc then starts a new row at its own
                    // PVI.
                    mData.Length = Math.Round(mData.Length, 3);
                    ZDMs.Add(mData);

                    mData = new PDB();
                    mData.VerticalCurveLength = Math.Round(arc.Length, 3);
                    mData.Length = arc.Length / 2;
                    // The sign of the arc radius is dropped. Whether the arc is a crest or a sag
                    // is worked out again from the grades when the profile is rebuilt.
                    mData.VerticalCurveRadius = Math.Abs(arc.Radius);

                    // VPIPoint is the arc's intersection of grades. X is its distance along the
                    // alignment and Y its elevation.
                    DPoint3d point = arc.VPIPoint;
                    string station = GeometryHelper.GetStationFromDistanceAlong(al, point.X);
                    string elevation = GeometryHelper.FormatDistance(point.Y);
                    mData.DesignElevation = double.Parse(elevation);

                    str = station.Split(new char[] { ' ', '+' });
                    double stationDis;
                    string stationFlag;
                    SplitStationStr(str, out stationFlag, out stationDis);
                    mData.StrGradientChangePointStationFlag = stationFlag;
                    mData.GradientChangePointStation = stationDis;
                }
            }
            // Closing row at the profile's end point. It has no length or vertical curve, and its
            // elevation fixes the slope of the row before it.
            mData = new PDB();
            DPoint3d end = subProfileElements[subProfileElements.Length - 1].EndPoint.Coordinates;
            string strStation = GeometryHelper.GetStationFromDistanceAlong(al, end.X);
            string strElevation = GeometryHelper.FormatDistance(end.Y);
            mData.DesignElevation = double.Parse(strElevation);
            str = strStation.Split(new char[] { ' ', '+' });
            string stationFlag2; double stationDis2;
            SplitStationStr(str, out stationFlag2, out stationDis2);
            mData.StrGradientChangePointStationFlag = stationFlag2;
            mData.GradientChangePointStation = stationDis2;

            if (ZDMs.Count > 0)
            {
                ZDMs[ZDMs.Count - 1].Slope = (mData.DesignElevation - ZDMs.Last().DesignElevation) / ZDMs.Last().Length * 1000;
                ZDMs[ZDMs.Count - 1].Slope = Math.Round(ZDMs[ZDMs.Count - 1].Slope, 3);
            }

            ZDMs.Add(mData);
            return true;
        }

        /// <summary>
        /// 得到断链
        /// </summary>
        /// <param name="breakChains"></param>
        /// <param name="al"></param>
        /// <returns></returns>
        public bool GetBreakChains(ref List<BreakChain> breakChains, Alignment al)
        {
            // The caller's list is replaced with one built from the alignment's station equations.
            // Returns false when the alignment or its stationing is null, leaving the list as it
            // was.
            if (al != null && al.Stationing != null)//确实需要
            {
                List<StationEquation> equations = new List<StationEquation>(al.Stationing.StationEquations);
                breakChains = SelectUtil.CreateBreakChains(equations);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Collects the circular arcs among the alignment's top-level sub-elements in their order.
        /// If the geometry can't be split, it is checked as a single element.
        /// </summary>
        public List<CircularArc> GetCircularArcPMX(Alignment al)
        {
            LinearElement[] subLinearElements = new LinearElement[0];
            if (al.LinearGeometry is LinearComplex)
            {
                try
                {
                    subLinearElements = (al.LinearGeometry as LinearComplex).GetSubLinearElements();
                }
                catch
                {//处理宽、窄轨道连接异常无本质影响
                    subLinearElements = new LinearElement[1];
                    subLinearElements[0] = al.LinearGeometry;
                }
            }
            else
            {
                subLinearElements = new LinearElement[1];
                subLinearElements[0] = al.LinearGeometry;

            }
            List<CircularArc> circularArcLists = new List<CircularArc>();
            for (int i = 0; i < subLinearElements.Length; i++)
            {
                if (subLinearElements[i] is CircularArc)
                {
                    CircularArc arc = subLinearElements[i] as CircularArc;
                    circularArcLists.Add(arc);
                }
            }
            return circularArcLists;
        }

        /// <summary>
        /// 生成线路
        /// </summary>
        /// <param name="PMXs"></param>
        /// <param name="ZDMs"></param>
        /// <param name="BreakChains"></param>
        /// <param name="mainAl"></param>
        public void CreateAlignment(List<PMX> PMXs, List<PDB> ZDMs, List<BreakChain> BreakChains, Alignment mainAl)
        {
            // At least two rows are needed to form a tangent. With fewer, a message is shown and
            // nothing is created.
            int count = PMXs.Count();
            if (count < 2)
            {
                MessageBox.Show("曲线表中交点坐标太少（至少应有两个交点）！");
                return;
            }
            //开始创建
            ConsensusConnectionEdit conn = ConsensusConnectionEdit.GetActive();
            conn.StartTransientMode();

            ProgressUtil pro = ProgressUtil.Instance;
            pro.StartProgressBar("正在创建路线...", 0, 100);
            // Multiplying a meter value by this factor gives master units. The factor is applied
            // to every coordinate, radius and distance below.
            double metersToMaster = 1.0 / Bentley.CifNET.Formatting.FormatSettingsConstants.GetMasterUnitsToMeters();

            DPoint3d vpi = new DPoint3d();

            // The progress values used below run up to 50 and are multiplied by this factor, so
            // the bar spans 0 to 100.
            int stage = 2;//阶段数
            pro.UpdateProcessBar(0 * stage, null);
            //创建平面主中线
            AlignmentEdit mainPMX = CreatePMX(PMXs);
            // The old alignment is deleted only once the new plan is built, so a failure keeps it.
            if (mainAl != null)
            {
                if (mainAl.ActiveLinearEntity3d != null)
                {
                    mainAl.ActiveLinearEntity3d.Element.DeleteFromModel();
                }
                mainAl.Element.DeleteFromModel();
            }
            pro.UpdateProcessBar(15 * stage, null);

            //创建标注
            if (BreakChains[0].Dhzlc > PMXs[0].HZStation)
            {
                BreakChain temp = new BreakChain();
                temp.Dhzlc = PMXs[0].HZStation;
                temp.Dhylc = PMXs[0].HZStation;
                temp.Zlcgh = PMXs[0].StrHZFlag;
                temp.Ylcgh = PMXs[0].StrHZFlag;
                temp.NextDldZlc = BreakChains[0].Dhzlc;
                BreakChains.Insert(0, temp);
            }
            // When the last chain ends before the plan's end station, a closing chain at that
            // station is appended. The previous last chain's NextDldZlc is set to that station, so
            // the ranges cover the whole plan.
            if (BreakChains[BreakChains.Count - 1].Dhzlc < PMXs[PMXs.Count - 1].HZStation)
            {
                BreakChain temp = new BreakChain();
                temp.Dhzlc = PMXs[PMXs.Count - 1].HZStation;
                temp.Dhylc = PMXs[PMXs.Count - 1].HZStation;
                temp.Zlcgh = PMXs[PMXs.Count - 1].StrHZFlag;
                temp.Ylcgh = PMXs[PMXs.Count - 1].StrHZFlag;
                BreakChains[BreakChains.Count - 1].NextDldZlc = temp.Dhzlc;
                BreakChains.Add(temp);
            }


            //创建断链,加标注
            count = BreakChains.Count();
            // Stationing begins at distance 0 with the first row's HZ station.
            mainPMX.AddStationing(0, PMXs[0].HZStation, true);
            double distalong = 0.0;//从起点到断链起点距离
            double stationnum = PMXs[0].HZStation;//前一个断链的终点
            double stationnumend = stationnum;
            string stationF = "";//整数标识前缀
            int stationInt;//标识符整数
            double stationDec;//标识符小数
            List<string> stationFHead = new List<string>();
            stationFHead.Clear();

            // For each chain, the running distance along grows by the chain's Dhzlc minus the
            // previous chain's Dhylc. Example: with a start at 1000, a chain with Dhzlc 1500 and
            // Dhylc 1480 adds 500, and a next chain with Dhzlc 2000 adds 520, giving 1020.
            for (int i = 0; i < count; i++)
            {
                pro.UpdateProcessBar(15 * i / count + 15 * stage, null);//得到阶段中的某阶段整体计算时间
                if (i == 0)
                {
                    distalong = 0;
                    stationF = PMXs[0].StrHZFlag;
                    stationnum = PMXs[0].HZStation;
                }
                else
                {
                    distalong += BreakChains[i].Dhzlc - stationnum;
                    stationnum = BreakChains[i].Dhylc;
                    stationF = BreakChains[i].Ylcgh;
                }


                // Repeated prefixes are made unique by appending their last character again; an
                // empty prefix has no last character and stays empty. The scan restarts at j = 0,
                // but the j++ that follows means index 0 is not checked again.
                int prefixCount = stationFHead.Count();
                // For example, if "AK" was used before, it becomes "AKK".
                for (int j = 0; j < prefixCount; j++)
                {
                    if (!string.IsNullOrEmpty(stationF) && stationF == stationFHead[j])
                    {
                        stationF += stationF.Remove(0, stationF.Count() - 1);
                        j = 0;
                    }
                }
                stationFHead.Add(stationF);

                // The station text is the prefix, then the kilometres, '+', and the metres padded
                // to three whole digits. Example: 12345 gives "12+345", and 12005 gives "12+005",
                // so the prefix "DK" would give "DK12+005".
                stationnumend = stationnum;
                stationInt = (int)Math.Floor(stationnumend / 1000);
                stationDec = stationnumend - stationInt * 1000;
                if (stationDec < 10)
                {
                    stationF += stationInt + "+00" + stationDec;
                }
                else if (stationDec < 100)
                {
                    stationF += stationInt + "+0" + stationDec;
                }
                else
                {
                    stationF += stationInt + "+" + stationDec;
                }

                // Each chain becomes a station equation placed at its accumulated distance along
                // the new alignment.
                mainPMX.AddStationEquation(stationF, distalong);

            }

            try
            {
                AlignmentAnnotationUtil.AddStationAnnotationZENMENEX(mainPMX, BreakChains, 5, 100);
            }
            catch (Exception ex)
            {
                // The annotation is reported and left out; the profile is still built.
                MessageBox.Show("创建里程标注失败：" + ex.Message);
            }

            pro.UpdateProcessBar(30 * stage, null);//得到阶段中的某阶段整体计算时间

            //开始创建纵断面
            List<DPoint3d> points = new List<DPoint3d>();

            // PVIs are collected until one lies beyond the plan length. That first one past the
            // end is still kept, so the profile reaches the end of the plan.
            double disMax = mainPMX.LinearGeometry.Length;
            int collecting = 1;//标记

            count = ZDMs.Count();
            int BreakChainsCount = BreakChains.Count();
            stationnumend = PMXs[0].HZStation;//第一个断链段的起点里程
            for (int i = 0; i < count; i++)
            {
                pro.UpdateProcessBar((int)(20.0 * i / count + 30) * stage, null);//得到阶段中的某阶段整体计算时间
                stationF = ZDMs[i].StrGradientChangePointStationFlag;
                stationnum = ZDMs[i].GradientChangePointStation;
                // Each PVI is packed into a point: X holds its distance along, Y its elevation and
                // Z its vertical curve radius.
                vpi.Y = ZDMs[i].DesignElevation;

                //得到半径
                vpi.Z = Math.Abs(ZDMs[i].VerticalCurveRadius);
                // The first and last PVIs get radius 0, since no vertical curve is fitted at
                // either end.
                if (i == 0 || i == count - 1)
                {
                    vpi.Z = 0;
                }

                distalong = 0;
                // Turns the PVI's station into a distance along by walking the chains in order. A
                // chain whose range from Dhylc to NextDldZlc holds the station (with a 0.001
                // tolerance) adds the offset into it and ends the loop through j =
                // BreakChainsCount. Every chain passed before it adds its full span. Example:
                // start 1000, chain 0 spanning 1000 to 1500, chain 1 from 1480 to 3000: station
                // 1600 gives 500 + 120 = 620.
                for (int j = 0; j < BreakChainsCount; j++)
                {
                    if ((stationnum - BreakChains[j].Dhylc > -0.001) && (stationnum - BreakChains[j].NextDldZlc < 0.001))
                    {
                        if (j == 0)
                        {
                            distalong += stationnum - stationnumend;
                        }
                        else
                        {
                            distalong += stationnum - BreakChains[j].Dhylc;
                        }
                        j = BreakChainsCount;
                    }
                    else if (j != BreakChainsCount - 1)
                    {
                        if (j == 0)
                        {

                            distalong += BreakChains[j].NextDldZlc - stationnumend;
                        }
                        else
                        {
                            distalong += BreakChains[j].NextDldZlc - BreakChains[j].Dhylc;
                        }
                    }
                }

                vpi.X = distalong;

                //截取平面组成长度
                if (collecting == 1)
                {
                    points.Add(vpi);
                }

                if ((collecting == 1) && (distalong > disMax))
                {
                    collecting = 0;
                }

            }



            count = points.Count();

            DPoint3d pZD = DPoint3d.Zero;

            DPoint3d pQ = DPoint3d.Zero;
            DPoint3d pZ = pZD;

            List<ProfileElement> ProfileElements = new List<ProfileElement>();
            // pQ is the start of the pending grade, pZ the current PVI and pZD the next one. Each
            // interior PVI gets the grade from pQ to the arc's start, then the arc, and pQ then
            // moves to the arc's end.
            for (int i = 1; i < count; i++)
            {
                if (i == 1)
                {
                    pQ = new DPoint3d(points[i - 1].X * metersToMaster, points[i - 1].Y * metersToMaster);
                }

                pZ = new DPoint3d(points[i].X * metersToMaster, points[i].Y * metersToMaster);

                ProfileLine pLine = new ProfileLine(pQ, pZ);
                // At the last PVI, the profile is closed with a straight grade from pQ.
                if (i == count - 1)
                {
                    ProfileLine pLineEnd = new ProfileLine(pQ, pZ);
                    ProfileElements.Add(pLineEnd);
                    continue;
                }

                pZD = new DPoint3d(points[i + 1].X * metersToMaster, points[i + 1].Y * metersToMaster);

                ProfileLine pLine2 = new ProfileLine(pZ, pZD);
                ProfileCircularArc[] circularArcs = null;
                ProfileElement temp = null;
                if (pLine != null && pLine2 != null)
                {
                    // The radius arrives in the point's Z component. IsCrest chooses between the
                    // two tangent arc solutions.
                    circularArcs = ProfileCircularArcConstructor.CreateTangentCircularArcTwoElementsByRadius(pLine, pLine2, points[i].Z * metersToMaster);
                    // When no tangent arc fits, the grade runs straight to the PVI, which becomes
                    // the next start.
                    if (circularArcs.Length != 0)
                    {
                        temp = circularArcs[0];
                        if (IsCrest(pQ, pZ, pZD))
                        {
                            temp = circularArcs[1];
                        }
                        else
                        {
                            temp = circularArcs[0];
                        }
                        ProfileLine plinebefore = new ProfileLine(pQ, temp.StartPoint.Coordinates);
                        ProfileElements.Add(plinebefore);
                        ProfileElements.Add(temp);
                        pQ = temp.EndPoint.Coordinates;
                    }
                    else
                    {
                        ProfileLine plineb = new ProfileLine(pQ, pZ);
                        ProfileElements.Add(plineb);
                        pQ = pZ;
                    }
                }
            }

            // The collected grades and arcs are joined into one profile complex and attached to
            // the new alignment through the active connection.
            ProfileComplex pComplex = new ProfileComplex(ProfileElements.ToArray());
            ProfileEdit.CreateByProfileElement(conn, mainPMX, pComplex, true, true);

            pro.UpdateProcessBar(50 * stage, null);//得到阶段中的某阶段整体计算时间
            pro.EndProgressBar();

            //测试数据
            var consensusConnection = new ConsensusConnection(Session.Instance.GetActiveDgnModel());
            var gModel = consensusConnection.GetActiveGeometricModel();
            var aala = gModel.Alignments;

            // Calls SoftwareUtil.HideReferenceFile with the active file as both the master and the
            // reference path, the active model's name and the attachment name "Default-3D".
            string filePath = Session.Instance.GetActiveDgnFile().GetFileName();
            string ModelName = Session.Instance.GetActiveDgnModel().ModelName;
            string AttachName = "Default-3D";
            SoftwareUtil.HideReferenceFile(filePath, ModelName, filePath, AttachName);
        }
        /// <summary>
        /// Builds only the plan from the rows and returns element ids. The list is empty when there
        /// are fewer than two rows, and otherwise holds just the new id when mainAl is null.
        /// </summary>
        public List<int> CreateAlignmentPlane(List<PMX> PMXs, Alignment mainAl)
        {
            List<int> suoYinGouJian = new List<int>();
            int count = PMXs.Count();
            if (count < 2)
            {
                MessageBox.Show("曲线表中交点坐标太少（至少应有两个交点）！");
                return suoYinGouJian;
            }
            //开始创建
            ConsensusConnectionEdit conn = ConsensusConnectionEdit.GetActive();
            try
            {
                // Failures to enter transient mode, and later to persist transients, are
                // swallowed, so the ids are returned even then.
                conn.StartTransientMode();
            }
            catch { }
            //创建平面主中线
            AlignmentEdit mainPMX = CreatePMX(PMXs);
            if (mainAl != null)
            {
                // The old alignment is deleted only once the new plan is built. Its id is returned
                // first and the new alignment's id second. Ids are truncated to int.
                suoYinGouJian.Add((int)(long)mainAl.Element.ElementId);
                if (mainAl.ActiveLinearEntity3d != null)
                {
                    mainAl.ActiveLinearEntity3d.Element.DeleteFromModel();
                }
                mainAl.Element.DeleteFromModel();
            }
            // The feature definition is found by a name that contains "LateralLine". This
            // alignment's stationing starts at station 0 at distance 0, whatever the rows say.
            string strFeature = GetFeatureDefinitionName("LateralLine");
            mainPMX.SetFeatureDefinition(strFeature);
            mainPMX.AddStationing(0, 0, true);
            try
            {
                conn.PersistTransients();
            }
            catch { }

            suoYinGouJian.Add((int)(long)mainPMX.DgnECInstance.Element.ElementId);
            return suoYinGouJian;
        }

        /// <summary>
        /// 临时解决AECO_FEATURE_WITH_DESC_NOT_FOUND: FeatureDefinition did not processed theoretically
        /// </summary>
        /// <param name="containStr"></param>
        /// <returns></returns>
        public static string GetFeatureDefinitionName(string containStr)
        {
            // Searches the feature definitions of every geometric model in the active connection.
            // Returns the first settings name that contains containStr, or null when none matches.
            ConsensusConnectionEdit cc = ConsensusConnectionEdit.GetActive();
            var allGeometricModels = cc.GetAllGeometricModels();
            foreach (var geometric in allGeometricModels)
            {
                var featureDefinitions = geometric.FeatureDefinitions;
                foreach (var definition in featureDefinitions)
                {
                    var domainObject = definition.DomainObject;
                    var settings = domainObject as Bentley.CifNET.ContentManagementModel.ObjectSettings;
                    if (settings.Name.Contains(containStr))
                    {
                        return settings.Name;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the alignments of the model's active geometric model. Only final elements with a
        /// plan length over 20 are kept, and an empty list is returned for a null model or
        /// geometric model.
        /// </summary>
        public List<Alignment> GetAllAlignment(DgnModelRef model)
        {
            List<Alignment> aligns = new List<Alignment>();
            if (model == null)
            {
                return aligns;
            }

            ConsensusConnection conn = new ConsensusConnection(model);
            if (conn == null)
            {
                return aligns;
            }

            GeometricModel geoM = conn.GetActiveGeometricModel();
            if (geoM == null)
            {
                return aligns;
            }

            return geoM.Alignments.ToList().FindAll(m => m.IsFinalElement && m.LinearGeometry.Length > 20);
        }
        /// <summary>
        /// 得到所有与当前线相交的线，及起始桩号
        /// </summary>
        /// <param name="m_alignment"></param>
        /// <param name="stations"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<Alignment> GetSelectAlignment(Alignment m_alignment, List<double> stations, DgnModelRef model)
        {
            //经验证平行线可以检查出来
            List<Alignment> aligns = GetAllAlignment(model);
            List<Alignment> m_aligns = new List<Alignment>();
            m_aligns.Add(m_alignment);
            //其他中线
            foreach (Alignment al in aligns)
            {
                if (al != m_alignment)
                {
                    List<double> points = new List<double>();
                    // Both ends of the other alignment are projected onto m_alignment, and the two
                    // distances along are sorted into a range.
                    double distalong = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(al.LinearGeometry.StartPoint.Coordinates).
                        DistanceAlong;
                    points.Add(distalong);
                    distalong = m_alignment.LinearGeometry.ProjectPointOnPerpendicular(al.LinearGeometry.EndPoint.Coordinates).
                      DistanceAlong;
                    points.Add(distalong);
                    points.Sort();
                    // The two ranges overlap when either end of one lies inside the other.
                    // Example: stations 100 to 500 and a projected range of 450 to 900 meet,
                    // because 500 falls in 450 to 900.
                    bool isFirst = stations.First() >= points.First() && stations.First() <= points.Last();
                    bool isLast = stations.Last() >= points.First() && stations.Last() <= points.Last();
                    bool isFirst2 = points.First() >= stations.First() && points.First() <= stations.Last();
                    bool isLast2 = points.Last() >= stations.First() && points.Last() <= stations.Last();
                    if (isFirst || isLast || isFirst2 || isLast2)
                    {
                        m_aligns.Add(al);
                    }
                }
            }

            return m_aligns.Distinct().ToList();
        }

        /// <summary>
        /// 根据PMXs建立平面曲线
        /// <param name="pmxs"></param>
        /// </summary>
        public AlignmentEdit CreatePMX<T>(List<T> pmxs)
        {
            double metersToMaster = 1.0 / Bentley.CifNET.Formatting.FormatSettingsConstants.GetMasterUnitsToMeters();
            int virtualcount = pmxs.Count();
            if (virtualcount < 2)
            {
                return null;
            }

            List<DPoint3d> virtualPoints = new List<DPoint3d>();
            for (int i = 0; i < virtualcount; i++)
            {
                DPoint3d temp = new DPoint3d();
                // A PMX row is recognised per element, while the PMXSecond test looks at the first
                // row only.
                if (pmxs[i] is PMX)
                {
                    PMX pmx = pmxs[i] as PMX;
                    temp = new DPoint3d(pmx.CoordinateE * metersToMaster, pmx.CoordinateN * metersToMaster, 0);
                }
                else if (pmxs[0] is PMXSecond)
                {
                    PMXSecond pmx = pmxs[i] as PMXSecond;
                    temp = new DPoint3d(pmx.CoordinateE * metersToMaster, pmx.CoordinateN * metersToMaster, 0);
                }
                else
                {
                    return null;
                }

                virtualPoints.Add(temp);
            }

            List<LinearElement> linearElements = new List<LinearElement>();
            DPoint3d tangentStart = virtualPoints[0];
            for (int i = 0; i < virtualcount - 1; i++)
            {
                // With just two points, the plan is a single straight line.
                if (virtualPoints.Count == 2 && i == 0)
                {
                    Line line = Line.Create1(virtualPoints[0], virtualPoints[1]);
                    linearElements.Add(line);
                }
                else
                {
                    // Only interior points carry a curve, so with three or more points the pass at
                    // i = 0 adds nothing.
                    if (i >= 1)
                    {
                        //得到偏角
                        DVector3d preVector = new DVector3d(virtualPoints[i - 1], virtualPoints[i]);
                        preVector.TryNormalize(out preVector);

                        DVector3d newVector = new DVector3d(virtualPoints[i], virtualPoints[i + 1]);
                        newVector.TryNormalize(out newVector);

                        double prevLegLength = virtualPoints[i - 1].Distance(virtualPoints[i]);//前一线段长度

                        var nextLegLength = virtualPoints[i].Distance(virtualPoints[i + 1]);

                        //求交角大小
                        Angle deflectionAngle = DVector3d.AngleXYBetween(newVector, preVector);
                        double curveRadius = 0;
                        double preTransitionCurve = 0;
                        double sufTransitionCurve = 0;
                        if (pmxs[i] is PMX)
                        {
                            PMX curPMX = pmxs[i] as PMX;
                            curveRadius = curPMX.CurveRadius * metersToMaster;
                            preTransitionCurve = curPMX.PreTransitionCurve * metersToMaster;
                            sufTransitionCurve = curPMX.SufTransitionCurve * metersToMaster;
                        }
                        else if (pmxs[0] is PMXSecond)
                        {
                            PMXSecond curPMX = pmxs[i] as PMXSecond;
                            curveRadius = curPMX.CurveRadius * metersToMaster;
                            preTransitionCurve = curPMX.PreTransitionCurve * metersToMaster;
                            sufTransitionCurve = curPMX.SufTransitionCurve * metersToMaster;
                        }
                        // With no transitions, p, q and alpha are all 0, so t = R·tan(|Δ|/2) and
                        // the arc sweeps the whole deflection. Example: R = 1000 and Δ = 20° give
                        // t ≈ 176.33.
                        if (preTransitionCurve == 0 && sufTransitionCurve == 0)
                        {
                            double p = (Math.Pow(preTransitionCurve, 2) / 24 / curveRadius - Math.Pow(preTransitionCurve, 4) /
                                2688 / Math.Pow(curveRadius, 3));
                            double q = (preTransitionCurve / 2 - Math.Pow(preTransitionCurve, 3) / 240 / Math.Pow(curveRadius, 2));
                            double alpha = preTransitionCurve / 2 / curveRadius;
                            double t = (curveRadius + p) * Math.Tan(Math.Abs(deflectionAngle.Radians / 2)) + q;
                            double arcLength = Math.PI * Math.Abs(deflectionAngle.Degrees) * curveRadius / 180.0;

                            // ZH lies t before the PVI on the incoming leg, reached by walking the
                            // previous leg's length minus t from the previous point. HZ lies t
                            // after the PVI on the outgoing leg.
                            DPoint3d ZH = DPoint3d.Add(virtualPoints[i - 1], preVector, prevLegLength - t);
                            DPoint3d HZ = DPoint3d.Add(virtualPoints[i], newVector, t);

                            var unitvector = (deflectionAngle.Radians > 0) ? preVector.Rotate90CCWXY() :
                                preVector.Rotate90CWXY();

                            DPoint3d start1 = DPoint3d.Add(DPoint3d.Add(ZH, preVector, q + curveRadius * Math.Tan(alpha)),
                                unitvector, p + curveRadius - Math.Cos(alpha) * curveRadius);

                            //重新计算开始坐标
                            var htzLa = DPoint3d.Add(HZ, -newVector, q + curveRadius * Math.Tan(alpha));
                            unitvector = (deflectionAngle.Radians > 0) ? newVector.Rotate90CCWXY() :
                                newVector.Rotate90CWXY();
                            DPoint3d.Add(htzLa, unitvector, p + curveRadius - Math.Cos(alpha) * curveRadius);

                            //生成线元
                            double angleTemp = (deflectionAngle.Radians);
                            Hand hand = (deflectionAngle.Radians > 0) ? Hand.Left : Hand.Right;
                            Line line1 = Line.Create1(tangentStart, ZH);

                            // The arc's start direction is the incoming tangent direction turned a
                            // quarter turn toward the curve's side.
                            double arcStartDirection = (deflectionAngle.Radians > 0) ? (line1.Direction + Math.PI / 2) : (line1.Direction - Math.PI / 2);
                            double arcSweep = (deflectionAngle.Radians > 0) ? deflectionAngle.Radians - 2 * alpha :
                                Math.Abs(deflectionAngle.Radians + 2 * alpha);
                            CircularArc circularArc = CircularArc.Create12(line1.EndPoint.Coordinates, curveRadius,
                                arcStartDirection, arcSweep, hand);
                            linearElements.Add(line1);
                            linearElements.Add(circularArc);
                            // The next straight starts at this curve's HZ, so consecutive curves
                            // are chained through tangentStart.
                            tangentStart = HZ;

                            if (i == virtualcount - 2)
                            {
                                line1 = Line.Create1(tangentStart, virtualPoints[virtualcount - 1]);
                                linearElements.Add(line1);
                            }
                        }
                        else
                        {
                            // Spiral parameters from the classic shift formulas: p is the inward
                            // shift of the circle, q the tangent offset of the spiral start, alpha
                            // the spiral deflection l/(2R). Example: l = 100, R = 800 gives p ≈
                            // 0.521, q ≈ 49.99, alpha = 0.0625 rad. The pre-transition length feeds
                            // these and the post-transition length p2, q2 and alpha2; unequal shifts
                            // lengthen one tangent (t, t2) and shorten the other.
                            double p = (Math.Pow(preTransitionCurve, 2) / 24 / curveRadius - Math.Pow(preTransitionCurve, 4) /
                                2688 / Math.Pow(curveRadius, 3));
                            double q = (preTransitionCurve / 2 - Math.Pow(preTransitionCurve, 3) / 240 / Math.Pow(curveRadius, 2));
                            double alpha = preTransitionCurve / 2 / curveRadius;
                            double p2 = (Math.Pow(sufTransitionCurve, 2) / 24 / curveRadius - Math.Pow(sufTransitionCurve, 4) /
                                2688 / Math.Pow(curveRadius, 3));
                            double q2 = (sufTransitionCurve / 2 - Math.Pow(sufTransitionCurve, 3) / 240 / Math.Pow(curveRadius, 2));
                            double alpha2 = sufTransitionCurve / 2 / curveRadius;
                            // With unequal shifts, the tangents change by (p - p2)/sin|Δ|, with t
                            // shortened and t2 lengthened by that amount. Example: R = 800, Δ =
                            // 30°, and transitions of 100 and 60 give p ≈ 0.521 and p2 ≈ 0.1875,
                            // so dp ≈ 0.667. Equal transitions give dp = 0 and, for 100, t =
                            // 800.521·tan 15° + 49.99 ≈ 264.49.
                            double dp = p == p2 ? 0 : (p - p2) / Math.Sin(Math.Abs(deflectionAngle.Radians));
                            double t = (curveRadius + p) * Math.Tan(Math.Abs(deflectionAngle.Radians / 2)) + q - dp;
                            double t2 = (curveRadius + p2) * Math.Tan(Math.Abs(deflectionAngle.Radians / 2)) + q2 + dp;
                            double arcLength = Math.PI * Math.Abs(deflectionAngle.Degrees) * curveRadius / 180.0;

                            DPoint3d ZH = DPoint3d.Add(virtualPoints[i - 1], preVector, prevLegLength - t);
                            DPoint3d HZ = DPoint3d.Add(virtualPoints[i], newVector, t2);

                            var unitvector = (deflectionAngle.Radians > 0) ? preVector.Rotate90CCWXY() :
                                preVector.Rotate90CWXY();

                            DPoint3d start1 = DPoint3d.Add(DPoint3d.Add(ZH, preVector, q + curveRadius * Math.Tan(alpha)),
                                unitvector, p + curveRadius - Math.Cos(alpha) * curveRadius);

                            //重新计算开始坐标
                            var htzLa = DPoint3d.Add(HZ, -newVector, q + curveRadius * Math.Tan(alpha));
                            unitvector = (deflectionAngle.Radians > 0) ? newVector.Rotate90CCWXY() :
                                newVector.Rotate90CWXY();
                            DPoint3d.Add(htzLa, unitvector, p + curveRadius - Math.Cos(alpha) * curveRadius);

                            //生成线元
                            var signedRadius = (deflectionAngle.Radians > 0) ? (-curveRadius) : (curveRadius);//圆曲率，逆负顺正
                            Hand hand = (deflectionAngle.Radians > 0) ? Hand.Left : Hand.Right;

                            Line line1 = Line.Create1(tangentStart, ZH);
                            // The entry spiral starts at ZH in the incoming tangent's direction,
                            // with 0 and signedRadius as its end values. The exit spiral uses
                            // -signedRadius and 0 in that order.
                            Spiral spiral = new Spiral(ZH, 0, signedRadius, preTransitionCurve, line1.Direction, SpiralType.Clothoid, hand);

                            // The arc starts where the entry spiral ends. Its direction is the
                            // spiral's start direction plus its sweep, turned a quarter turn
                            // toward the curve's side.
                            double arcStartDirection = (deflectionAngle.Radians > 0) ? (spiral.Direction + spiral.SweepAngle + Math.PI / 2) : (spiral.Direction +
                                spiral.SweepAngle - Math.PI / 2);
                            // The circular arc sweeps the total deflection minus both spiral
                            // deflections (alpha + alpha2), so a deflection smaller than their sum
                            // leaves no room for the arc.
                            double arcSweep = (deflectionAngle.Radians > 0) ? deflectionAngle.Radians - alpha - alpha2 :
                                Math.Abs(deflectionAngle.Radians + alpha + alpha2);
                            CircularArc circularArc = CircularArc.Create12(spiral.EndPoint.Coordinates, curveRadius,
                                arcStartDirection, arcSweep, hand);
                            // The exit spiral starts at the arc's end, in the arc's start
                            // direction plus its sweep, so it leaves tangent to the arc.
                            Spiral spiral2 = new Spiral(circularArc.EndPoint.Coordinates, -signedRadius, 0, sufTransitionCurve,
                                circularArc.StartDirection + circularArc.SweepAngle, SpiralType.Clothoid, hand);
                            linearElements.Add(line1);
                            linearElements.Add(spiral);
                            linearElements.Add(circularArc);
                            linearElements.Add(spiral2);
                            tangentStart = HZ;

                            if (i == virtualcount - 2)
                            {
                                line1 = Line.Create1(tangentStart, virtualPoints[virtualcount - 1]);
                                linearElements.Add(line1);
                            }
                        }

                    }
                }
            }
            // The elements are joined into one complex with a tolerance of 0.001 between
            // consecutive ends.
            LinearComplex linearComplex = LinearComplex.Create1(linearElements.ToArray(), false, false, 0.001);
            CurveVector curCurve = linearComplex.GetCurveVector();

            List<DPoint3d> linestring = new List<DPoint3d>();
            FacetOptions chordOptions = new FacetOptions();

            chordOptions.ChordTolerance = 100;
            foreach (CurvePrimitive cur in curCurve.Stroke(chordOptions))
            {
                List<DPoint3d> points = new List<DPoint3d>();
                cur.TryGetLineString(points);
                linestring.AddRange(points);
            }
            // The complex becomes a new alignment in the active connection with the
            // "Alignment\\Geom_Baseline" feature definition. The caller deletes any old alignment
            // after this.
            AlignmentEdit alignmentEdit = AlignmentEdit.CreateByLinearElement(ConsensusConnectionEdit.GetActive(), linearComplex, true);
            alignmentEdit.SetFeatureDefinition("Alignment\\Geom_Baseline");
            return alignmentEdit;
        }


        /// <summary>
        /// Compares the incoming leg (start to PVI) with the outgoing leg (PVI to end). A zero or
        /// negative signed XY angle between them returns true, so two legs in line also count as
        /// true.
        /// </summary>
        public bool IsCrest(DPoint3d startPoint, DPoint3d vPI_Point, DPoint3d endPoint)
        {
            var inGrade = vPI_Point - startPoint;
            var outGrade = endPoint - vPI_Point;

            if (inGrade.AngleToXY(outGrade).Degrees <= 0)
            {
                return true;
            }
            return false;

        }
    }

}
