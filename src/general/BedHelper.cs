/*
 * Static helpers for a station-based road bed model. They estimate a fill point from a section's
 * points, and copy per-station values between the lists in StationBedSurfaceParameter and its
 * BedSecs section objects, in both directions. They also prune element ID lists to live elements
 * and find a stored station parameter whose range overlaps the given stations. PassValueToSecs and
 * PassStationsToSecs first pad BedSecs to the station count, so calling either before
 * PassValueToMain gives it a section for every station index.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using ZenmenexData;
using Zenmenex.Kernel;
using Zenmenex.Kernel.EC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace general
{
    /// <summary>
    /// 路面操作中间类
    /// </summary>
    public class BedHelper
    {
        /// <summary>
        /// 计算路肩边坡与路面的交点
        /// </summary>
        /// <param name="secPts"></param>
        /// <returns></returns>
        public static DPoint3d GetPlatformDownFillPt(List<DPoint3d> secPts)
        {
            DPoint3d pt;
            // Only indexes 4 and 7 are read, so secPts needs at least eight points; the result
            // lies at their midpoint in plan.
            DPoint3d startPoint = secPts[4];
            DPoint3d endPoint = secPts[7];
            DPoint3d centerPoint;
            centerPoint = DPoint3d.Interpolate(startPoint, 0.5, endPoint);
            double max_z;


            // The drop below is measured down from the higher of the two end points.
            max_z = startPoint.Z > endPoint.Z ? startPoint.Z : endPoint.Z;
            double dis = startPoint.Distance(endPoint);

            #region 已知三角形a,c边长和边b对应的角度，求b边 
            //        |\
            //        | \
            //        |  \
            //      a |   \ b
            //        |    \
            //        |     \
            //        |______\
            //            c  
            #endregion
            DVector3d segmentDir = endPoint - startPoint;
            double AngleZUp;
            double stepup;
            Bentley.GeometryNET.DVector3d unitZ = DVector3d.UnitZ;
            // Angle in degrees from +Z to the segment: 90 for a level segment, less than 90 when
            // it rises toward endPoint.
            AngleZUp = unitZ.AngleTo(segmentDir).Degrees;
            AngleZUp -= 45;
            // Example: start (0,0,0), end (2,0,0) gives dis 2 and angle 90-45=45, so stepup =
            // 2*cos45*sin45 = 1 and the result is (1,0,-1), the right-angle corner of an isosceles
            // triangle under the segment. A vertical segment from z 0 to z 2 also gives stepup 1
            // and returns its own midpoint at z 1.
            stepup = dis *Math.Cos(AngleZUp * Math.PI / 180) * Math.Sin(  45 * Math.PI / 180);
            max_z -= stepup;
            centerPoint.Z = max_z;
            return centerPoint;
        }
        /// <summary>
        /// 把每个桩号的断面参数赋值给断面类，一般这个函数用在窗口激活和关闭得时候
        /// </summary>
        /// <param name="bedParam"></param>
        public static void PassValueToSecs(ref StationBedSurfaceParameter bedParam)
        {
            #region 赋值之前判定是否相等 不相等那个变更会发生一些问题 （要改变数量）
            // Adds empty sections until there is one per station; surplus sections are never
            // removed, so BedSecs may be longer than Stations.
            while (bedParam.BedSecs.Count < bedParam.Stations.Count)
            {
                BedSurfaceSection obj = new BedSurfaceSection();
                bedParam.BedSecs.Add(obj);
            }
            #endregion
            #region 赋值各种参数
            // Every parameter list is read at index i, so each needs at least Stations.Count
            // entries or this throws ArgumentOutOfRangeException.
            for (int i = 0; i < bedParam.Stations.Count; i++)
            {
                bedParam.BedSecs[i].LeftSideWidth = bedParam.LeftSideWidth[i];
                bedParam.BedSecs[i].RightSideWidth = bedParam.RightSideWidth[i];
                bedParam.BedSecs[i].UpperBuildingHeight = bedParam.UpperBuildingHeight[i];
                bedParam.BedSecs[i].TopSlopeRate = bedParam.TopSlopeRate[i];
                // Tilt is kept as an int in the parameter lists and as a RoadTiltEnum on the
                // section; PassValueToMain casts it back.
                bedParam.BedSecs[i].TiltDirction = (RoadTiltEnum)bedParam.TiltDirction[i];
                bedParam.BedSecs[i].HerringboneLeftSlopeRate = bedParam.HerringboneLeftSlopeRate[i];
                bedParam.BedSecs[i].HerringboneRightSlopeRate = bedParam.HerringboneRightSlopeRate[i];
                bedParam.BedSecs[i].LeftSlopeRate = bedParam.LeftSlopeRate[i];
                bedParam.BedSecs[i].RightSlopeRate = bedParam.RightSlopeRate[i];
                bedParam.BedSecs[i].StationD = bedParam.Stations[i];
            }
            #endregion
            #region 如果窗体的宽度和断面的宽度不一样 需要赋值过来
            // This pass runs to jx_ps.Count rather than Stations.Count, so both width lists and
            // BedSecs must be at least that long.
            for (int i = 0; i < bedParam.jx_ps.Count; i++)
            {
                if (bedParam.LeftSideWidth[i] != bedParam.BedSecs[i].LeftSideWidth)
                {
                    double leftWidth = bedParam.LeftSideWidth[i];
                    bedParam.BedSecs[i].LeftSideWidth = leftWidth;
                }
                if (bedParam.RightSideWidth[i] != bedParam.BedSecs[i].RightSideWidth)
                {
                    double rightWidth = bedParam.RightSideWidth[i];
                    bedParam.BedSecs[i].RightSideWidth = rightWidth;
                }
            }
            #endregion
        }
        /// <summary>
        /// 把桩号赋值给断面类，使窗口中能让用户设置的桩号在图形窗口中都能够被选中
        /// </summary>
        /// <param name="bedParam"></param>
        public static void PassStationsToSecs(ref StationBedSurfaceParameter bedParam)
        {
            #region 赋值之前判定是否相等 不相等那个变更会发生一些问题 （要改变数量）
            while (bedParam.BedSecs.Count < bedParam.Stations.Count)
            {
                BedSurfaceSection obj = new BedSurfaceSection();
                bedParam.BedSecs.Add(obj);
            }
            #endregion
            #region 赋值stations到断面类里面去
            // Only StationD is written; the other section values stay as they were.
            for (int i = 0; i < bedParam.Stations.Count; i++)
            {
                bedParam.BedSecs[i].StationD = bedParam.Stations[i];
            }
            #endregion
        }
        /// <summary>
        /// 传值回去stationbed参数集合类里面
        /// </summary>
        /// <param name="bedParam"></param>
        public static void PassValueToMain(ref StationBedSurfaceParameter bedParam)
        {
            #region 赋值之前清除
            // The lists are rebuilt from BedSecs, so their length and order follow Stations and
            // any earlier values beyond that count are dropped.
            bedParam.LeftSideWidth.Clear();
            bedParam.RightSideWidth.Clear();
            bedParam.UpperBuildingHeight.Clear();
            bedParam.TopSlopeRate.Clear();
            bedParam.TiltDirction.Clear();
            bedParam.LeftSlopeRate.Clear();
            bedParam.RightSlopeRate.Clear();
            bedParam.HerringboneLeftSlopeRate.Clear();
            bedParam.HerringboneRightSlopeRate.Clear();
            #endregion
            for (int i = 0; i < bedParam.Stations.Count; i++)
            {
                // Needs BedSecs.Count >= Stations.Count, which the padding in PassValueToSecs or
                // PassStationsToSecs provides.
                BedSurfaceSection bedsec = bedParam.BedSecs[i];
                bedParam.LeftSideWidth.Add(bedsec.LeftSideWidth);
                bedParam.RightSideWidth.Add(bedsec.RightSideWidth);
                bedParam.UpperBuildingHeight.Add(bedsec.UpperBuildingHeight);
                bedParam.TopSlopeRate.Add(bedsec.TopSlopeRate);
                bedParam.TiltDirction.Add((int)bedsec.TiltDirction);
                bedParam.LeftSlopeRate.Add(bedsec.LeftSlopeRate);
                bedParam.RightSlopeRate.Add(bedsec.RightSlopeRate);
                bedParam.HerringboneLeftSlopeRate.Add(bedsec.HerringboneLeftSlopeRate);
                bedParam.HerringboneRightSlopeRate.Add(bedsec.HerringboneRightSlopeRate);
            }
            // Each ID list is replaced by a deduplicated copy that holds only elements that still
            // exist.
            bedParam.ConnectEleIDs = FilterList(bedParam.ConnectEleIDs);
            bedParam.LeftElementIDs = FilterList(bedParam.LeftElementIDs);
            bedParam.RightElementIDs  = FilterList(bedParam.RightElementIDs);
        }
        /// <summary>
        /// 筛选List中的有效性
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static List<int> FilterList(List<int>  ids)
        {
            List<int> validIds = new List<int>();
            // Any exception, a null ids list included, is swallowed and the IDs validated so far
            // are returned; a null list gives an empty result.
            try
            {
                // Distinct keeps the first occurrence of each ID in its original order, e.g.
                // [5,3,5] becomes [5,3].
                ids = ids.Distinct().ToList();
                foreach (int id in ids)
                {
                    Element e = Zenmenex.Kernel.SelectUtil.getElementFromID(id);
                    if (e != null && !e.IsDeleted)
                    {
                        validIds.Add(id);
                    }
                }
            }
            catch
            {

            }
            return validIds;
        }
        /// <summary>
        /// 获取设置值
        /// </summary>
        /// <param name="stations"></param>
        /// <returns></returns>
        public static GeneralStaionParameter GetStationParam(List<double> stations)
        {
            // Stored parameter elements on the DefaultStationParam layer are tested in turn, and
            // the first that overlaps is returned.
            foreach (Element e in BELLEROUtil.GetAllElementsFromLayerName("DefaultStationParam"))
            {
                GeneralStaionParameter param = ECClassHandler.GetMainInfoObject<GeneralStaionParameter>(e);
                List<double> rangeStarts = new List<double>();
                rangeStarts.Add(param.Stations.First());
                rangeStarts.Add(stations.First());
                List<double> rangeEnds = new List<double>();
                rangeEnds.Add(param.Stations.Last());
                rangeEnds.Add(stations.Last());
                // Ranges overlap only when the later start is strictly below the earlier end:
                // stored 0..1000 with requested 500..1500 gives 500 < 1000 and matches, but ranges
                // that only touch at 1000 do not. First and Last serve as range ends, and an empty
                // list throws.
                if (rangeStarts.Max() < rangeEnds.Min())
                {
                    return param;
                }
            }
            return null;
            
        }
    }
}
