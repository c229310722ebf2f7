/*
 * An interactive MicroStation tool that runs a small state machine: the user picks an alignment,
 * then, depending on CommandOption, a terrain model, and then points placed by station and offset
 * along that alignment. OnPostInstall opens the shared input form and enters the alignment stage.
 * OnDataButton moves from stage to stage and stores points, and OnDynamicFrame draws temporary
 * highlight and preview geometry in both the 3D and 2D models for the current stage. Each point
 * comes from GetStation, which either follows the cursor or reads locked values from the form. A
 * reset with at least two points calls the virtual PersistForEndState before the tool exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.CifNET.GeometryModel.SDK;
using Zenmenex.Kernel;
using ZenmenexData;
using Bentley.MstnPlatformNET;

namespace general
{
    /// <summary>
    /// Picked elements are never changed in place, because IsModifyOriginal returns false and
    /// OnElementModify reports Error; everything drawn here is temporary dynamics geometry.
    /// </summary>
    public class JointBaseCommand : DgnElementSetTool
    {
        /// <summary>
        /// Set only in the SelectDTM stage, so it stays null unless CommandOption sent the tool
        /// through that stage.
        /// </summary>
        protected Bentley.TerrainModelNET.Element.DTMElement dtmElement;
        /// <summary>
        /// Points accepted in the SelectStations stage, already converted to UOR, in click order;
        /// its count drives the prompts and the reset decision.
        /// </summary>
        protected List<DPoint3d> m_points;
        /// <summary>
        /// Alignment chosen in the first stage; GetStation and the SelectStations preview
        /// dereference it, so it must be set before that stage is entered.
        /// </summary>
        protected Alignment m_aligment;
        /// <summary>
        /// Static and so shared by every instance: OnPostInstall creates it only when null,
        /// ExitTool closes and clears it, and GetStation reads its lock boxes and text fields.
        /// </summary>
        private static Zenmenex.Kernel.InteractiveDrawingForm interactiveForm;

        /// <summary>
        /// 统一绘图环境
        /// </summary>
        public Bentley.DgnPlatformNET.DgnModel DgnModel3d
        {
            get
            {
                // Delegates to GeometryHelper, so previews here land in the same 3D model the
                // helper uses elsewhere.
                return GeometryHelper.DgnModel3d;
            }
        }

        /// <summary>
        /// Stages in the order the tool moves through them; OnDataButton and OnDynamicFrame both
        /// switch on the current value.
        /// </summary>
        public enum CommandState
        {
            StartCommand = 0,
            SelectAlignment = 1,
            SelectDTM = 2,
            SelectStations = 3,
            EndCommand = 4
        };

        /// <summary>
        /// Chooses the stage that follows the alignment pick and whether the point preview is
        /// closed back to its first point; any value containing "CloseSit" is rewritten to
        /// "CloseSite".
        /// </summary>
        public string CommandOption = String.Empty;
        /// <summary>
        /// Station values parallel to m_points, one entry for each accepted click.
        /// </summary>
        List<double> stations = new List<double>();
        /// <summary>
        /// Point and station worked out by the latest dynamic frame; a click stores these rather
        /// than recomputing from its own event position.
        /// </summary>
        DPoint3d currentDPoint3d;
        double currentStation;

        private CommandState mCurrentCommandState = CommandState.StartCommand;

        public JointBaseCommand() : base()
        {
            m_points = new List<DPoint3d>();
        }

        protected override bool IsModifyOriginal()
        {
            return false;
        }

        public override StatusInt OnElementModify(Bentley.DgnPlatformNET.Elements.Element element)
        {
            return StatusInt.Error;
        }

        protected override void OnPostInstall()
        {
            // An existing form from an earlier run is reused rather than opened again.
            if (interactiveForm == null)
            {
                interactiveForm = new Zenmenex.Kernel.InteractiveDrawingForm();
                interactiveForm.doNotDisplayOffset = false;
                interactiveForm.Show();
            }

            // Entering the alignment stage before dynamics start makes the first frame highlight
            // the alignment under the cursor.
            mCurrentCommandState = CommandState.SelectAlignment;
            BeginPickElements();

            Bentley.DgnPlatformNET.AccuSnap.LocateEnabled = true;
            Bentley.DgnPlatformNET.AccuSnap.SnapEnabled = true;

            base.OnPostInstall();

            NotificationManager.OutputPrompt("请选择一条路线.");
            BeginDynamics();
        }

        protected override void OnRestartTool()
        {
        }

        /// <summary>
        /// Clears the static form so the next install creates a new one instead of touching a
        /// closed window.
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
        /// Returns false when a click is not taken as a finished step, such as when nothing is
        /// located or only the first point is placed.
        /// </summary>
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            switch (mCurrentCommandState)
            {
                case CommandState.SelectAlignment:
                    {
                        var path = DoLocate(ev, true, 0);
                        if (path == null) { return false; }

                        var element = path.GetCursorElement();
                        if (element == null) { return false; }

                        // The connection is built on the destination model here, while the hover
                        // code builds it on the element's own model.
                        var cc = new Bentley.CifNET.SDK.ConsensusConnection(GetDestinationModelRef());
                        // A picked component is resolved through its parent; if no alignment
                        // results, the linear entity's alignment is tried as a fallback.
                        Alignment al = element.ParentElement == null ? Alignment.CreateFromElement(cc, element) :
                                Alignment.CreateFromElement(cc, element.ParentElement);

                        if (al == null)
                        {
                            var lineEntity = Bentley.CifNET.GeometryModel.SDK.LinearEntity3d.CreateFromElement(cc, element);
                            if (lineEntity == null) { return false; }
                            al = lineEntity.Alignment;
                            if (al == null) { return false; }
                        }

                        m_aligment = al;

                        if (m_aligment == null) { return false; }

                        // Views[2] is turned to a top view so the point stage works in plan.
                        ViewRotate("");

                        if (CommandOption.Contains("CloseSit"))
                        {
                            CommandOption = "CloseSite";
                        }

                        // An option not listed here leaves the state at SelectAlignment, so the
                        // next click picks an alignment again.
                        switch (CommandOption)
                        {
                            case "JointLine":
                            case "SiteJointLine":
                            case "SiteCloseJointLine":
                            case "CloseSite":
                                MessageCenter.Instance.StatusPrompt = "请绘制连接线！";
                                NotificationManager.OutputPrompt("请选择起点.");
                                mCurrentCommandState = CommandState.SelectStations;
                                break;

                            case "FreeComPositeFoundation":
                                MessageCenter.Instance.StatusPrompt = "请选择地膜！";
                                NotificationManager.OutputPrompt("请选择地膜.");
                                mCurrentCommandState = CommandState.SelectDTM;
                                break;
                        }
                        BeginDynamics();
                        break;
                    }

                case CommandState.SelectDTM:
                    {
                        var path = DoLocate(ev, true, 0);
                        if (path == null) { return false; }

                        var element = path.GetCursorElement();
                        if (element == null) { return false; }

                        // Any element that is not a terrain model is rejected and the tool stays
                        // in SelectDTM.
                        if (element is Bentley.TerrainModelNET.Element.DTMElement)
                        {
                            dtmElement = element as Bentley.TerrainModelNET.Element.DTMElement;
                        }
                        else
                        {
                            return false;
                        }

                        MessageCenter.Instance.StatusPrompt = "请绘制连接线！";
                        NotificationManager.OutputPrompt("请选择起点.");
                        mCurrentCommandState = CommandState.SelectStations;
                        BeginDynamics();
                        break;
                    }

                case CommandState.SelectStations:
                    {
                        if (m_points.Count == 0)
                        {
                            BeginDynamics();
                        }

                        // Stores the station and point from the most recent dynamic frame, not
                        // from ev.
                        stations.Add(currentStation);
                        m_points.Add(currentDPoint3d);
                        // Unchecks the station lock so the next point follows the cursor again.
                        interactiveForm.mStationLocked.Checked = false;
                        // The first point returns false after prompting for the next point; the
                        // second and later ones return true.
                        if (m_points.Count >= 2)
                        {
                            BeginDynamics();
                        }
                        else
                        {
                            NotificationManager.OutputPrompt("请选择下一点或点击右键生成连接线.");
                            return false;
                        }
                        break;
                    }

            }
            return true;
        }

        /// <summary>
        /// Runs on every cursor move once dynamics have begun and redraws a temporary preview for
        /// the current stage.
        /// </summary>
        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            if (!DynamicsStarted) { return; }
            RedrawElems redraw = new RedrawElems();
            redraw.DrawMode = DgnDrawMode.TempDraw;
            redraw.DrawPurpose = DrawPurpose.Dynamics;
            redraw.SetDynamicsViewsFromActiveViewSet(Bentley.MstnPlatformNET.Session.GetActiveViewport());
            ElementPropertiesSetter setter = new ElementPropertiesSetter();

            switch (mCurrentCommandState)
            {
                case CommandState.SelectAlignment:
                    {
                        // Same lookup as the click stage, but it only highlights the hovered
                        // alignment and draws its 3D trace.
                        var path = DoLocate(ev, true, 1);
                        if (path == null) { return; }

                        var element = path.GetCursorElement();

                        if (element == null) { return; }

                        var cc = new Bentley.CifNET.SDK.ConsensusConnection(element.DgnModelRef);

                        //再获取几何对象. 因为相遇图签线没有关联平面线形无法获取
                        Alignment al = element.ParentElement == null ? Alignment.CreateFromElement(cc, element) :
                                Alignment.CreateFromElement(cc, element.ParentElement);
                        if (al == null)
                        {
                            var lineEntity = Bentley.CifNET.GeometryModel.SDK.LinearEntity3d.CreateFromElement(cc, element);
                            if (lineEntity != null)
                            { al = lineEntity.Alignment; }
                            if (al == null) { return; }
                        }

                        setter.SetColor(4);
                        setter.SetWeight(10);
                        var cElement = al.Element;
                        setter.Apply(cElement);
                        redraw.DoRedraw(cElement);

                        List<DPoint3d> points = new List<DPoint3d>();

                        double length = al.LinearGeometry.Length;
                        // Alignments longer than 10000 get no trace; shorter ones are sampled
                        // every 100 units plus the end point, so a length of 250 gives samples at
                        // 0, 100, 200 and 250.
                        if (length > 10000) { return; }

                        for (int i = 0; i <= length; i += 100)
                        {
                            DPoint3d currentPoint = al.LinearGeometry.GetPointAtDistanceOffset(i, 0).Coordinates;
                            // The loop always runs once for i = 0, so a missing profile returns
                            // here before the end point reads ActiveProfile.
                            if (al.ActiveProfile == null) { return; }
                            currentPoint.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(i);
                            points.Add(currentPoint);
                        }
                        DPoint3d lastcurrentPoint = al.LinearGeometry.GetPointAtDistanceOffset(length, 0).Coordinates;
                        lastcurrentPoint.Z = al.ActiveProfile.ProfileGeometry.GetYAtX(length);
                        points.Add(lastcurrentPoint);
                        LineStringElement line3d = new LineStringElement(DgnModel3d, null, points.ToArray());
                        // Sampled coordinates are in meters and are scaled to master units before
                        // drawing.
                        SelectUtil.TransformMeterToMaster(line3d);
                        setter.Apply(line3d);
                        redraw.DoRedraw(line3d);

                        // The same trace is drawn again in the 2D model so both views show the
                        // hover.
                        LineStringElement line2d = new LineStringElement(GeometryHelper.DgnModel2d, null, points.ToArray());
                        SelectUtil.TransformMeterToMaster(line2d);

                        setter.Apply(line2d);
                        redraw.DoRedraw(line2d);
                        break;
                    }

                case CommandState.SelectDTM:
                    {
                        var path = DoLocate(ev, true, 1);
                        if (path == null) { return; }
                        var element = path.GetCursorElement();
                        if (element == null) { return; }

                        Bentley.TerrainModelNET.Element.DTMElement hoverDtm = element as Bentley.TerrainModelNET.Element.DTMElement;
                        if (hoverDtm == null) { return; }
                        Bentley.TerrainModelNET.DTM dtm = hoverDtm.GetDTM();
                        if (dtm == null) { return; }

                        setter.SetColor(2);
                        setter.SetWeight(10);
                        setter.Apply(hoverDtm);
                        redraw.DoRedraw(hoverDtm);


                        var boundaryPoints = dtm.GetBoundary();

                        // Any exception while building or drawing the boundary strings is
                        // swallowed, which skips that part of the preview.
                        try
                        {
                            LineStringElement lineString = new LineStringElement(GeometryHelper.DgnModel2d, null, boundaryPoints);

                            setter.Apply(lineString);
                            redraw.DoRedraw(lineString);

                            //创建三维边界线

                            LineStringElement boundary3d = new LineStringElement(DgnModel3d, null, boundaryPoints);

                            setter.Apply(boundary3d);
                            redraw.DoRedraw(boundary3d);
                        }
                        catch
                        {
                        }

                        break;
                    }

                case CommandState.SelectStations:
                    {
                        // When GetStation fails nothing is drawn for this frame.
                        if (!GetStation(ev, out currentStation, out double drawingOffset)) { return; }

                        // Offset point at the current station, with Z taken from the active
                        // profile when there is one, then converted to UOR.
                        currentDPoint3d = m_aligment.LinearGeometry.GetPointAtDistanceOffset(currentStation, drawingOffset).Coordinates;
                        if (m_aligment.ActiveProfile != null)
                        { currentDPoint3d.Z = m_aligment.ActiveProfile.ProfileGeometry.GetYAtX(currentStation); }
                        currentDPoint3d = SelectUtil.GetUORPoint(currentDPoint3d);

                        //构造交点位置两点连接的虚线
                        DPoint3d centerPoint = SelectUtil.GetUORPoint(m_aligment.LinearGeometry.GetPointAtDistanceOffset(currentStation, 0).Coordinates);
                        centerPoint.Z = currentDPoint3d.Z;

                        LineElement line2d = SelectUtil.CreateLine(centerPoint, currentDPoint3d, GeometryHelper.DgnModel2d);
                        LineElement line = SelectUtil.CreateLine(centerPoint, currentDPoint3d, DgnModel3d);

                        //强制二维视图添加
                        {
                            setter.SetColor(30);
                            setter.SetLinestyle(2, null);
                            setter.SetWeight(0);
                            setter.SetThickness(100, true);
                            setter.Apply(line2d);
                            redraw.DoRedraw(line2d);
                        }


                        {
                            setter.SetColor(6);
                            setter.SetWeight(10000);
                            setter.SetThickness(10000, false);
                            setter.Apply(line);
                            redraw.DoRedraw(line);
                        }

                        // The rubber-band line string appears only after the first point is
                        // stored.
                        if (m_points.Count == 0) { return; }
                        var newPoints = new List<DPoint3d>();
                        newPoints.AddRange(m_points);
                        newPoints.Add(currentDPoint3d);
                        // For the closing options the first point is appended again, so the
                        // preview is drawn as a closed outline.
                        if (CommandOption == "CloseSite" || CommandOption == "SiteCloseJointLine")
                        {
                            newPoints.Add(m_points[0]);
                        }
                        setter.SetColor(3);
                        setter.SetLinestyle(0, null);
                        setter.SetWeight(0);

                        if (GeometryHelper.DgnModel2d != null)
                        {
                            LineStringElement lineString = new LineStringElement(GeometryHelper.DgnModel2d,
                                                                                     null, newPoints.ToArray());

                            setter.Apply(lineString);
                            redraw.DoRedraw(lineString);
                        }

                        LineStringElement lineString3d = new LineStringElement(GeometryHelper.DgnModel3d, null, newPoints.ToArray());

                        redraw.DrawMode = DgnDrawMode.TempDraw;
                        redraw.DrawPurpose = DrawPurpose.Dynamics;
                        // The 3D line string uses the event's viewport rather than the active one
                        // set at the top of the frame.
                        redraw.SetDynamicsViewsFromActiveViewSet(ev.Viewport);

                        setter.Apply(lineString3d);
                        redraw.DoRedraw(lineString3d);

                        break;
                    }

            }

        }

        /// <summary>
        /// 获取端点颜色
        /// </summary>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        /// <returns></returns>
        private uint GetInterColor(int red, int green, int blue)
        {
            // Packs the parts into a BGR hex value, so red 255, green 0, blue 16 gives "10" + "00"
            // + "ff", that is 0x1000FF; values above 255 yield more than two digits and shift the
            // packing.
            int _colorRef = Convert.ToInt32(blue.ToString("x2") + green.ToString("x2") + red.ToString("x2"), 16);
            // The RGB value is mapped to the active model's internal color and then to an indexed
            // color.
            int wColor = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.InternalColorFromRGBColor(_colorRef);
            int icolor = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.
                InternalColorToIndexedColor(wColor);
            return (uint)icolor;
        }

        /// <summary>
        /// With fewer than two points the tool just exits; otherwise the reset point goes to
        /// PersistForEndState first, and its result is not checked.
        /// </summary>
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            if (m_points.Count < 2)
            {
                ExitTool();
                return false;
            }

            PersistForEndState(ev.Point);

            ExitTool();


            return true;
        }

        public void CreateJointLine(List<DPoint3d> pts, Alignment al)
        {
            // Hands the points and alignment to the factory, with every other argument fixed at
            // zero or null.
            JointLineFactory.Instance.DrawRoadLine(al, pts, 0, null, null, 0, 0, null);
        }

        /// <summary>
        /// Projects the cursor onto the alignment in meters and fills station and offset, taking
        /// each from the form instead when its lock box is checked.
        /// </summary>
        private bool GetStation(DgnButtonEvent ev, out double currentStation, out double currentOffset)
        {
            currentStation = 0;
            currentOffset = 0;

            DPoint3d dPoint3d = SelectUtil.GetMeterPoint(ev.Point);

            Bentley.CifNET.LinearGeometry.LinearPoint linearPoint = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(dPoint3d);

            if (linearPoint == null)
            { return false; }

            // Offset is rounded to 5 decimals and station to 3, and the unlocked values are
            // written back into the form.
            double offset = Math.Round(linearPoint.Offset, 5);

            if (interactiveForm == null) { return false; }

            if (!interactiveForm.mStationLocked.Checked)
            {
                currentStation = Math.Round(linearPoint.DistanceAlong, 3);
                interactiveForm.mStation.Text = GeometryHelper.GetStationFromDistanceAlong(m_aligment, currentStation);
            }
            else
            { currentStation = GeometryHelper.GetDistanceAlongFromStation(m_aligment, interactiveForm.mStation.Text); }


            if (!interactiveForm.mLengthLocked.Checked)
            {
                interactiveForm.mLength.Text = Math.Abs(offset).ToString();
                currentOffset = offset;
            }
            else
            {
                // A locked length sets only the size of the offset and the cursor side sets its
                // sign, so text "5" with a cursor offset of -2.3 gives -5; text that fails to
                // parse gives 0.
                double.TryParse(interactiveForm.mLength.Text, out currentOffset);
                if (offset < 0)
                { currentOffset = -currentOffset; }
            }


            interactiveForm.LocationCursor();

            return true;
        }

        /// <summary>
        /// 切换为二维平面视图
        /// </summary>
        /// <param name="unparsed"></param>
        private static void ViewRotate(string unparsed)
        {
            Bentley.Interop.MicroStationDGN.View view = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveDesignFile.Views[2];
            // Leaves the view alone when it is already a top view, which avoids a needless redraw.
            if (view.IsTop) { return; }
            view.SetToTop();
            view.Redraw();

        }

        /// <summary>
        /// Runs on a reset once two or more points exist; here it does nothing and returns true,
        /// and it is virtual so subclasses can override it.
        /// </summary>
        protected virtual bool PersistForEndState(DPoint3d evPoint)
        {
            return true;
        }
    }
}
