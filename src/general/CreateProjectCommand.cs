/*
 * Guides the user through picking a joint line, then a road alignment with an active profile if
 * the joint line does not supply one, then a start station and an end station, and finally hands
 * both stations and an offset to the overridable CreateProject. The private mCurrentCommandState
 * chooses the branch in both OnDataButton and OnDynamicFrame. OnDataButton commits each pick and
 * advances the state. OnDynamicFrame highlights candidates and previews the station line as the
 * cursor moves, writing currentStation, currentDPoint3d and mOffsetLength, which the next data
 * click stores. Elements hidden during hovering are kept in a static list and made visible again
 * when station picking starts or the tool exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET;
using Bentley.CifNET.SDK;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.GeometryNET;
using Bentley.CifNET.LinearGeometry;
using Zenmenex.Kernel;
using Zenmenex.Kernel.EC;
using ZenmenexData;

namespace general
{
    public class CreateProjectCommand : DgnElementSetTool
    {
        /// <summary>
        /// Steps of the pick sequence. OnPostInstall enters SelectJointLine, and OnDataButton
        /// advances either to SelectAlignment or straight to SelectStations.
        /// </summary>
        private enum CommandState
        {
            StartCommand,
            SelectJointLine, //选择连接线
            SelectAlignment, //选择中轴线
            SelectStations, //选择桩号范围 
            InputParam,
            EndCommand  //退出命令
        }

        /// <summary>
        /// Static, so every instance shares it. Preparation and OnDataButton switch viewports only
        /// when it is SUBGRADE or FILLER.
        /// </summary>
        public static RoadSubgradName subgradeName = default(RoadSubgradName);

        /// <summary>
        /// Read once, when the tool object is constructed, from whatever model is active at that
        /// moment.
        /// </summary>
        private double uorPerMaster = Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster;
        private ConsensusConnection m_con;
        private Alignment m_aligment;
        /// <summary>
        /// currentDPoint3d, currentStation and mOffsetLength are written by OnDynamicFrame in
        /// SelectStations and read by the next data click, so a click uses whatever the last
        /// preview frame computed.
        /// </summary>
        private DPoint3d currentDPoint3d;
        private double currentStation;
        private CommandState mCurrentCommandState;
        /// <summary>
        /// Joint line built by GetAlignment with its vertices in increasing distance along
        /// m_aligment. Station previews project the meter-converted cursor onto it.
        /// </summary>
        private LineString3d jointLine3d;
        private double mOffsetLength;
        /// <summary>
        /// m_points holds UOR points and stations holds distances along the alignment. Both gain
        /// one entry per station click, and the second entry triggers project creation.
        /// </summary>
        private List<DPoint3d> m_points = new List<DPoint3d>();
		private List<double> stations = new List<double>();
        private Element jointLine;
        /// <summary>
        /// Static and shared by all instances: the elements made invisible while hovering in the
        /// pick states. Each one has to be made visible again, which the SelectAlignment click, the
        /// first SelectStations preview frame and ExitTool do.
        /// </summary>
        private static List<Element> hiddenElements = new List<Element>();
         /// <summary>
         /// Static so one form stays open across tool instances. It is set to null when closed, so
         /// OnPostInstall or GetStation can create a new one.
         /// </summary>
         private static InteractiveDrawingForm interactiveForm = null;

        public CreateProjectCommand()
        {
            m_points = new List<DPoint3d>();
        }

        /// <summary>
        /// 获取指定模型
        /// </summary>
        public DgnModel DgnModel3d
        {
            // Both model properties delegate to GeometryHelper. The previews draw into these two
            // models as well as the active one.
            get { return GeometryHelper.DgnModel3d; }
        }

        public DgnModel DgnModel2d
        {
            get { return GeometryHelper.DgnModel2d; }
        }

        /// <summary>
        /// 确定命令是编辑元素类型或创建一个新元素.
        /// </summary>
        /// <returns>true 编辑父元素，false 创建新元素 </returns>
        protected override bool IsModifyOriginal()
        {
            return false;
        }


        protected override void OnPostInstall()
        {
            // Starts element picking with locate and snapping on, and prompts for the joint line,
            // which is the first step.
            BeginPickElements();
            AccuSnap.LocateEnabled = true;
            AccuSnap.SnapEnabled = true;
            NotificationManager.OutputPrompt("请选择连接线.");
            base.OnPostInstall();
            mCurrentCommandState = CommandState.SelectJointLine;

            // The form is created and shown only if none exists, with its length lock checked. It
            // stays up until Preparation or ExitTool closes it.
            if (interactiveForm == null)//一打开工具就一直显示界面
            {
                interactiveForm = new InteractiveDrawingForm();
                interactiveForm.mLengthLocked.Checked = true;
                interactiveForm.Show();
            }

            // Connection on the active model ref. ExitTool disposes it and clears the field.
            m_con = new ConsensusConnection(Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModelRef());
            // Dynamics start here, so OnDynamicFrame highlights candidates from the joint-line
            // pick onward.
            this.BeginDynamics();
        }

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            switch (this.mCurrentCommandState)
            {
                case CommandState.SelectJointLine:
                    {
                        HitPath path = this.DoLocate(ev, true, 0);
                        if (null == path) return false;
                        Element cursorEle = path.GetCursorElement();

                        // Only a line string is accepted. A miss or any other element returns
                        // false and leaves the state at SelectJointLine.
                        if ((cursorEle != null) && (cursorEle is LineStringElement))
                        {
                            jointLine = cursorEle;
                        }
                        else
                        {
                            return false;
                        }
                        // GetAlignment succeeds only if the line carries JointLineParam data whose
                        // alignment ID resolves to an alignment with an active profile. In that
                        // case the alignment pick is skipped.
                        SelectionSetManager.EmptyAll();
                        if (this.GetAlignment(jointLine))
                        {
                            SelectionSetManager.EmptyAll();//清除设置的模型，接下来再选择桩号
                            mCurrentCommandState = CommandState.SelectStations;
                            return true;
                        }
                        // Every failure of GetAlignment ends here. When the failure is a missing
                        // profile, GetAlignment has left that alignment in the selection set as a
                        // visual cue.
                        NotificationManager.OutputPrompt("请选择中间路线.");
                        mCurrentCommandState = CommandState.SelectAlignment;
                    }
                    break;
                case CommandState.SelectAlignment:
                    {
                        HitPath path = this.DoLocate(ev, true, 0);

                        if (path == null)
                        {
                            return false;
                        }

                        // Resolved as in the hover preview: as an alignment, built from the parent
                        // when the element has one, or else as a 3D linear entity whose alignment
                        // is taken. Finding none returns false and keeps the state.
                        Element cursorEle = path.GetCursorElement();

                        #region define alignment

                        if (cursorEle == null) return false;
                        // This connection uses the destination model ref, while the hover preview
                        // uses the element's own model ref.
                        ConsensusConnection mCon = new ConsensusConnection(GetDestinationModelRef());
                        Alignment al = cursorEle.ParentElement == null ? Alignment.CreateFromElement(mCon, cursorEle) : Alignment.CreateFromElement(mCon, cursorEle.ParentElement);
                        if (al == null)
                        {
                            LinearEntity3d le3d = LinearEntity3d.CreateFromElement(mCon, cursorEle);
                            if (le3d == null)
                            {
                                return false;
                            }
                            al = le3d.Alignment;
                            if (al == null)
                            {
                                return false;
                            }
                        }

                        // Kept only when no alignment is held yet; GetAlignment below replaces it
                        // with the picked one.
                        if (m_aligment == null)
                        {
                            m_aligment = al;
                        }

                        #endregion

                        //恢复遮盖的面元素
                        foreach (var item in hiddenElements)
                        {
                            // Each hidden element becomes visible by clearing its flag and
                            // replacing the stored version. The list itself is emptied later, by
                            // the first SelectStations preview frame.
                            Element original = Element.GetFromElementRefAndModelRef(item.GetNativeElementRef(), item.GetNativeDgnModelRef());
                            item.IsInvisible = false;
                            item.ReplaceInModel(original);
                        }

                        // The picked alignment stands in for the joint line's stored one and must
                        // have an active profile; if not, the state stays at SelectAlignment and
                        // the user is asked again.
                        if (GetAlignment(jointLine, al))
                        {
                            SelectionSetManager.EmptyAll();//清除设置的模型，接下来再选择桩号
                            NotificationManager.OutputPrompt("请选择起点桩号.");
                            mCurrentCommandState = CommandState.SelectStations;
                            return true;
                        }
                    }
                    break;
                case CommandState.SelectStations:
                    {
                        if (m_points.Count == 0)
                        {
                            // Dynamics already run from OnPostInstall; they are restarted only
                            // before the first station is stored.
                            this.BeginDynamics();
                        }

                        // Stores the values last written by OnDynamicFrame. A frame that returned
                        // early leaves one or both of them from an earlier frame.
                        stations.Add(currentStation);
                        m_points.Add(currentDPoint3d);
                        // Clearing the station lock lets the following preview frames take the
                        // station from the cursor again instead of from the typed text.
                        interactiveForm.mStationLocked.Checked = false;

                        // After the first click the method returns false and the state stays at
                        // SelectStations, so the next click supplies the end station.
                        if (m_points.Count < 2)//输起点桩号为完成
                        {
                            NotificationManager.OutputPrompt("请选择终点桩号.");
                            return false;
                        }

                        // With two stations, Preparation closes the form and sets up the views.
                        // CreateProject then gets the stations in click order, unsorted, plus the
                        // offset from the last preview. For example, clicks at 1200 and then 900
                        // pass [1200, 900].
                        bool isCreated = true;//判断工程出图是否成功

                        try
                        {
                            Preparation();
                            isCreated = CreateProject(jointLine, stations, mOffsetLength);
                            // Viewport 1 is made active again only for SUBGRADE or FILLER, the
                            // same cases in which Preparation turned view 2 on and activated it.
                            if (subgradeName == RoadSubgradName.SUBGRADE || subgradeName == RoadSubgradName.FILLER)
                            {
                                SetActiveViewPortTool.SetViewport(1);
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception from Preparation or CreateProject is swallowed; the
                            // tool exits and the click reports false.
                            isCreated = false;
                            this.ExitTool();
                            return false;
                        }

                        // The tool exits whether or not creation succeeded; only the return value
                        // differs.
                        if (isCreated)
                        {
                            this.ExitTool();
                        }
                        else
                        {
                            this.ExitTool();
                            return false;
                        }
                    }
                    break;
            }//switch
            return true;
        }

        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            // Runs on cursor motion once dynamics are started. Each branch only temp-draws
            // previews, and the two pick states also hide or highlight the hovered element.
            if (!this.DynamicsStarted)
            {
                return;
            }

            #region redraw

            // TempDraw with the Dynamics purpose draws transient graphics in the views of the
            // active viewport's view set.
            RedrawElems redrawElems = new RedrawElems();
            redrawElems.DrawMode = DgnDrawMode.TempDraw;
            redrawElems.DrawPurpose = DrawPurpose.Dynamics;
            redrawElems.SetDynamicsViewsFromActiveViewSet(Bentley.MstnPlatformNET.Session.GetActiveViewport());
            // One setter serves every branch, and each branch sets the properties it needs before
            // applying them.
            ElementPropertiesSetter propertiesSetter = new ElementPropertiesSetter();//改变线条属性
            #endregion
            switch (mCurrentCommandState)
            {
                case CommandState.SelectJointLine:
                    {
                        HitPath path = this.DoLocate(ev, true, 0);
                        if (path == null) return;
                        Element jointLineElement = path.GetCursorElement();
                        if (jointLineElement == null)
                        {
                            return;
                        }

                        //类透视显示
                        JointLineParam jointLineParam = ECClassHandler.GetMainInfoObject<JointLineParam>(jointLineElement);
                        SecSectionParam secParam = ECClassHandler.GetMainInfoObject<SecSectionParam>(jointLineElement);
                        // An element with neither JointLineParam nor SecSectionParam data is made
                        // invisible through HideElement, which keeps at most three hidden. Only
                        // elements carrying one of the two are highlighted.
                        if (jointLineParam == null && secParam == null)
                        {
                            HideElement(jointLineElement);//遮盖非属性线元素
                            return;
                        }

                        // Candidates are drawn in color 2 at weight 10. A line string is also
                        // copied into the 2D model and drawn there.
                        propertiesSetter.SetColor(2);//改变线条颜色
                        propertiesSetter.SetWeight(10);
                        propertiesSetter.Apply(jointLineElement);
                        redrawElems.DoRedraw(jointLineElement);//刷新元素

                        if (jointLineElement is LineStringElement)//增加设计线平面显示
                        {
                            var curveVector = (jointLineElement as LineStringElement).GetCurveVector();
                            Element lineElement = DraftingElementSchema.ToElement(DgnModel2d, curveVector, null);
                            propertiesSetter.Apply(lineElement);
                            redrawElems.DoRedraw(lineElement);
                        }
                        return;
                    }
                case CommandState.SelectAlignment:
                    {
                        HitPath path = this.DoLocate(ev, true, 0);
                        if (path == null) return;

                        Element ele = path.GetCursorElement();
                        if (ele == null) return;
                        if (ele is CellHeaderElement)
                        {
                            var cellElement = ele as CellHeaderElement;
                            // Cells whose name contains SubgradeTop or FillerTop are hidden while
                            // hovered, and a failed hide is ignored. Once more than four are held
                            // the oldest is restored, so this branch keeps four, one more than
                            // HideElement keeps.
                            if ((cellElement.CellName.Contains("SubgradeTop")) || (cellElement.CellName.Contains("FillerTop")))//路床顶面
                            {
                                try
                                {
                                    //Hide element
                                    Element original = Element.GetFromElementRefAndModelRef(ele.GetNativeElementRef(), ele.GetNativeDgnModelRef());
                                    ele.IsInvisible = true;
                                    ele.ReplaceInModel(original);
                                    hiddenElements.Add(ele);
                                }
                                catch (Exception)
                                {
                                }

                                //restore element
                                if (hiddenElements.Count > 4)
                                {
                                    var removeFirst = hiddenElements[0];
                                    Element original = Element.GetFromElementRefAndModelRef(removeFirst.GetNativeElementRef(), removeFirst.GetNativeDgnModelRef());
                                    removeFirst.IsInvisible = false;
                                    removeFirst.ReplaceInModel(original);
                                    hiddenElements.RemoveAt(0);
                                }
                            }
                        }

                        using ConsensusConnection mCon = new ConsensusConnection(ele.DgnModelRef);
                        Alignment al = ele.ParentElement == null ? Alignment.CreateFromElement(mCon, ele) : Alignment.CreateFromElement(mCon, ele.ParentElement);
                        if (al == null)
                        {
                            LinearEntity3d le3d = LinearEntity3d.CreateFromElement(mCon, ele);
                            if (le3d != null)
                                al = le3d.Alignment;
                            if (al == null)
                            {
                                return;
                            }
                        }

                        // Highlights the alignment's own element in color 4, which can differ from
                        // the hovered element.
                        propertiesSetter.SetColor(4);//改变线条颜色
                        propertiesSetter.SetWeight(10);
                        Element cursorElement = al.Element;
                        propertiesSetter.Apply(cursorElement);
                        redrawElems.DoRedraw(cursorElement);//刷新元素
                        return;
                    }
                case CommandState.SelectStations:
                    {
                        //恢复遮盖的面元素
                        foreach (var item in hiddenElements)
                        {
                            // Station picking starts by making every hidden element visible again
                            // and emptying the list.
                            Element original = Element.GetFromElementRefAndModelRef(item.GetNativeElementRef(), item.GetNativeDgnModelRef());
                            item.IsInvisible = false;
                            item.ReplaceInModel(original);
                        }
                        hiddenElements.Clear();

                        #region display measurement line
                        //选择桩号动态显示24m宽显示线
                        DPoint3d oldDpoint = SelectUtil.GetMeterPoint(ev.Point);
                        LinearPoint cenSecPoint = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(oldDpoint);//人工判断点击点与中线的关系
                        // The cursor is dropped onto the joint line and that foot is projected
                        // onto the alignment. The station therefore comes from the joint-line
                        // point beside the cursor, not from the cursor itself.
                        oldDpoint = jointLine3d.ProjectPointOnPerpendicular(oldDpoint).Coordinates;//判断总图点击点与连接线的关系，在判断点与连接线关系
                        LinearPoint ptJointLine = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(oldDpoint);

                        // A null projection returns without drawing. A station locked on the form
                        // overrides the projected one.
                        if (!GetStation(ptJointLine, out currentStation)) return;//由人工判断，点击线与点击桩号之间的关系
                        // Without JointLineParam data on the joint line nothing is drawn, although
                        // currentStation has already been updated.
                        JointLineParam jointLineParam = ECClassHandler.GetMainInfoObject<JointLineParam>(jointLine);
                        if (jointLineParam == null)
                        {
                            return;
                        }
                        // Worked case: station 500 and a cursor 12 m to one side of the centerline
                        // put mOpoint 12 m to that side at 500. Projecting mOpoint onto the joint
                        // line gives mDis. LPoint and currentDPoint3d are the joint-line point at
                        // mDis, and that point's offset from the alignment becomes mOffsetLength.
                        DPoint3d mOpoint = m_aligment.LinearGeometry.GetPointAtDistanceOffset(currentStation, cenSecPoint.Offset).Coordinates;//根据连接线与桩号距离确定具体要画的方位
                        LinearPoint ptJointLine2 = jointLine3d.ProjectPointOnPerpendicular(mOpoint);//根据点与近接线的关系，
                        double mDis = ptJointLine2.DistanceAlong;
                        DPoint3d LPoint = jointLine3d.GetPointAtDistanceOffset(mDis, 0).Coordinates;//空间点转化道二维坐标点
                        mOffsetLength = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(LPoint).Offset;
                        currentDPoint3d = jointLine3d.GetPointAtDistanceOffset(mDis, 0).Coordinates;//转化为实际坐标
                        currentDPoint3d = SelectUtil.GetUORPoint(currentDPoint3d);//获取UOR单位点
                        // offset is mOpoint's distance from the joint line. The preview runs that
                        // far to each side of currentDPoint3d, so 9 m gives an 18 m line across
                        // the joint line, and 0 gives a zero-length line.
                        double offset = ptJointLine2.Offset;

                        LinearPoint limitPt1 = jointLine3d.GetPointAtDistanceOffset(mDis, offset);
                        LinearPoint limitPt2 = jointLine3d.GetPointAtDistanceOffset(mDis, -offset);
                        DPoint3d ptPt1 = SelectUtil.GetUORPoint(limitPt1.Coordinates);
                        DPoint3d ptPt2 = SelectUtil.GetUORPoint(limitPt2.Coordinates);

                        // Both ends take the Z of the joint-line point, so the line is level.
                        ptPt1.Z = currentDPoint3d.Z;
                        ptPt2.Z = currentDPoint3d.Z;
                        // The same segment is drawn into the 2D, the 3D and the active model, so
                        // it shows whichever view is in use.
                        LineElement line2d = CreateLine(ptPt1, ptPt2, DgnModel2d);//二维显示
                        LineElement line3d = CreateLine(ptPt1, ptPt2, DgnModel3d);//三维显示
                        LineElement lineAc = CreateLine(ptPt1, ptPt2, GeometryHelper.ActiveModel);//根据视图显示

                        // The measurement line is drawn in color 30 with line style 2, weight 0
                        // and thickness 5000.
                        propertiesSetter.SetColor(30);
                        propertiesSetter.SetLinestyle(2, null);//改变线型
                        propertiesSetter.SetWeight(0);
                        propertiesSetter.SetThickness(5000.0, true);

                        propertiesSetter.Apply(line2d);
                        propertiesSetter.Apply(line3d);
                        propertiesSetter.Apply(lineAc);

                        redrawElems.DoRedraw(line2d);//只是刷新该元素
                        redrawElems.DoRedraw(line3d);
                        redrawElems.DoRedraw(lineAc);
                        #endregion

                        #region display st_line

                        // Once the start station is stored, a line from it to the current point
                        // previews the chosen range in the 2D and 3D models. Both ends are UOR
                        // points.
                        if (m_points.Count == 1)//终点桩号
                        {
                            LineElement lineElez = CreateLine(m_points[0], currentDPoint3d, DgnModel2d);
                            LineElement line3ds = CreateLine(m_points[0], currentDPoint3d, DgnModel3d);
                            propertiesSetter.SetColor(3);
                            propertiesSetter.SetLinestyle(0, null);
                            propertiesSetter.SetWeight(100);
                            propertiesSetter.SetThickness(10000.0, true);
                            propertiesSetter.Apply(lineElez);
                            propertiesSetter.Apply(line3ds);
                            redrawElems.DoRedraw(lineElez);
                            redrawElems.DoRedraw(line3ds);
                        }
                        #endregion
                        return;
                    }
            }
        }
        /// <summary>
        /// 隐藏元素，并恢复最早隐藏的元素
        /// </summary>
        /// <param name="el"></param>
        private static void HideElement(Element el)
        {
            // Hides el, then restores the oldest entry once more than three are held. For example,
            // hovering A, B, C and D leaves B, C and D hidden and A visible.
            try
            {
                //Hide element
                Element original = Element.GetFromElementRefAndModelRef(el.GetNativeElementRef(), el.GetNativeDgnModelRef());
                el.IsInvisible = true;
                el.ReplaceInModel(original);
                hiddenElements.Add(el);

                //restore element
                if (hiddenElements.Count > 3)
                {
                    var removeFirst = hiddenElements[0];
                    Element restoreEl = Element.GetFromElementRefAndModelRef(removeFirst.GetNativeElementRef(), removeFirst.GetNativeDgnModelRef());
                    removeFirst.IsInvisible = false;
                    removeFirst.ReplaceInModel(restoreEl);

                    hiddenElements.RemoveAt(0);
                }
            }
            catch (Exception)
            {
                // On any failure every listed element is made visible and the list is emptied,
                // rather than left partly applied.
                foreach (var item in hiddenElements)
                {
                    Element restoreEl = Element.GetFromElementRefAndModelRef(item.GetNativeElementRef(), item.GetNativeDgnModelRef());
                    item.IsInvisible = false;
                    item.ReplaceInModel(restoreEl);
                }
                hiddenElements.Clear();
            }
        }
        /// <summary>
        /// 当工具由于另一个工具的启动以一种自动挂起更新的方式正常复位时，将调用此功能
        /// </summary>
        protected override void OnRestartTool()
        {
        }

        protected override void ExitTool()
        {
            // Every exit path passes through here. Because hiddenElements and interactiveForm are
            // static, they are restored and closed before the base exit so they do not outlive the
            // tool.
            foreach (var item in hiddenElements)
            {
                Element original = Element.GetFromElementRefAndModelRef(item.GetNativeElementRef(), item.GetNativeDgnModelRef());
                item.IsInvisible = false;
                item.ReplaceInModel(original);
            }
            hiddenElements.Clear();

            if (interactiveForm != null)
            {
                interactiveForm.Close();
                interactiveForm = null;
            }
            if (m_con != null)
            {
                m_con.Dispose();
            }
            m_con = null;
            base.ExitTool();
        }

        public override StatusInt OnElementModify(Element element)
        {
            // Together with IsModifyOriginal returning false, the element-set path leaves located
            // elements unchanged.
            return StatusInt.Error;
        }

        /// <summary>
        /// 鼠标右键退出命令
        /// </summary>
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            // A right-click ends the tool at any step, with the cleanup done in ExitTool.
            this.ExitTool();
            return true;
        }


        private LineElement CreateLine(DPoint3d start, DPoint3d opposite, DgnModel dgnModel)
        {
            // The element is only constructed here; callers pass UOR points and draw it
            // temporarily.
            DSegment3d dSegment = new DSegment3d(start, opposite);
            return new LineElement(dgnModel, null, dSegment);
        }

        private bool GetStation(LinearPoint pt_road, out double currentStation)
        {
            // Fails only on a null projection. When unlocked, the station is DistanceAlong rounded
            // to three decimals (1234.56789 becomes 1234.568) and is shown on the form as station
            // text. When locked, the typed text is converted back to a distance.
            currentStation = 0;
            if (null == pt_road)
            {
                return false;
            }
            // A form closed by Preparation or ExitTool is recreated here but not shown.
            if (interactiveForm == null)
            {
                interactiveForm = new InteractiveDrawingForm();
            }
            if (!interactiveForm.mStationLocked.Checked)
            {
                currentStation = Math.Round(pt_road.DistanceAlong, 3); //取3位小数
                interactiveForm.mStation.Text = GeometryHelper.GetStationFromDistanceAlong(m_aligment, currentStation);
            }
            else
            {
                currentStation = GeometryHelper.GetDistanceAlongFromStation(m_aligment, interactiveForm.mStation.Text);
            }
            interactiveForm.LocationCursor();

            return true;
        }

        /// <summary>
        /// Returns true only when the element carries joint-line EC data, its alignment (the
        /// picked one if given, else the one found by ID) exists, and that alignment has an active
        /// profile; m_aligment is replaced whenever the alignment is found.
        /// </summary>
        private bool GetAlignment(Element el, Alignment picked = null)
        {
            if (el == null) return false;

            JointLineParam jointL = ECClassHandler.GetMainInfoObject<JointLineParam>(el);
            if (jointL == null)
            {
                return false;
            }
            // A picked alignment takes precedence over the one named by the stored AlignmentID.
            Alignment al = picked ?? BELLEROUtil.GetAlignmentFromID(jointL.AlignmentID);
            if (al == null)
            {
                return false;
            }
            else
            {
                m_aligment = al;
            }

            // For other element types the previous jointLine3d is kept.
            if (el is LineStringElement)
            {
                LineStringElement libase = el as LineStringElement;
                List<DPoint3d> cvs = BELLEROUtil.LineStringElementToListPts(m_aligment, libase, true);
                if (cvs.Count < 2)
                {
                    return false;
                }
                double dis1 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(cvs[0]).DistanceAlong;
                double dis2 = m_aligment.LinearGeometry.ProjectPointOnPerpendicular(cvs.Last()).DistanceAlong;
                // Vertices are reversed when the first lies farther along, so distances 500 and
                // 200 become 200 and 500 and the joint line runs with increasing station.
                if (dis1 > dis2)
                {
                    cvs.Reverse();
                }
                jointLine3d = new LineString3d(cvs.ToArray());
            }

            // Without an active profile, the alignment is added to the selection set to mark it
            // and the call fails, so the caller asks for another alignment.
            if (m_aligment.ActiveProfile == null)
            {
                SelectionSetManager.AddElement(m_aligment.Element, m_aligment.DgnModel);
                return false;
            }
            NotificationManager.OutputPrompt("请选择起点桩号.");
            return true;
        }

        /// <summary>
        /// 执行工程计算操作前的准备工作
        /// </summary>
        private void Preparation()
        {
            // The form is closed first, since no further station input follows.
            if (interactiveForm != null)
            {
                interactiveForm.Close();
                interactiveForm = null;
            }

            // If the active model is 2D, a VBA key-in named TwoView3D is run before creation.
            if (!Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().Is3d)
            {
                Bentley.MstnPlatformNET.Session.Instance.Keyin("vba run TwoView3D");
            }

            // For SUBGRADE or FILLER, view 2 is switched on and made active. OnDataButton switches
            // back to viewport 1 after CreateProject.
            if (subgradeName == RoadSubgradName.SUBGRADE || subgradeName == RoadSubgradName.FILLER)
            {
                Bentley.MstnPlatformNET.Session.Instance.Keyin("VIEW ON " + 2.ToString());
                SetActiveViewPortTool.SetViewport(2);//设置活跃窗口
            }
        }

        protected virtual bool CreateProject(Element selectjointLine, List<double> selectStations, double selectOffsetLength)
        {
            // The base version creates nothing and reports success. selectStations holds the two
            // stations in click order, and selectOffsetLength is the last previewed offset of the
            // joint-line point from the alignment.
            return true;
        }
    }


}
