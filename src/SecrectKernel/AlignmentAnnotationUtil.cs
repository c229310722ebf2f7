/*
 * Builds station annotation for a road alignment as a single cell in the active model: short tick
 * lines across the alignment at regular intervals, each with a text label beside it. Two entry
 * points exist. AddStationAnnotationZENMENEX works out the station-to-distance mapping itself from
 * a list of BreakChain records, while AddStationAnnotation relies on the alignment's own
 * stationing and station equations. Both fetch a line template on the "Alignment Annotation" level
 * and a named text style, then call the Draw helpers. Those helpers scale alignment coordinates by
 * UorPerMaster and return elements that are only collected into a list; the final
 * CellHeaderElement is the one element added to the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Element = Bentley.DgnPlatformNET.Elements.Element;
using LineElement = Bentley.DgnPlatformNET.Elements.LineElement;
using Zenmenex.Kernel;

namespace SecrectKernel
{
    internal class AlignmentAnnotationUtil
    {
        /// <summary>
        /// Each BreakChain entry starts a run of stations, while annotationStart carries the
        /// matching distance along the geometry from one entry to the next. The first entry gets a
        /// plain tick with a kilometre label. Later entries get a leader plus two texts, one built
        /// from Zlcgh and Dhzlc and one built from "=", Ylcgh and Dhylc. Each entry then gets
        /// interval ticks up to its NextDldZlc.
        /// </summary>
        public static void AddStationAnnotationZENMENEX(Alignment alignment,List<BreakChain> BreakChains, double flagLineLength, double interval)
        {
            // A zero interval would divide by zero when rounding and would stop the tick loop from
            // ever advancing, so such calls return without drawing anything.
            if (alignment == null || flagLineLength == 0 || interval == 0)
            {
                return;
            }

            LinearElement alignmentElem = alignment.LinearGeometry;

            DgnModel dgnModel = Session.Instance.GetActiveDgnModel();
            Element elementTemplate = GetElementTemplate(dgnModel);
            DgnTextStyle textStyle = GetTextStyle(dgnModel);
            List<Element> cellContents = new List<Element>();

            string stationPrefix="";
            double annotationStart = 0;
            double chainStartStation = 0;
            // With an empty BreakChains list no element is drawn, and the method goes straight to
            // the cell creation with an empty content list.
            for(int i=0; i < BreakChains.Count; i++)
            {
                chainStartStation = BreakChains[i].Dhylc;
                double stationval = BreakChains[i].Dhzlc;
                stationPrefix = BreakChains[i].Ylcgh;
                if (i == 0)//连接点
                {
                    // annotationStart is zero for the first entry, so its tick sits at the very
                    // start of the geometry.
                    LinearPoint chainStartPt = alignmentElem.GetPointAtDistanceOffset(annotationStart, 0.0);
                    Element element = DrawLineAnnotation(dgnModel, chainStartPt, flagLineLength, elementTemplate);
                    cellContents.Add(element);
                    // Only the whole kilometre is shown, so a Dhylc of 11999.995 becomes prefix
                    // plus "12".
                    string stationStr = string.Format(stationPrefix + "{0}", (int)((chainStartStation + 0.01) / 1000));
                    element = DrawTextAnnotation(dgnModel, chainStartPt, stationStr, textStyle, flagLineLength, elementTemplate);
                    cellContents.Add(element);

                }
                else
                {
                    LinearPoint chainStartPt = alignmentElem.GetPointAtDistanceOffset(annotationStart, 0.0);
                    // The leader runs outward from the tick, clear of the alignment, toward where
                    // the two break texts are placed.
                    Element element = DrawBreakLeader(dgnModel, chainStartPt, flagLineLength, elementTemplate);
                    cellContents.Add(element);

                    element = DrawLineAnnotation(dgnModel, chainStartPt, flagLineLength, elementTemplate);
                    cellContents.Add(element);

                    // Splits the station into kilometres and metres; for example, Dhzlc 12345.678
                    // gives Zlcgh plus "12+345.678".
                    string stationStr = string.Format(BreakChains[i].Zlcgh + "{0}+{1:000.000}", (int)(stationval / 1000), stationval % 1000);
                    element = DrawNewStationText(dgnModel, chainStartPt, stationStr, textStyle, flagLineLength, elementTemplate);
                    cellContents.Add(element);

                    stationStr = string.Format("="+BreakChains[i].Ylcgh + "{0}+{1:000.000}", (int)(chainStartStation / 1000), chainStartStation % 1000);
                    element = DrawOldStationText(dgnModel, chainStartPt, stationStr, textStyle, flagLineLength, elementTemplate);
                    cellContents.Add(element);

                }
                // NextDldZlc is read in the same station frame as Dhylc, and ticks stop strictly
                // below it.
                double stationend = BreakChains[i].NextDldZlc;
                double station = chainStartStation + interval;//桩号cal
                // Rounds the first tick down to a whole multiple of interval, so ticks fall on
                // round stations. For example, chainStartStation 1234 with interval 20 gives 1254, which
                // rounds down to 1240.
                station = ((int)(station / interval)) * interval;
                for (; station < stationend; station += interval)
                {
                    // This maps a station in the current chain to a distance along the geometry.
                    // annotationStart is where this chain begins along the line, and chainStartStation is the
                    // station of that same point.
                    double offset = annotationStart + (station - chainStartStation);//偏移距离=起始桩号+每次step量
                    LinearPoint offsetPt = alignmentElem.GetPointAtDistanceOffset(offset, 0.0);
                    Element element = DrawLineAnnotation(dgnModel, offsetPt, flagLineLength, elementTemplate);
                    cellContents.Add(element);
                    // The 0.01 m absorbs floating error just below a whole kilometre, so 1999.999
                    // counts as kilometre 2 while a tick at 1995 stays in kilometre 1.
                    int km = (int)((station + 0.01) / 1000);
                    string stationStr = "";
                    // An exact whole kilometre shows prefix plus km. Any other tick shows its
                    // interval count within that kilometre: with interval 20, station 1240 gives
                    // km 1, remainder 240 and label "12".
                    if (0 == (station - km * 1000))
                    {
                        stationStr = string.Format(stationPrefix + "{0}", km);
                    }
                    else
                    {
                        stationStr = string.Format("{0}", (int)((station - km * 1000)/interval + 0.01));
                    }
                    element = DrawTextAnnotation(dgnModel, offsetPt, stationStr, textStyle, flagLineLength, elementTemplate);
                    cellContents.Add(element);
                }
                // Moves the distance along by this run's station length, so the next entry starts
                // where this one ended. For example, Dhylc 1000 and NextDldZlc 1500 add 500.
                annotationStart += stationend - chainStartStation;

            }            

            // The cell origin is the alignment start point scaled to model units, matching the
            // scaling the Draw helpers apply to every point.
            double master_Unit = dgnModel.GetModelInfo().UorPerMaster;
            DPoint3d startPoint = alignment.LinearGeometry.StartPoint.Coordinates;
            DPoint3d cellOrigin = new DPoint3d(startPoint.X * master_Unit, startPoint.Y * master_Unit, startPoint.Z * master_Unit);
            new CellHeaderElement(dgnModel, alignment.Name + "AlignmentAnnotation", cellOrigin, DMatrix3d.Identity, cellContents).AddToModel();
        }

        /// <summary>
        /// Walks distance along the geometry in interval steps, switching to the next station
        /// equation whenever the distance leaves the current region [stationStart, stationAhead).
        /// Ticks that fall inside a region are pulled back onto round station values through the
        /// alignment's stationing.
        /// </summary>
        public static void AddStationAnnotation(Alignment alignment, double flagLineLength, double interval)
        {
            if (alignment == null || flagLineLength == 0 || interval == 0)
            {
                return;
            }

            LinearElement alignmentElem = alignment.LinearGeometry;
           
            double endStationVal = alignmentElem.EndPoint.DistanceAlong;// store in master units

            DgnModel dgnModel = Session.Instance.GetActiveDgnModel();
            Element elementTemplate = GetElementTemplate(dgnModel);
            DgnTextStyle textStyle = GetTextStyle(dgnModel);

            List<StationEquation> stationEquations;
            // A null equation list becomes an empty one so the Count checks below can run.
            if (alignment.Stationing.StationEquations == null)
            {
                stationEquations = new List<StationEquation>();
            }
            else
            {
                stationEquations = new List<StationEquation>(alignment.Stationing.StationEquations);
            }
            List<Element> cellContents = new List<Element>();
            int stationCounter = 0;
            string curStationName = "";
            double stationStart = 0.0;
            // With no equations, the region [0, MaxValue) covers the whole alignment, so the
            // region switch below never fires and curStationName stays empty.
            double stationAhead = Double.MaxValue;
            if (stationEquations != null && stationEquations.Count != 0)
            {
                stationStart = 0.0;
                stationAhead = stationEquations[stationCounter].DistanceAlong;
            }

            //Add line and text annotations
            for (double distance = 0.0; distance - interval < endStationVal; distance += interval)
            {
                // On leaving a region the distance resets to the region's start, so a tick lands
                // exactly on the equation point. That tick takes the name of the equation just
                // passed.
                if (!(distance >= stationStart && distance < stationAhead))
                {
                    stationCounter++;
                    // Past the last equation, the region extends to MaxValue.
                    if (stationCounter >= stationEquations.Count)
                    {
                        stationStart = stationAhead;
                        stationAhead = Double.MaxValue;
                    }
                    else
                    {
                        stationStart = stationAhead;
                        stationAhead = stationEquations[stationCounter].DistanceAlong;
                    }
                    distance = stationStart;
                    curStationName = stationEquations[stationCounter - 1].Name;
                }
                // The loop runs one step past the end, and this clamp puts the last tick exactly
                // on the end. For example, with end 95 and interval 20, distance 100 is clamped to
                // 95, and the next step, 115, ends the loop.
                if (distance > endStationVal)
                    distance = endStationVal;
                // Points at a region start or at the end keep their exact station. Other points
                // are moved back so their station becomes a multiple of interval: station 1237.5
                // with interval 20 becomes 1220, and the distance drops by 17.5.
                if (distance != stationStart && distance != endStationVal)
                {
                    // resection current station point
                    StationRegion startStationRegion = alignment.Stationing.GetStationRegionFromDistanceAlong(distance);
                    double startStation = startStationRegion.Station;
                    startStation = (int)(startStation / interval) * interval;
                    distance -= (startStationRegion.Station - startStation);
                }
                LinearPoint offsetPt = alignmentElem.GetPointAtDistanceOffset(distance, 0.0);

                // draw horizontal lines
                Element element = DrawLineAnnotation(dgnModel, offsetPt, flagLineLength, elementTemplate);
                cellContents.Add(element);

                double curStation = alignment.Stationing.GetStationRegionFromDistanceAlong(distance).Station;
                // Station 1220 under equation name N is written as N plus "1+220.0".
                string stationStr = string.Format(curStationName + "{0}+{1:000.0}", (int)(curStation / 1000), curStation % 1000);

                // draw text annotations
                element = DrawTextAnnotation(dgnModel, offsetPt, stationStr, textStyle, flagLineLength, elementTemplate);
                cellContents.Add(element);
            }

            double master_Unit = dgnModel.GetModelInfo().UorPerMaster;
            DPoint3d startPoint = alignment.LinearGeometry.StartPoint.Coordinates;
            DPoint3d cellOrigin = new DPoint3d(startPoint.X * master_Unit, startPoint.Y * master_Unit, startPoint.Z * master_Unit);
            new CellHeaderElement(dgnModel, alignment.Name + " Annotation", cellOrigin, DMatrix3d.Identity, cellContents).AddToModel();
        }

        /// <summary>
        /// Builds a line element that is never added to the model; it only carries the annotation
        /// level into every line and text created from it.
        /// </summary>
        private static Element GetElementTemplate(DgnModel dgnModel)
        {
            Level annotationLevel = LevelUtil.GetOrCreateLevel("Alignment Annotation");

            LineElement elementTemplate = new LineElement(dgnModel, null, new DSegment3d(0, 0, 0, 1, 1, 1));
            ElementPropertiesSetter propertiesSetter = new ElementPropertiesSetter();
            propertiesSetter.SetLevel((LevelId)annotationLevel.ID);
            propertiesSetter.Apply(elementTemplate);

            return elementTemplate;
        }

        private static DgnTextStyle GetTextStyle(DgnModel dgnModel)
        {
            // Reuses the style if the file already has one by this name; otherwise it creates the
            // style once and adds it to the file, so repeated runs share it.
            DgnTextStyle textStyle = DgnTextStyle.GetByName("Alignment Statioin Style", dgnModel.GetDgnFile());
            if (textStyle == null)
            {
                textStyle = new DgnTextStyle("Alignment Statioin Style", dgnModel.GetDgnFile());
                textStyle.SetProperty(TextStyleProperty.Width, 27.0);
                textStyle.SetProperty(TextStyleProperty.Height, 27.0);
                textStyle.SetProperty(TextStyleProperty.FontId, 1u);
                textStyle.Add(dgnModel.GetDgnFile());
            }
            return textStyle;
        }

        // Arrange text annotation above current alignment point given in offsetPt
        private static Element DrawTextAnnotation(DgnModel dgnModel, LinearPoint offsetPt, string stationStr,
            DgnTextStyle textStyle, double length, Element elementTemplate)
        {
            // Rotating the tangent clockwise in XY gives the perpendicular direction, which every
            // helper uses as the side on which ticks, texts and leaders are placed.
            DVector3d tanVec = offsetPt.TangentVector;
            DVector3d offsetVec = tanVec.Rotate90CWXY();

            double master_Unit = dgnModel.GetModelInfo().UorPerMaster;

            double textHeight;
            textStyle.GetProperty(TextStyleProperty.Height, out textHeight);

            TextBlock textBlock = new TextBlock(textStyle, dgnModel);
            // Dividing by Magnitude normalises the direction, so the text sits exactly one flag
            // length out whatever the tangent vector's length.
            DPoint3d centerPnt = offsetPt.Coordinates + offsetVec * length / offsetVec.Magnitude;
            DPoint3d master_center = new DPoint3d(centerPnt.X * master_Unit, centerPnt.Y * master_Unit, centerPnt.Z * master_Unit);
            textBlock.SetUserOrigin(master_center);

            DMatrix3d localRotMat;
            Angle localRotAngle = offsetVec.AngleXY;

            
            // Rotating by the normal's angle makes the text run perpendicular to the alignment,
            // outward from the tick.
            localRotMat = DMatrix3d.Rotation(DVector3d.UnitZ, localRotAngle);

            textBlock.SetOrientation(localRotMat);

            textBlock.AppendText(stationStr);

            return TextHandlerBase.CreateElement(elementTemplate, textBlock);
        }
        /// <summary>
        /// Same as DrawTextAnnotation but farther out, for the label written after the "=" at a
        /// break.
        /// </summary>
        private static Element DrawOldStationText(DgnModel dgnModel, LinearPoint offsetPt, string stationStr,
            DgnTextStyle textStyle, double length, Element elementTemplate)
        {
            DVector3d tanVec = offsetPt.TangentVector;
            DVector3d offsetVec = tanVec.Rotate90CWXY();

            double master_Unit = dgnModel.GetModelInfo().UorPerMaster;

            double textHeight;
            textStyle.GetProperty(TextStyleProperty.Height, out textHeight);

            TextBlock textBlock = new TextBlock(textStyle, dgnModel);
            // The text is placed 2.5 flag lengths out and nudged forward along the tangent by 5%
            // of the text height. DrawNewStationText nudges it backward instead, so the two break
            // labels do not overlap.
            DPoint3d centerPnt = offsetPt.Coordinates + offsetVec * length * 2.5 / offsetVec.Magnitude + tanVec * textHeight * 0.05 / tanVec.Magnitude;
            DPoint3d master_center = new DPoint3d(centerPnt.X * master_Unit, centerPnt.Y * master_Unit, centerPnt.Z * master_Unit);
            textBlock.SetUserOrigin(master_center);

            DMatrix3d localRotMat;
            Angle localRotAngle = offsetVec.AngleXY;


            localRotMat = DMatrix3d.Rotation(DVector3d.UnitZ, localRotAngle);

            textBlock.SetOrientation(localRotMat);

            textBlock.AppendText(stationStr);

            return TextHandlerBase.CreateElement(elementTemplate, textBlock);
        }
        /// <summary>
        /// Mirror of DrawOldStationText for the label of the new station at a break.
        /// </summary>
        private static Element DrawNewStationText(DgnModel dgnModel, LinearPoint offsetPt, string stationStr,
            DgnTextStyle textStyle, double length, Element elementTemplate)
        {
            DVector3d tanVec = offsetPt.TangentVector;
            DVector3d offsetVec = tanVec.Rotate90CWXY();

            double master_Unit = dgnModel.GetModelInfo().UorPerMaster;

            double textHeight;
            textStyle.GetProperty(TextStyleProperty.Height, out textHeight);

            TextBlock textBlock = new TextBlock(textStyle, dgnModel);
            DPoint3d centerPnt = offsetPt.Coordinates + offsetVec * length * 2.5 / offsetVec.Magnitude - tanVec * textHeight * 0.05 / tanVec.Magnitude;
            DPoint3d master_center = new DPoint3d(centerPnt.X * master_Unit, centerPnt.Y * master_Unit, centerPnt.Z * master_Unit);
            textBlock.SetUserOrigin(master_center);

            DMatrix3d localRotMat;
            Angle localRotAngle = offsetVec.AngleXY;


            localRotMat = DMatrix3d.Rotation(DVector3d.UnitZ, localRotAngle);

            textBlock.SetOrientation(localRotMat);

            textBlock.AppendText(stationStr);

            return TextHandlerBase.CreateElement(elementTemplate, textBlock);
        }

        // Draw a perpendicular line to current tangent alignment.
        private static Element DrawLineAnnotation(DgnModel dgnModel, LinearPoint offsetPt, double length, Element elementTemplate)
        {
            DVector3d tanVec = offsetPt.TangentVector;
            DVector3d offsetVec = tanVec.Rotate90CWXY();
            double master_Unit = dgnModel.GetModelInfo().UorPerMaster;
            DPoint3d centerPnt = offsetPt.Coordinates;
            DPoint3d topPnt = centerPnt + offsetVec * (length /2.0) / offsetVec.Magnitude;
            DPoint3d bottomPnt = centerPnt - offsetVec * (length / 2.0) / offsetVec.Magnitude;

            DPoint3d master_top = new DPoint3d(topPnt.X * master_Unit, topPnt.Y * master_Unit, topPnt.Z * master_Unit);
            DPoint3d master_bottom = new DPoint3d(bottomPnt.X * master_Unit, bottomPnt.Y * master_Unit, bottomPnt.Z * master_Unit);

            DSegment3d annotationLine = new DSegment3d(master_top, master_bottom);
            return new LineElement(dgnModel, elementTemplate, annotationLine);
        }
        // Draw a perpendicular line to current tangent alignment.
        private static Element DrawBreakLeader(DgnModel dgnModel, LinearPoint offsetPt, double length, Element elementTemplate)
        {
            DVector3d tanVec = offsetPt.TangentVector;
            DVector3d offsetVec = tanVec.Rotate90CWXY();
            double master_Unit = dgnModel.GetModelInfo().UorPerMaster;
            // Both ends are measured along the normalised perpendicular, so the leader does not
            // depend on the tangent vector's length.
            DPoint3d centerPnt = offsetPt.Coordinates + offsetVec * (length /offsetVec.Magnitude) ;
            DPoint3d topPnt = centerPnt+ offsetVec * (length * 5.0) / offsetVec.Magnitude ;


            DPoint3d master_top = new DPoint3d(centerPnt.X * master_Unit, centerPnt.Y * master_Unit, centerPnt.Z * master_Unit);
            DPoint3d master_bottom = new DPoint3d(topPnt.X * master_Unit, topPnt.Y * master_Unit, topPnt.Z * master_Unit);

            DSegment3d annotationLine = new DSegment3d(master_top, master_bottom);
            return new LineElement(dgnModel, elementTemplate, annotationLine);
        }

    }
}
