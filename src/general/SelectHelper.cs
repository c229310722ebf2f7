/*
 * Finds elements, alignments, section end points and terrain models in the active design. Most
 * lookups read elements by level name through ModelExplorer or BELLEROUtil. They then filter by
 * the parameters attached to each element, mainly its station list compared with a requested
 * range. Where a 3D view is needed and the active model is 2D, methods first run key-ins that turn
 * on view 2 and make it the active viewport.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Zenmenex.Kernel;
using Zenmenex.Kernel.EC;
using ZenmenexData;
using Bentley.CifNET.GeometryModel.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace general
{
    using Bentley.TerrainModelNET;
    using Bentley.TerrainModelNET.Element;
    using Math = System.Math;

    public class SelectHelper
    {
        /// <summary>
        /// Refreshes the explorer tree before reading the level node. If any returned element is
        /// null, the tree is refreshed and the list read once more, and that second list is
        /// returned as is. Without an explorer the result is an empty list.
        /// </summary>
        public static List<Element> GetAllElementsFromLayerName(String levelName)
        {
            List<Element> allElements = new List<Element>();

            if (ModelExplorer.Instance != null)
            {
                ModelExplorer.Instance.RefreshTree();
            }

            if (ModelExplorer.Instance != null)
            {
                allElements = ModelExplorer.Instance.GetElementFromNode(levelName);
            }

            if (allElements.Count > 0)
            {
                foreach (Element ele in allElements)
                {
                    if (ele == null)
                    {
                        ModelExplorer.Instance.RefreshTree();
                        allElements = ModelExplorer.Instance.GetElementFromNode(levelName);
                        break;
                    }
                }
            }

            return allElements;
        }

        /// <summary>
        /// 得到所有的路基轴线
        /// </summary>
        public static List<Alignment> GetAllAlignment()
        {
            // Returns an empty list, not null, when no explorer exists.
            List<Alignment> lstAlignments = new List<Alignment>();

            if (ModelExplorer.Instance != null)
            {
                lstAlignments = ModelExplorer.Instance.GetAlignmentFromNode();
            }
            return lstAlignments;
        }

        /// <summary>
        /// 得到指定桩号范围内的边坡线线
        /// </summary>
        public static List<Element> GetAllElementsBetweenStations(RoadSubgradName projectName, List<double> stations, string levelName = "subgrade")
        {
            // changeAble records that the view was switched, so viewport 1 can be made active
            // again after the scan.
            bool changeAble = false;
            if (!Session.Instance.GetActiveDgnModel().Is3d)
            {
                changeAble = true;
                Session.Instance.Keyin("vba run TwoView3D");
                Session.Instance.Keyin("VIEW ON " + 2.ToString());
                SetActiveViewPortTool.SetViewport(2);
            }

            var eles = BELLEROUtil.GetAllElementsFromLayer(projectName, levelName);
            List<Element> mEles = new List<Element>();
            foreach (Element ele in eles)
            {
                SubgradeBaseEntity entity = BELLEROUtil.GetRailParamFromElement(ele);
                if (entity == null || entity.Stations.Count == 0)
                    continue;

                // An element is kept only when its whole station range lies inside the requested
                // one. With stations [100, 200], an element spanning 120–180 is kept and one
                // spanning 90–150 is not. stations must be non-empty, and its first and last
                // entries are the bounds.
                if (stations.First() <= entity.Stations.First() && stations.Last() >= entity.Stations.Last())
                {
                    mEles.Add(ele);
                }
            }

            if (changeAble)
            {
                SetActiveViewPortTool.SetViewport(1);
            }

            return mEles;
        }

        public static List<Element> GetElementsBetweenStations(List<double> stations, string levelName = "subgrade")
        {
            DgnModel dgnModel = GeometryHelper.DgnModel3d;

            var eles = BELLEROUtil.GetAllElementsFromLayerNameByCSharp(levelName, dgnModel);
            List<Element> mEles = new List<Element>();
            foreach (Element ele in eles)
            {
                SubgradeSiteParam param = ECClassHandler.GetMainInfoObject<SubgradeSiteParam>(ele);
                // Any element without a SubgradeSiteParam makes the whole call return null,
                // discarding matches found so far. Fill elements and elements with no stations are
                // skipped.
                if (param == null)
                    return null;

                if (param.is_fill == true)
                    continue;

                if (param.Stations.Count == 0)
                    continue;

                if (stations.First() <= param.Stations.First() && stations.Last() >= param.Stations.Last())
                {
                    mEles.Add(ele);
                }
            }

            return mEles;
        }

        public static List<DPoint3d> GetSlopeSectionEndPoints(List<double> stations, int lr, string levelName = "slope")
        {
            // For each slope element on side lr, and each requested station near its range,
            // collects the last point of the section lying at that station.
            List<DPoint3d> points = new List<DPoint3d>();
            var eles = BELLEROUtil.GetAllElementsFromLayerName(levelName);

            foreach (Element ele in eles)
            {
                SubgradeBaseEntity entity = BELLEROUtil.GetRailParamFromElement(ele);

                if (entity == null || entity.Stations.Count == 0 || entity.lr != lr)
                    continue;

                foreach (double stationEach in stations)
                {
                    // The element's range is widened by 0.5 on each side: with stations 100–200, a
                    // request of 99.6 passes and 99.4 is skipped.
                    if (stationEach < entity.Stations.First() - 0.5 || stationEach > entity.Stations.Last() + 0.5)
                        continue;

                    // SecPts is split into per-section lists by SecEachNums, and the sections are
                    // then placed on the alignment reached through the element's joint line.
                    List<List<DPoint3d>> innerLists = BELLEROUtil.GetInnerList(entity.SecPts, entity.SecEachNums);

                    LineStringElement jointLine = SelectUtil.getElementFromID(entity.JointLineID) as LineStringElement;
                    if (jointLine == null)
                        continue;

                    var param = ECClassHandler.GetMainInfoObject<JointLineParam>(jointLine);
                    if (param == null)
                        continue;

                    Alignment alignment = BELLEROUtil.GetAlignmentFromID(param.AlignmentID);
                    if (alignment == null)
                        continue;

                    List<double> secStations = new List<double>();
                    foreach (var secPts in innerLists)
                    {
                        // A section's station is where its first point, converted to meters,
                        // projects onto the alignment.
                        var secStation = alignment.LinearGeometry.ProjectPointOnPerpendicular(SelectUtil.GetMeterPoint(secPts[0])).DistanceAlong;
                        secStations.Add(secStation);
                    }

                    // The first section within 1 wins: for a request of 150.3 and section stations
                    // [149.8, 150.9], index 0 is chosen because 0.5 < 1.
                    int index = secStations.FindIndex(m => Math.Abs(m - stationEach) < 1);
                    if (index == -1)
                        continue;

                    List<DPoint3d> secPoints = innerLists[index];
                    if (secPoints.Count < 2)
                        continue;

                    // One requested station can add points from several elements; points are added
                    // in element order, then station order.
                    points.Add(secPoints.Last());
                }
            }

            return points;
        }

        /// <summary>
        /// 取得文件中所有的数字地面线参照
        /// </summary>
        public static List<DTM> GetReferences(DgnModel model)
        {
            // When the active model is 2D, runs the same view key-ins as
            // GetAllElementsBetweenStations before scanning.
            if (!Session.Instance.GetActiveDgnModel().Is3d)
            {
                Session.Instance.Keyin("vba run TwoView3D");
                Session.Instance.Keyin("VIEW ON " + 2.ToString());
                SetActiveViewPortTool.SetViewport(2);
            }
            List<DTM> resultLst = new List<DTM>();
            // Scans the COM active model reference for extended elements only, resolves each by
            // ID, and keeps the DTM of those that are DTMElements.
            Bentley.Interop.MicroStationDGN.ElementScanCriteria scanCri = new Bentley.Interop.MicroStationDGN.ElementScanCriteria();
            scanCri.ExcludeAllTypes();
            scanCri.IncludeType(Bentley.Interop.MicroStationDGN.MsdElementType.msdElementTypeExtended);
            foreach (Bentley.Interop.MicroStationDGN.Element elem in GeneralUtil.ComApp.ActiveModelReference.Scan(scanCri).BuildArrayFromContents())
            {
                Element selectEle = Zenmenex.Kernel.SelectUtil.getElementFromID((int)elem.ID);

                if (selectEle == null)
                    continue;

                if (selectEle is DTMElement dtmElement)
                {
                    resultLst.Add(dtmElement.GetDTM());
                }
            }
            return resultLst;
        }

        public static SubGradeSec GetSubGradeSec(Alignment al)
        {
            Element secEle = null;
            // When the alignment carries a SubGradeSec, its first section element ID is resolved
            // (secEle stays null if the ID list is empty) and the result of GetSubGradeSecParam is
            // returned; the out element is ignored. Otherwise null is returned.
            SubGradeSec param = ECClassHandler.GetMainInfoObject<SubGradeSec>(al.Element);
            if (param != null)
            {
                if (param.SecEleIDs.Count > 0)
                {
                    secEle = Zenmenex.Kernel.SelectUtil.getElementFromID(param.SecEleIDs[0]);
                }

                Element paramEle;
                SubGradeSec sectionParam = BELLEROUtil.GetSubGradeSecParam(secEle, out paramEle);
                return sectionParam;
            }
            return param;
        }
    }
}
