/*
 * An interactive MicroStation tool that has the user pick a road alignment and then one or two
 * stations along it, previewing each pick, and then hands the result to PersistForEndState.
 * OnPostInstall opens a shared form and enters SelectAlignment. OnDataButton turns the clicked
 * element into an Alignment, then collects station and point pairs. OnDynamicFrame redraws
 * temporary graphics on every cursor move and also refreshes the current station and point.
 * GetStation takes the station either from the cursor's projection onto the alignment or from the
 * station text typed into the form.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.Windowing;
using Zenmenex.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.CifNET.SDK;
using Bentley.CifNET.GeometryModel.SDK;

namespace general
{

    /// <summary>
    /// Base tool for station-range commands. A subclass overrides PersistForEndState and reads
    /// m_aligment, stations and m_points, which hold the picks by the time that hook is called.
    /// </summary>
    public class CreateStationBaseCommand : DgnElementSetTool
    {
        /// <summary>
        /// Drives the switches in OnDataButton and OnDynamicFrame. On a data click, any state other
        /// than the two selection states just exits the tool.
        /// </summary>
        public enum CommandState
        {
            StartCommand = 0,
            SelectAlignment = 1,
            SelectStations = 2,
            InputParam = 3,
            EndCommand = 4
        }

        /// <summary>
        /// Static, so one form is shared by every instance. It is created in OnPostInstall only
        /// when null and is closed and nulled on exit or after the second pick. GetStation returns
        /// false while it is null, which stops the station preview.
        /// </summary>
        protected static InteractiveDrawingForm interactiveForm = null;
        /// <summary>
        /// Public static field checked in SelectStations: for the three RIVERSIDE values the tool
        /// finishes after a single station instead of two.
        /// </summary>
        public static ZenmenexData.RoadSubgradName subgradeName = ZenmenexData.RoadSubgradName.NONE;
        /// <summary>
        /// Centerline points in UORs, kept parallel to stations so that index i of each describes
        /// the same pick.
        /// </summary>
        private List<DPoint3d> m_points;
        protected Alignment m_aligment;
        /// <summary>
        /// Set on every dynamic frame and read by the next data click, so a pick uses the last
        /// previewed position rather than the click event's own point.
        /// </summary>
        private DPoint3d currentDPoint3d;
        private double currentStation;
        private double uorPerMaster =
                        Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster;
        /// <summary>
        /// Set to 1 when the cursor lies on the positive-offset side of the alignment, otherwise 0;
        /// recomputed every frame.
        /// </summary>
        protected int lr;
        /// <summary>
        /// Distances along the alignment, rounded to four decimals when taken from the cursor, not
        /// formatted station strings.
        /// </summary>
        protected List<Double> stations = new List<double>();
         protected CommandState mCurrentCommandState;
        /// <summary>
        /// Both model properties come from GeometryHelper; the station preview draws the same lines
        /// into the 3D and the 2D model.
        /// </summary>
        public DgnModel DgnModel3d
        {
            get
            {
                return GeometryHelper.DgnModel3d;
            }
        }

        public DgnModel DgnModel2d
        {
            get
            {
                return GeometryHelper.DgnModel2d;
            }
        }
        public CreateStationBaseCommand()
        {

            this.m_points = new List<DPoint3d>();


        }

        /// <summary>
        /// Together with OnElementModify returning Error, this keeps the tool from writing back to
        /// any located element.
        /// </summary>
        protected override bool IsModifyOriginal()
        {
            return false;
        }


        protected override void OnRestartTool()
        {
        }
        /// <summary>
        /// Closing and nulling the static form before the base exit lets the next run of the tool
        /// create a fresh form.
        /// </summary>
        protected override void ExitTool()
        {
            if (interactiveForm != null)
            {
                interactiveForm.Close();
                interactiveForm = null;
            }
            base.ExitTool();
        }
        /// <summary>
        /// The form must exist before dynamics begin, because GetStation returns false without it.
        /// BeginPickElements and AccuSnap locate let DoLocate find the alignment.
        /// </summary>
        protected override void OnPostInstall()
        {

            if (interactiveForm == null)
            {
                interactiveForm = new InteractiveDrawingForm();
                interactiveForm.Show();
            }
            mCurrentCommandState = CommandState.SelectAlignment;
            this.BeginPickElements();
            AccuSnap.LocateEnabled = true;
            AccuSnap.SnapEnabled = true;
            base.OnPostInstall();
            NotificationManager.OutputPrompt("请选择一条路线.");
            this.BeginDynamics();

        }
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            switch (mCurrentCommandState)
            {
                case CommandState.SelectAlignment:

                    {
                        HitPath path = this.DoLocate(ev, true, 0);
                        if (path == null)
                        {
                            return false;
                        }
                        Element cursorElement = path.GetCursorElement();
                        if (cursorElement == null)
                        {
                            return false;
                        }
                        ConsensusConnection consensusConnection = new ConsensusConnection(this.GetDestinationModelRef());
                        Alignment alignment;

                        // When the located element has a parent, the alignment is built from that
                        // parent instead of the element itself.
                        if (cursorElement.ParentElement == null)
                        {
                            alignment = Alignment.CreateFromElement(consensusConnection, cursorElement);
                        }
                        else
                        {
                            alignment = Alignment.CreateFromElement(consensusConnection, cursorElement.ParentElement);
                        }
                        // Fallback: read the element as a 3D linear entity and use the alignment
                        // it belongs to; if that also fails, the click is ignored.
                        if (alignment == null)
                        {
                            LinearEntity3d linearEntity = LinearEntity3d.CreateFromElement(consensusConnection, cursorElement);
                            if (linearEntity == null)
                            {
                                return false;
                            }
                            alignment = linearEntity.Alignment;
                            if (alignment == null)
                            {
                                return false;
                            }
                        }
                        // Only the first resolved alignment is kept; later clicks in this state
                        // return false without replacing it.
                        if (this.m_aligment != null)
                        {
                            return false;
                        }

                        m_aligment = alignment;

                        NotificationManager.OutputPrompt("请选择起点桩号.");
                        mCurrentCommandState = CommandState.SelectStations;
                        this.BeginDynamics();
                        return true;
                    }
                case CommandState.SelectStations:
                    {
                        if (m_points.Count == 0)
                        {
                            BeginDynamics();
                        }
                        // Each click records the station and point from the last dynamic frame as
                        // one pair.
                        stations.Add(currentStation);
                        m_points.Add(currentDPoint3d);
                        // Unlocks the station field so the next frame follows the cursor again
                        // instead of the typed station.
                        interactiveForm.mStationLocked.Checked = false;
                        // Keeps the two lists the same length: if stations already held one extra
                        // entry, e.g. 3 stations against 2 points after this add, the last station
                        // is dropped.
                        if (stations.Count - m_points.Count == 1)
                        {
                            stations.Remove(stations.Last());
                        }
                        // With one pick so far, the three RIVERSIDE subgrades persist and exit
                        // immediately; every other subgrade asks for the end station and stays in
                        // this state.
                        if (m_points.Count < 2)
                        {
                            if (subgradeName == ZenmenexData.RoadSubgradName.RIVERSIDE04
                               || subgradeName == ZenmenexData.RoadSubgradName.RIVERSIDE03
                               || subgradeName == ZenmenexData.RoadSubgradName.RIVERSIDE02)
                            {
                                PersistForEndState();
                                ExitTool();
                                return true;
                            }
                            NotificationManager.OutputPrompt("请选择终点桩号.");
                            return false;
                        }
                        // Normalises reversed picks: stations [520.0, 300.0] become [300.0,
                        // 520.0], and m_points is reversed so that points[0] still belongs to
                        // stations[0].
                        if (stations[1] < stations[0])
                        {
                            stations.Sort();
                            m_points.Reverse();
                        }
                        if (interactiveForm != null)
                        {
                            interactiveForm.Close();
                            interactiveForm = null;
                        }
                        // With exactly two stations the result is persisted and the tool exits. If
                        // PersistForEndState throws, the tool still exits but returns false.
                        if (stations.Count == 2)
                        {
                            try
                            {
                                PersistForEndState();
                            }
                            catch
                            { 
                                ExitTool();
                                return false;
                            }
                            ExitTool();
                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                case CommandState.EndCommand:
                    {
                        ExitTool();
                        return true;
                    }
                default:
                    {
                        ExitTool();
                        return true;
                    }
            }
        }
        /// <summary>
        /// Rebuilds the transient preview on every cursor move; nothing drawn here is added to a
        /// model.
        /// </summary>
        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            if (!base.DynamicsStarted)
            {
                return;
            }
            RedrawElems redrawElems = new RedrawElems();
            redrawElems.DrawMode = DgnDrawMode.TempDraw;
            redrawElems.DrawPurpose = DrawPurpose.Dynamics;
            redrawElems.SetDynamicsViewsFromActiveViewSet(Session.GetActiveViewport());
            ElementPropertiesSetter elementPropertiesSetter = new ElementPropertiesSetter();
            switch (mCurrentCommandState)
            {
                // Resolves the element under the cursor the same way as the data click, then
                // redraws the alignment in colour 4 and weight 10 as a hover highlight.
                case CommandState.SelectAlignment:
                    {
                        HitPath path = this.DoLocate(ev, true, 1);
                        if (path == null)
                        {
                            return;
                        }
                        Element cursorElement = path.GetCursorElement();
                        if (cursorElement == null)
                        {
                            return;
                        }
                        using ConsensusConnection consensusConnection = new ConsensusConnection(cursorElement.DgnModelRef);
                        Alignment alignment;
                        if (cursorElement.ParentElement == null)
                        {
                            alignment = Alignment.CreateFromElement(consensusConnection, cursorElement);
                        }
                        else
                        {
                            alignment = Alignment.CreateFromElement(consensusConnection, cursorElement.ParentElement);
                        }
                        if (alignment == null)
                        {
                            LinearEntity3d linearEntity = LinearEntity3d.CreateFromElement(consensusConnection, cursorElement);
                            if (linearEntity != null)
                            {
                                alignment = linearEntity.Alignment;
                            }
                            if (alignment == null)
                            {
                                return;
                            }
                        }
                        elementPropertiesSetter.SetColor(4u);
                        elementPropertiesSetter.SetWeight(10u);
                        Element alignmentElement = alignment.Element;
                        elementPropertiesSetter.Apply(alignmentElement);
                        redrawElems.DoRedraw(alignmentElement);
                        return;
                    }
                case CommandState.SelectStations:
                    {
                        double offset;
                        // lr is computed even when no station is found; offset is then 0, so lr
                        // stays 0.
                        bool noStation = !GetStation(ev, out currentStation, out offset);
                        lr = 0;
                        if (offset > 0)
                        {
                            lr = 1;
                        }


                        if (noStation)
                        {
                            return;
                        }
                        // GetStation works in meters through GetMeterPoint, so points from the
                        // linear geometry are converted back with GetUORPoint. When an active
                        // profile exists, Z is taken from the profile elevation at that distance.
                        currentDPoint3d = m_aligment.LinearGeometry.GetPointAtDistanceOffset(currentStation, 0.0).Coordinates;
                        if (m_aligment.ActiveProfile != null)
                        {
                            currentDPoint3d.Z = m_aligment.ActiveProfile.ProfileGeometry.GetYAtX(currentStation);
                        }
                        currentDPoint3d = SelectUtil.GetUORPoint(currentDPoint3d);
                        // The marker line runs from +offset to -offset, so its length is twice the
                        // cursor's distance from the alignment: a cursor 3.5 m right gives a 7 m
                        // line centred on the alignment. Both ends take the centerline Z.
                        LinearPoint linePoint1 = m_aligment.LinearGeometry.GetPointAtDistanceOffset(currentStation, offset);
                        LinearPoint linePoint2 = m_aligment.LinearGeometry.GetPointAtDistanceOffset(currentStation, -offset);
                        DPoint3d spt1 = SelectUtil.GetUORPoint(linePoint1.Coordinates);
                        DPoint3d spt2 = SelectUtil.GetUORPoint(linePoint2.Coordinates);
                        spt1.Z = currentDPoint3d.Z;
                        spt2.Z = currentDPoint3d.Z;
                        var element1 = SelectUtil.CreateLine(spt1, spt2, DgnModel2d);
                        var element2 = SelectUtil.CreateLine(spt1, spt2, DgnModel3d);
                        elementPropertiesSetter.SetColor(30u);
                        elementPropertiesSetter.SetLinestyle(2, null);
                        elementPropertiesSetter.SetWeight(0u);
                        elementPropertiesSetter.SetThickness(100.0, true);
                        elementPropertiesSetter.Apply(element1);
                        redrawElems.DoRedraw(element1);


                        // The setter keeps its earlier settings, so the 3D copy reuses linestyle 2
                        // and changes only colour, weight and thickness flag.
                        elementPropertiesSetter.SetColor(6u);
                        elementPropertiesSetter.SetWeight(0u);
                        elementPropertiesSetter.SetThickness(100.0, false);
                        elementPropertiesSetter.Apply(element2);
                        redrawElems.DoRedraw(element2);
                        // After the first pick, also draws the span from the first stored point to
                        // the current centerline point.
                        if (m_points.Count == 1)
                        {
                            var element3 = SelectUtil.CreateLine(m_points[0], currentDPoint3d, DgnModel2d);
                            var element4 = SelectUtil.CreateLine(m_points[0], currentDPoint3d, DgnModel3d);
                            elementPropertiesSetter.SetColor(3u);
                            elementPropertiesSetter.SetLinestyle(0, null);
                            elementPropertiesSetter.SetWeight(100u);
                            elementPropertiesSetter.Apply(element4);
                            elementPropertiesSetter.Apply(element3);
                            redrawElems.DoRedraw(element3);
                            redrawElems.DoRedraw(element4);
                        }
                        return;

                    }
                default:
                    {
                        return;

                    }
            }

        }
        public override StatusInt OnElementModify(Element element)
        {
            return StatusInt.Error;
        }
        /// <summary>
        /// Reset cancels at any stage without calling PersistForEndState.
        /// </summary>
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            EndDynamics();
            ExitTool();
            return true;
        }

        /// <summary>
        /// Hook called once the picks are complete; the base does nothing, so a subclass supplies
        /// the actual output.
        /// </summary>
        protected virtual void PersistForEndState()
        {
        }


        /// <summary>
        /// Returns false with station and offset left at zero when there is no alignment yet, the
        /// projection fails or the form is closed.
        /// </summary>
        private bool GetStation(DgnButtonEvent ev, out double currentStation, out double currentOffset)
        {
            currentStation = 0.0;
            currentOffset = 0;
            DPoint3d meterPoint = SelectUtil.GetMeterPoint(ev.Point);
            if (m_aligment == null)
            {
                return false;
            }
            LinearPoint linePoint = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(meterPoint);
            if (linePoint == null)
            {
                return false;
            }

            if (interactiveForm == null)
            {
                return false;
            }

            // Unlocked: the station comes from the cursor projection and is written to the form as
            // formatted station text. Locked: the typed text is converted back to a distance, so
            // the typed station wins while the offset still follows the cursor.
            if (!interactiveForm.mStationLocked.Checked)
            {
                currentStation = Math.Round(linePoint.DistanceAlong, 4);
                interactiveForm.mStation.Text = GeometryHelper.GetStationFromDistanceAlong(m_aligment, currentStation);
            }
            else
            {
                currentStation = GeometryHelper.GetDistanceAlongFromStation(m_aligment, interactiveForm.mStation.Text);
            }
            currentOffset = linePoint.Offset;
            interactiveForm.LocationCursor();
            return true;
        }

    }
}
